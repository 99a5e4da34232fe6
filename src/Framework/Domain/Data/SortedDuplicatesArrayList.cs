/*
 * Keeps keys and values in two parallel ArrayLists ordered by the supplied comparer, allowing
 * equal keys and placing each new one after those already present. Add finds its slot by binary
 * search, Insert accepts a caller's index and re-sorts when that breaks the order, and Sort
 * rebuilds both lists by re-adding every pair. Enumeration yields keys while the indexer yields
 * values, both by position.
 */
using System;
using System.Collections;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Framework.Domain.Data {
  public class SortedDuplicatesArrayList : IEnumerable {
    private IComparer _comparer;
    private ArrayList _keys = new ArrayList();
    private ArrayList _values = new ArrayList();

    public SortedDuplicatesArrayList( IComparer comparer ) {
      if( comparer == null )
        throw new ArgumentNullException( "comparer", "comparer is null" );
      _comparer = comparer;
    }

    /// <summary>
    /// Exposes the live list; Sort replaces the underlying lists, so a reference taken before a
    /// Sort no longer reflects later changes.
    /// </summary>
    public ICollection Keys {
      get { return _keys; }
    }

    public ICollection Values {
      get { return _values; }
    }

    public int Add( object newKey, object newValue ) {
      int insertionIndex = getInsertionIndex( newKey );
      if( insertionIndex >= Count ) {
        _keys.Add( newKey );
        _values.Add( newValue );
      }
      else {
        _keys.Insert( insertionIndex, newKey );
        _values.Insert( insertionIndex, newValue );
      }
      return insertionIndex;
    }

    public int Insert( int index, object newKey, object newValue ) {
      // An index equal to Count is allowed and appends.
      if( index < 0 || index > _keys.Count )
        throw new ArgumentOutOfRangeException( "index", index, "insertion index is out of list range" );

      _keys.Insert( index, newKey );
      _values.Insert( index, newValue );

      int finalIndex = index;

      // Look at previous and next neighbors to see if their order is different
      // from the new one: < ... newKey ... >
      if( ( index > 0 && _comparer.Compare( newKey, _keys[ index - 1 ] ) < 0 ) ||
          ( index < _keys.Count - 1 && _comparer.Compare( newKey, _keys[ index + 1 ] ) > 0 ) ) {
        Sort();
        // Looks the value up by Equals and returns its first match, which may be an earlier equal
        // value rather than the one just inserted.
        finalIndex = IndexOfValue( newValue );
      }

      return finalIndex;
    }

    public int IndexOfValue( object inputValue ) {
      return _values.IndexOf( inputValue );
    }

    public int Count {
      get { return _keys.Count; }
    }

    public object GetKey( int index ) {
      return _keys[ index ];
    }

    public void RemoveAt( int index ) {
      _keys.RemoveAt( index );
      _values.RemoveAt( index );
    }

    public void Clear() {
      _keys.Clear();
      _values.Clear();
    }

    public override string ToString() {
      return new ToStringUtility( typeof( SortedDuplicatesArrayList ) )
          .Append( "Keys", _keys )
          .Append( "Values", _values )
          .ToString();
    }

    public void Sort() {
      ArrayList origKeys = _keys;
      ArrayList origValues = _values;

      _keys = new ArrayList( 2 * origKeys.Count );
      _values = new ArrayList( 2 * origValues.Count );

      // Re-adding in the old order keeps equal keys in their previous relative order, since each
      // Add goes after the keys equal to it.
      for( int i = 0; i < origKeys.Count; i++ ) {
        Add( origKeys[ i ], origValues[ i ] );
      }
    }

    private int getInsertionIndex( object inputKey ) {
      int res = _keys.BinarySearch( inputKey, _comparer );
      int insertionIndex;
      if( res >= 0 ) {
        // BinarySearch may stop anywhere in a run of equal keys, so this walks past the run's end;
        // for keys [1, 2, 2, 3], adding 2 yields index 3.
        for( ; res < _keys.Count && _comparer.Compare( inputKey, _keys[ res ] ) == 0; res++ )
          ;
        insertionIndex = res;
      }
      else {
        // A miss returns the complement of the next larger key's index; for keys [1, 3], adding 2
        // gives ~(-2) = 1.
        insertionIndex = ~res;
      }
      if( insertionIndex < 0 ) {
        throw new IndexOutOfRangeException( "insertionIndex cannot be negative" );
      }
      return insertionIndex;
    }

    #region IEnumerable Members
    public IEnumerator GetEnumerator() {
      return _keys.GetEnumerator();
    }
    #endregion

    public object this[ int index ] {
      get { return _values[ index ]; }
    }
  }
}
