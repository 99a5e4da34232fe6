using System;
using System.Linq;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.AccountSummary;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// After a logon to the stand-in servers the account manager lists the trader's accounts with their authorization,
    /// the trading-interface enablements of their FCMs and each account's summary per currency (from the stand-in gateway's
    /// gateway.txt); the currency rates convert between two currencies of the file.
    /// </summary>
    public sealed class AccountsTests : IDisposable
    {
        private readonly StandInLogon _logon = new StandInLogon();

        public void Dispose()
        {
            _logon.Dispose();
        }

        [Fact]
        public void LogonListsTheAccountsWithAuthorizationEnablementsAndSummaryPerCurrency()
        {
            IAccountManager manager = logon("trader1", "secret1");

            IAccount[] accounts = manager.GetAccountList().ToArray();
            Assert.Equal(new[] { 500101, 500102 }, accounts.Select(a => a.AccountId));
            Assert.All(accounts, a => Assert.True(a.IsAuthorized));
            Assert.Equal(new[] { 500101, 500102 }, manager.GetAuthorizedAccounts().OrderBy(id => id));
            // Enablements come as key/value pairs; the entry keyed 11 must have every interface
            // on, the same key the currency rates are asked with below.
            Assert.Equal(TradingInterfaceEnablements.All, manager.GetTradingInterfaceEnablements().Single(e => e.Key == 11).Value);

            // Sorting by currency symbol makes the arrays below line up as EUR then USD, whatever
            // order the collection keeps.
            IAccountSummary[] summaries = accounts[0].GetAccountSummaryBizCollection().OrderBy(s => s.CurrencySymbol).ToArray();
            Assert.Equal(new[] { "EUR", "USD" }, summaries.Select(s => s.CurrencySymbol));
            Assert.Equal(new decimal?[] { 20000m, 100000m }, summaries.Select(s => s.Data.Balance));
            Assert.Equal(new decimal?[] { 15000m, 80000m }, summaries.Select(s => s.Data.CashExcess));
            // USD, at rate 1, is the base; EUR stands at 1.1 against it.
            Assert.Equal(new decimal?[] { 1.1m, 1m }, summaries.Select(s => s.Data.CurrencyRate));

            Assert.Equal(1.1m, manager.CurrencyRates.GetCurrencyRate(11, "EUR", "USD"));
            // A cross rate between two non-base currencies goes through the base: GBP at 1.25 and
            // EUR at 1.1 give 1.25 / 1.1, about 1.136.
            Assert.Equal(1.25m / 1.1m, manager.CurrencyRates.GetCurrencyRate(11, "GBP", "EUR"));
        }

        [Fact]
        public void TheSummaryTotalsAddEachCurrencyAtItsRateToTheBaseCurrency()
        {
            IAccount account = logon("trader1", "secret1").GetAccount(500101);

            // GetTotals folds the summary of each currency into one summary in the base currency.
            AccountSummaryData totals = account.GetAccountSummaryBizCollection().GetTotals();

            Assert.Equal("USD", totals.CurrencySymbol);
            // 100000 USD plus 20000 EUR at 1.1 gives 122000; cash excess likewise gives 80000 +
            // 16500 = 96500.
            Assert.Equal(100000m + 20000m * 1.1m, totals.Balance);
            Assert.Equal(80000m + 15000m * 1.1m, totals.CashExcess);
        }

        [Fact]
        public void AnInterfaceTheGatewayDisallowsForTheFcmIsNotEnabledForItsAccounts()
        {
            IAccountManager manager = logon("trader2", "secret2");

            IAccount account = manager.GetAccount(500201);
            // DynamicDOMTrader is withheld for this account's enablement entry, so the account
            // refuses it, while OrderView stays on.
            Assert.False(account.CheckEnabledForTradingInterface(TradingInterfaceEnablements.DynamicDOMTrader));
            Assert.True(account.CheckEnabledForTradingInterface(TradingInterfaceEnablements.OrderView));
            Assert.Equal(TradingInterfaceEnablements.All & ~TradingInterfaceEnablements.DynamicDOMTrader, manager.GetTradingInterfaceEnablements().Single(e => e.Key == 12).Value);
        }

        [Fact]
        public void SortedAccountsFollowTheSortAndItsReversal()
        {
            IAccountManager manager = logon("trader1", "secret1");
            var byName = new AccountByAccountDisplayNameSort();

            IActiveCollection<IAccount> ascending = manager.GetSortedAccounts(byName);
            // GetBySortOrder(false) gives the same sort reversed; its result is cast back to
            // ISort<IAccount> for GetSortedAccounts.
            IActiveCollection<IAccount> descending = manager.GetSortedAccounts((ISort<IAccount>)byName.GetBySortOrder(false));

            Assert.Equal(new[] { 500101, 500102 }, Enumerable.Range(0, ascending.Count).Select(i => ascending[i].AccountId));
            Assert.Equal(new[] { 500102, 500101 }, Enumerable.Range(0, descending.Count).Select(i => descending[i].AccountId));
        }

        [Fact]
        public void TheAccountCollectionsLeaveOutAccountsWhoseSummariesAreIncomplete()
        {
            // Requests named getpreviousbalances are held back by the gateway, so the account
            // summaries never complete.
            _logon.Servers.Gateway.LeaveUnanswered("getpreviousbalances");
            Assert.Null(_logon.Logon("trader1", "secret1").Exception);
            IAccountManager manager = ComponentHome<IAccountManager>.GetComponent();
            // Waits until the held request has arrived and both accounts are authorized, so the
            // empty collections below come from the missing summaries and not from a logon still
            // under way.
            Assert.True(SpinWait.SpinUntil(() => _logon.Servers.Gateway.UnansweredCount > 0 && manager.GetAccountList().Count(a => a.IsAuthorized) == 2, StandInLogon.Wait));

            // GetAccountList still holds both accounts, yet the sorted collection and GetAccounts
            // leave them out.
            Assert.Equal(0, manager.GetSortedAccounts(new AccountByAccountDisplayNameSort()).Count);
            Assert.Empty(manager.GetAccounts());
        }

        private IAccountManager logon(string user, string password)
        {
            Assert.Null(_logon.Logon(user, password).Exception);
            IAccountManager manager = ComponentHome<IAccountManager>.GetComponent();
            // Polls until every account is initialized and the currency rates are complete, or
            // fails after StandInLogon.Wait; the tests read summaries and rates only after this.
            Assert.True(SpinWait.SpinUntil(() => manager.GetAccountList().All(a => a.IsInitialized) && manager.CurrencyRates.DataCompleted, StandInLogon.Wait));
            return manager;
        }
    }
}
