namespace DP900Library
{
    /// <summary>
    /// The total amount each person owes
    /// </summary>
    public class moneyModel
    {
        /// <summary>
        /// Id of the racer
        /// </summary>
        public long racerId { get; set; }

        /// <summary>
        /// The number of rounds
        /// </summary>
        public int numberOfCars { get; set; }

        /// <summary>
        /// The number of buy backs
        /// </summary>
        public int numberOfBuyBacks { get; set; }

        /// <summary>
        /// The total cost
        /// </summary>
        public decimal cost { get; set; }

        /// <summary>
        /// The cost of the buy backs
        /// </summary>
        public decimal BuyBackCost { get; set; }

        /// <summary>
        /// The cost of the cars
        /// </summary>
        public decimal CarCost { get; set; }

    }
}
