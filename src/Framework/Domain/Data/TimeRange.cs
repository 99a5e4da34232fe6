using System;
using System.Collections.Generic;
using System.Globalization;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data {
  /// <summary>
  /// Ranges are half-open: Start is included and End is not (see Contains(DateTime)). CompareTo
  /// orders by Start, then by End.
  /// </summary>
  public class TimeRange : ITimeRange, ICloneable, IComparable<ITimeRange> {
    public static readonly ITimeRange ENTIRE_RANGE = new TimeRange( QUAREVIAEpoch.EARLIEST_TIME, QUAREVIAEpoch.LATEST_TIME );
    /// <summary>
    /// Start equals End, so IsEmpty is true and Contains(DateTime) is false for every time.
    /// </summary>
    public static readonly ITimeRange EMPTY_RANGE = new TimeRange( QUAREVIAEpoch.EARLIEST_TIME, QUAREVIAEpoch.EARLIEST_TIME );
    public static readonly ITimeRange LATEST_RANGE = new TimeRange( QUAREVIAEpoch.LATEST_TIME, QUAREVIAEpoch.LATEST_TIME );

    public TimeRange( DateTime startTime, DateTime endTime ) {
      QUAREVIAUtils.VerifyArgument(
          startTime <= endTime,
          "TimeRange: Start Time {0} is after the End Time {1}",
          new string [] { startTime.ToString( "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture ), endTime.ToString( "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture ) }
          );

      // The order check runs on the untruncated values. The Start and End setters assign values as
      // given, with neither the check nor truncation.
      _start = TimeUtilities.Truncate( startTime );
      _end = TimeUtilities.Truncate( endTime );
    }

    #region ITimeRange Members

    private DateTime _start;
    public DateTime Start {
      get { return _start; }
      set { _start = value; }
    }

    private DateTime _end;
    public DateTime End {
      get { return _end; }
      set { _end = value; }
    }

    public TimeSpan TimeSpan {
      get { return End - Start; }
    }

    public bool IsEmpty {
      get { return _end.CompareTo( _start ) == 0; }
    }

    public bool IsLatest {
      get { return End.CompareTo( QUAREVIAEpoch.LATEST_TIME ) == 0; }
    }

    /// <summary>
    /// Returns true if the specified TimeRange is contained within this TimeRange
    /// </summary>
    /// <param name="range">The TimeRange to check</param>
    /// <returns>True if the TimeRange is contained within here, false otherwise.</returns>
    public bool Contains( ITimeRange range ) {
      return Contains( range.Start, range.End );
    }

    /// <summary>
    /// Returns true if the specified TimeRange is contained within this TimeRange
    /// </summary>
    /// <param name="startTime"></param>
    /// <param name="endTime"></param>
    /// <returns>True if the TimeRange is contained within here, false otherwise.</returns>
    public bool Contains( DateTime startTime, DateTime endTime ) {
      // The exact match must come first so that an empty range contains itself. For this = [10,10]
      // and the query [10,10], the next test (10 >= 10) would otherwise return false.
      if( ( endTime == _end ) && ( startTime == _start ) ) {
        return true;
      }
      // An empty query placed at this End, such as [End,End], is not contained.
      if( startTime >= _end ) {
        return false;

      }
      if( ( startTime < _start ) ) {
        return false;
      }
      if( endTime > _end ) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Returns true if the time is greater than or equal to the start time and
    /// less than the end time. i.e. Start &lt;= time &lt; End
    /// </summary>
    /// <param name="toCheck"></param>
    /// <returns></returns>
    public bool Contains( DateTime toCheck ) {
      if( Start.CompareTo( toCheck ) <= 0 )
        return End.CompareTo( toCheck ) > 0;
      return false;
    }

    /// <summary>
    /// Returns true if this TimeRange intersects with the one sent in.
    /// </summary>
    /// <param name="range"></param>
    /// <returns></returns>
    public bool Intersects( ITimeRange range ) {
      DateTime rs = range.Start;
      DateTime re = range.End;

      // The overlap test is strict, so touching ranges like [1,5) and [5,8) do not intersect here.
      // IsAdjacent covers that case.
      if( rs < _end && re > _start ) {
        return true;
      }
      // An empty range still intersects a range that shares its start. For example, [5,5]
      // intersects [5,9].
      if( rs == _start ) {
        // If the other time range is empty, or this time range is empty
        if( rs == re || _start == _end ) {
          return true;
        }

      }
      return false;
    }
    /// <summary>
    /// Returns the common TimeRange that this TimeRange and the one
    /// specified have in common.
    /// </summary>
    /// <param name="range"></param>
    /// <returns></returns>
    public ITimeRange Intersection( ITimeRange range ) {
      // Returns null when there is no intersection. [5,9] with [5,5] gives the empty range [5,5].
      if( Intersects( range ) )
        return new TimeRange(
            Start > range.Start ? Start : range.Start,
            End < range.End ? End : range.End
        );
      return null;
    }

    /// <summary>
    /// Returns the union of this TimeRange and this one, assuming
    /// that the two intersect or are adjacent. If these do not
    /// intersect the union is two separate (and possibly discomtiguous)
    /// ranges and thus cannot be represented by a single TimeRange.
    /// In this case, an exception is thrown.
    /// </summary>
    /// <param name="range"></param>
    /// <returns></returns>
    public ITimeRange Union( ITimeRange range ) {
      // The comparisons are strict, so adjacent ranges pass: [1,5] with [5,8] gives [1,8]. Any gap
      // throws.
      if( Start > range.End || range.Start > End )
        throw new ArgumentException(
            String.Format( "The union of {0} and {1} is two ranges.  Any range passed to Union must intersect or be adjacent to this range", ToString(), range.ToString() )
        );
      DateTime start = Start < range.Start ? Start : range.Start;
      DateTime end = End > range.End ? End : range.End;

      return new TimeRange( start, end );
    }

    public IList<ITimeRange> Difference( IList<ITimeRange> rangesToExclude ) {
      if( rangesToExclude == null )
        throw new ArgumentNullException( "rangesToExclude" );

      // The caller's list is sorted in place. Any IList other than List<ITimeRange>, including
      // arrays, is rejected.
      if( rangesToExclude is List<ITimeRange> )
        ( (List<ITimeRange>)rangesToExclude ).Sort();
      else
        throw new ArgumentException( "Difference only works for lists." );

      IList<ITimeRange> resultList = new List<ITimeRange>();
      // This sweep emits the gaps between exclusions. For this = [0,10) and exclusions
      // [2,4),[6,8), the result is [0,2),[4,6),[8,10).
      DateTime currentStart = Start;
      foreach( ITimeRange r in rangesToExclude ) {
        // Exclusions past End clip the segment at End. An exclusion that starts before
        // currentStart adds nothing.
        DateTime segmentEnd = r.Start < End ? r.Start : End;
        if( currentStart.CompareTo( segmentEnd ) < 0 )
          resultList.Add( new TimeRange( currentStart, segmentEnd ) );
        // currentStart only moves forward, so overlapping or nested exclusions cannot reopen a
        // gap.
        if( r.End > currentStart )
          currentStart = r.End;
      }
      if( currentStart.CompareTo( End ) < 0 )
        resultList.Add( new TimeRange( currentStart, End ) );

      // Merges touching pieces. An empty exclusion [5,5] on [0,10) yields [0,5) and [5,10), which
      // merge back to [0,10).
      resultList = UnionListOfRanges( resultList );
      return resultList;
    }

    /// <summary>
    /// Returns true if the specified range is adjacent to this.
    /// </summary>
    /// <param name="range"></param>
    /// <returns></returns>
    public bool IsAdjacent( ITimeRange range ) {
      return _end.CompareTo( range.Start ) == 0 ||
          _start.CompareTo( range.End ) == 0;
    }
    #endregion
    /// <summary>
    /// Returns a new sorted list of disjoint, non-adjacent ranges and leaves the input untouched.
    /// An empty input gives an empty list; a null list or a null element throws.
    /// </summary>
    public static List<ITimeRange> UnionListOfRanges( IList<ITimeRange> listOfRanges ) {
      if( listOfRanges == null )
        throw new ArgumentNullException( "listOfRanges" );

      List<ITimeRange> result = new List<ITimeRange>();

      foreach( ITimeRange input in listOfRanges ) {
        if( input == null ) {
          throw new ArgumentException( "listOfRanges must not contain any null ranges" );
        }

        result.Add( input );
        result.Sort();

        // After each insertion the list is scanned from the end. After a merge, i is reset so that
        // the decrement restarts the scan at the new last pair, because a union may now touch its
        // neighbour.
        for( int i = result.Count; i > 1; --i ) {
          ITimeRange current = result[ i - 1 ];
          ITimeRange previous = result[ i - 2 ];

          if( current.Intersects( previous ) || current.IsAdjacent( previous ) ) {
            result.Remove( current );
            result.Remove( previous );
            ITimeRange union = current.Union( previous );
            result.Add( union );
            result.Sort();
            i = result.Count + 1;
          }
        }

      }
      return result;
    }
    #region Object Methods
    public override bool Equals( object obj ) {
      if( obj == null )
        return false;
      // Only the exact same runtime type can be equal; instances of a subclass never are.
      if( obj.GetType() != GetType() )
        return false;
      ITimeRange o = (ITimeRange)obj;
      return ( o.Start == Start ) && ( o.End == End );
    }

    public override string ToString() {
      return string.Format( "{0} to {1}", Start.ToString( "yyyy-MM-dd HH:mm:ss.fff" ), End.ToString( "yyyy-MM-dd HH:mm:ss.fff" ) );
    }
    #endregion

    public override int GetHashCode() {
      return HashCodeUtility.hash( HashCodeUtility.hash( HashCodeUtility.SEED, Start.GetHashCode() ), End.GetHashCode() );
    }

    #region ICloneable Members

    public object Clone() {
      return new TimeRange( _start, _end );
    }

    /// <summary>
    /// Any range sorts after null.
    /// </summary>
    public int CompareTo( ITimeRange other ) {
      if( other != null ) {
        DateTime t1 = Start;
        int res = t1.CompareTo( other.Start );
        if( res == 0 ) {
          t1 = End;
          res = t1.CompareTo( other.End );
        }

        return res;
      }

      return 1;
    }
    #endregion
  }
}
