/*
 * Event handler shape with a sender and DataEventArgs<TData>, used by IObserver events.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
	public delegate void DataEventHandler<TData>(object sender, DataEventArgs<TData> e);
}
