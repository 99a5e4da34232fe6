using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{

  ///<summary>
  ///</summary>
  public interface IDerivedInstrumentMetadata : IInstrumentMetadata, ISerializable, IAssignable
  {
    /// <summary>
    /// Underlying Instrument Id. Read/Write Property.
    /// </summary>
    int UnderlyingInstrumentId { get; }
  }
}
