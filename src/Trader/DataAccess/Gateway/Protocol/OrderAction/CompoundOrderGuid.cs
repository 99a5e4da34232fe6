using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
	/// <summary>
	/// Identify compound order
	/// </summary>
	public sealed class CompoundOrderGuid : IOrderMessage
	{
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="orderGuid">placeCompoundOrderGuid to pass to GW</param>
		public CompoundOrderGuid (System.Guid orderGuid)
		{
			_orderGuid = orderGuid;	//compoundOrderGuid
		}

		#region IOrderMessage Members

		/// <summary>
		/// <see cref="IOrderMessage"/>
		/// </summary>
		object IOrderMessage.XMLItem 
		{
			get
			{
				// A new item is built on every read. It carries only the client GUID in string
				// form, with no account or gateway id.
				return new GatewayCompoundOrderGuid () { PlaceOrderGuid = _orderGuid.ToString () };
			}
		}
		#endregion

		#region private fields

		private System.Guid _orderGuid;

		/// <summary>
		/// Gets placeCompoundOrderGuid
		/// </summary>
		public System.Guid OrderGuidInClient
		{
			get 
			{ 
				return _orderGuid; 
			}
		} 
		#endregion
	}
}
