/*
 * One event in an order's history, keyed by TransactionKey and linked to its order, account and
 * symbol. It records fill price and size with their previous values, before-and-after pairs for
 * order type, size, limit, stop, trail offset and duration, and reject code and messages. It can
 * also reference another transaction and lists its transaction legs. Flags mark historical, manual
 * and fully localized transactions.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    public interface ITransaction : IIdentityProvider<TransactionKey>
    {
        IOrder Order { get; }
        DateTime TimeOfTransaction { get; }
        GatewayId TransactionId { get; }
        Guid OrderGuid { get; }
        Int32 AccountId { get; }
        String Symbol { get; }
        OrderTransactionType Type { get; }
        Boolean IsHistorical { get; }

        IEnumerable<ITransactionLeg> TransactionLegs { get; }

        /// <summary>
        /// Read it together with HasReferencedTransaction, which tells whether this id points at a
        /// real earlier transaction.
        /// </summary>
        GatewayId ReferenceTransactionId { get; }

        DateTime TimeOfCreation { get; }

        ScaledPrice FillPrice { get; }

        ScaledPrice PreviousFillPrice { get; }

        Int32 FillSize { get; }

        Int32 PreviousFillSize { get; }

        Int32 RejectCode { get; }

        String Message { get; }

        /// <summary>
        /// Kept beside Message so a localized text can be shown while the raw gateway text stays
        /// available; IsFullyLocalized tells whether translation was complete.
        /// </summary>
        String LocalizedMessage { get; }

        Boolean IsFullyLocalized { get; }

        /// <summary>
        /// These two flags tell whether PreviousOrderType and NewOrderType hold meaningful values,
        /// since OrderType itself has no empty state.
        /// </summary>
        Boolean HasPreviousOrderType { get; }

        Boolean HasNewOrderType { get; }

        OrderType PreviousOrderType { get; }

        OrderType NewOrderType { get; }

        Int32 PreviousOrderSize { get; }

        Int32 NewOrderSize { get; }

        DataAccess.DataServer.Price.ScaledPrice PreviousLimitPrice { get; }

        DataAccess.DataServer.Price.ScaledPrice NewLimitPrice { get; }

        DataAccess.DataServer.Price.ScaledPrice PreviousStopPrice { get; }

        DataAccess.DataServer.Price.ScaledPrice NewStopPrice { get; }

        DataAccess.DataServer.Price.ScaledPrice PreviouseTrailOffset { get; }

        DataAccess.DataServer.Price.ScaledPrice NewTrailOffset { get; }

        /// <summary>
        /// Durations are nullable, so a transaction that does not change duration can leave them
        /// null.
        /// </summary>
        GatewayDurationType? OldOrderDuration { get; }

        GatewayDurationType? NewOrderDuration { get; }

        Boolean HasReferencedTransaction { get; }
        Boolean IsManual { get; }

        SpeculationType? SpeculationType { get; }
    }
}
