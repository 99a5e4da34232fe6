using System;
using System.Globalization;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
	/// <summary>
	/// Holds information for 'UseWorkingCompoundOrder' message of
	/// OrderAction scheme, communication protocol 
	/// (derived from <<![CDATA[<UseWorkingCompoundOrder>]]>>).
	/// </summary>
	/// <remarks>this information is needed for constructing proper 
	/// <![CDATA[<UseWorkingCompoundOrder>]]> messages.</remarks>
	public sealed class UseWorkingCompoundOrder : IOrderMessage
	{
		#region Construction
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="accountID">account id</param>
		/// <param name="compoundOrdeIdFromGW">pass (id of worker) null or (pair of ordsids of 1st worker, 2nd worker)</param>
		/// <param name="compoundGuidFromClient">guid of compound order from client</param>
		public UseWorkingCompoundOrder
			(int accountID, GatewayId compoundOrdeIdFromGW, Guid compoundGuidFromClient)
		{
			// Values are stored as given and only formatted during conversion. The two-argument
			// constructor passes GatewayId.Empty for the gateway id.
			_accountID = accountID;
			_compoundOrdeIdFromGW = compoundOrdeIdFromGW;
			_compoundGuidFromClient = compoundGuidFromClient;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="accountID">account id</param>
		/// <param name="compoundGuidFromClient">guid of compound order from client</param>
		public UseWorkingCompoundOrder
			(int accountID, Guid compoundGuidFromClient)
			: this(accountID, GatewayId.Empty, compoundGuidFromClient)
		{}
		#endregion

		#region Properties
		/// <summary>
		/// Gets accountid
		/// </summary>
		public int AccountID
		{
			get { return _accountID; }
		}

		/// <summary>
		/// Gets compoundOrderID from GW
		/// </summary>
		public GatewayId CompoundOrdeIdFromGW
		{
			get { return _compoundOrdeIdFromGW; }
		}

		/// <summary>
		/// Gets compoundOrderID from client
		/// </summary>
		public Guid CompoundGuidFromClient
		{
			get { return _compoundGuidFromClient; }
		}
		#endregion

		#region Conversions from/to <<![CDATA[<UseWorkingCompoundOrder>]]>>
		/// <summary>
		/// Conversion to <![CDATA[<UseWorkingCompoundOrder>]]> message.
		/// </summary>
		/// <param name="convertedClass"> UseWorkingCompoundOrder instance to convert.</param>
		/// <returns>corresponding UWCOType instance.</returns>
		public static implicit operator UWCOType (UseWorkingCompoundOrder convertedClass)
		{
			UWCOType result = new UWCOType();
			result.ACCTID = new GatewayAccountId();
			// Invariant culture keeps the account digits and any sign free of local formatting.
			result.ACCTID.Value=convertedClass.AccountID.ToString(CultureInfo.InvariantCulture);
			// This is GatewayId.Empty when built by the two-argument constructor.
			result.corderid = convertedClass.CompoundOrdeIdFromGW;
			// This uses the default Guid format: 32 hex digits grouped 8-4-4-4-12 with hyphens.
			result.pcoguid = convertedClass.CompoundGuidFromClient.ToString();
			return result;
		}
		#endregion

		#region IOrderMessage Members

		/// <summary>
		/// Casts to <![CDATA[<UseWorkingCompoundOrder>]]> message 
		/// </summary>
		object IOrderMessage.XMLItem 
		{
			// This goes through the implicit conversion, so each read builds a new UWCOType.
			get { return (UWCOType)this; }
		}
		#endregion

		#region private fields
		private readonly int _accountID;
		private readonly GatewayId _compoundOrdeIdFromGW;
		private readonly Guid _compoundGuidFromClient;
		#endregion
	}
}
