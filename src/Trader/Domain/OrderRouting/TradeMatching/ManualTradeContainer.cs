using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching {
	/// <summary>
	/// Container class for storing manual fills to a file.
	/// Mark with Serializable attribute for binary serialization
	/// </summary>
	[Serializable]
	public sealed class ManualTradeContainer 
	{
		//These fields are used to serialize manual trade into xml
#pragma warning disable 169
#pragma warning disable 649
		public int AccountID;

		public DateTime FillTime;

		public int LongValue;

		public int ShortValue;

		public string FullSymbol;

		public decimal TradePrice;

		public string DisplayPrice;

		public string Currency;

		public DateTime StatementDate;

		public SpeculationType? SpeculationType;
#pragma warning restore 169
#pragma warning restore 649

		/// <summary>
		/// The trade is not serialized. After a load it is rebuilt on the first GetManualTrade
		/// call.
		/// </summary>
		[NonSerialized]
		private ITrade _trade;

		///<summary>
		/// This constructor is necessary for instantiating the class for serialization
		///</summary>
		public ManualTradeContainer() {}

		///<summary>
		/// Creates a container for manual <paramref name = "trade"/>
		///</summary>
		public ManualTradeContainer(ITrade trade) {
			if (trade == null) {
				throw new ArgumentNullException("trade");
			}

			_trade = trade;
			AccountID = trade.AccountId;
			Currency = trade.CurrencySymbol;
			DisplayPrice = trade.DisplayPrice;
			FillTime = trade.When;
			FullSymbol = trade.FullSymbol;
			LongValue = trade.LongValue;
			ShortValue = trade.ShortValue;
			TradePrice = trade.InitialTradePrice;
			StatementDate = trade.StatementDate;
			SpeculationType = trade.SpeculationType;
		}

		/// <summary>
		/// Checks that all required fields are valid to construct a manual trade.
		/// </summary>
		/// <returns></returns>
		public bool IsValid() {
			// Both int.MinValue and 0 count as no account. A fill also needs a nonzero long or
			// short quantity and a non-null price.
			return AccountID != int.MinValue
			       && AccountID != 0
			       && !string.IsNullOrEmpty(Currency)
			       && !string.IsNullOrEmpty(DisplayPrice)
			       && FillTime != DateTime.MinValue
			       && !string.IsNullOrEmpty(FullSymbol)
			       && (LongValue > 0 || ShortValue > 0)
			       && !DecimalUtilities.IsNull(TradePrice);
		}

		/// <summary>
		/// Checks that all required fields are valid to construct a manual trade.
		/// </summary>
		/// <param name = "accountIDs"></param>
		/// <returns></returns>
		public bool IsValid(IList<int> accountIDs) {
			return IsValid() && accountIDs.Contains(AccountID);
		}

		///<summary>
		/// Returns the manual trade represented by this container.
		///</summary>
		public ITrade GetManualTrade(IOrderRoutingSettings orderRoutingSettings) {
			// Once built or given, the same instance is always returned, so its LocalTradeId stays
			// stable.
			ITrade trade = _trade;
			if (trade != null) {
				return trade;
			}
			// A container saved without a statement date uses its fill time as the statement date.
			trade = new ManualTrade(
				FillTime,
				FullSymbol,
				LongValue,
				ShortValue,
				TradePrice,
				AccountID,
				Currency,
				DisplayPrice,
				(StatementDate != DateTime.MinValue) ? StatementDate : FillTime,
				SpeculationType,
				orderRoutingSettings);
			_trade = trade;
			return trade;
		}
	}
}
