/*
 * Margin figures tied to order-routing settings, each nullable, with a Changed event and an
 * availability flag; updates are started manually or automatically and ended through Stop.
 */
using System;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    public interface IMarginInfo
    {
        IOrderRoutingSettings OrderRoutingSettings { get; }

        decimal? TotalMarginValue { get; }
        decimal? PurchasingPower { get; }
        decimal? CollateralBalance { get; }
        decimal? Ote { get; }
        decimal? Mvo { get; }
        Boolean IsDataAvailable { get; }

        event Action Changed;

        void StartManuallyDataUpdate();
        void StartAutomaticDataUpdate();
        void Stop();
    }
}
