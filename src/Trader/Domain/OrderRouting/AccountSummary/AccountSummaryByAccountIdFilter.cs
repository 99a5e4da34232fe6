/*
 * Filter that keeps only the account summaries whose account has the identifier given at
 * construction; a negative identifier is rejected when the filter is built.
 */
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
    public sealed class AccountSummaryByAccountIdFilter	: FilterBase<IAccountSummary>
	{
		public AccountSummaryByAccountIdFilter(int accountId)
		{
			Core.Utility.QUAREVIAUtils.VerifyArgument(accountId >= 0, "Invalid account identifier.");
			_accountId = accountId;
		}

		public override bool Matches(IAccountSummary accountSummaryBiz)
		{
			return accountSummaryBiz.Account.AccountId == _accountId;
		}

		private readonly int _accountId;
	}
}
