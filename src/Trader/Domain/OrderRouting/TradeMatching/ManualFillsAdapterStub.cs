/*
 * Implements IManualFillsAdapter with members that do nothing. Every void method returns at once,
 * so no fill is stored, filtered or saved.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching 
{
	/// <summary>
	/// Lets to implement interface only adding uncommented methods.
	/// </summary>
	internal sealed class ManualFillsAdapterStub : IManualFillsAdapter
	{
		#region Public members

		#region IManualFillsAdapter members

		public void ClearFillsForNonexistentAccounts(IEnumerable<int> accountIds) {
		}

		public void AddFill(ITrade manualTrade) {
		}

		public void RemoveFill(int localTradeID) {
		}

		public void Filter(IAccount account) {
		}

		public IEnumerable<ITrade> GetFillsForAccount(int accountId) {
			// yield break makes this an iterator that returns an empty, non-null sequence.
			yield break;
		}

		public void SaveFillsCollection() {
		}
		#endregion
		#endregion
	}
}
