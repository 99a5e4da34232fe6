using System.Collections.Generic;
using System.Diagnostics;

namespace QUAREVIA.Framework.Core.Utility
{
	/// <summary>
	/// Represents the pair of objects.
	/// </summary>
	[System.Serializable]
	[DebuggerDisplay("[{First}, {Second}]")]
	public class Pair<TFirst, TSecond>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Pair&lt;TFirst, TSecond&gt;"/> class.
		/// </summary>
		/// <param name="first">First part of the pair.</param>
		/// <param name="second">Second part of the pair.</param>
		public Pair(TFirst first, TSecond second)
		{
			_first = first;
			_second = second;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="Pair&lt;TFirst, TSecond&gt;"/> class.
		/// </summary>
		public Pair() {}

		/// <summary>
		/// Gets or sets the first part of the pair.
		/// </summary>
		/// <value>The first part of the pair.</value>
		public TFirst First
		{
			// Stepping in the debugger skips these accessors.
			[DebuggerStepThrough]
			get { return _first; }
			[DebuggerStepThrough]
			set { _first = value; }
		}
		
		/// <summary>
		/// Gets or sets the second part of the pair.
		/// </summary>
		/// <value>The second part of the pair.</value>
		public TSecond Second
		{
			[DebuggerStepThrough]
			get { return _second; }
			[DebuggerStepThrough]
			set { _second = value; }
		}
		
		/// <summary>
		/// In memory field that stores first value of the pair.
		/// </summary>
		private TFirst _first;

		/// <summary>
		/// In memory field that stores second value of the pair.
		/// </summary>
		private TSecond _second;

		/// <summary>
		/// Check for equality with other pair of the object.
		/// </summary>
		/// <param name="value">Object to compare with.</param>
		/// <returns>True if objects are equal otherwise returns false.</returns>
		public bool Equals(Pair<TFirst, TSecond> value)
		{
			// A null pair is never equal. The members themselves may be null, since the default
			// comparers treat two nulls as equal.
			if (value == null)
				return false;

			return EqualityComparer<TFirst>.Default.Equals(_first, value._first)
				&& EqualityComparer<TSecond>.Default.Equals(_second, value._second);
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current pair.
		/// </summary>
		/// <param name="value">A <see cref="T:System.Object"></see> to compare with the current <see cref="T:System.Object"></see>.</param>
		/// <returns>True if objects are equal otherwise returns false.</returns>
		public override bool Equals(object value)
		{
			// Only a pair with exactly these type arguments, or a subclass, can match. A
			// Pair<object, object> holding the same values is not equal.
			return (value is Pair<TFirst, TSecond>)
				&& Equals((Pair<TFirst, TSecond>)value);
		}

		/// <summary>
		/// Gets hash code for the current pair of objects.
		/// </summary>
		/// <returns>Hash code value.</returns>
		public override int GetHashCode()
		{
			// The hash is read from the current members, so a pair stored as a dictionary key or
			// set item must not have First or Second changed while it is stored. Member hashes 3
			// and 5 give 15; a null member hashes to 0, which makes the whole product 0.
			return EqualityComparer<TFirst>.Default.GetHashCode(_first) * EqualityComparer<TSecond>.Default.GetHashCode(_second);
		}

		/// <summary>
		/// Implicit conversion operator Pair&lt;TFirst, TSecond&gt; to KeyValuePair&lt;TFirst, TSecond&gt;
		/// </summary>
		/// <param name="pair">Pair to be converted.</param>
		/// <returns>KeyValuePair of objects.</returns>
		public static implicit operator KeyValuePair<TFirst, TSecond>(Pair<TFirst, TSecond> pair)
		{
			// Copies both members into a new struct. Converting a null pair throws when its
			// members are read.
			return new KeyValuePair<TFirst, TSecond>(pair.First, pair.Second);
		}

		/// <summary>
		/// Implicit conversion operator KeyValuePair&lt;TFirst, TSecond&gt; to Pair&lt;TFirst, TSecond&gt; conversion operator.
		/// </summary>
		/// <param name="keyValuePair">KeyValuePair to be converted.</param>
		/// <returns>Pair of objects.</returns>
		public static implicit operator Pair<TFirst, TSecond>(KeyValuePair<TFirst, TSecond> keyValuePair)
		{
			// Each conversion allocates a new Pair, so later changes to it never reach the
			// KeyValuePair it came from.
			return new Pair<TFirst, TSecond>(keyValuePair.Key, keyValuePair.Value);
		}
	}
}
