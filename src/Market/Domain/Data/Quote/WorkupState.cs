/*
 * Workup states are numbered 1 to 6, so a default value of 0 matches no named member.
 */
namespace QUAREVIA.Market.Domain.Data.Quote
{
  public enum WorkupState: byte
  {
    Reset = 1,
    Private = 2,
    Public = 3,
    AggressivePrivate = 4,
    AggressivePublic = 5,
    Open = 6
  }
}
