namespace QUAREVIA.Market.Domain.Metadata.Sessions.Enums
{
  /// <summary>
  /// Values 0 to 3 count days back from today; Undefined is 99, outside that run.
  /// </summary>
  public enum VolumeAndOpenInterestUpdateDay : byte
  {
    /// <summary>
    /// 
    /// </summary>
    Today = 0,

    /// <summary>
    /// 
    /// </summary>
    Yesterday = 1,

    /// <summary>
    /// 
    /// </summary>
    DayBeforeYesterday = 2,

    /// <summary>
    /// 
    /// </summary>
    TwoDaysBeforeYesterday = 3,

    /// <summary>
    /// 
    /// </summary>
    Undefined = 99


  }
}
