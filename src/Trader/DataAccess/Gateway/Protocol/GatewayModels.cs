/*
 * Holds immutable snapshots of order transactions reported by the gateway, plus a pairing of a
 * client-supplied Guid with its kind. GatewayTransaction is built either from a wire-level
 * GatewayTransactionState or from explicit values through an internal constructor. On the state
 * path, GatewayUtilities first checks the structure and then converts each optional field into the
 * trader's own types. Fields are readonly, and the two duration properties have private setters
 * used only by the constructor. Wire trades are converted one by one into GatewayTrade objects.
 */
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using System;
using System.Linq;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public class GatewayTransaction
    {
        public readonly GatewayId TransactionID;
        public readonly DateTime When;
        public readonly OrderTransactionType Type;
        public readonly GatewayId ReferenceTransactionID;
        public readonly int FillSize;
        public readonly ScaledPrice FillPrice;
        public readonly int PreviousFillSize;
        public readonly ScaledPrice PreviousFillPrice;
        public readonly ScaledPrice PreviousStopPrice;
        public readonly ScaledPrice NewStopPrice;
        public readonly ScaledPrice PreviousLimitPrice;
        public readonly ScaledPrice NewLimitPrice;
        public readonly ScaledPrice NewTrailOffset;
        public readonly ScaledPrice PreviousTrailOffset;
        public readonly int PreviousOrderSize;
        public readonly int NewOrderSize;
        public readonly string PreviousOrderType;
        public readonly string NewOrderType;
        public readonly string Message;
        public readonly int RejectCode;
        public readonly GatewayTrade[] Trades;
        public readonly string AlgorithmId;
        public readonly string AlgorithmDescription;
        /// <summary>
        /// Defaults to true; the state-based constructor overwrites it from ManualOrder, but the
        /// internal constructor never assigns it, so objects built that way always report true.
        /// </summary>
        public readonly bool IsManual = true;
        /// <summary>
        /// Left null by the internal constructor, which does not take a speculation type.
        /// </summary>
        public readonly Nullable<QUAREVIA.Trader.DataAccess.Gateway.SpeculationType> SpeculationType;

        /// <summary>
        /// Set only by the state-based constructor; stays null for objects built through the
        /// internal constructor.
        /// </summary>
        public Nullable<GatewayDurationType> OldOrderDuration { get; private set; }

        public Nullable<GatewayDurationType> NewOrderDuration { get; private set; }

        public GatewayTransaction(GatewayTransactionState transaction)
        {
            // Runs before any field is read, so the conversions below operate on a state object
            // that has already passed the check.
            GatewayUtilities.CheckTSStructure(transaction);
            this.TransactionID = (GatewayId)transaction.TransactionId;
            this.When = GatewayUtilities.ConvertDateTimeFromGWFormat(transaction.TimeStamp);
            this.Type = GatewayUtilities.GetTransactionTypeFromTS(transaction);
            this.ReferenceTransactionID = (GatewayId)transaction.ReferenceTransactionId;
            this.FillSize = GatewayUtilities.ConvertIntFromGWFormatOptional(transaction.FillSize);
            this.FillPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.FillPrice);
            this.PreviousFillSize = GatewayUtilities.ConvertIntFromGWFormatOptional(transaction.OldFillSize);
            this.PreviousFillPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.OldFillPrice);
            this.PreviousOrderSize = GatewayUtilities.ConvertIntFromGWFormatOptional(transaction.OldOrderSize);
            this.NewOrderSize = GatewayUtilities.ConvertIntFromGWFormatOptional(transaction.NewOrderSize);
            this.PreviousStopPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.OldStopPrice);
            this.NewStopPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.NewStopPrice);
            this.PreviousLimitPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.OldLimitPrice);
            this.NewLimitPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.NewLimitPrice);
            // Order types are kept as strings, not enums; when the Specified flag is false the
            // value is an empty string rather than null, so callers should test for empty.
            this.PreviousOrderType = transaction.OldOrderTypeSpecified ? GatewayUtilities.GetPreviousOrderTypeFromTS(transaction).ToString() : string.Empty;
            this.NewOrderType = transaction.NewOrderTypeSpecified ? GatewayUtilities.GetNewOrderTypeFromTS(transaction).ToString() : string.Empty;
            // A missing message becomes an empty string here, unlike the internal constructor,
            // which stores whatever it is given, null included.
            this.Message = transaction.Message ?? string.Empty;
            this.RejectCode = GatewayUtilities.ConvertIntFromGWFormatOptional(transaction.RejectCode);
            this.PreviousTrailOffset = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.OldTrailOffset);
            this.NewTrailOffset = GatewayUtilities.ConvertPriceFromGWFormatOptional(transaction.NewTrailOffset);
            this.OldOrderDuration = transaction.GetOldOrderDuration();
            this.NewOrderDuration = transaction.GetNewOrderDuration();
            // Trades is assigned only when the source list has entries; for a null or empty list
            // it stays null rather than becoming an empty array, so readers must null-check it.
            if (!QUAREVIA.Trader.Core.Utility.EnumerableUtility.IsNullOrEmpty<GatewayTransactionTrade>(transaction.Trades))
            {
                Trades = transaction.Trades.Select(trade => new GatewayTrade(trade)).ToArray();
            }
            this.AlgorithmId = transaction.AlgorithmId;
            this.AlgorithmDescription = transaction.AlgorithmDescription;
            // Overrides the true default with the wire flag.
            this.IsManual = transaction.ManualOrder.ToBoolean();
            this.SpeculationType = GatewayUtilities.ConvertSpeculationTypeFromGWFormat(transaction.SpeculationType);
        }

        /// <summary>
        /// Copies every argument as given, with no validation or conversion. RejectCode stays 0,
        /// IsManual stays true, and SpeculationType and both durations stay null, because this
        /// constructor has no parameters for them.
        /// </summary>
        internal GatewayTransaction(
            GatewayId transactionId,
            DateTime when,
            OrderTransactionType type,
            GatewayId referenceTransactionId,
            int fillSize,
            ScaledPrice fillPrice,
            int previousFillSize,
            ScaledPrice previousFillPrice,
            ScaledPrice previousStopPrice,
            ScaledPrice newStopPrice,
            ScaledPrice previousLimitPrice,
            ScaledPrice newLimitPrice,
            ScaledPrice previousTrailOffset,
            ScaledPrice newTrailOffset,
            int previousOrderSize,
            int newOrderSize,
            string previousOrderType,
            string newOrderType,
            string message,
            GatewayTrade[] trades,
            string algorithmId,
            string algorithmDescription)
        {
            this.TransactionID = transactionId;
            this.When = when;
            this.Type = type;
            this.ReferenceTransactionID = referenceTransactionId;
            this.FillSize = fillSize;
            this.FillPrice = fillPrice;
            this.PreviousFillSize = previousFillSize;
            this.PreviousFillPrice = previousFillPrice;
            this.PreviousStopPrice = previousStopPrice;
            this.NewStopPrice = newStopPrice;
            this.PreviousLimitPrice = previousLimitPrice;
            this.NewLimitPrice = newLimitPrice;
            this.PreviousTrailOffset = previousTrailOffset;
            this.NewTrailOffset = newTrailOffset;
            this.PreviousOrderSize = previousOrderSize;
            this.NewOrderSize = newOrderSize;
            this.PreviousOrderType = previousOrderType;
            this.NewOrderType = newOrderType;
            this.Message = message;
            // The array is stored by reference, so later changes to the caller's array are visible
            // through Trades.
            this.Trades = trades;
            this.AlgorithmId = algorithmId;
            this.AlgorithmDescription = algorithmDescription;
        }
    }

    /// <summary>
    /// Immutable pairing of a Guid received from the client with the GatewayGuidType that
    /// classifies it.
    /// </summary>
    public class GatewayGuid
    {
        public readonly Guid GuidFromClient;
        public readonly GatewayGuidType GuidType;

        public GatewayGuid(GatewayGuidType type, Guid guidFromClient)
        {
            this.GuidFromClient = guidFromClient;
            this.GuidType = type;
        }
    }
}
