using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    [ComponentName("MarginProvider")]
    public interface IMarginProvider
    {
		/// <summary>
		/// Returns margin info for specified account collection.
		/// </summary>
        IMarginInfo GetMarginInfoByAccountId(Int32 accountId);
		/// <summary>
		/// Return IMarginInfo collection
		/// </summary>
        IEnumerable<IMarginInfo> GetMarginInfoCollection();

        /// <summary>
        /// Carries only the account id. Fetch the new info with GetMarginInfoByAccountId.
        /// </summary>
        event Action<int> NewMarginInfoCreated;
    }

}
