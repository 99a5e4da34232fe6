/*
 * Extension helpers for null-or-empty tests on sequences and arrays, and a lazy random shuffle.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace QUAREVIA.Trader.Core.Utility {
  public static class EnumerableUtility {
    public static bool IsNullOrEmpty(this IEnumerable value) {
      return value == null || !value.GetEnumerator().MoveNext();
    }

    public static bool IsNullOrEmpty<T>(this T[] value) {
      return value == null || value.Length == 0;
    }

    public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source) {
      if (source == null) {
        throw new ArgumentNullException("source");
      }
      Random rng = new Random();
      List<T> buffer = source.ToList();
      for (int i = 0; i < buffer.Count; i++) {
        // Lazy Fisher-Yates: each step picks from the not-yet-yielded tail and moves buffer[i]
        // into the freed slot, e.g. [a,b,c] with j=2 yields c and leaves [a,b,a].
        int j = rng.Next(i, buffer.Count);
        yield return buffer[j];

        buffer[j] = buffer[i];
      }
    }
  }
}
