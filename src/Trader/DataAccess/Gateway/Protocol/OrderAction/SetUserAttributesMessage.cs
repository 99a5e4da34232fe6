/*
 * Builds an order action message that sets the order-comment user attribute on an existing order.
 * The constructor fills a GatewaySetUserAttributes payload with the order ID, a request GUID, the
 * account ID and one comment attribute. CreateDoc hands that payload to the base class as
 * OrderActionItem before the base builds the document.
 */
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
	#region Order action messages	
	/// <summary>
	/// Creates set user attributes message for order modification
	/// </summary>
	public sealed class SetUserAttributesMessage : GatewayOrderActionMessage
	{
		#region Construction

		/// <summary>
		/// Constructor initailizes message
		/// </summary>
		public SetUserAttributesMessage (System.Guid orderGuid, GatewayId orderId, int accountId, 
			string newOrderComment)
		{
			OrderGuid = orderGuid;
			AccountId = accountId;

			// create the modify object
			_modifyXML = new GatewaySetUserAttributes ();
			_modifyXML.OrderId = orderId.ToString ();
			// The request GUID is ActionGuid's text, so the payload carries the same identifier as
			// the action.
			_modifyXML.RequestGuid = ActionGuid.ToString();

			GatewayAccountId accountIDXML = new GatewayAccountId ();
			accountIDXML.Value = accountId.ToString ();
			_modifyXML.AccountId = accountIDXML;

			_modifyXML.UserAttributes = new GatewayUserAttributes ();
			GatewayUserAttribute attr =
				new GatewayUserAttribute (GatewayUserAttribute.OrderCommentAttributeName, newOrderComment);
			// The list gets exactly one entry, the order comment, so only that attribute is
			// changed.
			_modifyXML.UserAttributes.UserAttributesList.Add (attr);
		}
		#endregion

		#region Overridden methods

		/// <summary>
		/// See <see cref="GatewayOrderActionMessage.CreateDoc()"/>
		/// </summary>
		protected override GatewayXmlRoot CreateDoc()
		{
			// The payload is assigned first, and then the base class builds the document.
			OrderActionItem = _modifyXML;
			return base.CreateDoc ();
		}
		#endregion

		#region private fields
		private readonly GatewaySetUserAttributes _modifyXML;
		#endregion
	} 
	#endregion
}
