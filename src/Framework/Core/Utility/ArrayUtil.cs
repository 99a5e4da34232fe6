/*
 * Static helpers that compare arrays, lists, sequences and dictionaries by content, slice arrays
 * and turn sequences or bytes into text. Each equality helper counts the same reference, two nulls
 * included, as equal, and a single null as unequal, before it compares items one by one. The text
 * helpers join items with a separator and give an empty string for a null sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Comparison, slicing and text of arrays, lists and dictionaries.
    /// </summary>
    public static class ArrayUtil
    {
        /// <summary>
        /// Array.Copy throws when the range runs past the source, e.g. offset 3 and length 3 on a
        /// 5-item array.
        /// </summary>
        public static T[] Slice<T>(T[] source, int offset, int length)
        {
            T[] result = new T[length];
            Array.Copy(source, offset, result, 0, length);
            return result;
        }

        public static bool ArrayEquals(Array left, Array right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (left == null || right == null || left.Length != right.Length)
            {
                return false;
            }
            for (int i = 0; i < left.Length; i++)
            {
                // Items are boxed and compared by object.Equals, so two null items count as equal,
                // and a boxed int never equals a boxed long.
                if (!Equals(left.GetValue(i), right.GetValue(i)))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool ListEquals<T>(this IList<T> left, IList<T> right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (left == null || right == null || left.Count != right.Count)
            {
                return false;
            }
            // The default comparer uses IEquatable<T> when T implements it, so value types are
            // compared without boxing.
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < left.Count; i++)
            {
                if (!comparer.Equals(left[i], right[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool EnumerableEquals<T>(IEnumerable<T> left, IEnumerable<T> right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            // SequenceEqual also uses default equality and fails as soon as one sequence ends
            // before the other.
            return left != null && right != null && left.SequenceEqual(right);
        }

        public static bool DictionariesEquals<TKey, TValue>(IDictionary<TKey, TValue> left, IDictionary<TKey, TValue> right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            // With equal counts, finding every left key in right with an equal value proves the
            // same contents: {a:1} against {a:1, b:2} fails here on count.
            if (left == null || right == null || left.Count != right.Count)
            {
                return false;
            }
            EqualityComparer<TValue> comparer = EqualityComparer<TValue>.Default;
            foreach (KeyValuePair<TKey, TValue> pair in left)
            {
                TValue value;
                // The lookup uses right's key comparer, so two dictionaries with different
                // comparers may disagree on keys.
                if (!right.TryGetValue(pair.Key, out value) || !comparer.Equals(pair.Value, value))
                {
                    return false;
                }
            }
            return true;
        }

        public static string EnumerableToString<T>(this IEnumerable<T> items)
        {
            return EnumerableToString(items, ", ");
        }

        public static string EnumerableToString<T>(this IEnumerable<T> items, string separator)
        {
            // Convert.ToString on a boxed null gives an empty string, so {1, null, 3} reads "1, ,
            // 3".
            return EnumerableToString(items, separator, item => Convert.ToString(item));
        }

        public static string EnumerableToString<T>(this IEnumerable<T> items, string separator, Func<T, string> toString)
        {
            // ToArray feeds the array overload of string.Join.
            return items == null ? string.Empty : string.Join(separator, items.Select(toString).ToArray());
        }

        /// <summary>
        /// Only the first length bytes are written, two uppercase hex digits each: {0x0A, 0xFF}
        /// with length 2 gives "0AFF"; a length past the array's end throws.
        /// </summary>
        public static string ByteArrayAsHexString(byte[] bytes, int length)
        {
            StringBuilder builder = new StringBuilder(length * 2);
            for (int i = 0; i < length; i++)
            {
                builder.Append(bytes[i].ToString("X2"));
            }
            return builder.ToString();
        }
    }
}
