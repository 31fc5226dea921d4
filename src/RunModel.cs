using Dapper.Contrib.Extensions;
using System;


namespace DP900Library
{
    /// <summary>
    /// A timed run
    /// </summary>
    [Table("Run")]
    public class RunModel
    {
        /// <summary>
        /// The primary key of the run table
        /// </summary>
        public long id { get; set; }

        /// <summary>
        /// The primary key of the racer table
        /// </summary>
        public long RacerId { get; set; }

        /// <summary>
        /// The primary key of the car table
        /// </summary>
        public long CarId { get; set; }

        /// <summary>
        /// The time of the run
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// The car class of the run
        /// </summary>
        public string Class { get; set; }

        /// <summary>
        /// The name of the racer when the run was saved
        /// </summary>
        public string RacerName { get; set; }

        /// <summary>
        /// The name of the car when the run was saved
        /// </summary>
        public string CarName { get; set; }

        /// <summary>
        /// The car number when the run was saved
        /// </summary>
        public string CarNum { get; set; }
    }
}
