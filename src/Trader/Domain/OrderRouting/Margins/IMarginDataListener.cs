/*
 * Callback receiving per-account margin figures, each amount nullable, plus their currency string.
 */
namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    internal interface IMarginDataListener
    {
        void ProcessMarginDataResponse(int accountId, decimal? totalMargin, decimal? purchasingPower, decimal? profitLoss, string currency);
    }
}
