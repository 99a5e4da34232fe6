using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Utility class for the List and other collections
    /// </summary>
    public static class CollectionsUtil
    {
        #region methods

        /// <summary>
        /// Creates an <see cref="IEnumerable{T}"/> collection that contains only one element.
        /// </summary>
        public static IEnumerable<T> AsEnumerable<T>(T element)
        {
            // This is an iterator, so each enumeration yields the same single element again.
            yield return element;
        }

        /// <summary>
        /// Enumerates maximum of the given number of first items from the given sequence.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="source">The sequence of items to get the first items from.</param>
        /// <param name="maximumCount">The maximum number of items to enumerate.</param>
        /// <returns>The sequence of maximum of <see paramref="maximumCount"/> items from the
        /// given sequence.</returns>
        public static IEnumerable<T> GetLimitedNumberOfFirstItems<T>(IEnumerable<T> source, int maximumCount)
        {
            // Because this method is an iterator, these argument checks run only when enumeration
            // starts, not when the method is called.
            QUAREVIAUtils.VerifyArgumentNotNull(source, "source");
            QUAREVIAUtils.VerifyArgument(maximumCount >= 0, "Maximum number of items should not be less than zero.");

            int counter = 0;
            foreach (T item in source)
            {
                // The limit is checked before yielding, so a maximum of 0 yields nothing. The
                // source is still advanced by one item before the loop stops; a maximum of 2 over
                // five items yields two and pulls three.
                if (counter >= maximumCount)
                {
                    break;                    
                }

                yield return item;
                counter++;
            }
        }

        /// <summary>
        /// Creates a List object with explicit dynamic cast if possible (required for serialization purposes)
        /// </summary>
        /// <typeparam name="SourceType">The source collection elements type</typeparam>
        /// <typeparam name="DestinationType">The destination collection elements type</typeparam>
        /// <param name="list">The initial collection (will be "ICollection" casted) </param>
        /// <returns>A List of objects explicitly dynamic cast to the specified type</returns>
        public static List<DestinationType> ListDynamicCast<SourceType, DestinationType>(ICollection<SourceType> list)
        {
            // A null list gives null, not an empty list.
            if (list == null)
            {
                return null;
            }
            // The check passes only when DestinationType derives from SourceType or is object.
            // IsSubclassOf is false for the type itself and for interfaces it implements.
            QUAREVIAUtils.Verify(typeof(DestinationType).IsSubclassOf(typeof(SourceType)) ||
                            Equals(typeof(DestinationType), typeof(object)),
                            "Cannot cast {0} to {1}. Type check failed.", typeof(SourceType), typeof(DestinationType));
            List<DestinationType> resList = new List<DestinationType>(list.Count);
            foreach (SourceType item in list)
            {
                // The cast goes through object so that it compiles for unrelated generic types. At
                // run time it throws for any item that is not actually a DestinationType.
                resList.Add((DestinationType)(object)item);
            }
            return resList;
        }

        /// <summary>
        /// Creates a List object with explicit dynamic cast if possible (required for serialization purposes)
        /// </summary>
        /// <typeparam name="DestinationType">The destination collection elements type</typeparam>
        /// <param name="list">The initial collection (will be "IEnumerable" casted wo any initial types check) </param>
        /// <returns>A List of objects explicitly dynamic cast to the specified type</returns>
        public static List<DestinationType> ListDynamicCast<DestinationType>(IEnumerable list)
        {
            if (list == null)
            {
                return null;
            }
            List<DestinationType> resList = new List<DestinationType>();
            // The foreach variable type makes each element cast to DestinationType. An element of
            // another type throws partway through, and no list is returned.
            foreach (DestinationType item in list)
            {
                resList.Add(item);
            }
            return resList;
        }

        /// <summary>
        /// Copies all elements from one collection to another.
        /// </summary>
        /// <typeparam name="T">The type of collection elements.</typeparam>
        /// <param name="source">The source collection.</param>
        /// <param name="destination">The destination collection.</param>
        public static void CopyCollection<T>(ICollection<T> source, ICollection<T> destination)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(source, "source");
            QUAREVIAUtils.VerifyArgumentNotNull(destination, "destination");

            // Items are added after whatever destination already holds; nothing is removed first.
            foreach (T item in source)
            {
                destination.Add(item);
            }
        }

        /// <summary>
        /// Converts List to Array with preliminary generic dynamic cast
        /// </summary>
        /// <typeparam name="T">The List elements type</typeparam>
        /// <param name="list">List to be coverted</param>
        /// <returns>The resultant Array</returns>
        public static T[] ListToArray<T>(IList<T> list)
        {
            if (list == null)
            {
                return null;
            }
            T[] array = new T[list.Count];
            list.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// Converts List to Array with preliminary generic dynamic cast of the specified element
        /// type U to the array return type T
        /// </summary>
        /// <typeparam name="U">List collection elements type</typeparam>
        /// <typeparam name="T">Result Array elements type</typeparam>
        /// <param name="list">List to be coverted</param>
        /// <param name="converter">Function checking resulting type and performing cast</param>
        /// <returns>The resultant Array</returns>
        public static T[] ListToArray<T, U>(IList<U> list, Converter<U, T> converter)
        {
            if (list == null)
            {
                return null;
            }
            // The array is sized from Count and filled in enumeration order, with converter called
            // once per element.
            T[] res = new T[list.Count];
            int i = 0;
            foreach (U element in list)
            {
                res[i++] = converter(element);
            }
            return res;
        }

        /// <summary>
        /// Determines whether specified enumerable is empty.
        /// </summary>
        /// <param name="enumerable">The enumerable to check.</param>
        /// <returns>
        /// 	<c>true</c> if specified enumerable contains no elements;
        /// otherwise, <c>false</c>.
        /// </returns>
        public static bool IsEmpty(this IEnumerable enumerable)
        {
            // A null sequence counts as empty.
            if (enumerable == null) return true;

            ICollection iCollection = enumerable as ICollection;
            // A collection answers from Count, without enumerating.
            if (iCollection != null) return iCollection.Count == 0;

            // Otherwise at most one element is pulled, so a lazy or endless sequence is not run to
            // its end.
            IEnumerator iEnumerator = enumerable.GetEnumerator();
            bool noMore = !iEnumerator.MoveNext();
            return noMore;
        }

        /// <summary>
        /// Determines whether no one of the specified collections is empty.
        /// </summary>
        /// <typeparam name="TCollection">The type of elements in the specified collection.</typeparam>
        /// <param name="collections">The collection to check.</param>
        /// <returns>
        /// 	<c>true</c> if none of the specified collections is empty; otherwise, <c>false</c>.
        /// </returns>
        public static bool AreNotEmpty<TCollection>(IEnumerable<TCollection> collections) where TCollection : IEnumerable
        {
            QUAREVIAUtils.VerifyArgumentNotNull(collections, "collections");

            // Each collection goes through IsEmpty, so a null one counts as empty and gives false.
            // An empty outer sequence gives true.
            foreach (TCollection collection in collections)
            {
                if (IsEmpty(collection)) return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether all strings from the specified collection neither empty not <c>null</c>.
        /// </summary>
        /// <param name="stringCollection">The collection to check.</param>
        /// <returns>
        /// 	<c>true</c> if all strings from the specified collection neither empty not <c>null</c>; otherwise, <c>false</c>.
        /// </returns>
        public static bool AreStringsNotNullNotEmpty(IEnumerable<string> stringCollection)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(stringCollection, "stringCollection");

            // An empty sequence of strings gives true.
            foreach (string s in stringCollection)
            {
                if (String.IsNullOrEmpty(s)) return false;
            }

            return true;
        }

        /// <summary>
        /// Obtains the actual number of elements in the specified collection.
        /// </summary>
        /// <remarks>
        /// The specified collection is enumerated to count its elements.
        /// </remarks>
        /// <param name="collection">The enumerable collection of elements.</param>
        /// <returns>The actual number of elements in the specified collection.</returns>
        public static int GetCount(this IEnumerable collection)
        {
            if (collection == null)
            {
                return 0;
            }

            // The sequence is always enumerated in full, even when it is an ICollection, so an
            // endless sequence never returns.
            IEnumerator enumerator = collection.GetEnumerator();
            int counter = 0;
            while (enumerator.MoveNext())
            {
                counter++;
            }
            return counter;
        }

        /// <summary>
        /// Gets the first element in the specified collection.
        /// </summary>
        /// <remarks>
        /// This method may return different elements for the same collection.
        /// Always returns the first element in the collection enumeration.
        /// </remarks>
        /// <typeparam name="T">The type of elements in the specified collection.</typeparam>
        /// <param name="items">The specified collection.</param>
        /// <param name="defaultElement">The value returned if the specified collection is <c>null</c> or empty.</param>
        /// <returns>The first element from the specified collection.</returns>
        public static T GetTheFirstComeAcrossElement<T>(IEnumerable<T> items, T defaultElement)
        {
            if (items == null)
            {
                return defaultElement;
            }

            // Zero iterations if the collection is empty:
            foreach (T item in items)
            {
                return item;    // One iteration = we enumerated the first item.
            }

            // Zero iterations = the collection was empty.
            return defaultElement;
        }

        /// <summary>
        /// Gets the first element in the specified collection if the specified type is reference type or <c>null</c> otherwise.
        /// </summary>
        /// <remarks>
        /// This method may return different elements for the same collection.
        /// Always returns the first element in the collection enumeration.
        /// </remarks>
        /// <typeparam name="T">The reference type of elements in the specified collection.</typeparam>
        /// <param name="items">The specified collection.</param>
        /// <returns>The first element from the specified collection if the specified object or <c>null</c>.</returns>
        public static T GetTheFirstComeAcrossElement<T>(IEnumerable<T> items) where T : class
        {
            // The class constraint makes default(T) null, so null means the sequence was null or
            // empty.
            return GetTheFirstComeAcrossElement(items, default(T));
        }

        /// <summary>
        /// Determines whether the specified collection contains the specified item.
        /// </summary>
        /// <param name="collection">The collection which may contain the item.</param>
        /// <param name="item">The item which should be checked in the collection.</param>
        /// <param name="ignoreCase">Set to <c>true</c> if case should be ignored during comparison, else set to <c>false</c>.</param>
        /// <returns><c>true</c> if the collection contains the specified item, <c>false</c> otherwise.</returns>
        public static bool Contains(IEnumerable<string> collection, string item, bool ignoreCase)
        {
            if (collection == null)
            {
                return false;
            }

            StringComparison stringComparisonMethod =
                ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (string element in collection)
            {
                // Equals is called on each element, so the collection must hold no null elements.
                // A null item matches no element.
                if (element.Equals(item, stringComparisonMethod))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Calculates the difference of the input collections.
        /// </summary>
        /// <typeparam name="T">The type of elements in the collection.</typeparam>
        /// <param name="minuend">The minuend (from which another collection is removed) collection.</param>
        /// <param name="subtrahend">The subtrahend (which should be removed from minuend).</param>
        /// <returns>The <c>minuend</c> minus <c>subtrahend</c>.</returns>
        public static List<T> Minus<T>(IEnumerable<T> minuend, IList<T> subtrahend)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(minuend, "minuend");
            QUAREVIAUtils.VerifyArgumentNotNull(subtrahend, "subtrahend");

            // The order of minuend is kept, and so are duplicates, for example {1, 2, 2, 3} minus
            // {2} gives {1, 3}. Each item costs a linear search of subtrahend.
            List<T> difference = new List<T>();
            foreach (T item in minuend)
            {
                if (!subtrahend.Contains(item))
                {
                    difference.Add(item);
                }
            }
            return difference;
        }

        /// <summary>
        /// Gets the distinct collection of elements from the specified collection using the default comparer for the element type.
        /// </summary>
        /// <remarks>
        /// This method doesn't guarantee saving the order of items (now the order no matter what - collection order, hashcode etc. - is a implementation specific but don't depend on that).
        /// </remarks>
        /// <typeparam name="ElementType">The type of elements in the collection.</typeparam>
        /// <param name="collection">The collection of elements.</param>
        /// <returns>The collection of distinct elements.</returns>
        public static List<ElementType> Distinct<ElementType>(IEnumerable<ElementType> collection)
        {
            return Distinct(collection, EqualityComparer<ElementType>.Default);
        }

        /// <summary>
        /// Gets the distinct collection of elements from the specified collection using the provided equality comparer.
        /// </summary>
        /// <remarks>
        /// This method doesn't guarantee saving the order of items (now the order no matter what - collection order, hashcode etc. - is a implementation specific but don't depend on that).
        /// </remarks>
        /// <typeparam name="ElementType">The type of elements in the collection.</typeparam>
        /// <param name="collection">The collection of elements.</param>
        /// <param name="equalityComparer">The equality comparer.</param>
        /// <returns>The collection of distinct elements.</returns>
        public static List<ElementType> Distinct<ElementType>(IEnumerable<ElementType> collection, IEqualityComparer<ElementType> equalityComparer)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(collection, "collection");

            // Elements become dictionary keys, so null elements throw, and two elements that
            // equalityComparer calls equal keep only the first one seen. For example, {1, 1, 2}
            // gives {1, 2}.
            Dictionary<ElementType, object> dictionary = new Dictionary<ElementType, object>(equalityComparer);
            foreach (ElementType item in collection)
            {
                if (!dictionary.ContainsKey(item))
                {
                    dictionary.Add(item, null);
                }
            }

            return new List<ElementType>(dictionary.Keys);
        }

        /// <summary>
        /// Determines whether the given type is a nullable type.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>
        /// 	<c>true</c> if the given type is a nullable type; otherwise, <c>false</c>.
        /// </returns>
        private static bool isNullableType(Type type)
        {
            // Only Nullable<T> value types count; reference types are not treated as nullable
            // here.
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Converts a collection of CLR structures to DataTable.
        /// </summary>
        /// <typeparam name="T">The type of collection elements.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <returns>The DataTable resulted from converting collection.</returns>
        public static DataTable ConvertToDataTable<T>(IEnumerable<T> collection) where T : class
        {
            if (collection == null)
            {
                return null;
            }

            // Columns come from the properties of the declared type T, named after each property,
            // not from the run-time type of the items.
            PropertyInfo[] properties = typeof(T).GetProperties();
            DataTable collectionDataTable = new DataTable();

            foreach (PropertyInfo property in properties)
            {
                Type propType = property.PropertyType;

                // A DataColumn cannot take a Nullable<T> type, so the column gets the underlying
                // type, for example int for int?.
                if(isNullableType(propType))
                {
                    propType = propType.GetGenericArguments()[0];
                }

                collectionDataTable.Columns.Add(new DataColumn(property.Name, propType));
            }

            foreach (T item in collection)
            {
                // item can be null
                if (item != null)
                {
                    DataRow collectionDataRow = collectionDataTable.NewRow();

                    foreach (PropertyInfo property in properties)
                    {
                        if(isNullableType(property.PropertyType))
                        {
                            object value = property.GetValue(item, null);
                            if(value == null)
                            {
                                // A null value of a nullable property is stored as DBNull.Value,
                                // because the column has the underlying non-nullable type.
                                collectionDataRow[property.Name] = DBNull.Value;
                            }
                            else
                            {
                                collectionDataRow[property.Name] = value;
                            }
                        }
                        else
                        {
                            collectionDataRow[property.Name] = property.GetValue(item, null);
                        }
                    }

                    collectionDataTable.Rows.Add(collectionDataRow);
                }
            }
            return collectionDataTable;
        }

        /// <summary>
        /// Tests collections for equality.
        /// </summary>
        /// <param name="collectionA">The first collection.</param>
        /// <param name="collectionB">The second collection.</param>
        /// <returns>
        /// 	<c>true</c> if collection can be considered equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool AreEqual(ICollection collectionA, ICollection collectionB)
        {
            // This also covers both collections being null.
            if (ReferenceEquals(collectionA, collectionB))
            {
                return true;    // Avoid additional checks if the same references.
            }

            if (collectionA == null || collectionB == null)
            {
                return false;
            }

            // With equal counts, it is enough that every element of B is found in A. Duplicates
            // are not matched one to one, so {1, 1, 2} and {1, 2, 2} count as equal.
            if (collectionA.Count != collectionB.Count)
            {
                return false;
            }

            return Contains(collectionA, collectionB);
        }

        /// <summary>
        /// Tests collections for equality.
        /// </summary>
        /// <param name="collectionA">The first collection.</param>
        /// <param name="collectionB">The second collection.</param>
        /// <returns><c>true</c> if collections are equal; otherwise, <c>false</c>.</returns>
        public static bool Equals(ICollection collectionA, ICollection collectionB)
        {
            // This static Equals takes two ICollection arguments. Calls in this class with two
            // plain object arguments still resolve to object.Equals, because this overload does
            // not apply to them.
            return CollectionsUtil.AreEqual(collectionA, collectionB);
        }

        /// <summary>
        /// Tests if collections contain each other.
        /// </summary>
        /// <param name="collectionA">The first collection.</param>
        /// <param name="collectionB">The second collection.</param>
        /// <returns>
        /// <c>true</c> if the first collection contains all elements of the second one; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(ICollection collectionA, ICollection collectionB)
        {
            if (collectionA == null && collectionB == null)
            {
                return true;
            }

            if (collectionA == null)
            {
                return false;
            }

            // A null second collection counts as contained in any non-null collection, while a
            // null first collection contains only null.
            if (collectionB == null)
            {
                return true;
            }

            // Each element of B scans A from the start, so the cost is the product of the two
            // counts.
            foreach (object b in collectionB)
            {
                bool found = false;

                foreach (object a in collectionA)
                {
                    // This resolves to object.Equals, because the ICollection overload does not
                    // apply to two object arguments.
                    if (Equals(a, b))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns empty array if collection is null or collection otherwise
        /// </summary>
        /// <typeparam name="T">Type of the collection elements</typeparam>
        public static T[] EnsureNotNull<T>(T[] collection)
        {
            // A non-null array is returned as the same instance, not copied.
            return collection == null ? new T[0] : collection;
        }

        /// <summary>
        /// Creates new instance of collection if it is null or returns collection otherwise
        /// </summary>
        /// <typeparam name="TCollection">Type of the collection</typeparam>
        public static TCollection EnsureNotNull<TCollection>(TCollection collection) where TCollection : class, ICollection, new()
        {
            return collection == null ? new TCollection() : collection;
        }

        /// <summary>
        /// Gets element rom the collection with an index offset from the begin of the queue.
        /// </summary>
        /// <typeparam name="T">A type of the collection items.</typeparam>
        /// <param name="col">A collection.</param>
        /// <param name="index">An index of element (begin index is 0).</param>
        /// <returns>the element</returns>
        /// <remarks>
        /// <para>This method uses enumerator (foreach for example) so it extracts element from the begin of the queue</para>
        /// </remarks>
        public static T GetElement<T>(IEnumerable<T> col, int index)
        {
            return GetElement(col.GetEnumerator(), index);
        }
        
        public static T GetElement<T>(IEnumerator<T> enumerator, int index)
        {
            // MoveNext is called index + 1 times, so index 2 gives the third element. Index must
            // be at least 0 and less than the number of items, or Current is read outside the
            // sequence.
            while(index-- >= 0 && enumerator.MoveNext())
            {}
            return enumerator.Current;
        }

        /// <summary>
        /// Returns set of elements from both dictionaries
        /// </summary>
        public static IDictionary<TKey, TValue> UnionDictionaries<TKey, TValue>(
            IDictionary<TKey, TValue> first,
            IDictionary<TKey, TValue> second)
        {
            // The result is a new dictionary with the default key comparer, whatever comparers the
            // inputs use.
            Dictionary<TKey, TValue> index = new Dictionary<TKey, TValue>();

            foreach (KeyValuePair<TKey, TValue> kvp in first)
            {
                index[kvp.Key] = kvp.Value;
            }
            // The second dictionary is copied last, so on a duplicate key its value wins: first
            // {a: 1} and second {a: 2} give {a: 2}.
            foreach (KeyValuePair<TKey, TValue> kvp in second)
            {
                index[kvp.Key] = kvp.Value;
            }

            return index;
        }

        /// <summary>
        /// Check collections for intersection.
        /// </summary>
        public static bool Intersects(ICollection<string> firstCollection, IEnumerable<string> secondCollection)
        {
            if ((firstCollection == null) || (secondCollection == null))
            {
                return false;
            }

            foreach (string value in secondCollection)
            {
                // The lookup uses firstCollection's own Contains, so a set with a custom comparer
                // matches by that comparer.
                if (firstCollection.Contains(value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Performs action on collection items.
        /// </summary>
        public static void ForEach<TItem>(this IEnumerable<TItem> items, Action<TItem> action)
        {
            // A null sequence or a null action silently does nothing. On a List<T> the instance
            // method List<T>.ForEach is chosen over this extension.
            if ((items == null) || (action == null))
            {
                return;
            }

            foreach (TItem item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// Finds first index of the specified sub-sequence in the specified sequence. All negative values mean that the sub-sequence isn't exist in the sequence.
        /// </summary>
        public static int FindSubsequence<T>(IList<T> sequence, IList<T> subsequence)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(sequence, "sequence");

            // IsEmpty treats a null sub-sequence as empty, so this returns 0 even for an empty
            // sequence.
            if (CollectionsUtil.IsEmpty(subsequence))
            {
                return 0;   // No sub-sequence = the sequence starts with the empty sub-sequence.
            }

            int sequenceLength = sequence.Count;
            int subSequenceLength = subsequence.Count;
            // An empty sequence with a non-empty sub-sequence throws here rather than returning
            // -1.
            QUAREVIAUtils.VerifyArgument(sequenceLength != 0, "Sequence mustn't be empty.");
            QUAREVIAUtils.VerifyArgument(subSequenceLength != 0, "Sub-sequence mustn't be empty.");

            // The search is Knuth-Morris-Pratt: on a mismatch the sub-sequence index falls back
            // along the prefix function, and the sequence index never moves back.
            int[] preffixFunction = getPrefixFunction(subsequence);

            int currSequenceIndex = 0;     // The current index in the sequence.
            int currSubSequenceIndex = 0;  // The current index in the sub-sequence.
            while (currSequenceIndex < sequenceLength && currSubSequenceIndex < subSequenceLength)
            {
                // The index can fall to -1 when no prefix fits, and the increment below makes it 0
                // again. Equals here is object.Equals, because T does not convert to ICollection.
                while (currSubSequenceIndex >= 0 && !Equals(sequence[currSequenceIndex], subsequence[currSubSequenceIndex]))
                {
                    currSubSequenceIndex = preffixFunction[currSubSequenceIndex];
                }

                currSequenceIndex++;
                currSubSequenceIndex++;
            }

            if (currSubSequenceIndex == subSequenceLength)
            {
                // For example, {1, 2, 1, 2, 3} and {1, 2, 3} end with indexes 5 and 3, so the
                // result is 2.
                return currSequenceIndex - currSubSequenceIndex;    // We have found the sub-sequence.
            }

            return -1;  // We haven't found the sub-sequence.
        }

        /// <summary>
        /// Returns prefix function for the sub-sequence. The function is an array where the length of the array equals to the length of the sub-sequence and each element, corresponding the element with the same position in the sub-sequence contains a position of the longest preffix of the sub-sequence, which is a suffix of the sub-sequence minus the element with currently processed position. All negative values mean that no such preffix exists.
        /// </summary>
        private static int[] getPrefixFunction<T>(IList<T> subsequence)
        {
            int length = subsequence.Count;
            int[] prefixFunction = new int[length];

            int currIndex = 0;  // The index of the element which we should process in the current iteration.

            int preffixIndex = -1;  // The length of the longest suffix, that is prefix and doesn't contain the element with the currIndex position.
            // The caller ensures the sub-sequence is not empty, so element 0 exists. For {1, 2, 3}
            // the function is {-1, 0, 0}, and for {1, 1, 2} it is {-1, -1, 1}.
            prefixFunction[0] = -1; // The first element always contains -1. No smallerr preffix can be found (not possible initially).

            while (currIndex < length - 1)  // -1, because we don't need to evaluate the last element, since the preffix can't be longer than the whole sub-string.
            {
                while (preffixIndex >= 0 && !Equals(subsequence[currIndex], subsequence[preffixIndex]))
                {
                    preffixIndex = prefixFunction[preffixIndex];
                }
                
                currIndex++;

                preffixIndex++;
                // Check if we have the longest (smallest possible because of the while cycle) sub-string.
                if (Equals(subsequence[currIndex], subsequence[preffixIndex]))
                {
                    // When the element equals the one at the fallback position, that position's
                    // value is taken over, because a mismatch there would fail the same way.
                    prefixFunction[currIndex] = prefixFunction[preffixIndex];
                }
                else
                {
                    prefixFunction[currIndex] = preffixIndex;
                }
            }

            return prefixFunction;
        }

        /// <summary>
        /// Returns first element found by specified predicate.
        /// </summary>
        public static T Find<T>(IEnumerable<T> items, Predicate<T> predicate)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(items, "items");
            QUAREVIAUtils.VerifyArgumentNotNull(predicate, "predicate");

            foreach (T item in items)
            {
                if (predicate(item))
                {
                    return item;
                }
            }

            // When nothing matches, default(T) is returned, which cannot be told apart from a
            // matching default item; Exists answers that.
            return default(T);
        }


        /// <summary>
        /// Finds first element found by specified predicate.
        /// And returns whether the element exist
        /// </summary>
        public static bool Exists<T>(IEnumerable<T> items, Predicate<T> predicate)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(items, "items");
            QUAREVIAUtils.VerifyArgumentNotNull(predicate, "predicate");

            foreach (T item in items)
            {
                if (predicate(item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the index of the item in the list with reference comparison of items.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the list items.
        /// </typeparam>
        /// <param name="list">
        /// The list to search in items in.
        /// </param>
        /// <param name="item">
        /// The item for search.
        /// </param>
        /// <returns>
        /// The index of the <paramref name="item"/> or -1 otherwise.
        /// </returns>
        public static int IndexOfReference<T>(IList<T> list, T item)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(list, "list");

            for (int idx = 0; idx < list.Count; idx++)
            {
                // A match needs items of a reference type: value-type items are boxed separately
                // and never compare equal here.
                if(ReferenceEquals(list[idx], item))
                {
                    return idx;
                }
            }
            return -1;
        }

        #endregion
    }
}
