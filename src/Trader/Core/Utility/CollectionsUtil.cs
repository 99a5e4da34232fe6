/*
 * Static helpers for copying, converting and comparing collections, all working by plain
 * enumeration with no shared state. Most of them pass a null input through, returning null, false
 * or a default. CopyCollection, Minus and Distinct instead reject null with ArgumentNullException.
 * Membership checks are linear scans, so Minus, Distinct and the ICollection Contains/Equals pair
 * cost the product of their inputs' sizes. ConvertToDataTable uses reflection to map the public
 * properties of T to columns, with one row per non-null item.
 */
namespace QUAREVIA.Trader.Core.Utility {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Data;
  using System.Reflection;

  public static class CollectionsUtil {
    public static IList<DestinationType> ListDynamicCast<SourceType, DestinationType>(
        IList<SourceType> list) {
      if (list == null) {
        return null;
      }

      // The type check is done once, before any element: DestinationType must derive from
      // SourceType, or an InvalidOperationException such as "Cannot cast A to B. Type check
      // failed." is thrown. Each element is then cast through object, so one that is not really a
      // DestinationType throws InvalidCastException.
      QUAREVIAUtils.Verify(
          typeof(DestinationType).IsSubclassOf(typeof(SourceType))
          , "Cannot cast {0} to {1}. Type check failed."
          , typeof(SourceType)
          , typeof(DestinationType));

      List<DestinationType> result = new List<DestinationType>(list.Count);

      foreach (SourceType value in list) {
        result.Add((DestinationType) (object) value);
      }

      return result;
    }

    public static IList<DestinationType> ListDynamicCast<DestinationType>(IEnumerable list) {
      if (list == null) {
        return null;
      }

      List<DestinationType> result = new List<DestinationType>();

      // There is no upfront type check here: the typed foreach casts each item, so the first item
      // of a different type throws InvalidCastException partway through.
      foreach (DestinationType value in list) {
        result.Add(value);
      }

      return result;
    }

    /// <summary>
    /// Copies all elements from the collection to the destination collection.
    /// Copy operation is a shallow copy: the destination receives the same element references.
    /// This method is typed and cares about element types.
    /// </summary>        
    /// <param name="source">The collection to be copied.</param>
    /// <param name="destination">Destination collection (can be empty or filled).</param>
    public static void CopyCollection<T>(ICollection<T> source, ICollection<T> destination) {
      QUAREVIAUtils.VerifyArgumentNotNull(source, "source");
      QUAREVIAUtils.VerifyArgumentNotNull(destination, "destination");

      foreach (T item in source) {
        destination.Add(item);
      }
    }

    public static T[] ListToArray<T>(IList<T> list) {
      if (list == null) {
        return null;
      }

      T[] result = new T[list.Count];
      list.CopyTo(result, 0);

      return result;
    }

    public static T[] ListToArray<T, U>(IList<U> list, Converter<U, T> converter) {
      if (list == null) {
        return null;
      }

      T[] result = new T[list.Count];

      int i = 0;

      // Converted values keep the list's enumeration order; a null converter only fails once the
      // list has an item.
      foreach (U listItem in list) {
        result[i++] = converter(listItem);
      }

      return result;
    }

    public static bool IsEmpty(this ICollection collection) {
      return collection == null || collection.Count == 0;
    }

    public static bool IsEmpty(this IEnumerable collection) {
      // Only asks for one element, so a lazy or endless sequence is not enumerated further.
      return collection == null || !collection.GetEnumerator().MoveNext();
    }

    public static T GetTheFirstComeAcrossElement<T>(
        IEnumerable<T> items
        , T defaultElement) {
      if (items == null) {
        return defaultElement;
      }

      foreach (T element in items) {
        return element;
      }

      return defaultElement;
    }

    public static T GetTheFirstComeAcrossElement<T>(IEnumerable<T> items) where T : class {
      return GetTheFirstComeAcrossElement(items, null);
    }

    public static bool Contains(IEnumerable<string> collection, string item, bool ignoreCase) {
      if (collection == null) {
        return false;
      }

      StringComparison comparisonType = ignoreCase ? 
          StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;

      foreach (string str in collection) {
        if (str.Equals(item, comparisonType)) {
          return true;
        }
      }

      return false;
    }

    public static IList<T> Minus<T>(IEnumerable<T> minuend, IList<T> subtrahend) {
      QUAREVIAUtils.VerifyArgumentNotNull(minuend, "minuend");
      QUAREVIAUtils.VerifyArgumentNotNull(subtrahend, "subtrahend");

      List<T> result = new List<T>();

      foreach (T itemToCompare in minuend) {
        // Every occurrence of a value found in the subtrahend is dropped, while other values keep
        // their duplicates, e.g. {1,1,2,2,3} minus {1} gives {2,2,3}.
        if (!subtrahend.Contains(itemToCompare)) {
          result.Add(itemToCompare);
        }
      }

      return result;
    }

    public static IList<ElementType> Distinct<ElementType>(IList<ElementType> list) {
      QUAREVIAUtils.VerifyArgumentNotNull(list, "list");

      List<ElementType> result = new List<ElementType>(list.Count);

      foreach (ElementType item in list) {
        // Keeps the first occurrence of each value in its original order, e.g. {3,1,3,2,1} becomes
        // {3,1,2}.
        if (!result.Contains(item)) {
          result.Add(item);
        }
      }

      return result;
    }

    private static bool isNullableType(Type type) {
      return type.IsGenericType && type.GetGenericTypeDefinition().Equals(
          typeof(Nullable<>));
    }

    public static DataTable ConvertToDataTable<T>(IEnumerable<T> collection)
        where T : class {
      if (collection == null) {
        return null;
      }

      PropertyInfo[] properties = typeof(T).GetProperties();
      DataTable result = new DataTable();

      foreach (PropertyInfo info in properties) {
        Type tempType = info.PropertyType;

        // DataColumn does not accept Nullable<T> as a column type, so the column uses the
        // underlying type, e.g. int? becomes int, and null values are stored as DBNull below.
        if (isNullableType(tempType)) {
          tempType = tempType.GetGenericArguments()[0];
        }

        result.Columns.Add(new DataColumn(info.Name, tempType));
      }

      foreach (T entity in collection) {
        // Null entries produce no row.
        if (entity == null) {
          continue;
        }

        DataRow row = result.NewRow();

        foreach (PropertyInfo info in properties) {
          if (isNullableType(info.PropertyType)) {
            object value = info.GetValue(entity, null);

            if (value == null) {
              row[info.Name] = DBNull.Value;
            } else {
              row[info.Name] = value;
            }
          } else {
            row[info.Name] = info.GetValue(entity, null);
          }
        }

        result.Rows.Add(row);
      }

      return result;
    }

    public static bool Equals(ICollection collectionA, ICollection collectionB) {
      if (collectionA == collectionB) {
        return true;
      } else if (collectionA == null || collectionB == null) {
        return false;
      }

      // The test is equal counts plus one-way containment; multiplicity is not compared, so
      // {1,1,2} and {1,2,2} are reported equal.
      if (collectionA.Count != collectionB.Count) {
        return false;
      }

      return CollectionsUtil.Contains(collectionA, collectionB);
    }

    public static bool Contains(ICollection collectionA, ICollection collectionB) {
      // Answers whether every element of collectionB is found in collectionA by object.Equals. A
      // null collectionB counts as contained in any non-null collectionA, and two nulls count as
      // contained.
      if (collectionA == null && collectionB == null) {
        return true;
      }

      if (collectionA == null) {
        return false;
      }

      if (collectionB == null) {
        return true;
      }

      foreach (object value in collectionB) {
        bool found = false;

        foreach (object value2 in collectionA) {
          if (object.Equals(value2, value)) {
            found = true;

            break;
          }
        }

        if (!found) {
          return false;
        }
      }

      return true;
    }

    public static T[] EnsureNotNull<T>(T[] collection) {
      if (collection == null) {
        return new T[0];
      }

      return collection;
    }

    public static TCollection EnsureNotNull<TCollection>(TCollection collection)
        where TCollection : class, ICollection, new() {
      if (collection == null) {
        return new TCollection();
      }

      return collection;
    }

    public static T GetElement<T>(IEnumerable<T> col, int index) {
      return GetElement(col.GetEnumerator(), index);
    }

    public static T GetElement<T>(IEnumerator<T> enumerator, int index) {
      // Advances index + 1 times, so index 0 yields the first element; if the sequence ends first,
      // the result is whatever Current gives past the end for that enumerator.
      for (; index >= 0 && enumerator.MoveNext(); --index) {}

      return enumerator.Current;
    }
  }
}
