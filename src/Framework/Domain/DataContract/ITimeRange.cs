/*
 * Describes a mutable time interval with set operations and comparisons; IComparable lets lists of
 * ranges be sorted and ICloneable copies one.
 */
using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Domain.DataContract
{
	public interface ITimeRange : ICloneable, IComparable<ITimeRange>
	{
		DateTime Start { get; set; }
		DateTime End { get; set; }

		bool IsEmpty { get; }
		bool IsLatest { get; }
		TimeSpan TimeSpan { get; }

		ITimeRange Union(ITimeRange rangeToCombine);
		ITimeRange Intersection(ITimeRange rangeToCompare);
		bool IsAdjacent(ITimeRange rangeToCompare);
		bool Intersects(ITimeRange rangeToCompare);
		bool Contains(ITimeRange rangeToCompare);
		bool Contains(DateTime timeToCompare);
		/// <summary>
		/// Returns a list because removing other ranges can split one interval into several pieces.
		/// </summary>
		IList<ITimeRange> Difference(IList<ITimeRange> rangesToCompare);
	}
}
