using Dapper.Contrib.Extensions;


namespace DP900Library
{
    /// <summary>
    /// A car of a racer
    /// </summary>
    [Table("Car")]
    public class CarModel
    {
        /// <summary>
        /// The primary key of the car table
        /// </summary>
        public long id { get; set; }

        /// <summary>
        /// The primary key of the racer table
        /// </summary>
        public long Racerid { get; set; }

        /// <summary>
        /// The name of the car
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The car number
        /// </summary>
        public string Num { get; set; }
    }
}
