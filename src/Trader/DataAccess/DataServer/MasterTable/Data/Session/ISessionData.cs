using System;

namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session
{
	public interface ISessionData
	{
		int Settlement { get; }

		int SessionHiPrice { get; }

		int SessionLowPrice { get; }

		int SessionOpenPrice { get; }
		 
		int SessionClosePrice { get; }

		uint Volume { get; }
	
		DateTime TradeDateUtc { get; } 
	 
		/// <summary>
		/// Nullable, unlike TradeDateUtc, so a missing settlement time is expressed as null.
		/// </summary>
		DateTime? SettlementTime { get; }
		 
		//if this structure is invalid, it means that this type of data hasn't IsValid in server side session structure at all.
		bool IsValid { get; }
	}

}
