using System.Xml.Serialization;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument;
using QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs;
using System;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{

  ///<summary>
  ///</summary>
  public interface IMarketIdentifierMetadata : ISerializable, IAssignable
  {
    /// <summary>
    /// MarketIdentifierId. Read/Write Property.
    /// </summary> 
    [XmlAttribute]
    short MarketIdentifierId { get; }
    /// <summary>
    /// Name. Read/Write Property.
    /// </summary> 
    [XmlAttribute]
    string Name { get; }
    /// <summary>
    /// Description. Read/Write Property.
    /// </summary> 
    string Description { get; }

    /// <summary>
    /// Declares removal only, with no commodity list or add method; CommodityRemoved is the
    /// matching event.
    /// </summary>
    void RemoveCommodity(ICommodityMetadata commodity);
    event EventHandler<CommodityMetadataChangedEventArgs> CommodityRemoved;
  }
}
