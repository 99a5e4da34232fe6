/*
 * Sorts any IList stably with a top-down merge sort, in generic and non-generic forms that share
 * the same logic. Sort checks its arguments, allocates one scratch array and starts the recursion.
 * divideList halves the index range, and merge joins two adjacent sorted runs in place. Every
 * merge call shares the scratch array, which works because each merge finishes before the next one
 * begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility {
    public static class StableSort {
        public static void Sort<T>(IList<T> listToSort, IComparer<T> comparer) {
            if (listToSort == null || comparer == null) {
                throw new ArgumentNullException("list or comparer is null");
            }
            if (listToSort.Count < 2) {
                return;
            }
            // Only a left run is ever copied out, and it is never longer than half the list
            // rounded up. For 5 items the first split is 0..2, three elements, which matches (5 +
            // 1) / 2 = 3.
            T[] tempArray = new T[(listToSort.Count + 1) / 2];
            divideList(listToSort, 0, listToSort.Count - 1, comparer, tempArray);
        }
        public static void Sort(IList listToSort, IComparer comparer) {
            if (listToSort == null || comparer == null) {
                throw new ArgumentNullException("list or comparer is null");
            }
            if (listToSort.Count < 2) {
                return;
            }
            Object[] tempArray = new Object[(listToSort.Count + 1) / 2];
            divideList(listToSort, 0, listToSort.Count - 1, comparer, tempArray);
        }

        private static void divideList<T>(IList<T> listToSort, Int32 lowIndex, Int32 highIndex, IComparer<T> comparer, T[] dummyArray) {
            // A range of one element is already sorted, and that ends the recursion.
            if (lowIndex < highIndex) {
                Int32 middleIndex = (lowIndex + highIndex) / 2;
                divideList(listToSort, lowIndex, middleIndex, comparer, dummyArray);
                divideList(listToSort, middleIndex + 1, highIndex, comparer, dummyArray);
                merge(listToSort, lowIndex, middleIndex, highIndex, comparer, dummyArray);
            }
        }
        private static void merge<T>(IList<T> listToSort, Int32 lowIndex, Int32 middleIndex, Int32 highIndex, IComparer<T> comparer, T[] dummyArray) {
            Int32 tempIndex = 0;
            Int32 firstHalfIndex = lowIndex;
            // Copies the left run into scratch, which frees its slots in the list for merged
            // output.
            while (firstHalfIndex <= middleIndex) {
                dummyArray[tempIndex++] = listToSort[firstHalfIndex++];
            }
            tempIndex = 0;
            Int32 orgArrayIndex = lowIndex;
            // The write position never passes firstHalfIndex, so no unread right-run element is
            // overwritten. When the two meet, every scratch element has been placed. With [2, 1],
            // 2 goes to scratch, 1 is smaller and is written to slot 0, and the tail loop writes 2
            // to slot 1.
            while (orgArrayIndex < firstHalfIndex && firstHalfIndex <= highIndex) {
                // Taking the left element on ties keeps equal items in their original order, which
                // is what makes the sort stable.
                if (comparer.Compare(dummyArray[tempIndex], listToSort[firstHalfIndex]) <= 0) {
                    listToSort[orgArrayIndex++] = dummyArray[tempIndex++];
                } else {
                    listToSort[orgArrayIndex++] = listToSort[firstHalfIndex++];
                }
            }
            // Leftover scratch elements fill the remaining slots. Leftover right-run elements are
            // already in their final positions.
            while (orgArrayIndex < firstHalfIndex) {
                listToSort[orgArrayIndex++] = dummyArray[tempIndex++];
            }
        }

        
        private static void divideList(IList listToSort, Int32 lowIndex, Int32 highIndex, IComparer comparer, Object[] dummyArray) {
            if (lowIndex < highIndex) {
                Int32 middleIndex = (lowIndex + highIndex) / 2;
                divideList(listToSort, lowIndex, middleIndex, comparer, dummyArray);
                divideList(listToSort, middleIndex + 1, highIndex, comparer, dummyArray);
                merge(listToSort, lowIndex, middleIndex, highIndex, comparer, dummyArray);
            }
        }
        /// <summary>
        /// Same merge as the generic version, working on object elements through the non-generic
        /// IComparer.
        /// </summary>
        private static void merge(IList listToSort, Int32 lowIndex, Int32 middleIndex, Int32 highIndex, IComparer comparer, Object[] dummyArray) {
            Int32 tempIndex = 0;
            Int32 firstHalfIndex = lowIndex;
            while (firstHalfIndex <= middleIndex) {
                dummyArray[tempIndex++] = listToSort[firstHalfIndex++];
            }
            tempIndex = 0;
            Int32 orgArrayIndex = lowIndex;
            while (orgArrayIndex < firstHalfIndex && firstHalfIndex <= highIndex) {
                if (comparer.Compare(dummyArray[tempIndex], listToSort[firstHalfIndex]) <= 0) {
                    listToSort[orgArrayIndex++] = dummyArray[tempIndex++];
                } else {
                    listToSort[orgArrayIndex++] = listToSort[firstHalfIndex++];
                }
            }
            while (orgArrayIndex < firstHalfIndex) {
                listToSort[orgArrayIndex++] = dummyArray[tempIndex++];
            }
        }
    }
}
