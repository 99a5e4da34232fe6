using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Domain.DataContract.Collections
{
	/// <summary>
	/// Gets access to all items in the collection but does not permit any operations against
	/// these items.
	/// </summary>
	public interface IReadOnlyCollection<T> : System.Collections.ICollection, IEnumerable<T>
	{
		/// <summary>
		/// Fires after every successful item insertion, replacement or removal
		/// </summary>
		event EventHandler<ItemOperationCompletedEventArgs<T>> ItemOperationCompleted;
		/// <summary>
		/// Fires after RaiseCollectionReplaced() method called externally.
		/// </summary>
		/// <remarks>
		/// Method calls by Clear() method after ItemOperationCompleted event raised. 
		/// </remarks>
		event EventHandler<CollectionReplacedEventArgs> CollectionReplaced;

		/// <summary>
		/// Get item by index reference
		/// </summary>
		/// <param name="index">item reference index</param>
		/// <exception cref="ArgumentOutOfRangeException">if <c>index</c> value out of range</exception>
		T this[int index] { get;}

		/// <summary>
		/// Indexof implementation
		/// </summary>
		int IndexOf(T item);
	}
}
