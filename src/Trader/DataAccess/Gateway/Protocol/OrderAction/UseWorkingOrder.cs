using System;
using System.Globalization;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
	/// <summary>
	/// Holds information for UseWorkingOrder message of OrderAction scheme, 
	/// communication protocol (derived from <![CDATA[<UseWorkingOrder>]]>).
	/// </summary>
	public sealed class UseWorkingOrder : IOrderMessage
	{
		#region Construction
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="accountID">account id</param>
		/// <param name="ordeIdFromGW">pass (id of worker) null or (pair of ordsids of 1st worker, 2nd worker)</param>
		/// <param name="guidFromClient">guid of compound order from client</param>
		public UseWorkingOrder(int accountID, GatewayId ordeIdFromGW, Guid guidFromClient)
		{
			// Values are stored as given and only formatted during conversion. The two-argument
			// constructor passes GatewayId.Empty for the gateway id.
			_accountID = accountID;
			_orderIdFromGW = ordeIdFromGW;
			_guidFromClient = guidFromClient;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="accountID">account id</param>
		/// <param name="guidFromClient">guid of compound order from client</param>
		public UseWorkingOrder(int accountID, Guid guidFromClient)
			: this(accountID, GatewayId.Empty, guidFromClient)
		{ }
		#endregion

		#region Properties
		/// <summary> Gets account id </summary>
		public int AccountID
		{
			get { return _accountID; }
		}

		/// <summary> Gets order id from GW </summary>
		public GatewayId OrderIdFromGW
		{
			get { return _orderIdFromGW; }
		}

		/// <summary>
		/// Gets guid from client
		/// </summary>
		public Guid GuidFromClient
		{
			get { return _guidFromClient; }
		}
		#endregion

		#region Conversions from/to <![CDATA[<UseWorkingOrder>]]>
		/// <summary>
		/// Conversion to <![CDATA[<UseWorkingOrder>]]> message.
		/// </summary>
		/// <param name="convertedClass">UseWorkingOrder instance to convert.</param>
		/// <returns>corresponding UWOType instance.</returns>
		public static implicit operator UWOType (UseWorkingOrder convertedClass)
		{
			UWOType result = new UWOType ();
			result.ACCTID = new GatewayAccountId ();
			// Invariant culture keeps the account digits and any sign free of local formatting.
			result.ACCTID.Value = convertedClass.AccountID.ToString (CultureInfo.InvariantCulture);
			// This reads the field directly and gives the same value as OrderIdFromGW.
			result.orderid = convertedClass._orderIdFromGW;
			// This uses the default Guid format: 32 hex digits grouped 8-4-4-4-12 with hyphens.
			result.poguid = convertedClass.GuidFromClient.ToString ();
			return result;
		}
		#endregion

		#region IOrderMessage Members
		/// <summary>
		/// Casts to <![CDATA[<UseWorkingOrder>]]> message.
		/// </summary>
		object IOrderMessage.XMLItem 
		{
			// This goes through the implicit conversion, so each read builds a new UWOType.
			get { return (UWOType) this; }
		}
		#endregion

		#region fields
		private readonly int _accountID;
		private readonly GatewayId _orderIdFromGW;
		private readonly Guid _guidFromClient;
		#endregion
	}
}
