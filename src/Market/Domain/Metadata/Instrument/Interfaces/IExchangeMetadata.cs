using System.Collections.Generic;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument;
using System.Xml.Serialization;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{
  ///<summary>
  ///</summary>
  public interface IExchangeMetadata : ISerializable, IAssignable
  {
    /// <summary>
    /// Exchange Id. Read/Write Property.
    /// </summary> 
    [XmlAttribute]
    int ExchangeId { get; }
    /// <summary>
    /// Exchnage Abbreviation. Read/Write Property.
    /// </summary> 
    [XmlAttribute]
    string Abbreviation { get; }
    /// <summary>
    /// Exchange Name. Read/Write Property.
    /// </summary> 
    [XmlAttribute]
    string Name { get; }
    /// <summary>
    /// Country Abbreviation. Read/Write Property.
    /// </summary> 
    string CountryAbbreviation { get; }
    /// <summary>
    /// SupportedCSpecTypes. Read/Write Property.
    /// </summary> 
    SupportedCSpecType SupportedCSpecTypes { get; }
    /// <summary>
    /// Commodities. Read/Write Property.
    /// </summary>
    IList<ICommodityMetadata> Commodities { get; }

    /// <summary>
    /// The bool result reports whether the commodity was added; false means Commodities did not
    /// change.
    /// </summary>
    bool AddCommodity(ICommodityMetadata commodity);

    /// <summary>
    /// The bool result reports whether the commodity was removed from Commodities.
    /// </summary>
    bool RemoveCommodity(ICommodityMetadata commodity);
  }
}
