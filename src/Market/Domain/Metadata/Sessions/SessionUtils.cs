/*
 * Provides a generic binary search that returns either a match index or the complement of the
 * insertion point. It also provides internal day-of-week helpers that turn two weekdays into a
 * signed day offset. Two sorted-list helpers bring a destination list in line with a source list
 * by key, either updating entries in place or replacing the contents with clones.
 */
#region Using Directives
using System;
using System.Collections.Generic;

using QUAREVIA.Framework.Domain.DataContract;
#endregion

namespace QUAREVIA.Market.Domain.Metadata.Sessions {
  //=========================================================================
  /// <summary>
  /// Contains static helper methods for lists
  /// </summary>
  public class SessionUtils {
    //=======================================================================
    /// <summary>
    /// Allows to binary search for the given value in the list
    /// </summary>
    /// <returns>
    /// The zero-based index of value in the sorted List&lt;T&gt;, if value is found;
    /// otherwise, a negative number
    /// </returns>
    public static Int32 BinarySearch<TItem, TSearch>(IList<TItem> list, TSearch value)
      where TSearch : IComparable {
      // Only the list is null-checked; a null value would throw when CompareTo is called on it.
      if (list == null) {
        throw new ArgumentNullException("list");
      }

      Int32 startIndex = 0;
      // For an empty list this is -1, so the loop is skipped and the method returns ~0 = -1.
      Int32 endIndex = list.Count - 1;

      while (startIndex <= endIndex) {
        // Halving the difference avoids the overflow that start + end could cause on very large
        // lists.
        Int32 middleIndex = startIndex + ((endIndex - startIndex) >> 1);

        // The list must be sorted ascending in the order the search value's CompareTo defines.
        Int32 nCompareResult = value.CompareTo(list[middleIndex]);
        if (nCompareResult < 0) {
          endIndex = middleIndex - 1;
        } else if (nCompareResult > 0) {
          startIndex = middleIndex + 1;
        } else {
          return middleIndex;
        }
      }

      // Returns the complement of the insertion point. For example, searching 25 in [10,20,30]
      // narrows to start 2 and returns ~2 = -3, and ~(-3) gives back index 2.
      return ~startIndex;
    }
  }

  internal static class SessionDescriptorUtility {

    /// <summary>
    /// Calculates the offset in days of the open day from the trading day.
    /// </summary>
    /// <param name="openDOW">dow of open date</param>
    /// <param name="tradingDOW">dow of trading date</param>
    /// <returns>offset in days</returns>
    public static Int32 CalcOpenDayOffsetFromTradingDay(DayOfWeek openDOW, DayOfWeek tradingDOW) {
      // Wraps the raw difference into -3..3. For example, open Sunday (0) and trading Friday (5)
      // gives -5, which becomes 0+7-5 = 2; open Saturday (6) and trading Monday (1) gives 5, which
      // becomes 6-8 = -2.
      Int32 diff = openDOW - tradingDOW;
      if (Math.Abs(diff) > 3) {
        if (openDOW > tradingDOW) {
          diff = openDOW - (tradingDOW + 7);
        } else {
          diff = openDOW + 7 - tradingDOW;
        }
      }
      return diff;
    }

    public static Int32 OffsetFromDay(DayOfWeek startDOW, DayOfWeek endDow, bool calculateAsForward) {
      // Forward gives 0..6, for example Friday to Monday is 8-5 = 3. Backward gives -6..0, for
      // example Monday to Friday is 5-8 = -3.
      if (calculateAsForward) {
        endDow = endDow < startDOW ? endDow + 7 : endDow;
      } else {
        startDOW = startDOW < endDow ? startDOW + 7 : startDOW;
      }
      return endDow - startDOW;
    }

    public static void AssignList<TKey, T>(SortedList<TKey, T> srcValues, SortedList<TKey, T> destValues, bool removeExtraObjects)
      where T : IAssignable {
      QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgumentNotNull(srcValues, "Source list to assign cannot be null!");
      QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgumentNotNull(destValues, "Destination list to be assigned cannot be null!");

      foreach (var valuePair in srcValues) {
        T equivalentValue;
        if (destValues.TryGetValue(valuePair.Key, out equivalentValue)) {
          // An existing destination object is updated in place, so references to it elsewhere see
          // the new values.
          equivalentValue.Assign(valuePair.Value);
        } else {
          // A missing key gets the source object itself, so both lists then share that instance.
          destValues.Add(valuePair.Key, valuePair.Value);
        }
      }

      if (removeExtraObjects) {
        // Keys are collected first because removing from a SortedList while enumerating it throws.
        List<TKey> keysToRemove = new List<TKey>();
        foreach (var valuePair in destValues) {
          T value;
          if (!srcValues.TryGetValue(valuePair.Key, out value)) {
            keysToRemove.Add(valuePair.Key);
          }
        }

        for (int i = 0; i < keysToRemove.Count; ++i) {
          destValues.Remove(keysToRemove[i]);
        }
      }
    }

    public static void CloneList<TKey, T>(SortedList<TKey, T> srcValues, SortedList<TKey, T> destValues)
      where T : ICloneable {
      QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgumentNotNull(srcValues, "Source list to assign cannot be null!");
      QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgumentNotNull(destValues, "Destination list to be assigned cannot be null!");
      // The destination is emptied first, so a Clone that throws partway leaves it holding only
      // the entries added so far.
      destValues.Clear();
      foreach (var valuePair in srcValues) {
        destValues.Add(valuePair.Key, (T)valuePair.Value.Clone());
      }
    }
  }
}
