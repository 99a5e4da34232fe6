/*
 * Single Release method; IObserver<T> inherits it.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
	public interface IReleasable
	{
		void Release();
	}
}
