using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	internal sealed class InstrumentMustBeResolvedException : QUAREVIAException {
		public InstrumentMustBeResolvedException() : base( "Instrument must be resolved before subscribing" ){}
	}
}
