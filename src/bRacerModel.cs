namespace DP900Library
{
	/// <summary>
	/// Per-racer counts for one bracket. CarsLeft is not computed in this class. It holds only what
	/// the caller assigns, so it goes stale if totalCars changes afterwards.
	/// </summary>
	public class bRacerModel

	{
		///<summary>
		/// used to query db for last race num in 
		/// function createNextRoundRacerModel(numRounds).
		///</summary>
		public long racerid { get; set; }

		///<summary>
		/// The number of cars a racer is allowed to run.
		///</summary>
		public int totalCars { get; set; }

		///<summary>
		/// Derived value = totalCars - numRounds. 
		/// calculated in function noLongerCarSlotsBasedOnRounds
		///</summary>
		public int CarsLeft { get; set; }

		/// <summary>
		/// The number of back to backs the racer is currently on.
		/// </summary> 
		public int currentBackToBack { get; set; }

		/// <summary>
		/// The most back to backs the racer ever had in a bracket.
		/// </summary>
		public int worstBacktoBack { get; set; }

		/// <summary>
		/// The total number of back to backs racer had in a bracket.
		/// </summary>
		public int TotalBacktoBack { get; set; }

		/// <summary>
		///used to query db for last race. For new pairing
		///function createNextRoundRacerModel(numRounds).
		/// The Racer's last pass number in the last round. 
		///</summary>
		public int lastRaceNum { get; set; }
	}
}
