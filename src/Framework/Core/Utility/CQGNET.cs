using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// A type-safe <see cref="Hashtable"/> container for multi-cast delegates.  It is similar to a <see cref="Dictionary{TKey,TValue}"/>
    /// of <see cref="Delegate"/> values, except for the following differences:
    /// <list type="bullet">
    /// <item>When an attempt is made to set a Key to a delegate that already has a value, the <see cref="Delegate.Combine(Delegate, Delegate)"/>
    /// member is used to merge the old and new delegates using a multi-cast delegate</item>
    /// <item>A new <see cref="Remove(object, Delegate)"/> overload is added to allow removal of a delegate instance from an existing multi-cast
    /// delegate</item>
    /// <item>A new <see cref="RemoveByValue"/> overload is added to allow removal of a delegate instance from all multi-cast delegates in the
    /// container</item>
    /// </list>
    /// </summary>
    public class DelegateMap
    {
        public readonly Type DelegateType;
        /// <summary>
        /// Holds only non-null Delegate values of DelegateType. A key whose delegate becomes empty
        /// is removed rather than stored as null.
        /// </summary>
        private readonly Hashtable _hashtable = new Hashtable();

        /// <summary>
        /// Initializes a new instance of <see cref="DelegateMap"/>.
        /// </summary>
        /// <param name="delegateType">A <see cref="Type"/> instance that identifies the type of <see cref="Delegate"/> that can be
        /// contained by this container.</param>
        /// <exception cref="ArgumentException">'delegateType' does not derive from <see cref="Delegate"/></exception>
        public DelegateMap( Type delegateType )
        {
            // IsSubclassOf is false for typeof(Delegate) itself, so that type is rejected.
            if ( !delegateType.IsSubclassOf( typeof( Delegate ) ) )
                throw new ArgumentException( "delegateType must derive from Delegate" );

            DelegateType = delegateType;
        }

        /// <summary>
        /// Stores a <see cref="Delegate"/> instance in the container, combining it with an existing <see cref="Delegate"/> value, if any,
        /// in a multi-cast delegate.
        /// </summary>
        /// <param name="key">An <see cref="Object"/> instance that identifies the delegate in the container.</param>
        /// <param name="del">The <see cref="Delegate"/> instance to store in the container</param>
        /// <returns>A <see cref="Delegate"/> instance that corresponds to the newly added value in the container</returns>
        public Delegate Add( object key, Delegate del )
        {
            // An exact type match is required, so a delegate of any other type is rejected here
            // rather than inside Combine.
            if ( del.GetType() != DelegateType )
                throw new ArgumentException( string.Format( "Invalid delegate type.  This DelegateMap only accepts delegates of type {0}, del is of type {1}.",
                    DelegateType, del.GetType() ) );

            // Combine with a null first argument returns del, so the first Add for a key stores
            // del alone. Later Adds append to the end of the invocation list.
            var d = Delegate.Combine( _hashtable[key] as Delegate, del );
            _hashtable[key] = d;
            return d;
        }

        /// <summary>
        /// Removes a particular element from the container.
        /// </summary>
        /// <param name="key">The <see cref="Object"/> key identifying the element to remove.</param>
        /// <returns>A <see cref="Delegate"/> instance that corresponds to the removed <see cref="Delegate"/></returns>
        public Delegate Remove( object key )
        {
            // A missing key reads as null and Hashtable.Remove ignores missing keys, so an absent
            // key returns null without throwing.
            var del = _hashtable[key] as Delegate;
            _hashtable.Remove( key );
            return del;
        }

        /// <summary>
        /// An indexer to make it easier to access the <see cref="Delegate"/> instances, e.g. "Delegate d = _delegateMap[key]"
        /// </summary>
        public Delegate this[ object key ]
        {
            // Returns null for a missing key. A null key throws ArgumentNullException from
            // Hashtable.
            get { return _hashtable[key] as Delegate; }
        }

        /// <summary>
        /// An <see cref="ICollection"/> instance containing all the <see cref="Object"/> keys currently in the container.
        /// </summary>
        public ICollection Keys
        {
            // This is the table's live key collection, so changing the map while enumerating it
            // throws InvalidOperationException.
            get { return _hashtable.Keys; }
        }

        /// <summary>
        /// Removes all occurrences of <paramref name="del"/> from the multi-cast delegate at key <paramref name="key"/>.
        /// </summary>
        /// <param name="key">An <see cref="Object"/> key that identifies the <see cref="Delegate"/> instance value to modify.</param>
        /// <param name="del">A <see cref="Delegate"/> whose occurrences to remove from the multi-cast delegate</param>
        /// <returns>A <see cref="Delegate"/> that is a reference to the modified multi-cast delegate.  If the result is zero, a null reference
        /// or Nothing is returned.</returns>
        public Delegate RemoveAll( object key, Delegate del )
        {
            return Remove( key, del, true );
        }

        /// <summary>
        /// Removes the last occurrence of <paramref name="del"/> from the multi-cast delegate at key <paramref name="key"/>.
        /// </summary>
        /// <param name="key">An <see cref="Object"/> key that identifies the <see cref="Delegate"/> instance value to modify.</param>
        /// <param name="del">A <see cref="Delegate"/> whose occurrence to remove from the multi-cast delegate</param>
        /// <returns>A <see cref="Delegate"/> that is a reference to the modified multi-cast delegate.  If the result is zero, a null reference
        /// or Nothing is returned.</returns>
        public Delegate Remove( object key, Delegate del )
        {
            return Remove( key, del, false );
        }

        private Delegate Remove( object key, Delegate del, bool removeAll )
        {
            if ( del.GetType() != DelegateType )
                throw new ArgumentException( string.Format( "Invalid delegate type.  This DelegateMap only accepts delegates of type {0}, del is of type {1}.",
                    DelegateType, del.GetType() ) );

            var d = _hashtable[key] as Delegate;
            // An absent key is not an error, but the type check above still runs first, so a
            // mismatched del throws even when nothing is stored.
            if ( d == null )
                return null;   // nothing to do

            Delegate d2;
            // Delegate.Remove drops only the last occurrence of del's invocation list, while
            // Delegate.RemoveAll drops every occurrence.
            if ( removeAll )
                d2 = Delegate.RemoveAll( d, del );
            else
                d2 = Delegate.Remove( d, del );

            // An empty result removes the key, so Count, Keys and ContainsKey reflect only keys
            // that still have delegates.
            if ( d2 == null )
                _hashtable.Remove( key );
            else
                _hashtable[key] = d2;

            return d2;
        }

        /// <summary>
        /// Determines whether the <see cref="DelegateMap"/> contains an entry for the specified key.
        /// </summary>
        /// <param name="key">The key to check for</param>
        /// <returns>true if this <see cref="DelegateMap"/> instance contains an element with the specified key, otherwise false.</returns>
        public bool ContainsKey( object key )
        {
            return _hashtable.ContainsKey( key );
        }

        /// <summary>
        /// Removes all occurrences of the <see cref="Delegate"/> from any of the multi-cast delegates stored in the container.
        /// </summary>
        /// <param name="del">A <see cref="Delegate"/> whose occurrences to remove from each multi-cast delegate in the container</param>
        public void RemoveByValue( Delegate del )
        {
            // A copy is enumerated because RemoveAll deletes keys whose delegate becomes empty,
            // and removing from a Hashtable under a live enumerator throws
            // InvalidOperationException.
            foreach ( DictionaryEntry entry in (Hashtable)_hashtable.Clone() )
                RemoveAll( entry.Key, del );
        }

        /// <summary>
        /// Replaces all<paramref name="oldDel"/> with <paramref name="newDel"/> in all multi-cast delegates stored in the container
        /// </summary>
        /// <param name="oldDel">The <see cref="Delegate"/> to be replaced with <paramref name="newDel"/>
        /// in all multi-cast delegates of the container</param>
        /// <param name="newDel">The <see cref="Delegate"/> to replace <paramref name="oldDel"/> in all multi-cast delegates
        /// of the container</param>
        public void ReplaceAllValues( Delegate oldDel, Delegate newDel )
        {
            if ( oldDel.GetType() != DelegateType )
                throw new ArgumentException( string.Format( "Invalid delegate type.  This DelegateMap only accepts delegates of type {0}, del is of type {1}.",
                    DelegateType, oldDel.GetType() ) );

            if ( newDel.GetType() != DelegateType )
                throw new ArgumentException( string.Format( "Invalid delegate type.  This DelegateMap only accepts delegates of type {0}, del is of type {1}.",
                    DelegateType, newDel.GetType() ) );

            // A copy is enumerated because assigning _hashtable[entry.Key] changes the table's
            // version, and a live Hashtable enumerator would then throw InvalidOperationException.
            foreach ( DictionaryEntry entry in (Hashtable)_hashtable.Clone() )
            {
                // Not null here, because the table holds only non-null delegates.
                var d = _hashtable[entry.Key] as Delegate;

                // Rather than Remove/Combine 1 at a time, a more efficiency procedure would use the ability of delegates
                // to be enumerated using GetInvocationList
                var replaced = Delegate.RemoveAll( d, oldDel );

                // The count is the number of invocation-list entries that RemoveAll dropped.
                // Example: d = a+b+a and oldDel = a gives replaced = b, count 3 - 1 = 2, and the
                // stored value b+new+new. Replacements are appended after the remaining delegates,
                // so the invocation order differs from d.
                int replaceCount = 0;
                // RemoveAll returns null when every entry matched oldDel, and GetInvocationList
                // cannot be called on null, so the full length of d is the count.
                if ( replaced == null )
                    replaceCount = d.GetInvocationList().Length;
                else
                    replaceCount = d.GetInvocationList().Length - replaced.GetInvocationList().Length;
                
                for ( int i = 0; i < replaceCount; ++i )
                    replaced = Delegate.Combine( replaced, newDel );

                // If oldDel did not occur, the count is 0 and d itself is written back unchanged.
                _hashtable[entry.Key] = replaced;
            }
        }

        /// <summary>
        /// Returns the number of elements in the container
        /// </summary>
        public int Count
        {
            get { return _hashtable.Count; }
        }
    }
}
