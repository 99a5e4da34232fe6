/*
 * Folds the states of several IObserverStateProvider instances into one ObserverState.
 */
using System.Collections.Generic;

namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
	public interface IStateAggregator
	{
		ObserverState GetCompositeState(IEnumerable<IObserverStateProvider> providers);
	}
}
