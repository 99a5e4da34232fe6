using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	internal sealed class UnexpectedSubscriptionInstructionException : QUAREVIAException {
		public UnexpectedSubscriptionInstructionException() : base( "Unexpected subscription instruction" ){}
	}
}
