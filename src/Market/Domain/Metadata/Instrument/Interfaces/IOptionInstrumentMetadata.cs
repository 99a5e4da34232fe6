using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;



namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{

  /// <summary>
  /// ITickerPlantOptionInstrument
  /// </summary>
  public interface IOptionInstrumentMetadata : IBaseOptionInstrumentMetadata, IDerivedInstrumentMetadata, IInstrumentMetadata, ISerializable, IAssignable
  {
    /// <summary>
    /// OptionType. Read/Write Property.
    /// </summary>
    OptionType OptionType { get; }

    /// <summary>
    /// StrikePrice. Read/Write Property.
    /// </summary>
    double StrikePrice { get; }

    /// <summary>
    /// An integer form of the strike, kept apart from StrikePrice, which is a double.
    /// </summary>
    int SymbolicStrike { get; }

    /// <summary>
    /// StrikePriceScale. Read/Write Property.
    /// </summary>
    DisplayScale StrikePriceScale { get; }

    /// <summary>
    /// Takes the series explicitly rather than reading OptionSeries.
    /// </summary>
    void UpdateOptionSeriesFields(IOptionSeriesMetadata optionSeriesMetadata);
  }
}
