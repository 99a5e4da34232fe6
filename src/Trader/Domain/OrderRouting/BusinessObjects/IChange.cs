namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    /// <summary>
    /// Defines possible change types
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// Add.
        /// </summary>
        Add = 0,
        /// <summary>
        /// Modify.
        /// </summary>
        Modify = 1,
        /// <summary>
        /// Remove.
        /// </summary>
        Remove = 2,
        /// <summary>
        /// Collection.
        /// </summary>
        Collection = 3,
        /// <summary>
        /// DataComplete.
        /// </summary>
        DataComplete = 4
    }
}
