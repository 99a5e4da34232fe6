/*
 * Exception for an InstrumentSubscriptionLevel that is not recognised. The message puts the enum
 * value in brackets, for example "Unknown InstrumentSubscriptionLevel=[5]" for an undefined value
 * 5.
 */
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	internal sealed class UnknownInstrumentSubscriptionLevelException : QUAREVIAException {
		public UnknownInstrumentSubscriptionLevelException(InstrumentSubscriptionLevel instrumentSubscriptionLevel) : base(string.Format("Unknown InstrumentSubscriptionLevel=[{0}]", instrumentSubscriptionLevel)) {}
	}
}
