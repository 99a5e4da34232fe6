/*
 * Exception with a fixed message saying an instrument must be resolved before subscribing. Its
 * constructor takes no arguments.
 */
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	internal sealed class InstrumentMustBeResolvedException : QUAREVIAException {
		public InstrumentMustBeResolvedException() : base( "Instrument must be resolved before subscribing" ){}
	}
}
