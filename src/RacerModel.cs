using Dapper.Contrib.Extensions;


namespace DP900Library
{
    /// <summary>
    /// A racer
    /// </summary>
    [Table("Racer")]
    public class RacerModel
    {
        /// <summary>
        /// The primary key of the racer table
        /// </summary>
        public long id { get; set; }

        /// <summary>
        /// The name of the racer
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The bib of the racer, kept the same as Name on save
        /// </summary>
        public string Bib { get; set; }

        /// <summary>
        /// The racer is in a bracket
        /// </summary>
        public bool IsBracket { get; set; }

        /// <summary>
        /// The racer has been soft deleted
        /// </summary>
        public bool IsDeleted { get; set; }
    }
}
