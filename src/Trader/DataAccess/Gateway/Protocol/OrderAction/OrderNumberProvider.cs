using QUAREVIA.Trader.Core;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Configuration;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
	/// <summary>
	/// Unique engine orders sequence number provider.
	/// Allow to generate abloutely unique numbers sequence for order <c>UEName</c> property.
	/// </summary>
	internal sealed class OrderNumberProvider
	{
		private OrderNumberProvider ()
		{
			// Checked once for the life of the singleton; a configurator registered later is not
			// picked up.
			_isLocalConfiguratorAvailable = ComponentHome<ILocalConfigurator>.IsComponentConfigured ();
		}

		/// <summary>
		/// Gets single provider instance
		/// </summary>
		public static OrderNumberProvider Instance 
		{
			get 
			{
				return _instance;
			}
		}

		/// <summary>
		/// Gets next orders sequence number.
		/// </summary>
		/// <returns>increased value for last orders sequence number.</returns>
		public int GetNextOrderNumber ()
		{
			// With a stored value of 41 this stores and returns 42, so the stored value is always
			// the last number handed out.
			int orderNumber = loadCurrentOrderNumber ();
			++orderNumber;
			saveCurrentOrderNumber (orderNumber);
			return orderNumber;
		}

		#region private fields
		private const string NEXT_ORDER_NAME_COUNTER_NAME = "NextOrderNameCounter";
		/// <summary>
		/// Created at type initialization, so the configurator check runs when the class is first
		/// used.
		/// </summary>
		private static readonly OrderNumberProvider _instance = new OrderNumberProvider ();
		private readonly bool _isLocalConfiguratorAvailable;
		private int _orderNumber;
		#endregion

		#region private services
		private void saveCurrentOrderNumber (int orderNumber)
		{
			if (_isLocalConfiguratorAvailable)
			{
				ILocalConfigurator configurator = ComponentHome<ILocalConfigurator>.GetComponent ();
				configurator.Save (StorageType.PersonalLocal, NEXT_ORDER_NAME_COUNTER_NAME, orderNumber);
			}
			else
			{
				// Without a configurator the counter lives only in memory and starts at 0 in each
				// process, so the first number is 1.
				_orderNumber = orderNumber;
			}
		}

		private int loadCurrentOrderNumber ()
		{
			if (_isLocalConfiguratorAvailable)
			{
				ILocalConfigurator configurator = ComponentHome<ILocalConfigurator>.GetComponent ();
				// If Load returns null, Convert.ToInt32 yields 0 and numbering starts at 1.
				return System.Convert.ToInt32 (configurator.Load (StorageType.PersonalLocal, NEXT_ORDER_NAME_COUNTER_NAME));
			}
			return _orderNumber;
		}
		#endregion
	}
}
