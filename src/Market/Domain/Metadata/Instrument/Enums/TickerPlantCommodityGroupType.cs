/*
 * Ticker plant commodity grouping kinds, numbered 0 to 3, with Session as 0.
 */
namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
  /// <summary>
  /// Summary.
  /// </summary>
  public enum TickerPlantCommodityGroupType
  {
    Session = 0,
    PackFamily = 1,
    MBSRolling = 2,
    DeliverableBonds = 3
  }
}
