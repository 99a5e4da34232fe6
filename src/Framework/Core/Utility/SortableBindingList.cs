/*
 * Lets bound views sort this BindingList<T>, either through the IBindingList sort hook or by
 * calling Sort with the default ordering, a delegate or a comparer. Each operation works on the
 * List<T> behind Items and then raises a single Reset ListChanged event, so listeners reread the
 * whole list. If the wrapped list is not a List<T>, every Sort overload and AddRange returns
 * without doing anything.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace QUAREVIA.Framework.Core.Utility {

    public class SortableBindingList<T> : BindingList<T>{
        /// <summary>
        /// Only ApplySortCore sets this field and _sortDirection; the Sort overloads leave both
        /// unchanged, so SortProperty can still name the property from an earlier sort.
        /// </summary>
        private PropertyDescriptor _sortProperty;
        private ListSortDirection _sortDirection;
        private bool _isSorted;

        public SortableBindingList() : base() { }
        /// <summary>
        /// Wraps the given list rather than copying it, so sorting only works when that list is a
        /// List&lt;T&gt;.
        /// </summary>
        public SortableBindingList(IList<T> list) : base(list) { }

        public void Sort(){
            // List<T>.Sort is not stable, so equal items may change their relative order. With no
            // comparer it uses Comparer<T>.Default, which throws when T has no comparison.
            List<T> items = Items as List<T>;
            if (items == null) {
                return;
            }
            items.Sort();
            _isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
        public void Sort(Comparison<T> comparision){
            List<T> items = Items as List<T>;
            if (items == null) {
                return;
            }
            items.Sort(comparision);
            _isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
        public void Sort(IComparer<T> comparer){
            List<T> items = Items as List<T>;
            if (items == null) {
                return;
            }
            items.Sort(comparer);
            _isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
        public void Sort(Int32 index, Int32 count, IComparer<T> comparer){
            List<T> items = Items as List<T>;
            if (items == null) {
                return;
            }
            items.Sort(index, count, comparer);
            _isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
        /// <summary>
        /// Adding through Items skips BindingList's per-item events, so one Reset event stands in
        /// for them. The sorted flag is cleared because appended items can break the order.
        /// </summary>
        public void AddRange(IEnumerable<T> collection){
            List<T> items = Items as List<T>;
            if (items == null) {
                return;
            }
            items.AddRange(collection);
            _isSorted = false;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override PropertyDescriptor SortPropertyCore {
            get { return _sortProperty; }
        }
        protected override ListSortDirection SortDirectionCore {
            get { return _sortDirection; }
        }
        protected override Boolean IsSortedCore {
            get { return _isSorted; }
        }
        protected override Boolean SupportsSortingCore {
            get { return true; }
        }

        /// <summary>
        /// IBindingList.ApplySort reaches this method, for example when a grid column header is
        /// clicked. The property and direction are stored before sorting so that the Core getters
        /// report them afterwards.
        /// </summary>
        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction) {
            List<T> items = Items as List<T>;
            if (items == null) {
                return;
            }
            _sortProperty = prop;
            _sortDirection = direction;
            PropertyComparer<T> pc = new PropertyComparer<T>(_sortProperty, _sortDirection);
            items.Sort(pc);
            _isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
        /// <summary>
        /// Reads the named property from each item by reflection on the item's runtime type, not
        /// through the descriptor's own GetValue.
        /// </summary>
        private class PropertyComparer<Tparam> : IComparer<Tparam> {
            private PropertyDescriptor _propertyDescriptor;
            private ListSortDirection _sortDirection;

            public PropertyComparer(PropertyDescriptor property, ListSortDirection direction) {
                if (property == null) {
                    throw new ArgumentNullException("property");
                }
                // Rejects integers cast to ListSortDirection that are neither Ascending nor
                // Descending.
                if (!Enum.IsDefined(typeof(ListSortDirection), direction)) {
                    throw new InvalidEnumArgumentException("direction", (Int32)direction, typeof(ListSortDirection));
                }
                _propertyDescriptor = property;
                _sortDirection = direction;
            }

            public Int32 Compare(Tparam x, Tparam y) {
                Object xValue = getPropertyValue(x, _propertyDescriptor.Name);
                Object yValue = getPropertyValue(y, _propertyDescriptor.Name);
                if (_sortDirection == ListSortDirection.Ascending) {
                    return compareAscending(xValue, yValue);
                } else {
                    return compareDescending(xValue, yValue);
                }
            }

            private Object getPropertyValue(Tparam value, String property) {
                return value.GetType().GetProperty(property).GetValue(value, null);
            }
            /// <summary>
            /// Nulls sort first and IComparable values use CompareTo. Non-comparable values that
            /// are Equals tie, and any others are ordered by their ToString results. Example: 3,
            /// null, 1 sorts ascending as null, 1, 3.
            /// </summary>
            private Int32 compareAscending(Object x, Object y) {
                if (x == null && y == null) {
                    return 0;
                }else if (x == null) {
                    return -1;
                }else if (y == null) {
                    return 1;
                }else if (x is IComparable) {
                    return ((IComparable)x).CompareTo(y);
                }else if (x.Equals(y)) {
                    return 0;
                } else {
                    return x.ToString().CompareTo(y.ToString());
                }
            }
            /// <summary>
            /// Negates the ascending result, so 3, null, 1 becomes 3, 1, null and nulls go last.
            /// </summary>
            private Int32 compareDescending(Object x, Object y) {
                return -(compareAscending(x,y));
            }
        }
    }
}
