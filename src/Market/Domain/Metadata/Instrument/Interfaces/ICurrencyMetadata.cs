/*
 * Describes a currency by its id and name, both written as XML attributes. It serializes and
 * assigns through the framework data-contract interfaces.
 */
using System.Xml.Serialization;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{
  public interface ICurrencyMetadata : ISerializable, IAssignable
  {
    /// <summary>
    /// CurrencyId
    /// </summary>
    [XmlAttribute]
    int CurrencyId { get; }

    /// <summary>
    /// CurrencyName
    /// </summary>
    [XmlAttribute]
    string CurrencyName { get; }
  }
}
