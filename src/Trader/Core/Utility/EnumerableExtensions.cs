/*
 * Comparer-driven Max and Min over any sequence: the plain forms throw InvalidOperationException
 * on an empty source, the OrDefault forms return default(T), and both hand off to a linear scan
 * that starts from the first item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAREVIA.Trader.Core.Utility {
  public static class EnumerableExtensions {

    public static T Max<T>(this IEnumerable<T> source, IComparer<T> comparer) {
      if (!source.Any()) {
        throw new InvalidOperationException();
      }

      return maxImpl(source, comparer);
    }

    public static T MaxOrDefault<T>(this IEnumerable<T> source, IComparer<T> comparer) {
      if (!source.Any()) {
        return default(T);
      }

      return maxImpl(source, comparer);
    }

    public static T Min<T>(this IEnumerable<T> source, IComparer<T> comparer) {
      if (!source.Any()) {
        throw new InvalidOperationException();
      }

      return minImpl(source, comparer);
    }

    public static T MinOrDefault<T>(this IEnumerable<T> source, IComparer<T> comparer) {
      if (!source.Any()) {
        return default(T);
      }

      return minImpl(source, comparer);
    }

    private static T maxImpl<T>(IEnumerable<T> source, IComparer<T> comparer) {
      T maxValue = source.First();

      // The source is enumerated up to three times (Any, First, Skip), so it must yield the same
      // items each time; the strict comparison keeps the earliest of several equal maxima.
      foreach (T item in source.Skip(1)) {
        if (comparer.Compare(item, maxValue) > 0) {
          maxValue = item;
        }
      }
      return maxValue;
    }

    private static T minImpl<T>(IEnumerable<T> source, IComparer<T> comparer) {
      T minValue = source.First();

      foreach (T item in source.Skip(1)) {
        if (comparer.Compare(item, minValue) < 0) {
          minValue = item;
        }
      }
      return minValue;
    }
  }
}
