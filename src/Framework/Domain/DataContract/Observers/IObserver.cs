/*
 * Exposes current state and last value, each with a change event, plus Release.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
	public interface IObserver<T> : IReleasable
	{
		ObserverState GetState();
		T GetLast();
		event DataEventHandler<ObserverState> StateChanged;
		event DataEventHandler<T> LastChanged;
	}
}
