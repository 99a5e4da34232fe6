/*
 * Single Unsubscribe method, with no arguments and no result.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
	public interface IUnsubscribable
	{
		void Unsubscribe();
	}
}
