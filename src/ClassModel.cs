using Dapper.Contrib.Extensions;


namespace DP900Library
{
    /// <summary>
    /// A car class
    /// </summary>
    [Table("Class")]
    public class ClassModel
    {
        /// <summary>
        /// The primary key of the class table
        /// </summary>
        public long id { get; set; }

        /// <summary>
        /// The name of the car class
        /// </summary>
        public string Name { get; set; }
    }
}
