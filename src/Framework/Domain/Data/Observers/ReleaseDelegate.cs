/*
 * Callback type taking an IObserver<T>, which itself extends IReleasable.
 */
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
	public delegate void ReleaseDelegate<T>(IObserver<T> observer);
}
