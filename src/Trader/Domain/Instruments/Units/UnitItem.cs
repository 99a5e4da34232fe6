namespace QUAREVIA.Trader.Domain.Instruments.Units
{
    /// <summary>
    /// <b>Data Structure of unit value item.</b>
    /// </summary>
    public sealed class UnitItem
    {
        /// <summary>
        /// Commodity stemm name excluding commodity prefix (e.g., `T-BOND`).
        /// </summary>
        public string Commodity { get; private set; }

        /// <summary>
        /// Lots In Unit value corresponding to the given commodity, if available.
        /// </summary>
        public int? LotsInUnit { get; private set; }
        
        /// <summary>
        /// Commodity stemm name including commodity prefix (e.g., `CUR:T-BOND`).
        /// </summary>
        public string CommodityWithPrefix { get; private set; }

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitItem"/> class.
        /// </summary>
        /// <param name="lotsInUnit">The lots in unit.</param>
        /// <param name="commodity">The commodity.</param>
        /// <param name="commodityWithPrefix">The commodity with prefix.</param>
        public UnitItem(int? lotsInUnit, string commodity, string commodityWithPrefix)
        {
            // Values are fixed here, and the private setters keep them unchanged afterwards. A
            // null lotsInUnit means no value is available for the commodity. None of the arguments
            // are validated.
            LotsInUnit = lotsInUnit;
            Commodity = commodity;
            CommodityWithPrefix = commodityWithPrefix;
        }

        #endregion
    }
}
