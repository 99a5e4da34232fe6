namespace QUAREVIA.Trader.Core.Utility
{
	/// <summary>
	/// Holds specificator of delivery
	/// </summary>
	[ComponentFramework.ComponentName("DeliverySpecification")]
	public interface IDeliverySpecification
	{
		/// <summary>
		/// Returns version of delivery
		/// </summary>
		/// <returns>The delivery version</returns>
		string GetDeliveryName();

		/// <summary>
		/// Returns true if partial gateway upgrade is allowed for the delivery
		/// </summary>
		/// <returns>True if partial gateway upgrade is allowed</returns>
		bool IsGatewayUpgradeSupported();
	}
}
