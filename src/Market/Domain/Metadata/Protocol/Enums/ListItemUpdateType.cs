using System.Collections.Specialized;

namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
  ///<summary>
  /// List item update type.
  ///</summary>
  public enum ListItemUpdateType
  {
    /// <summary>
    /// 
    /// </summary>
    ItemAdded = NotifyCollectionChangedAction.Add,

    /// <summary>
    /// 
    /// </summary>
    ItemRemoved = NotifyCollectionChangedAction.Remove,

    /// <summary>
    /// 
    /// </summary>
    ItemChanged,
  }
}
