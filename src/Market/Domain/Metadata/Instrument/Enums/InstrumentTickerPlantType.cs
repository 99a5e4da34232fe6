/*
 * Ticker plant instrument type codes with sparse values from 0 to 33. The XmlType attribute fixes
 * the XML namespace that XmlSerializer uses for them.
 */
using System;
using System.Xml.Serialization;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{

  /// <summary>
  /// The Instrument Ticker Plant Type
  /// </summary>
  [XmlType(Namespace = "http://tradingvendor.example/webservices/")]
  public enum InstrumentTickerPlantType
  {
    Unknown = 0,
    Equity = 1,
    Bond = 2,
    Future = 6,
    Spread = 9,
    Put = 11,
    Call = 12,
    Cash = 20,
    CashVol = 21,
    Study = 22,
    Strategy = 33
  }
}
