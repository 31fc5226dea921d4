using Dapper.Contrib.Extensions;


namespace DP900Library
{
    /// <summary>
    /// A list of records for a bracket
    /// </summary>
    [Table("Bracket")]
    public class BracketModel
    {
        /// <summary>
        /// No [Key] attribute is needed because Dapper.Contrib takes the property named Id as the
        /// key by convention. Renaming it changes how Get, Update and Delete find the row, and
        /// Insert skips it as database-generated.
        /// </summary>
        public long Id { get; set; }
        
        /// <summary>
        /// The tournament id
        /// </summary>
        public int TournementId { get; set; }

        /// <summary>
        /// The round of the tournament
        /// </summary>
        public int Round { get; set; }

        /// <summary>
        /// The race number within the round
        /// </summary>
        public int RaceNum { get; set; }

        /// <summary>
        /// The lane number
        /// </summary>
        public int Lane { get; set; }

        /// <summary>
        /// The primary key of the racer table
        /// </summary>
        public long RacerId { get; set; }

        /// <summary>
        /// The primary key of the car table
        /// </summary>
        public long CarId { get; set; }

        /// <summary>
        /// The car number
        /// </summary>
        public string Num { get; set; }

        /// <summary>
        /// The name of the racer
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// This entry has been paired
        /// </summary>
        public bool IsPaired { get; set; }

        /// <summary>
        /// This entry has been raced
        /// </summary>
        public bool IsRaced { get; set; }

        /// <summary>
        /// The win value of the race
        /// </summary>
        public int Win { get; set; }

        /// <summary>
        /// This is a bye run
        /// </summary>
        public bool Bye { get; set; }

        /// <summary>
        /// This is a buy back car
        /// </summary>
        public bool IsBuyBack { get; set; }
        
        /// <summary>
        /// This round was withdrawn 
        /// </summary>
        public bool IsWithdrawn { get; set; }
        
        /// <summary>
        /// Reaction time
        /// </summary>
        public decimal RT { get; set; }

        /// <summary>
        /// Elapsed time
        /// </summary>
        public decimal ET
        {
            // Times are decimal, like RT, so values such as 0.01 are kept exactly rather than as
            // binary floating-point approximations.
            get; set;
        }
    }
}
