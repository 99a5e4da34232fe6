using System.Collections;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility
{
	/// <summary>
	/// This class contains utilities to compute a hash code.
	/// </summary>
	public static class HashCodeUtility
	{
		/// <summary>
		/// An initial value for a <c>hashCode</c>, to which is added contributions
		/// from fields. Using a non-zero value decreases collisons of <c>hashCode</c>
		/// values.
		/// </summary>
		public static readonly int SEED = 23;

		private const int ODD_PRIME_NUMBER = 37;

		/// <summary>
		/// <c>aObject</c> is a possibly null object field, and possibly an array.
		/// </summary>
		public static int hash(int seed, object obj)
		{
			// A null contributes only the multiplication step, so a null field still shifts the
			// result according to its position.
			if (obj == null)
				return ODD_PRIME_NUMBER * seed;
			// A string is IEnumerable too, so it is hashed character by character rather than by
			// its own GetHashCode. An empty sequence returns the seed unchanged.
			if (obj is IEnumerable)
			{
				//recursive call for array values
				foreach (object value in (IEnumerable)obj)
				{
					seed = hash(seed, value);
				}
				return seed;
			}
			return ODD_PRIME_NUMBER * seed + obj.GetHashCode();
		}
	}
}
