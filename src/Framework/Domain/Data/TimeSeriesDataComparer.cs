using System;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data {
  /// <summary>
  /// Compares objects of type ITimeSeriesData which allows compare by UtcDateTime
  /// </summary>
  /// <remarks>
  /// <seealso cref="ITimeSeriesData.UtcDateTime"/>
  /// </remarks>
  public static class TimeSeriesDataComparer {
    /// <summary>
    /// Compares "this" timed entity with the next one
    /// </summary>
    /// <remarks>Compares time only</remarks>
    /// <param name="objToCompare">The object to compare with the current instance.</param>
    /// <returns></returns>
    public static int Compare(ITimeSeriesData left, object objToCompare) {
      DateTime time;
      // Accepts another series item or a bare DateTime; any other type throws.
      if (objToCompare is ITimeSeriesData)
        time = ((ITimeSeriesData)objToCompare).UtcDateTime;
      else if (objToCompare is DateTime)
        time = (DateTime)objToCompare;
      else
        throw new InvalidOperationException("Cannot compare a TimeBar with a " + objToCompare.GetType());

      // DateTime.CompareTo compares ticks only, so Kind is ignored.
      return left.UtcDateTime.CompareTo(time);
    }

    public static bool AreEqual(ITimeSeriesData left, object right) {
      // Requires the same runtime type, so a DateTime argument is never equal here; a null on
      // either side gives false.
      return left != null && right != null && left.GetType() == right.GetType() && Compare(left, right) == 0;
    }
  }
}
