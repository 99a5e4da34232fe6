using System;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
	/// <summary>
	/// Order Which enumeration
	/// </summary>
	public enum AllOrderFilterWhich
	{
		/// <summary>
		/// all orders
		/// </summary>
		All,	

		/// <summary>
		/// GTC or day orders only
		/// </summary>
		GoodTillCancelled,	
	}

	/// <summary>
	/// Order Side enumeration
	/// </summary>
	public enum AllOrderFilterSide
	{
		/// <summary>
		/// no side specified
		/// </summary>
		NotSpecified,	

		/// <summary>
		/// buy side
		/// </summary>
		Buy,		

		/// <summary>
		/// sell side
		/// </summary>
		Sell,		

		/// <summary>
		/// all sides
		/// </summary>
		All,		
	}

	/// <summary>
	/// Filter for getting all orders
	/// </summary>
	public class AllOrdersFilter
	{
		/// <summary>
		/// The account ID
		/// </summary>
		public readonly int AccountID;

		/// <summary>
		/// True to get parked
		/// </summary>
		public readonly bool Parked;

		/// <summary>
		/// The Which
		/// </summary>
		public readonly AllOrderFilterWhich Which = AllOrderFilterWhich.All;

		/// <summary>
		/// The side
		/// </summary>
		public readonly AllOrderFilterSide Side = AllOrderFilterSide.All;

		/// <summary>
		/// The symbol
		/// </summary>
		public readonly string Symbol;

		/// <summary>
		/// True to filter and return current day only
		/// </summary>
		public readonly bool CurrentDayOnly;

		/// <summary>
		/// Construct all orders filter
		/// </summary>
		/// <param name="accountID">account ID</param>
		/// <param name="parked">true to get parked</param>
		public AllOrdersFilter (int accountID, bool parked) : 
			this (accountID, parked, AllOrderFilterSide.All, null, AllOrderFilterWhich.All)
		{ }

		/// <summary>
		/// Construct all orders filter
		/// </summary>
		/// <param name="accountID">account ID</param>
		/// <param name="parked">true to get parked</param>
		/// <param name="side">The side</param>
		/// <param name="symbol">The symbol</param>
		public AllOrdersFilter (int accountID, bool parked, AllOrderFilterSide side, string symbol) : 
			this (accountID, parked, side, symbol, AllOrderFilterWhich.All)
		{ }

		/// <summary>
		/// Construct all orders filter
		/// </summary>
		/// <param name="accountID">account ID</param>
		/// <param name="parked">true to get parked</param>
		/// <param name="side">The side</param>
		/// <param name="symbol">The symbol</param>
		/// <param name="which">The which</param>
		public AllOrdersFilter (int accountID, bool parked, AllOrderFilterSide side, string symbol, AllOrderFilterWhich which) : 
			this (accountID, parked, side, symbol, which, false)
		{ }

		/// <summary>
		/// Construct all orders filter 
		/// </summary>
		/// <param name="accountID">account ID</param>
		/// <param name="parked">true to get parked</param>
		/// <param name="side">The side</param>
		/// <param name="symbol">The symbol</param>
		/// <param name="which">The which</param>
		/// <param name="currentDayOnly">true to filter and return current day only</param>
		public AllOrdersFilter (int accountID, bool parked, AllOrderFilterSide side, string symbol, 
			AllOrderFilterWhich which, bool currentDayOnly)
		{
			// Zero and negative account ids are rejected; every other argument is taken as given.
			if (accountID <= 0)
				throw new ArgumentException ("AllOrdersFilter", "AccountId must be a positive value, is " + accountID);

			AccountID = accountID;
			Parked = parked;
			// Every constructor chains to this one, so these assignments always replace the field
			// initializers of Side and Which.
			Side = side;
			// The symbol may be null; the two-argument constructor passes null.
			Symbol = symbol;
			Which = which;
			// The shorter constructors always pass false here.
			CurrentDayOnly = currentDayOnly;
		}
	}
}
