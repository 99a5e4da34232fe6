/*
 * A live view over an instrument position that keeps gateway-supplied and locally computed
 * realtime info side by side. It says whether OTE, MVO or UPL apply, and raises events when the
 * position or realtime data change and when it is released. It also exposes sort values that can
 * be refreshed for delayed sorting.
 */
using System;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    /// <summary>
    /// Errors combine bitwise; for example, DataIsDelayed with PriceIsNotAvailable gives 0x1 | 0x4
    /// = 0x5.
    /// </summary>
    [Flags]
    public enum InstrumentError
    {
        NoError = 0x0,
        DataIsDelayed = 0x1,
        MetadataIsNotAvailable = 0x2,
        PriceIsNotAvailable = 0x4,
        OteCalculatedByYesterdaySettlement = 0x8,
        YesterdaySettlementIsNotAvailable = 0x10
    }

    public interface IRealtimeInstrumentPosition : IIdentityProvider<String>
    {
        IInstrumentPosition Position { get; }
        RealtimePositionInfo GatewayRealtimeInfo { get; }
        RealtimePositionInfo LocalRealtimeInfo { get; }

        Boolean CanHaveOte { get; }
        Boolean CanHaveMvo { get; }
        Boolean CanHaveUpl { get; }

        event Action<IRealtimeInstrumentPosition> PositionChanged;
        event Action<IRealtimeInstrumentPosition> RealtimeDataChanged;
        event Action<IRealtimeInstrumentPosition> Released;
        Decimal? OteOrUplForSort { get; }
        Decimal? UplForSort { get; }
        Decimal? MvoForSort { get; }
        void RefreshFieldsForDelayedSorting();
    }
}
