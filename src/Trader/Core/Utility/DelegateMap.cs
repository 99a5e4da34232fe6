using System;
using System.Collections;

namespace QUAREVIA.Trader.Core.Utility {
  /// <summary>
  /// Utility class that contains a series of delegates and their corresponding keys.
  /// </summary>
  internal sealed class DelegateMap {
    private readonly Hashtable _hashtable = new Hashtable();
    public readonly Type DelegateType;

    /// <summary>
    /// Constructs a DelegateMap that accepts delegates of the given type.
    /// </summary>
    /// <param name="delegateType">The type of delegate this object will hold.</param>
    public DelegateMap(Type delegateType) {
      // Delegate itself is rejected because IsSubclassOf is false for the same type.
      if (!(delegateType.IsSubclassOf(typeof(Delegate)))) {
        throw new ArgumentException("delegateType must derive from Delegate");
      }
      DelegateType = delegateType;
    }

    /// <summary>
    /// Retrieves a delegate with the matching key.
    /// </summary>
    public Delegate this[object key] {
      get {
        // Returns null for a missing key.
        return _hashtable[key] as Delegate;
      }
    }

    /// <summary>
    /// Gets the collection of keys associated with the delegates in this DelegateMap.
    /// </summary>
    public ICollection Keys {
      get {
        return _hashtable.Keys;
      }
    }

    /// <summary>
    /// Gets the number of keys in this DelegateMap.
    /// </summary>
    public int Count {
      get {
        return _hashtable.Count;
      }
    }

    /// <summary>
    /// Adds a delegate into this DelegateMap associated with the given key.
    /// </summary>
    /// <remarks>
    /// If a delegate already exists with the given key, the new delegate is
    /// combined with it.
    /// </remarks>
    /// <param name="key">The key to associate with this delegate.</param>
    /// <param name="del">The delegate to add to this DelegateMap.</param>
    /// <returns>The current delegate associated with the given key.</returns>
    public Delegate Add(object key, Delegate del) {
      // Requires the exact delegate type. An assignable but different type is rejected.
      if (del.GetType() != DelegateType) {
        throw new ArgumentException(String.Format(
            "Invalid delegate type.  This DelegateMap only accepts delegates " +
            "of type {0}, del is of type {1}.", DelegateType, del.GetType()));
      }
      // Combine with a null first argument returns del, so the first add for a key stores del
      // unchanged.
      var combined = Delegate.Combine(_hashtable[key] as Delegate, del);
      _hashtable[key] = combined;
      return combined;
    }

    /// <summary>
    /// Removes the delegate with the given key from this DelegateMap.
    /// </summary>
    /// <param name="key">The key for the delegate to remove.</param>
    /// <returns>The delegate associated with this map before it was removed.</returns>
    public Delegate Remove(object key) {
      // A missing key returns null, and Hashtable.Remove is then a no-op.
      Delegate oldDel = _hashtable[key] as Delegate;
      _hashtable.Remove(key);
      return oldDel;
    }

    /// <summary>
    /// Removes all occurrences of the given delegate from this DelegateMap,
    /// including in a combined delegate.
    /// </summary>
    /// <param name="key">The key for the delegate to remove.</param>
    /// <param name="del">The delegate to remove from this DelegateMap.</param>
    public Delegate RemoveAll(object key, Delegate del) {
      return Remove(key, del, true);
    }

    /// <summary>
    /// Removes the last occurrence of the given delegate from this DelegateMap.
    /// </summary>
    /// <param name="key">The key for the delegate to remove.</param>
    /// <param name="del">The delegate to remove from this DelegateMap.</param>
    public Delegate Remove(object key, Delegate del) {
      return Remove(key, del, false);
    }

    public bool ContainsKey(object key) {
      return _hashtable.ContainsKey(key);
    }

    /// <summary>
    /// Removes all occurrences of del from all single and combined delegates in this DelegateMap.
    /// </summary>
    /// <param name="del">The delegate to remove.</param>
    public void RemoveByValue(Delegate del) {
      // Iterates over a copy because RemoveAll can replace or drop entries. Changing the live
      // Hashtable during enumeration throws InvalidOperationException.
      foreach (DictionaryEntry entry in (Hashtable) _hashtable.Clone()) {
        RemoveAll(entry.Key, del);
      }
    }

    /// <summary>
    /// Replaces all occurrences of the given delegate in this DelegateMap with the new delegate.
    /// Includes occurencces of the delegate inside a combined delegate.
    /// </summary>
    /// <param name="oldDel">The delegate which was added to this DelegateMap.</param>
    /// <param name="newDel">The delegate to replace it with.</param>
    public void ReplaceAllValues(Delegate oldDel, Delegate newDel) {
      if (oldDel.GetType() != DelegateType) {
        throw new ArgumentException(String.Format(
            "Invalid delegate type.  This DelegateMap only accepts delegates " +
            "of type {0}, del is of type {1}.", DelegateType, oldDel.GetType()));
      }
      if (newDel.GetType() != DelegateType) {
        throw new ArgumentException(String.Format(
            "Invalid delegate type.  This DelegateMap only accepts delegates " +
            "of type {0}, del is of type {1}.", DelegateType, newDel.GetType()));
      }
      // Copy again because each key's value is reassigned inside the loop.
      foreach (DictionaryEntry entry in (Hashtable) _hashtable.Clone()) {
        Delegate combined = _hashtable[entry.Key] as Delegate;
        Delegate removed = Delegate.RemoveAll(combined, oldDel);
        int removeCount;
        // Removed becomes null only when every entry in the list was oldDel, so the whole list
        // length counts.
        if (removed == null) {
          removeCount = combined.GetInvocationList().Length;
        } else {
          removeCount = combined.GetInvocationList().Length
                        - removed.GetInvocationList().Length;
        }
        // Replacements are appended at the end, so order can change. Example: [a, old, b, old]
        // gives removeCount 4 - 2 = 2 and results in [a, b, new, new]. A key without oldDel gets
        // removeCount 0 and stays as it was.
        for (int i = 0; i < removeCount; i++) {
          removed = Delegate.Combine(removed, newDel);
        }
        _hashtable[entry.Key] = removed;                
      }
    }

    /// <summary>
    /// Returns what remains under the key after removal, not the removed delegate.
    /// </summary>
    private Delegate Remove(object key, Delegate del, bool removeAll) {
      if (del.GetType() != DelegateType) {
        throw new ArgumentException(String.Format(
            "Invalid delegate type.  This DelegateMap only accepts delegates " +
            "of type {0}, del is of type {1}.", DelegateType, del.GetType()));
      }
      Delegate oldDel = _hashtable[key] as Delegate;
      if (oldDel == null) {
        return null;
      }
      Delegate newValue;
      if (removeAll) {
        newValue = Delegate.RemoveAll(oldDel, del);
      } else {
        // Delegate.Remove drops only the last occurrence of del's invocation list.
        newValue = Delegate.Remove(oldDel, del);
      }
      // A key whose list becomes empty is dropped, so ContainsKey is false afterwards and stored
      // values are never null.
      if (newValue == null) {
        _hashtable.Remove(key);
      } else {
        _hashtable[key] = newValue;
      }
      return newValue;
    }
  }
}
