namespace QUAREVIA.Trader.Domain.OrderRouting.Utility
{
    /// <summary>
    /// The kinds of quantity that <see cref="DisplayUtilities"/> formats, each with its own width limit.
    /// </summary>
    public enum QuantityFormatKind
    {
        /// <summary>
        /// The members are numbered 0 to 3 in this order; inserting one in between renumbers the
        /// later ones.
        /// </summary>
        OrderSize,
        DOMQuantity,
        Volume,
        Units,
    }
}
