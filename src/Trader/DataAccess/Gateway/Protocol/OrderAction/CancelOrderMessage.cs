using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
	#region Order action messages	
	/// <summary>
	/// Specialized order action message to cancel already accepted order
	/// </summary>
	public sealed class CancelOrderMessage : GatewayOrderActionMessage
	{
		#region Construction

		/// <summary>
		/// construct cancel order action message 
		/// </summary>
		/// <param name="orderId">gateway order id</param>
		/// <param name="orderGuid">client order GUID</param>
		/// <param name="accountID">account to which the order belongs</param>
		/// <param name="cancelTime">time of cancel</param>
		/// <param name="metrics">order metrics used for the cancelation name</param>
		public CancelOrderMessage (GatewayId orderId, System.Guid orderGuid, int accountID, DateTime cancelTime, OrderMetrics metrics)
		{
			QUAREVIAUtils.VerifyArgument (orderId.IsValid, "OrderId must be initialize.");
			// Only negative ids are rejected; zero passes this check.
			QUAREVIAUtils.VerifyArgument (accountID >= 0, "accountID must be a positive value, is " + accountID);
			// Metrics is required even when it is empty and adds no user name.
			QUAREVIAUtils.VerifyArgumentNotNull (metrics, "metrics");
			OrderId = orderId;
			OrderGuid = orderGuid;
			CancelTime = cancelTime;
			AccountId = accountID;

			_cancelXML = new GatewayCancelOrder ();
			// The wire carries the formatted string, not the DateTime itself.
			_cancelXML.TimeStamp = CancelTime.ToGatewayString();
			_cancelXML.OrderId = OrderId;
			_cancelXML.CancelGuid = ActionGuid.ToString ();
			// Empty metrics leave UserName unset. With the providers shown, building a name
			// consumes one number from the shared order counter.
			if (!metrics.IsEmpty)
				_cancelXML.UserName = ComponentHome<IUENameProvider>.GetComponent ().GetCancelationOrderName (metrics);
			setAccountID (accountID);
		} 
		#endregion

		#region Overridden methods

		/// <summary>
		/// See <see cref="GatewayOrderActionMessage.CreateDoc()"/>
		/// </summary>
		protected override GatewayXmlRoot CreateDoc()
		{
			// The payload is assigned just before the base builds the document.
			OrderActionItem = _cancelXML;
			return base.CreateDoc();
		}
		#endregion

		#region Public members

		/// <summary>
		/// Order ID
		/// </summary>
		public readonly GatewayId OrderId;

		/// <summary>
		/// Date and time of order cancelation
		/// </summary>
		public readonly DateTime CancelTime;

		#endregion

		#region private services
		private void setAccountID (int accountID)
		{
			_accountIDXML = new GatewayAccountId ();
			_accountIDXML.Value = accountID.ToString ();
			_cancelXML.AccountId = _accountIDXML;
		} 
		#endregion

		#region private fields
		private readonly GatewayCancelOrder _cancelXML;
		private GatewayAccountId _accountIDXML;
		#endregion
	} 
	#endregion
}
