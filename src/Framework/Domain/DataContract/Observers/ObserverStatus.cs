/*
 * Implicit values from zero; DataRequestInProgress is the default value.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
	public enum ObserverStatus
	{
		DataRequestInProgress,
		DataAvailable,
		DataUnavailable,
	}
}
