using System;
using System.Text.RegularExpressions;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName
{
	/// <summary>
	/// Base class for all providers of unique engine (short) names for orders.
	/// Contains common functionality to one and other way of the UE name conversions.
	/// </summary>
	public abstract class UENameProviderBase : IUENameProvider
	{
		/// <summary>
		/// Constructs provider of UE names
		/// </summary>
		/// <param name="ueNamePrefix">prefix of UE name, that depend on <see cref="ApiAccessLevel"/></param>
		/// <param name="ueNameLetter">one symbol string that depend on <see cref="ApiAccessLevel"/></param>
		/// <param name="ueApplicationNamePrefix">'EU' UE prefix (application level)</param>
		/// <param name="ueBrandInfoNamePrefix">default UE application prefix, if EU prefix is not set</param>
		protected UENameProviderBase( string ueNamePrefix, string ueNameLetter,
			string ueApplicationNamePrefix, string ueBrandInfoNamePrefix)
		{
			_ueNameLetter = ueNameLetter;
			// The application prefix wins only if it passes the format check. The brand prefix is
			// appended without any check.
			if (checkEUApplicationNamePrefix (ueApplicationNamePrefix))
			{
				_ueNamePrefix = ueNamePrefix + ueApplicationNamePrefix;
			}
			else
			{
				_ueNamePrefix = ueNamePrefix + ueBrandInfoNamePrefix;
			}
		}

		/// <summary>
		/// Gets unique engine name for new order submission
		/// </summary>
		public string GetNewOrderName(OrderMetrics metrics)
		{
			return getOrderName(metrics, string.Empty);
		}

		/// <summary>
		/// Gets unique engine name for order modification
		/// </summary>
		public string GetModifyOrderName (OrderMetrics metrics)
		{
			return getOrderName (metrics, MODIFY_REQUEST_TYPE);
		}

		/// <summary>
		/// Gets unique engine name for order cancelation
		/// </summary>
		public string GetCancelationOrderName (OrderMetrics metrics)
		{
			return getOrderName (metrics, CANCEL_REQUEST_TYPE);
		}

		/// <summary>
		/// Gets unique engine name for cancelation of all orders
		/// </summary>
		public string GetCancelationAllOrderName(OrderMetrics metrics)
		{
			return getOrderName(metrics, CANCEL_ALL_REQUEST_TYPE);
		}

		private string getOrderName (OrderMetrics metrics, string actionSuffix)
		{
			// Null or empty metrics yield an empty name and consume no order number.
			if (metrics == null || metrics.IsEmpty)
			{
				return string.Empty;
			}
			string metric = metrics.Metric;
			// This ensures exactly one underscore separates the number from the metric; a metric
			// already starting with an underscore is kept as is.
			if ((!string.IsNullOrEmpty (metric)) && !metric.StartsWith("_"))
			{
				metric = "_" + metric;
			}
			// For example, prefix SCXABC, a cancel, stored counter 41 and metric Foo give
			// SCXABCRC42_Foo. The counter is a single instance shared by every provider and
			// action.
			return _ueNamePrefix + actionSuffix + OrderNumberProvider.Instance.GetNextOrderNumber() + metric;
		}

		/// <summary>
		/// Gets additional one-letter suffix for Unique Engine names, that depend on <see cref="ApiAccessLevel"/>.
		/// </summary>
		public string GetDeliveryTypeLetter()
		{
			return _ueNameLetter;
		}

		/// <summary>
		/// Validate application name prefix format (3 char in latin upperCase)
		/// </summary>
		private static bool checkEUApplicationNamePrefix (string strToCheck)
		{
			// The null check is needed because Regex.IsMatch throws on null. The anchored pattern
			// rejects lower case, digits and any length other than three.
			return (strToCheck != null && strToCheck != string.Empty) && 
				new Regex(@"^[A-Z]{3}$").IsMatch(strToCheck);
		}

		#region private fields

		private readonly string _ueNamePrefix;
		private readonly string _ueNameLetter; //additional 1-letter suffix for UE names

		/// <summary>
		/// These request codes go between the prefix and the number; new orders use no code.
		/// </summary>
		private const string CANCEL_REQUEST_TYPE = "RC";
		private const string CANCEL_ALL_REQUEST_TYPE = "RX";
		private const string MODIFY_REQUEST_TYPE = "RM";
		#endregion
	}
}
