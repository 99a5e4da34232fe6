/*
 * A single fill keyed by a string identity. It carries account, symbol, gateway trade, transaction
 * and order ids, long and short quantities, time, currency, price and the nullable OTE, UPL and
 * MVO values with flags that say whether each applies. The internal extension binds an instrument,
 * adds a sort timestamp and an initial display price, can Update itself, and can return a trade
 * for given long and short values.
 */
using System;

using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    public interface ITrade : IIdentityProvider<String>
    {
        TradeType TradeType { get; }
        String FullSymbol { get; }
        Int32 AccountId { get; }
        Int32 LocalTradeId { get; }
		GatewayId TradeId { get; }
		GatewayId TransactionId { get; }
		GatewayId OrderId { get; }
        /// <summary>
        /// Long and short sides are separate Int32 values, while Quantity is Int64.
        /// </summary>
        Int32 LongValue { get; }
        Int32 ShortValue { get; }
        DateTime When { get; }
        String CurrencySymbol { get; }
        Decimal? AmountOfMoneySpend { get; }
        Int64 Quantity { get; }
        Int32 LegNumber { get; }
        String ExchangeContractName { get; }
        String TraderFullName { get; }
        String DisplayPrice { get; }
        /// <summary>
        /// TradePrice is nullable, while InitialTradePrice below is a plain decimal that stays
        /// usable in the APS case.
        /// </summary>
        Decimal? TradePrice { get; }
        /// <summary>
        /// Gets initial price that could be used instead of displayed price in APS case. 
        /// </summary>
        Decimal InitialTradePrice { get; }

        Decimal? OTE { get; }
        Decimal? UPL { get; }
        Decimal? MVO { get; }
        Boolean CanHaveOte { get; }
        Boolean CanHaveUpl { get; }
        Boolean CanHaveMvo { get; }
        Boolean IsOTECalculatedAsRequested { get; }

        DateTime StatementDate { get; }

        /// <summary>
        /// Gets a value indicating whether the trade is an asynchronous price stream trade.
        /// </summary>
        Boolean IsAPS { get; }

        SpeculationType? SpeculationType { get; }
    }

	/// <summary>
	/// Re-lists IIdentityProvider&lt;String&gt; already inherited through ITrade, which changes
	/// nothing since the interfaces are identical.
	/// </summary>
	interface ITradeInternal : ITrade, IIdentityProvider<String>
	{
        /// <summary>
        /// Takes long and short values and returns another internal trade for them.
        /// </summary>
        ITradeInternal GetPrice(Int32 longValue, Int32 shortValue);
	    String InitialDisplayPrice { get;}

        Instruments.Data.IInstrument Instrument { get; set; }
        DateTime WhenForSort { get; }

        void Update();
	}
}
