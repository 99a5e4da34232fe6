/*
 * Describes an instrument business type by a short id and a name, both written as XML attributes,
 * plus descriptive codes and flags. It serializes and assigns through the framework data-contract
 * interfaces.
 */
using QUAREVIA.Framework.Domain.DataContract;
using System.Xml.Serialization;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{
  public interface IInstrumentBusinessTypeMetadata : ISerializable, IAssignable
  {
    [XmlAttribute]
    short InstrumentBusinessTypeId { get; }

    [XmlAttribute]
    string Name { get; }

    string Description { get; }

    string QUAREVIAInstrumentTypeIdentifier { get; }

    bool HasBenchmark { get; }

    bool IsUnderlying { get; }

    /// <summary>
    /// These flags, together with LegRatio and MaxLegCount, describe which legs the type permits.
    /// </summary>
    bool AllowFutureLegs { get; }

    bool AllowOptionLegs { get; }

    bool AllowMixedLegs { get; }

    string LegRatio { get; }

    bool DefinedSellSide { get; }

    short DefinedFromTheOtherSideTypeCd { get; }

    bool ContainsCallsAndPuts { get; }

    int MaxLegCount { get; }

    string CFICode { get; }
  }
}
