/*
 * Stores manual fills: adds them as trades, removes them by local trade id, filters or lists them
 * per account, clears fills against a supplied account id list, and saves the collection.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    [ComponentName("ManualFillsAdapter")]
    public interface IManualFillsAdapter
    {
        void ClearFillsForNonexistentAccounts(IEnumerable<int> accountIds);
        void AddFill(ITrade manualTrade);
        void RemoveFill(Int32 localTradeId);
        void Filter(IAccount account);
        IEnumerable<ITrade> GetFillsForAccount(int accountId);

        void SaveFillsCollection();
    }
}
