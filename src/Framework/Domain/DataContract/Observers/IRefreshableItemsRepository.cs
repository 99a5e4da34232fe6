/*
 * Adds or removes IRefreshable objects from the repository's registered set.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
	public interface IRefreshableItemsRepository
	{
		void Register(IRefreshable refreshableObject);
		void Unregister(IRefreshable refreshableObject);
	}
}
