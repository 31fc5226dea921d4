// Stands in for the Dapper.Contrib package, which these machines cannot get. It holds only the
// attributes and IDbConnection extensions that DP900Library calls, built on Dapper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Dapper.Contrib.Extensions
{
    /// <summary>
    /// The table that a model class is stored in
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// The key property, where it is not named Id
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }

    /// <summary>
    /// A property that is never written to a column
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ComputedAttribute : Attribute
    {
    }

    public static class SqlMapperExtensions
    {
        /// <summary>
        /// The row whose key equals id, or null
        /// </summary>
        public static T Get<T>(this IDbConnection connection, object id) where T : class
        {
            return connection.QueryFirstOrDefault<T>($"SELECT * FROM {TableName(typeof(T))} WHERE {KeyProperty(typeof(T)).Name} = @id", new { id });
        }

        public static IEnumerable<T> GetAll<T>(this IDbConnection connection) where T : class
        {
            return connection.Query<T>($"SELECT * FROM {TableName(typeof(T))}");
        }

        /// <summary>
        /// Returns the new id and sets it on the entity; for a list, the number of rows inserted
        /// </summary>
        public static long Insert<T>(this IDbConnection connection, T entity) where T : class
        {
            if (entity is IEnumerable list)
                return list.Cast<object>().Count(item => connection.Insert(item) > 0);

            Type type = entity.GetType();
            PropertyInfo key = KeyProperty(type);
            List<string> columns = WrittenProperties(type, key).Select(p => p.Name).ToList();
            string sql = $"INSERT INTO {TableName(type)} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(c => "@" + c))}); SELECT last_insert_rowid();";

            long id = connection.ExecuteScalar<long>(sql, entity);
            key.SetValue(entity, Convert.ChangeType(id, key.PropertyType));
            return id;
        }

        /// <summary>
        /// Writes the entity to the row with its key; false when no row has that key
        /// </summary>
        public static bool Update<T>(this IDbConnection connection, T entity) where T : class
        {
            Type type = entity.GetType();
            PropertyInfo key = KeyProperty(type);
            string set = string.Join(", ", WrittenProperties(type, key).Select(p => p.Name + " = @" + p.Name));
            return connection.Execute($"UPDATE {TableName(type)} SET {set} WHERE {key.Name} = @{key.Name}", entity) > 0;
        }

        /// <summary>
        /// Deletes the row with the entity's key, or those of each entity in a list
        /// </summary>
        public static bool Delete<T>(this IDbConnection connection, T entity) where T : class
        {
            if (entity is IEnumerable list)
                return list.Cast<object>().Count(item => connection.Delete(item)) > 0;

            Type type = entity.GetType();
            string key = KeyProperty(type).Name;
            return connection.Execute($"DELETE FROM {TableName(type)} WHERE {key} = @{key}", entity) > 0;
        }

        private static string TableName(Type type)
        {
            return type.GetCustomAttribute<TableAttribute>().Name;
        }

        private static PropertyInfo KeyProperty(Type type)
        {
            PropertyInfo[] properties = type.GetProperties();
            return properties.FirstOrDefault(p => p.IsDefined(typeof(KeyAttribute)))
                ?? properties.First(p => string.Equals(p.Name, "Id", StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<PropertyInfo> WrittenProperties(Type type, PropertyInfo key)
        {
            return type.GetProperties().Where(p => p.GetSetMethod() != null && p.Name != key.Name && !p.IsDefined(typeof(ComputedAttribute)));
        }
    }
}
