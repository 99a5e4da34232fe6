using System;
using System.Collections.Generic;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{

  /// <summary>
  /// ITickerPlantFutureInstrument
  /// </summary>
  public interface IFutureInstrumentMetadata : IDerivedInstrumentMetadata, ISerializable, IAssignable
  {
    /// <summary>
    /// FirstNoticeDate. Read/Write Property.
    /// </summary>
    DateTime FirstNoticeDate { get; }

    /// <summary>
    /// Contract year. Read Only Property.
    /// </summary>
    int ContractYear { get; }

    /// <summary>
    /// Contract month. Read Only Property. Used for future Expiration Date calculations.
    /// </summary>
    int ContractMonth { get; }

    /// <summary>
    /// IsMostActive. Read/Write Property.
    /// </summary>
    bool IsMostActive { get; }

    /// <summary>
    /// PeriodType. Read/Write Property.
    /// </summary>
    PeriodType PeriodType { get; }

    /// <summary>
    /// PeriodValue. Read/Write Property.
    /// </summary>
    int PeriodValue { get; }

    /// <summary>
    /// IsSpotMonth. Read/Write Property.
    /// </summary>
    bool IsSpotMonth { get; }

    /// <summary>
    /// FinalSettlementDate. Read/Write Property.
    /// </summary>
    DateTime FinalSettlementDate { get; }

    /// <summary>
    /// LastDeliveryDate. Read/Write Property.
    /// </summary>
    DateTime LastDeliveryDate { get; }

    /// <summary>
    /// List of Deliverable Bonds for each FUTURE instrument
    /// </summary>
    List<int> DeliverableBondInstrumentKeys { get; }

    /// <summary>
    /// Exposed as a mutable List, like DeliverableBondInstrumentKeys. The property being get-only
    /// prevents reassignment, but callers can still change the contents.
    /// </summary>
    List<StrategyMetadata> StrategyLegsList { get; } 
  }


}
