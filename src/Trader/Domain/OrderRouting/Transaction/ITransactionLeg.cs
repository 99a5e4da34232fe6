/*
 * Read-only view of one leg of a fill transaction: every property has only a getter, so
 * implementations decide how the values are filled.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    /// One trade (leg) of a fill transaction.
    /// </summary>
    public interface ITransactionLeg
    {
        string FullSymbol { get; }
        int LegNumber { get; }
        DateTime When { get; }
        string Currency { get; }
        string DisplayPrice { get; }
        decimal DecimalPrice { get; }
        GatewayId TradeId { get; }
        int Size { get; }
        OrderSide Side { get; }
        DateTime StatementDate { get; }
        /// <summary>
        /// Nullable, so a leg may have no speculation type.
        /// </summary>
        SpeculationType? SpeculationType { get; }
    }
}
