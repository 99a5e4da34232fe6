using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Compares a pair of lists to find all pairs of identical and unique (non-overlaped) items.
    /// </summary>
    public class ListComparer<T> where T : IComparable<T>
    {
        #region properties

        /// <summary>
        /// Contains a list of unique items, the remainder of the right input list.
        /// </summary>
        public IEnumerable<T> RightListUniqueItems
        {
            get { return _rightListUniqueItems; }
        }

        /// <summary>
        /// Contains a list of unique items, the remainder of the left input list.
        /// </summary>
        public IEnumerable<T> LeftListUniqueItems
        {
            get { return _leftListUniqueItems; }
        }

        /// <summary>
        /// Contains a list of right items with pairs identical to the items of the left list.
        /// </summary>
        public IEnumerable<T> RightListOverlappedItems
        {
            get { return _rightListOverlappedItems; }
        }

        /// <summary>
        /// Contains a list of left items with pairs identical to the items of the right list.
        /// </summary>
        public IEnumerable<T> LeftListOverlappedItems
        {
            get { return _leftListOverlappedItems; }
        }

        /// <summary>
        /// Contains left input list items.
        /// </summary>
        protected IEnumerable<T> left
        {
            get { return _left; }
        }

        /// <summary>
        /// Contains right input list items.
        /// </summary>
        protected IEnumerable<T> right
        {
            get { return _right; }
        }

        #endregion

        #region fields

        private IList<T> _rightListUniqueItems = new List<T>();
        private IList<T> _leftListUniqueItems = new List<T>();
        private IList<T> _rightListOverlappedItems = new List<T>();
        private IList<T> _leftListOverlappedItems = new List<T>();

        private readonly IEnumerable<T> _left;      // Contains left input list.
        private readonly IEnumerable<T> _right;      // Contains right input list.

        protected ProcessOverlappedItemCallback processOverlappedItem;    // An event for overlapped items processing.

        #endregion

        #region constructors

        /// <summary>
        /// Initializes this object and sorts input lists.
        /// </summary>
        /// <param name="left">Left input list of items to be compared.</param>
        /// <param name="right">Right input list of items to be compared.</param>
        /// <param name="processOverlappedItem">Event to be altered each time overlapped items are found.</param>
        public ListComparer(IEnumerable<T> left,
                            IEnumerable<T> right,
                            ProcessOverlappedItemCallback processOverlappedItem)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(left, "left");
            QUAREVIAUtils.VerifyArgumentNotNull(right, "right");

            _left = left;
            _right = right;
            this.processOverlappedItem = processOverlappedItem;

            // RunComparison is virtual and runs inside this constructor, before any derived
            // constructor body. An override, and the overlap callback, see a derived object whose
            // constructor has not yet run.
            RunComparison();
        }

        #endregion

        #region methods

        /// <summary>
        /// Splits list on three: unique for left list, unique for right list, and the split for overlapped items.
        /// </summary>
        protected virtual void RunComparison()
        {
            // The lists containing the sorted input items:
            List<T> leftSortedList = new List<T>(left);
            // The inputs are copied before sorting, so the caller's sequences are enumerated once
            // and never reordered. Every result list comes out in sorted order.
            List<T> rightSortedList = new List<T>(right);
            leftSortedList.Sort();
            rightSortedList.Sort();

            // Held as IEnumerator<T> so the same enumerator object, still positioned on its
            // current item, is handed to saveListRemainder.
            IEnumerator<T> leftListEnumerator = (IEnumerator<T>)leftSortedList.GetEnumerator();
            IEnumerator<T> rightListEnumerator = (IEnumerator<T>)rightSortedList.GetEnumerator();

            bool moveLeftNext = leftListEnumerator.MoveNext();
            bool moveRightNext = rightListEnumerator.MoveNext();

            // This is a merge walk over the two sorted copies. Example: left [1,2,2,4] and right
            // [2,3,4,5] give left unique [1,2], right unique [3,5], and overlapped pairs (2,2) and
            // (4,4). Duplicates pair one-to-one.
            while (moveLeftNext & moveRightNext)
            {
                const string emptyElement = "ListComparer encountered an empty element in one of its lists.";
                QUAREVIAUtils.Verify(leftListEnumerator.Current != null, emptyElement);
                QUAREVIAUtils.Verify(rightListEnumerator.Current != null, emptyElement);
                int res = compareAndSave(leftListEnumerator.Current, rightListEnumerator.Current);

                bool holdLeft;
                bool holdRight;
                // A positive result means the left item is greater. The right item was saved as
                // unique, so only the right side advances, and the reverse for a negative result.
                if (res > 0)
                {
                    holdLeft = true;
                    holdRight = false;
                }
                else if (res < 0)
                {
                    holdLeft = false;
                    holdRight = true;
                }
                else
                {
                    holdLeft = false;
                    holdRight = false;
                }

                if (!holdLeft)
                {
                    moveLeftNext = leftListEnumerator.MoveNext();
                }

                if (!holdRight)
                {
                    moveRightNext = rightListEnumerator.MoveNext();
                }
            }

            // True means Current holds an item that has not been compared yet. It belongs to the
            // remainder.
            if (moveLeftNext)
            {
                // Save the rest of the left list.
                saveListRemainder(addToLeftUniqueItems, leftListEnumerator);
            }

            if (moveRightNext)
            {
                // Save the rest of the right list.
                saveListRemainder(addToRightUniqueItems, rightListEnumerator);
            }
        }

        /// <summary>
        /// Add item to the list that contains unique items of the left list.
        /// </summary>
        /// <param name="item">Item to be added.</param>
        protected void addToLeftUniqueItems(T item)
        {
            _leftListUniqueItems.Add(item);
        }

        /// <summary>
        /// Add item to the list that contains unique items of the right list.
        /// </summary>
        /// <param name="item">Item to be added.</param>
        protected void addToRightUniqueItems(T item)
        {
            _rightListUniqueItems.Add(item);
        }

        /// <summary>
        /// Add item to the list that contains specific items of the left list.
        /// </summary>
        /// <param name="item">Item to be added.</param>
        protected void addToLeftOverlappedItems(T item)
        {
            _leftListOverlappedItems.Add(item);
        }

        /// <summary>
        /// Add item to the list that contains specific items of the right list.
        /// </summary>
        /// <param name="item">Item to be added.</param>
        protected void addToRightOverlappedItems(T item)
        {
            _rightListOverlappedItems.Add(item);
        }

        /// <summary>
        /// Compares two items from both lists, adds each item to the corresponding overlapped or unique list.
        /// </summary>
        /// <param name="leftItem">Left list item.</param>
        /// <param name="rightItem">Right list item.</param>
        /// <returns>Comparison result.</returns>
        private int compareAndSave(T leftItem, T rightItem)
        {
            // The walk only pairs correctly if CompareTo orders items the same way Sort does. Sort
            // uses the default comparer, which calls this CompareTo for IComparable<T> items.
            int comparisonResult = leftItem.CompareTo(rightItem);

            if (comparisonResult == 0)
            {
                // Items are equal.
                if (processOverlappedItem != null)
                {
                    // The callback fires before the pair is added, so inside it the current items
                    // are not yet in the overlapped lists.
                    processOverlappedItem(this, leftItem, rightItem);
                }

                addToLeftOverlappedItems(leftItem);
                addToRightOverlappedItems(rightItem);
            }
            else if (comparisonResult > 0)
            {
                // Right item is less than left one.
                addToRightUniqueItems(rightItem);
            }
            else
            {
                // Left item is less than right one.
                addToLeftUniqueItems(leftItem);
            }

            return comparisonResult;
        }

        /// <summary>
        /// Adds the rest of the list to the list of unique items.
        /// </summary>
        /// <param name="addItemDelegate">A delegate function to add unique item to a proper list.</param>
        /// <param name="remainder">The rest of the list to be saved.</param>
        private static void saveListRemainder(AddItemDelegate<T> addItemDelegate, IEnumerator<T> remainder)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(addItemDelegate, "addItemDelegate");

            // The do/while saves Current before calling MoveNext. This requires the enumerator to
            // already be on a valid item, which the callers guarantee.
            do
            {
                addItemDelegate(remainder.Current);
            } while (remainder.MoveNext());
        }

        #endregion

        #region building blocks

        #region Universal delegate

        /// <summary>
        /// The uiniversal delegate for adding the unique list item.
        /// </summary>
        /// <typeparam name="ItemType">The type of the listo item.</typeparam>
        /// <param name="item">The item to be added.</param>
        protected delegate void AddItemDelegate<ItemType>(ItemType item);

        #endregion

        #region Events

        /// <summary>
        /// The overlapped list items notification strategy. Provides list items for specific processing. 
        /// Parameters:
        /// sender - Pointer to this ListComparer.
        /// leftItem - The current overlapped item of the left input list.
        /// rightItem - The current overlapped item of the right input list.
        /// </summary>
        /// <param name="sender">The sender this callback is called from.</param>
        /// <param name="leftItem">The current overlapped item of the left input list.</param>
        /// <param name="rightItem">The current overlapped item of the right input list.</param>
        public delegate void ProcessOverlappedItemCallback(object sender, T leftItem, T rightItem);

        #endregion

        #endregion
    }
}
