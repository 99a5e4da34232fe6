/*
 * Exception with a fixed message reporting an unexpected subscription instruction. Its constructor
 * takes no arguments.
 */
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	internal sealed class UnexpectedSubscriptionInstructionException : QUAREVIAException {
		public UnexpectedSubscriptionInstructionException() : base( "Unexpected subscription instruction" ){}
	}
}
