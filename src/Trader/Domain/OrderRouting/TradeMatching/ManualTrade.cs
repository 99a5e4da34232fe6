/*
 * Models a manually entered fill as a today trade with synthetic ids taken from a static counter
 * and an empty third id. Every constructor looks up the account's last statement date through the
 * account manager. It throws if the fill's date is not later than that date. GetPrice clones a
 * trade with new long and short sizes while keeping its ids, price, dates and instrument.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching {
	internal sealed class ManualTrade : TradeImpl {
		/// <summary>
		/// Shared by all ManualTrade instances. Each id generation increments it before use.
		/// </summary>
		private static int _fakeIdCounter = 0;

		private static GatewayId generateUniqueTradeId(string prefix) {
			_fakeIdCounter++;
			return (GatewayId)(prefix + _fakeIdCounter);
		}

		/// <summary>
		/// C# evaluates arguments left to right, so the trade id takes one counter value and the
		/// transaction id the next. The first manual trade gets td_1 and tn_2.
		/// </summary>
		public ManualTrade(
			DateTime fillTime,
			string fullSymbol,
			int longValue,
			int shortValue,
			decimal tradePrice,
			int accountId,
			string currencySymbol,
			string displayPrice,
			DateTime statementDate,
			SpeculationType? speculationType,
			IOrderRoutingSettings orderRoutingSettings
		)
			: base(
				fillTime,
				fullSymbol,
				longValue,
				shortValue,
				tradePrice,
				accountId,
				generateUniqueTradeId("td_"),
				generateUniqueTradeId("tn_"),
				GatewayId.Empty,
				TradeType.Today,
				currencySymbol,
				displayPrice,
				statementDate,
				false,
				speculationType,
				orderRoutingSettings) {

			// Runs after the base constructor, so both counter values are already consumed even
			// when this check throws.
			checkStatementDateAndFillTime(accountId, fillTime);
		}

		/// <summary>
		/// Takes existing ids and a LocalTradeId instead of generating new ones. GetPrice uses this
		/// so the copy keeps the original's identity.
		/// </summary>
		private ManualTrade(
			DateTime fillTime,
			string fullSymbol,
			int longValue, int shortValue,
			decimal tradePrice,
			int accountId,
			GatewayId tradeId,
			GatewayId transactionId,
			string currencySymbol,
			string displayPrice,
			DateTime statementDate,
			SpeculationType? speculationType,
			IOrderRoutingSettings orderRoutingSettings,
			int localTradeId
		)
			: base(
				fillTime,
				fullSymbol,
				longValue,
				shortValue,
				tradePrice,
				accountId,
				tradeId,
				transactionId,
				GatewayId.Empty,
				TradeType.Today,
				currencySymbol,
				displayPrice,
				1,
				string.Empty,
				string.Empty,
				statementDate,
				false,
				speculationType,
				orderRoutingSettings,
				localTradeId) {

			checkStatementDateAndFillTime(accountId, fillTime);
		}

		/// <summary>
		/// InitialTradePrice is passed as the price. Instrument is not a constructor argument, so
		/// it is copied through the initializer.
		/// </summary>
		public override ITradeInternal GetPrice(int longValue, int shortValue) {
			return new ManualTrade(
				When,
				FullSymbol,
				longValue,
				shortValue,
				InitialTradePrice,
				AccountId,
				TradeId,
				TransactionId,
				CurrencySymbol,
				DisplayPrice,
				StatementDate,
				SpeculationType,
				OrderRoutingSettings,
				LocalTradeId) {
				Instrument = Instrument
			};
		}

		public static bool CheckManualFillDateIsValid(DateTime manualFillFillTime, DateTime lastAccountStatementDate) {
			// The fill's time of day is dropped before the comparison. A fill on the day after a
			// midnight statement date passes, while one on the statement day itself fails.
			return manualFillFillTime.Date > lastAccountStatementDate;
		}

		private static void checkStatementDateAndFillTime(int accountId, DateTime fillTime) {
			DateTime lastHistoricalStatementDate = ComponentHome<IAccountManager>.GetComponent().GetAccount(accountId).LastStatementDate;
			if (CheckManualFillDateIsValid(fillTime, lastHistoricalStatementDate) == false) {
				throw new ArgumentException("Fill time for trade must be later than account's last historical statement", "fillTime");
			}
		}
	}
}
