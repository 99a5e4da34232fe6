/*
 * Serializable, comparable data point carrying a settable UTC timestamp.
 */
using System;

namespace QUAREVIA.Framework.Domain.DataContract
{
  public interface ITimeSeriesData : ISerializable, IComparable
  {
    DateTime UtcDateTime { get; set; }
  }
}
