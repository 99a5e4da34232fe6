/*
 * Helpers that relate order state to gateway filters and to enablement codes. OrderMatchesFilter
 * tests one order's state against a filter group, and the two Convert methods map an order's
 * duration and modifier flags onto the enablement enums.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
  public static class OrderStateUtilities
  {
    /// <summary>
    /// States listed under neither NotFinal nor Final, such as ParkedByGateway and
    /// ParkedBracketOrder, match neither of those two filters.
    /// </summary>
    public static bool OrderMatchesFilter(GatewayOrderState filter, IOrder order)
    {
      bool result;

      switch (filter)
      {
        // Contingent also appears under Parked below, so a contingent order matches both filters.
        case GatewayOrderState.NotFinal:
          result = (order.State == OrderState.None
                    || order.State == OrderState.InTransit
                    || order.State == OrderState.InOrderBook
                    || order.State == OrderState.InTransitTimeout
                    || order.State == OrderState.InCancel
                    || order.State == OrderState.InModify
                    || order.State == OrderState.LiffeDisconnect
                    || order.State == OrderState.Contingent
                    || order.State == OrderState.ActiveAt);
          break;
        case GatewayOrderState.Final:
          result = (order.State == OrderState.RejectedByGateway
                    || order.State == OrderState.RejectedByFCM
                    || order.State == OrderState.Expired
                    || order.State == OrderState.Cancelled
                    || order.State == OrderState.Filled
                    || order.State == OrderState.Busted);
          break;
        case GatewayOrderState.Filled:
          // Based on the fill count and not on state, so a partly filled working order matches as
          // well as a fully filled one.
          result = (order.CurrentFillCount > 0);
          break;
        case GatewayOrderState.Exception:
          result = order.HasException;
          break;
        case GatewayOrderState.Parked:
          result = (order.State == OrderState.ParkedByGateway
                    || order.State == OrderState.Contingent
                    || order.State == OrderState.ParkedBracketOrder);
          break;
        case GatewayOrderState.Cancelled:
          result = order.State == OrderState.Cancelled;
          break;
        default:
          // Any other filter value throws instead of returning false.
          throw new ApplicationException("GatewayStateOrderFilter:  Trying to Match an unsupported GatewayOrderState.");
      }
      return result;
    }

    public static EnablementsOrderDuration ConvertOrderDuration(OrderDuration duration)
    {
      switch (duration)
      {
        case OrderDuration.Day:
          return EnablementsOrderDuration.DAY;
        case OrderDuration.GoodTillDate:
          return EnablementsOrderDuration.GTD;
        case OrderDuration.GoodTillCancelled:
          return EnablementsOrderDuration.GTC;
        case OrderDuration.FillOrKill:
          return EnablementsOrderDuration.FOK;
        case OrderDuration.FillAndKill:
          return EnablementsOrderDuration.FAK;
        case OrderDuration.AtTheOpen:
          return EnablementsOrderDuration.OO;
        case OrderDuration.AtTheClose:
          return EnablementsOrderDuration.OC;
        case OrderDuration.GoodTillTime:
          return EnablementsOrderDuration.GTT;
        default:
          // Any duration without a case above maps to NONE.
          return EnablementsOrderDuration.NONE;
      }
    }
    
    public static EnablementsOrderModifier ConvertOrderModifier(OrderModifier modifier)
    {
      // ORs together one enablement flag for each set modifier flag; for example, with all-or-none
      // and iceberg set, the result includes AON and ICBRG.
      return ByIntFlags(modifier.HasAllOrNoneFlag, EnablementsOrderModifier.AON) |
             ByIntFlags(modifier.HasIcebergOrderFlag, EnablementsOrderModifier.ICBRG) |
             ByIntFlags(modifier.HasQuantityTriggeredFlag, EnablementsOrderModifier.QTS) |
             ByIntFlags(modifier.HasTrailingPriceFlag, EnablementsOrderModifier.TRAIL) |
             ByIntFlags(modifier.HasFunariOrderFlag, EnablementsOrderModifier.FUNARI) |
             ByIntFlags(modifier.HasMarketIfTouchOrderFlag, EnablementsOrderModifier.MIT);
    }

    private static EnablementsOrderModifier ByIntFlags(bool boolFlag, EnablementsOrderModifier flag)
    {
      // An unset flag yields WITHOUTINSTRUCTIONS, so when no flags are set the whole result is
      // WITHOUTINSTRUCTIONS.
      return boolFlag ? flag : EnablementsOrderModifier.WITHOUTINSTRUCTIONS;
    }
  }

}
