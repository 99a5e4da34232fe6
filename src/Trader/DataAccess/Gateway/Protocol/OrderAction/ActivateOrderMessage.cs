using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
	/// <summary>
	/// Specialized order action message to activate delayed order
	/// </summary>
	public sealed class ActivateOrderMessage : GatewayOrderActionMessage
	{
		private readonly ACTIVATEORDERType _activateOrderXML;
		private GatewayAccountId _accountIDXML;
		public readonly System.DateTime ActivationTime;
		public readonly GatewayId OrderId;

		#region Construction
		/// <summary>
		/// Construct order action message 
		/// </summary>
		/// <param name="orderId">gateway order id</param>
		/// <param name="orderGuid">client order GUID</param>
		/// <param name="accountID">account ID</param>
		/// <param name="activationTime">activation time, in UTC</param>
		public ActivateOrderMessage (GatewayId orderId, System.Guid orderGuid, int accountID, System.DateTime activationTime)
		{
			// Both checks run before any field is assigned, so a rejected call leaves no partly
			// built message.
			if (!orderId.IsValid)
			{
				throw new ArgumentException ("OrderId must be initialized.", "orderId");
			}
			
			// Zero is rejected along with negative values; the account must be strictly positive.
			if (accountID <= 0)
			{
				throw new ArgumentException ("accountID must be positive but is " + accountID, "accountID");
			}	
			this.ActivationTime = activationTime;
			this.OrderId = orderId;
			OrderGuid = orderGuid;
			AccountId = accountID;

			// The payload is built once here and reused by every CreateDoc call.
			_activateOrderXML = new ACTIVATEORDERType ();
			// The time is formatted as given, with no UTC conversion here, so callers must already
			// pass UTC.
			_activateOrderXML.when = ActivationTime.ToGatewayString();
			_activateOrderXML.actguid = ActionGuid.ToString ();
			_activateOrderXML.orderid = OrderId;
			setAccountID (accountID);
		}
		#endregion

		#region Overridden methods
		/// <summary>
		/// create XML document from object properties
		/// </summary>
		/// <returns></returns>
		protected override GatewayXmlRoot CreateDoc()
		{
			// The payload is assigned before calling the base so the base document is built around
			// it.
			OrderActionItem = (object) _activateOrderXML;
            return base.CreateDoc ();
		}

		#endregion

		#region private services
		private void setAccountID (int accountID)
		{
			_accountIDXML = new GatewayAccountId ();
			_accountIDXML.Value = accountID.ToString ();
			_activateOrderXML.ACCTID = _accountIDXML;
		}
		#endregion
	}
}
