using System;
using System.Globalization;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
	/// <summary>
	/// The summary of an account in one currency: balances, open trade equity, profit and loss.
	/// </summary>
	internal sealed class AccountSummaryImpl : IAccountSummary
	{
		public AccountSummaryImpl(IAccount account, string currencySymbol)
		{
			Account = account;
			CurrencySymbol = currencySymbol;
			Data = new AccountSummaryData(currencySymbol, null);
			// Key of the summary in the collections: the account id, a colon and the currency. For
			// example, account 42 in USD gives "42:USD".
			UniqueIdentifier = account.AccountId.ToString(CultureInfo.InvariantCulture) + ":" + currencySymbol;
		}

		public event Action<IAccountSummary> Changed;

		public IAccount Account { get; private set; }

		public string CurrencySymbol { get; private set; }

		public AccountSummaryData Data { get; private set; }

		public string UniqueIdentifier { get; private set; }

		/// <summary>
		/// Replaces the values and raises <see cref="Changed"/> when they differ.
		/// </summary>
		/// <returns>Whether the values changed.</returns>
		public bool Update(AccountSummaryData data)
		{
			// Equal data keeps the old object and raises nothing, so repeated values cause no
			// change events.
			if (Data.Equals(data))
			{
				return false;
			}
			Data = data;
			var handler = Changed;
			if (handler != null)
			{
				handler(this);
			}
			return true;
		}
	}
}
