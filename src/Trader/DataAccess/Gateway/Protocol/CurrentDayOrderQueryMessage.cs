/*
 * Query for today's orders, either for listed accounts or for all accounts, filtered by a simple
 * order state that defaults to All. The two Set methods exclude each other, and the single-account
 * one may be called only once. CreateDoc then fills the query body from whichever mode was chosen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public sealed class CurrentDayOrderQueryMessage : C2SQueryMessage
    {
        public List<int> AccountIds { get; private set; }

        public bool IsAllAccountsRequested { get; private set; }

        public GatewayOrderStatusSimpleFilter State = GatewayOrderStatusSimpleFilter.All;

        public CurrentDayOrderQueryMessage()
        {
            AccountIds = new List<int>();
        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so it may hold several accounts and
        /// later changes to it reach the query.
        /// </summary>
        public CurrentDayOrderQueryMessage(List<int> accounts, GatewayOrderStatusSimpleFilter state)
        {
            AccountIds = accounts;
            State = state;
        }

        public void SetAccountIdFilter(int accountId)
        {
            if (AccountIds.Count > 0)
            {
                throw new ArgumentException("Only one account could be specified.");
            }

            if (IsAllAccountsRequested)
            {
                throw new ArgumentException("AllAccounts filtering already set.");
            }

            AccountIds.Add(accountId);
        }

        public void SetAllAccountsFilter()
        {
            if (AccountIds.Count > 0)
            {
                throw new ArgumentException("Single account filter already applied to CurrentDayOrderQueryMessage. Cant apply AllAccounts");
            }

            IsAllAccountsRequested = true;
        }

        protected override GatewayXmlRoot CreateDoc()
        {
            // Without all-accounts mode at least one id is required; e.g. ids 12 and 40 become the
            // invariant strings "12" and "40".
            if (!IsAllAccountsRequested)
            {
                if (AccountIds.Count == 0) throw new ArgumentException("At least one account Id must be specified in OrderQueryMessage!");

                var accounts = new GatewayAccountId[AccountIds.Count];
                for (int i = 0; i < accounts.Length; i++)
                {
                    accounts[i] = new GatewayAccountId { Value = AccountIds[i].ToString(CultureInfo.InvariantCulture) };
                }

                _rawMessage = new GatewayQueryCurrentDayOrder { Filter = State, AccountIds = accounts };
            }
            else
            {
                // All-accounts mode leaves AccountIds unset and sends only the state filter.
                _rawMessage = new GatewayQueryCurrentDayOrder { Filter = State };
            }
            return base.CreateDoc();
        }
    }
}
