using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace QUAREVIA.Framework.Domain.DataContract.Collections
{
	/// <summary>
	/// Describes read-only collection with overflow protection functionality
	/// </summary>
	/// <remarks>
	/// CancelOverflow event should be fired before IReadOnlyCollection.ItemOperationCompleted
	/// </remarks>
	public interface ILimitedReadOnlyCollection<T> : IReadOnlyCollection<T>
	{
		/// <summary>
		/// Event is fired when collection is full and new item cannot be added.
		/// CancelOverflow event arguments are false by default. It means that oldest items will be removed to leave new ones. 
		/// If CancelOverflow event arguments set to true - new item will not be added.
		/// </summary>
		event EventHandler<CancelEventArgs> CancelOverflow;

		/// <summary>
		/// Maximum number of items in collection
		/// </summary>
		int MaximumCount { get; }
	}
}
