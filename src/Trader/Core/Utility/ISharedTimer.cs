namespace QUAREVIA.Trader.Core.Utility
{
	using System;
	using System.Threading;

	/// <summary>
	/// Represents timer which executes callbacks in priority order: from 
	/// the one with the shortest timeout to the one with the longest timeout. 
	/// It uses only one internal Timer and does not start threads. Shared timer 
	/// simplifies synchronization between callbacks, but callback method should be short 
	/// and shouldn't contain lock operations and WaitHandle.WaitOne calls as it executes 
	/// callbacks on thread-pool threads.
	/// </summary>
	/// <typeparam name="TKey">key type to uniquely identify callbacks,
	/// which should implement IEquatable</typeparam>
	public interface ISharedTimer<TKey> where TKey : IEquatable<TKey>
	{
		/// <summary>
		/// Adds callback which will be invoked once after given timeout. If callback with the 
		/// same Id already exists, it will be replaced. Callback executes on a thread-pool thread.
		/// </summary>
		/// <param name="callbackId">An id which uniquely identify callback</param>
		/// <param name="callback">The SendOrPostCallback delegate to be called.</param>
		/// <param name="callbackState">Callback specific state to pass</param>
		/// <param name="timeout">The TimeSpan representing the amount of time to wait before the first execution.</param>
		void AddCallback(TKey callbackId, SendOrPostCallback callback, object callbackState, TimeSpan timeout);
		
		/// <summary>
		/// Removes callback with specified Id from the callbacks queue
		/// </summary>
		/// <param name="callbackId">An id which uniquely identify callback</param>
		void Remove(TKey callbackId);

		/// <summary>
		/// Stops the timer by cancelling async operation which is used internally. The timer can be started again by AddCallback.
		/// </summary>
		void Clear();
	}
}
