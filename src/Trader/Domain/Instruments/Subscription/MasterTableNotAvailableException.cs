/*
 * Exception with a fixed message saying a MasterTableNotAvailable response was received. Its
 * constructor takes no arguments.
 */
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	internal sealed class MasterTableNotAvailableException : QUAREVIAException {
		public MasterTableNotAvailableException() : base( "MasterTableNotAvailable response is received" ){}
	}
}
