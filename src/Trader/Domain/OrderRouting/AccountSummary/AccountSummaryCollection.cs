/*
 * Active collection of account summaries keyed by string, built from a filter and a sort only,
 * with null as the base's third argument.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
	internal sealed class AccountSummaryCollection	: ActiveCollectionBase<IAccountSummary, string>
	{
		internal AccountSummaryCollection(IFilter<IAccountSummary> filter, ISort<IAccountSummary> sort)
			: base (filter, sort, null)
		{
		}

		public override void RetrieveDataFromGateway()
		{
			// Calling this always throws, so this collection must never be asked to load from the
			// gateway.
			throw new NotImplementedException("The method does not apply to AccountSummaryCollection.");
		}
	}
}
