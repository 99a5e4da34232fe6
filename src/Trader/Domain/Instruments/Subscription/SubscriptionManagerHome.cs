/*
 * Component home for ISubscriptionManager. Its private constructor prevents instances from being
 * created.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	public sealed class SubscriptionManagerHome : ComponentHome< ISubscriptionManager > {
		private SubscriptionManagerHome(){}
	}
}
