/*
 * Tracks a requested value from not requested, through in progress, to available or unavailable.
 */
namespace QUAREVIA.Market.Domain.Data
{
  public enum ValueRequestState
  {
    NotRequested = 0,
    RequestInProgress = 1,
    Available = 2,
    Unavailable = 3
  }
}
