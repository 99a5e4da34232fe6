/*
 * Option exercise style, where American is 0 and European is 1.
 */
namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
  /// <summary>
  /// Summary.
  /// </summary>
  public enum ExerciseType
  {
    American, 
    European
  }
}
