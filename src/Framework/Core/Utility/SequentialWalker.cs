using System;
using System.Collections;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility
{
	
	/// <summary>
	/// Allows walking through a group of collections arranged in ascending
	/// order one by one.
	/// 
	/// Order of items should not be changed in those collections, while
	/// <see cref="SequentialWalker{T}" /> object uses those collections,
	/// otherwise the behavior is not defined.
	/// 
	/// The implementation relies on providing consequent collection item
	/// in <see cref="SequentialWalker{T}.GetEnumerator" /> method.
	/// </summary>
	/// <typeparam name="T">Type of objects in collections.</typeparam>
	public class SequentialWalker<T>: IEnumerable<T> where T : IComparable
	{

		/// <summary>
		/// Collections to walk through.
		/// </summary>
		private readonly ICollection<IList<T>> _inputCollections;


		/// <summary>
		/// Indicates whether collections to process are arranged in ascending
		/// order.
		/// </summary>
		private bool _isAscending;


		/// <summary>
		/// Class constructor. Construct <see cref="SequentialWalker{T}" /> to walk through all these
		/// collections.
		/// 
		/// By default, collections are considered to arrange items in ascending
		/// order.
		/// </summary>
		/// <param name="inputCollections">
		/// Array of collections to walk through.
		/// Each collection is assumed to be one-dimentional collection with 
		/// default indexer, which do not introduce any remapping. 
		/// That is, element having index 0 should count as the first element,
		/// element having index 1 - as the second and so on.
		/// Data as well should be arranged in ascending order, as if sorted with
		/// <c>List.Sort()</c> function.
		/// </param>
		public SequentialWalker(ICollection<IList<T>> inputCollections):
			this(inputCollections, true)
		{
		}


		/// <summary>
		/// Class constructor. Construct <see cref="SequentialWalker{T}" /> to walk through all these
		/// collections.
		/// </summary>
		/// <param name="inputCollections">
		/// Array of collections to walk through.
		/// Each collection is assumed to be one-dimentional collection with 
		/// default indexer, which do not introduce any remapping. 
		/// That is, element having index 0 should count as the first element,
		/// element having index 1 - as the second and so on.
		/// Data as well should be arranged in ascending order, as if sorted with
		/// <c>List.Sort()</c> function.
		/// </param>
		/// <param name="isAscending">
		/// <c>True</c> in case collections arrange data in ascending ordder, i.e.
		/// each next item should be sutisfy the conditation 
		/// <c>item.CompareTo(prevItem) > 0</c>.
		/// <c>False</c> in case collections arrange data in descending ordder, i.e.
		/// each next item should be sutisfy the conditation 
		/// <c>item.CompareTo(prevItem) &lt; 0</c>.
		/// </param>
		public SequentialWalker(ICollection<IList<T>> inputCollections,
			bool isAscending)
		{
			// Only the reference is stored. Each GetEnumerator call reads the lists as they are at
			// that moment, so the walker can be enumerated repeatedly.
			QUAREVIAUtils.VerifyArgumentNotNull(inputCollections, "inputCollections");

			_inputCollections = inputCollections;
			_isAscending = isAscending;
		}


		#region IEnumerable<T> implementation

		#region Class implementation

		/// <summary>
		/// Get items of all internal collections in ascending order.
		/// </summary>
		/// <remarks>
		/// In case new item is added to or removed from a collection,
		/// while enumeration is in progress, it is not garanteed that new item is
		/// gonna be taken into account, or that item will be skipped.
		/// In case item is changed, the value of item returned during enumeration
		/// is undefined, like it's gonna be random.
		/// </remarks>
		/// <returns>Inplementation of <c>IEnumerator</c>.</returns>
		/// <seealso>Class IEnumerable</seealso>
		public IEnumerator<T> GetEnumerator()
		{
			// This list stays sorted by each iterator's Current, so the head always holds the next
			// item to yield. Example: merging [1,4,6] and [2,3,7] ascending yields 1,2,3,4,6,7.
			List<IEnumerator<T>> orderedIterators =
				new List<IEnumerator<T>>();
			
			// Populate the list with the first iterator of each collection.
			// Any empty collection will be skipped.
			foreach (IList<T> inputCollection in _inputCollections)
			{
				// Null and empty lists are skipped, and only iterators positioned on a real item
				// enter the list.
				if ((inputCollection != null) && (inputCollection.Count > 0))
				{
					IEnumerator<T> enumerator = inputCollection.GetEnumerator();
					if (enumerator.MoveNext())
					{
						addListIterator(orderedIterators, enumerator);
					}
				}
			}

			// Each round drains the head iterator while its Current does not pass the second
			// iterator's Current. Ties let the head keep yielding, so equal items from one list
			// come out together.
			while (orderedIterators.Count > 0)
			{
				// Get iterator to proceed with, which is the first item in the list
				IEnumerator<T> iterator = orderedIterators[0];
				
				// Check what iterator to proceed to, which consequent by order
				IEnumerator<T> consequentIterator =
					(orderedIterators.Count > 1) ? orderedIterators[1] : null;

				// Indicates whether the iterator is exhausted
				bool needToRemove = false;

				// Get the elements we need from the iterator, while it's still the one to proceed to
				while ((! needToRemove) &&
					((consequentIterator == null) ||
					(_isAscending ?
						(iterator.Current.CompareTo(consequentIterator.Current) <= 0) :
						(iterator.Current.CompareTo(consequentIterator.Current) >= 0))))
				{
					// The item is yielded before MoveNext, so every iterator kept in the list
					// always has a valid Current.
					yield return iterator.Current;
					needToRemove = ! iterator.MoveNext();
				}
				
				// Remove the iterator from list
				orderedIterators.RemoveAt(0);

				// An exhausted iterator is dropped. Otherwise it is reinserted according to its
				// new Current, which is past the item just yielded.
				if (! needToRemove)
				{
					// Place it back at the correct place in the list
					addListIterator(orderedIterators, iterator);
				}
			}
		}

		#endregion


		System.Collections.IEnumerator
			System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion


		/// <summary>
		/// A linear scan places the iterator. With k lists, each reinsertion costs up to k
		/// comparisons.
		/// </summary>
		private void addListIterator(
			IList<IEnumerator<T>> orderedIterators,
			IEnumerator<T> info)
		{
			int i = 0;
			// The comparison is strict, so the scan stops at the first equal Current. The inserted
			// iterator therefore goes ahead of existing iterators holding an equal value.
			while ((i < orderedIterators.Count) &&
				(_isAscending ?
					(info.Current.CompareTo(orderedIterators[i].Current) > 0) : 
					(info.Current.CompareTo(orderedIterators[i].Current) < 0)))
			{
				++i;
			}

			orderedIterators.Insert(i, info);
		}
	}
}
