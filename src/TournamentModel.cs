using Dapper.Contrib.Extensions;
using System;

namespace DP900Library
{
	/// <summary>
	/// A tournament
	/// </summary>
	[Table("Tournament")]
	public class TournamentModel
	{
		/// <summary>
		/// ID of the tournament
		/// </summary>
		[Key]
		public int ID { get; set; }

		/// <summary>
		/// The tournament name, The tournament name is really the car class name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The tournament type
		/// </summary>
		public string TreeType { get; set; }

		/// <summary>
		/// The time of the tournament
		/// </summary>
		public DateTime Time { get; set; }

		/// <summary>
		/// The class id of the tournament
		/// </summary>
		public string ClassId { get; set; }

		/// <summary>
		/// The type of tournament, Either CLASS or OVERALL
		/// </summary>
		public string TournamentType { get; set; }

		/// <summary>
		/// [Computed] keeps Dapper.Contrib from writing this to a column on insert or update. The
		/// same holds for the other computed members below.
		/// </summary>
		[Computed]
		public string FormattedTime
		{
			get
			{
				// Two-digit year, month and day, a dash, then 24-hour hours and minutes, always 11
				// characters.
				return Time.ToString("yyMMdd-HHmm");
			}
		}

		/// <summary>
		/// Dispalys the tournament ID and the tournament name
		/// </summary>
		[Computed]
		public string TimeName
		{
			get
			{
				// ID 7 with Name "Pro" gives "7-Pro"; a null Name gives "7-".
				return ID.ToString() + "-" + Name;
			}
		}

        /// <summary>
        /// Index time to use when indexing (does it list a predefined index time or is it a running time?)
        /// </summary>
        public string IndexTime { get; set; }

        /// <summary>
        /// Double/single elimitation mode
        /// </summary>
        public bool IsDoubleElimination { get; set; }

        /// <summary>
        /// Should we put the bye run at the end of the list or put it in the middle like a regular run?
        /// </summary>
        public bool PutByeRunAtEnd { get; set; }

        /// <summary>
        /// Mode of buyback
        /// Either "MergeNextRound" to allow merging the buy backs in with the main bracket in the next round or "BuyBackOnly" to only run buy backs the round after they are bought back
        /// </summary>
        public string BuyBackMode { get; set; }

        /// <summary>
        /// Pairing algorithm to use when generating the next round.
        /// Right now there are two pairing algorthms. One is the original (V1) algorithm, the other is the standard (Default, V2) algorithm.
        /// </summary>
        public string PairingAlgorithm { get; set; }

        /// <summary>
        /// Miscellanous status info that can be displayed when editing a tournament
        /// </summary>
        public string Status { get; set; }

        [Computed]
        public bool BuyBacksOnly
        {
            get
            {
				// Only MergeNextRound, in any letter case, merges; null, empty or any other value
				// counts as buy-backs only.
				return !string.Equals(BuyBackMode, DataAccess.BuyBackMode.MergeNextRound, StringComparison.OrdinalIgnoreCase);
			}
        }

        [Computed]
        public bool UseNewPairingAlgorithm
        {
            get
            {
                return true;
            }
        }

        [Computed]
        public string BuyBackDescription
        {
            get
            {
                // Double elimination takes precedence, so BuyBackMode is not read in that case.
                if (IsDoubleElimination)
                    return "Double elimination";

                if (BuyBacksOnly)
                    return "Only the buybacks from round 1 will go to round 2";
                else
                    return "Buy backs merge with everyone in next round.";
            }
        }

        [Computed]
        public string PairingAlgorithmVersion
        {
            get
            {
                return DataAccess.PairingAlgorithm.V2;
            }
        }

        [Computed]
        public string BracketSettingsSummary
        {
            get
            {
                // TreeType "Ladder", ClassId "SS", IndexTime "9.50", merging buy-backs and no bye
                // at end gives "Ladder | SS | Index 9.50 | Buybacks Merge | Pairing V2".
                string summary = TreeType + " | " + ClassId;

                // An IndexTime of only whitespace is left out, the same as null.
                if (!string.IsNullOrWhiteSpace(IndexTime))
                    summary += " | Index " + IndexTime;

                if (IsDoubleElimination)
                    summary += " | Double Elimination";
                else
                    summary += BuyBacksOnly ? " | Buybacks Only" : " | Buybacks Merge";

                if (PutByeRunAtEnd)
                    summary += " | BYE End";

                summary += " | Pairing " + PairingAlgorithmVersion;
                return summary;
            }
        }
    }
}
