/*
 * Extends derived instrument metadata with a link to its option series, readable by id and
 * settable through SetOptionSeries.
 */
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{
  public interface IBaseOptionInstrumentMetadata : IDerivedInstrumentMetadata, IInstrumentMetadata, ISerializable, IAssignable
  {
    IOptionSeriesMetadata OptionSeries { get; }
    
    void SetOptionSeries(IOptionSeriesMetadata optionSeries);

     int OptionSeriesId { get; }
  }
}
