/*
 * Current ObserverState plus an event raised when it changes.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
	public interface IObserverStateProvider
	{
		ObserverState GetState();
		event DataEventHandler<ObserverState> StateChanged;
	}
}
