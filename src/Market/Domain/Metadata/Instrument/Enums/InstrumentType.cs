using System;
using System.Xml.Serialization;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{

  /// <summary>
  /// The Instrument Type
  /// </summary>
  [Serializable]
  [XmlType(Namespace = "http://tradingvendor.example/webservices/")]
  public enum InstrumentType
  {
    /// <summary>
    /// /Cash
    /// </summary>
    Cash = 0,
    /// <summary>
    /// Equity
    /// </summary>
    Equity = 1,
    /// <summary>
    /// Fixed Income
    /// </summary>
    FixedIncome = 2,
    /// <summary>
    /// Government Report
    /// </summary>
    GovernmentReport = 3,
    /// <summary>
    /// Metric
    /// </summary>
    Metric = 4,
    /// <summary>
    /// Foreign Exchange
    /// </summary>
    ForeignExchange = 5,
    /// <summary>
    /// Future
    /// </summary>
    Future = 6,
    /// <summary>
    /// Forward
    /// </summary>
    Forward = 8,
    /// <summary>
    /// Strategy
    /// </summary>
    Strategy = 9,
    /// <summary>
    /// Non cash
    /// </summary>
    NonCash = 10,
    /// <summary>
    /// Put
    /// </summary>
    Put = 11,
    /// <summary>
    /// Call
    /// </summary>
    Call = 12,
    /// <summary>
    /// Other
    /// </summary>
    Other = 30,
    /// <summary>
    /// Undefined
    /// </summary>
    Undefined = 31
  }
}
