/*
 * Translates values between the gateway's string and enum forms and the trader's own types, and
 * checks incoming gateway messages before their contents are used. The class is static and holds
 * no state beyond a format constant, so each method can be called on its own in any order. Several
 * enum converters throw ApplicationException on an unmapped value; the transaction-state converter
 * logs and returns Undefined instead, and the trailing-peg and speculation converters fall back to
 * a neutral value. Parsing helpers come in pairs: an Optional form that returns null or
 * int.MinValue when input is missing, and a strict form that throws. The Check...Structure methods
 * return nothing and throw on the first missing element; CheckOSStructure is the entry for a whole
 * order status and drives the transaction, compound-order and business-day checks in turn.
 */
using System;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enums;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
  using System.Globalization;

  internal static class GatewayUtilities
  {
    /// <summary>
    /// Custom .NET numeric format for prices as text: every digit is optional, so no leading or
    /// trailing zeros are forced and at most eight fractional digits are kept, e.g. 12.5 formats as
    /// "12.5".
    /// </summary>
    public const string XML_PRICE_FORMAT = "########.########";

    public static DateTime ConvertDateTimeFromGWFormat(string gwDateTime)
    {
      // The extension method's result is checked against DateTime.MinValue, which is treated as a
      // failed parse.
      DateTime convertedDateTime = gwDateTime.ToGatewayDateTime();

      // A MinValue result becomes an ArgumentException, so callers of this strict form never get
      // MinValue back.
      if (convertedDateTime == DateTime.MinValue)
        throw new ArgumentException("gwDateTime");

      return convertedDateTime;
    }

    public static string ConvertDateTimeToGWFormat(DateTime dateTime)
    {
      return dateTime.ToGatewayString();
    }

    /// <summary>
    /// Lenient form: a missing or unparseable value yields int.MinValue, so callers must test for
    /// that sentinel instead of catching an exception.
    /// </summary>
    public static int ConvertIntFromGWFormatOptional(string gatewayInt32)
    {
      int result;

      if (!ParseGatewayInt32(gatewayInt32, out result))
        return int.MinValue;

      return result;
    }

    /// <summary>
    /// Strict form of the integer parse; it uses the same rules as the optional form but throws
    /// ArgumentException where that one returns int.MinValue.
    /// </summary>
    public static int ConvertIntFromGWFormat(string gatewayInt32)
    {
      int result;

      if (!ParseGatewayInt32(gatewayInt32, out result))
        throw new ArgumentException("gatewayInt32");

      return result;
    }

    public static ScaledPrice ConvertPriceFromGWFormatOptional(string GWPrice)
    {
      ScaledPrice converted = null;

      // Only null or empty counts as absent and gives null; non-numeric text still reaches
      // double.Parse and throws FormatException.
      if (!string.IsNullOrEmpty(GWPrice))
      {
        converted =
          ScaledPrice.CreateScaledPriceSafeFromDouble(
            double.Parse(GWPrice, CultureInfo.InvariantCulture));
      }

      return converted;
    }

    public static ScaledPrice ConvertPriceFromGWFormat(string GWPrice)
    {
      // The optional form returns null only for null or empty input, so that is the one case
      // reported here as ArgumentNullException.
      ScaledPrice converted = ConvertPriceFromGWFormatOptional(GWPrice);
      if (converted == null)
        throw new ArgumentNullException("GWPrice");

      return converted;
    }

    public static decimal ConvertPriceFromGWFormatToDecimal(string GWPrice)
    {
      if (string.IsNullOrEmpty(GWPrice))
        throw new ArgumentNullException("GWPrice");

      // The text is parsed as a double first and then cast, so the decimal carries whatever the
      // binary double held rather than the exact digits of the string.
      return (decimal)double.Parse(GWPrice, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Splits a gateway duration into the order duration and its expiry time; goodTillDate is
    /// meaningful only for GoodTillDate and GoodTillTime.
    /// </summary>
    public static void ConvertDurationFromGWFormat(
      GatewayDuration GWDuration, out OrderDuration duration, out DateTime goodTillDate)
    {
      // Both outputs are set before the null check so a missing duration still gives defined
      // results: Day with no expiry date.
      duration = OrderDuration.Day;
      goodTillDate = DateTime.MinValue;

      if (GWDuration == null)
        return;

      switch (GWDuration.Type)
      {
        case GatewayDurationType.Day: duration = OrderDuration.Day; break;

        case GatewayDurationType.FillAndKill: duration = OrderDuration.FillAndKill; break;

        case GatewayDurationType.FillOrKill: duration = OrderDuration.FillOrKill; break;

        case GatewayDurationType.GoodTillCancel:
          duration = OrderDuration.GoodTillCancelled;
          break;

        case GatewayDurationType.GoodTillDate:
          duration = OrderDuration.GoodTillDate;
          // The expiry is parsed by the strict date converter, so a GoodTillDate duration with an
          // unreadable GoodTill throws ArgumentException rather than passing MinValue through.
          goodTillDate = ConvertDateTimeFromGWFormat(GWDuration.GoodTill);
          break;

        case GatewayDurationType.AtTheOpen: duration = OrderDuration.AtTheOpen; break;

        case GatewayDurationType.AtTheClose: duration = OrderDuration.AtTheClose; break;

        case GatewayDurationType.GoodTillTime:
          duration = OrderDuration.GoodTillTime;
          // GoodTillTime uses the same GoodTill field and the same strict parse as GoodTillDate.
          goodTillDate = ConvertDateTimeFromGWFormat(GWDuration.GoodTill);
          break;

        // Any duration type outside the eight listed is rejected.
        default:
          throw new ApplicationException("Unknown Duration");
      }
    }

    /// <summary>
    /// One-to-one mapping of the four compound order kinds; any other value throws
    /// ApplicationException.
    /// </summary>
    public static CompoundOrderType ConvertOrderCompoundTypeFromGWFormat(
      GatewayCompoundOrderType PCOCotype)
    {
      switch (PCOCotype)
      {
        case GatewayCompoundOrderType.OrderPlacesOrder:
          return CompoundOrderType.OrderPlacesOrder;

        case GatewayCompoundOrderType.OrderCancelsOrder:
          return CompoundOrderType.OrderCancelsOrder;

        case GatewayCompoundOrderType.Spread:
          return CompoundOrderType.Spread;

        case GatewayCompoundOrderType.Batch:
          return CompoundOrderType.Batch;

        default:
          throw new ApplicationException("Unknown CompoundOrderType");
      }
    }

    /// <summary>
    /// Maps each of the eight gateway order action codes to its trader counterpart; CANCELALLORDERS
    /// maps to the member spelled CancellAllOrders.
    /// </summary>
    public static OrderActionType ConvertOrderActiondTypeFromGWFormat(OATYPE OAType)
    {
      switch (OAType)
      {
        case OATYPE.ACTIVATEORDER: return OrderActionType.ActivateOrder;
        case OATYPE.ACTIVATEALLORDERS: return OrderActionType.ActivateAllOrders;
        case OATYPE.CANCELORDER: return OrderActionType.CancelOrder;
        case OATYPE.CANCELALLORDERS: return OrderActionType.CancellAllOrders;
        case OATYPE.MODIFYCOMPOUNDORDER: return OrderActionType.ModifyCompoundOrder;
        case OATYPE.MODIFYORDER: return OrderActionType.ModifyOrder;
        case OATYPE.PLACEORDER: return OrderActionType.PlaceOrder;
        case OATYPE.SETUSERATTRIBUTE: return OrderActionType.SetUserAttribute;
      }

      // With no default branch, any code not matched above leaves the switch and reaches this
      // throw.
      throw new ApplicationException("Unknown CompoundOrderType");
    }

    /// <summary>
    /// NumberStyles.None allows digits only: "42" gives 42, while "-5", " 5", "1,000", "" and
    /// values above int.MaxValue all fail and return false.
    /// </summary>
    private static bool ParseGatewayInt32(string gatewayInt32, out int parsedInt32)
    {
      return int.TryParse(
        gatewayInt32, NumberStyles.None, CultureInfo.InvariantCulture, out parsedInt32);
    }

    /// <summary>
    /// Validates a whole order status message and throws on the first gap found, so a message that
    /// passes has every field read below present and non-empty.
    /// </summary>
    public static void CheckOSStructure(GatewayOrderStatusMessage order)
    {
      // The OS, PO and SRC elements are tested before any field, because every later check
      // dereferences them.
      if (order == null)
        throw new ArgumentException("Missing element: OS");
      if (order.PlaceOrder == null)
        throw new ArgumentException("Missing element: OS.PO");
      if (order.PlaceOrder.Source == null)
        throw new ArgumentException("Missing element: OS.PO.SRC");

      checkArgumentOnNullOrEmpty(order.PlaceOrder.PlaceOrderGuid, "OS.PO.poguid");
      checkArgumentOnNullOrEmpty(order.OrderId, "OS.orderid");
      checkArgumentOnNullOrEmpty(order.PlaceOrder.UserName, "OS.PO.ue_name");

      // Required fields depend on the order type: market needs a size, limit also a limit price
      // and an iceberg check, stop a stop price plus trailing and trigger-quantity checks, and
      // stop-limit both prices plus those checks.
      if (order.PlaceOrder.OrderItem is GatewayMarketOrder)
      {
        checkArgumentOnNullOrEmpty(
          ((GatewayMarketOrder)order.PlaceOrder.OrderItem).Size, "OS.PO(MKT).sz");
      }
      else if (order.PlaceOrder.OrderItem is GatewayLimitOrder)
      {
        var typePO = ((GatewayLimitOrder)order.PlaceOrder.OrderItem);
        checkArgumentOnNullOrEmpty(typePO.Size, "OS.PO(LMT).sz");
        checkArgumentOnNullOrEmpty(typePO.LimitPrice, "OS.PO(LMT).limitprice");
        checkIcebergOrder(order.PlaceOrder, typePO);
      }
      else if (order.PlaceOrder.OrderItem is GatewayStopOrder)
      {
        var typePO = ((GatewayStopOrder)order.PlaceOrder.OrderItem);
        checkArgumentOnNullOrEmpty(typePO.Size, "OS.PO(STP).sz");
        checkArgumentOnNullOrEmpty(typePO.StopPrice, "OS.PO(STP).stopprice");
        checkTrailingOrder(order, typePO.TrailOffset);
        checkQtsOrder(order, typePO.TriggerQuantity);
      }
      else if (order.PlaceOrder.OrderItem is GatewayStopLimitOrder)
      {
        var typePO = ((GatewayStopLimitOrder)order.PlaceOrder.OrderItem);
        checkArgumentOnNullOrEmpty(typePO.Size, "OS.PO(STPLMT).sz");
        checkArgumentOnNullOrEmpty(typePO.StopPrice, "OS.PO(STPLMT).stopprice");
        checkArgumentOnNullOrEmpty(typePO.LimitPrice, "OS.PO(STPLMT).limitprice");
        checkTrailingOrder(order, typePO.TrailOffset);
        checkQtsOrder(order, typePO.TriggerQuantity);
      }
      else
        throw new ApplicationException("Unknown OrderType");

      checkArgumentOnNullOrEmpty(order.PlaceOrder.FullGatewayName, "OS.PO.sym");

      GatewayAccountId accountId = order.PlaceOrder.AccountId;
      checkArgumentOnNullOrEmpty(
        accountId.Value, "OS.PO.ACCTID.gwacctid");
      checkArgumentOnNullOrEmpty(
        order.PlaceOrder.Source.QuareviaId, "OS.PO.SRC.cqgid");
      checkArgumentOnNullOrEmpty(
        order.PlaceOrder.Source.UserName, "OS.PO.SRC.username");
      checkArgumentOnNullOrEmpty(order.PlaceOrder.When, "OS.PO.when");
      checkArgumentOnNullOrEmpty(order.TimeFirst, "OS.timefirst");
      checkArgumentOnNullOrEmpty(order.TimeLast, "OS.PO.timelast");

      // Fill size, count and average price are required as strings on every status, not only on
      // filled orders.
      checkArgumentOnNullOrEmpty(order.FillSize, "OS.PO.fillsz");
      checkArgumentOnNullOrEmpty(order.FillsCount, "OS.PO.fillcnt");
      checkArgumentOnNullOrEmpty(order.AverageFillPrice, "OS.PO.avfillprice");

      // Transactions are optional, but each one present must pass the transaction-state check.
      if (order.Transactions != null)
      {
        foreach (var transaction in order.Transactions)
          CheckTSStructure(transaction);
      }

      // The compound order element is optional; when it is present it must hold at least one
      // CORDER, and each is checked in turn.
      if (order.PlaceCompoundOrder != null)
      {
        if (order.PlaceCompoundOrder.CompoundOrders == null
            || order.PlaceCompoundOrder.CompoundOrders.Length == 0)
          throw new ArgumentException("Missing element: OS.PCO.CORDER+");
        foreach (var coOrder in order.PlaceCompoundOrder.CompoundOrders)
          CheckCORDERStructure(coOrder);
      }

      // The business-day range is checked on every status message, with no null test here.
      CheckBDRangeStructure(order.BusinessDayRange);
    }

    /// <summary>
    /// Maps each of the fifteen gateway order states to the trader state of the same meaning;
    /// anything else throws.
    /// </summary>
    public static OrderState ConvertOSOrderStateFromGWFormat(Protocol.GatewayOrderState ostat)
    {
      switch (ostat)
      {
        case Protocol.GatewayOrderState.InTransit: return OrderState.InTransit;
        case Protocol.GatewayOrderState.RejectedByGateway: return OrderState.RejectedByGateway;
        case Protocol.GatewayOrderState.RejectedByFcm: return OrderState.RejectedByFCM;
        case Protocol.GatewayOrderState.InOrderBook: return OrderState.InOrderBook;
        case Protocol.GatewayOrderState.InTransitTimeout: return OrderState.InTransitTimeout;
        case Protocol.GatewayOrderState.Expired: return OrderState.Expired;
        case Protocol.GatewayOrderState.InCancel: return OrderState.InCancel;
        case Protocol.GatewayOrderState.InModify: return OrderState.InModify;
        case Protocol.GatewayOrderState.Cancelled: return OrderState.Cancelled;
        case Protocol.GatewayOrderState.Filled: return OrderState.Filled;
        case Protocol.GatewayOrderState.ParkedByGateway: return OrderState.ParkedByGateway;
        case Protocol.GatewayOrderState.LiffeDisconnect: return OrderState.LiffeDisconnect;
        case Protocol.GatewayOrderState.Contingent: return OrderState.Contingent;
        case Protocol.GatewayOrderState.Busted: return OrderState.Busted;
        case Protocol.GatewayOrderState.ActiveAt: return OrderState.ActiveAt;

        default:
          throw new ApplicationException("Unknown OrderState");
      }
    }

    /// <summary>
    /// Turns a trader-side order-state filter into the gateway query filter value; NotFinal maps to
    /// the gateway name NONFINAL.
    /// </summary>
    public static GatewayQueryFilter.OrderStatusFilter ConvertOrderFilterToGWFormat(
      GatewayOrderState gatewayOrderState)
    {
      switch (gatewayOrderState)
      {
        case GatewayOrderState.All: return GatewayQueryFilter.OrderStatusFilter.ALL;
        case GatewayOrderState.Cancelled: return GatewayQueryFilter.OrderStatusFilter.CANCELLED;
        case GatewayOrderState.Exception:
          return GatewayQueryFilter.OrderStatusFilter.EXCEPTION;
        case GatewayOrderState.Filled: return GatewayQueryFilter.OrderStatusFilter.FILLED;
        case GatewayOrderState.Final: return GatewayQueryFilter.OrderStatusFilter.FINAL;
        case GatewayOrderState.NotFinal: return GatewayQueryFilter.OrderStatusFilter.NONFINAL;
        case GatewayOrderState.Parked: return GatewayQueryFilter.OrderStatusFilter.PARKED;
        default:
          throw new ApplicationException("Unknown OrderFilter");
      }
    }

    /// <summary>
    /// Null-checks the message and then delegates to the state converter, which throws for an
    /// unknown state.
    /// </summary>
    public static OrderState GetOrderStateFromOS(GatewayOrderStatusMessage order)
    {
      if (order == null)
        throw new ArgumentNullException("order");

      return ConvertOSOrderStateFromGWFormat(order.OrderStatus);
    }

    /// <summary>
    /// Visible size is demanded only when an execution instruction of type "ICBRG" is present; a
    /// null instruction list means no check.
    /// </summary>
    private static void checkIcebergOrder(
      GatewayPlaceOrder poOrder, GatewayLimitOrder typePO)
    {
      if (poOrder.ExecutionInstructions == null)
        return;
      else if (
        poOrder.ExecutionInstructions.Any(execInst => execInst.Type == "ICBRG"))
      {
        checkArgumentOnNullOrEmpty(
          typePO.VisibleSize, "OS.PO.LIMITORDERType.visible_sz");
      }
    }

    /// <summary>
    /// Trigger quantity is demanded only when an execution instruction of type "QT" is present; a
    /// null list skips the check.
    /// </summary>
    private static void checkQtsOrder(GatewayOrderStatusMessage order, string triggerqty)
    {
      if (order.PlaceOrder.ExecutionInstructions == null)
        return;
      else if (order.PlaceOrder.ExecutionInstructions.Any(
        execInst => execInst.Type == "QT"))
      {
        checkArgumentOnNullOrEmpty(
          triggerqty, "OS.PO.(ORDERTYPE).triggerqty");
      }
    }

    /// <summary>
    /// Called for stop and stop-limit orders with their trail offset, which is demanded for a
    /// "TRAIL" instruction; a null instruction list skips the check.
    /// </summary>
    private static void checkTrailingOrder(GatewayOrderStatusMessage order, string trailOffset)
    {
      if (order.PlaceOrder.ExecutionInstructions == null)
        return;
      else
      {
        foreach (var executionInstruction in order.PlaceOrder.ExecutionInstructions)
        {
          if ((executionInstruction.Type == "TRAIL"))
          {
            checkArgumentOnNullOrEmpty(
              trailOffset, "OS.PO.(ORDERTYPE).trailoffset");
          }
          return;
        }
      }
    }

    /// <summary>
    /// Validates a trailing stop modification: the element itself must exist, then its order guid,
    /// order id, account id and new stop price must be non-empty.
    /// </summary>
    public static void CheckLWORDERMODStructure(LWORDERMODType trailingPrice)
    {
      if (trailingPrice == null)
        throw new ArgumentException("Missing element: LWORDERMOD");

      checkArgumentOnNullOrEmpty(
        trailingPrice.poguid, "LWORDERMOD.poguid");
      checkArgumentOnNullOrEmpty(
        trailingPrice.orderid, "LWORDERMOD.orderid");
      checkArgumentOnNullOrEmpty(
        trailingPrice.gwacctid, "LWORDERMOD.gwacctid");
      checkArgumentOnNullOrEmpty(
        trailingPrice.newstpprice, "LWORDERMOD.newstpprice");
    }

    /// <summary>
    /// Every transaction needs a timestamp and a transaction id; further fields depend on its
    /// state, and states not listed in the switch need nothing more.
    /// </summary>
    public static void CheckTSStructure(GatewayTransactionState transaction)
    {
      if (transaction == null)
        throw new ArgumentException("Missing element: TS");

      checkArgumentOnNullOrEmpty(transaction.TimeStamp, "TS.when");
      checkArgumentOnNullOrEmpty(transaction.TransactionId, "TS.transid");

      switch (transaction.TransactionState)
      {
        case TSTypeTstat.TSTAT_FILL:
          checkArgumentOnNullOrEmpty(transaction.FillSize, "TS.fillsz");
          checkArgumentOnNullOrEmpty(transaction.FillPrice, "TS.fillprice");
          // A fill must carry at least one trade or strategy leg fill; either list may be absent
          // as long as the other has entries.
          if (transaction.Trades.IsNullOrEmpty() && transaction.StrategyLegs.IsNullOrEmpty())
            throw new ArgumentException("Missing element: TS.TRADE or TS.STRATEGYLEGFILL");
          // The empty fallback covers a fill reported only through strategy legs, where Trades can
          // be null after passing the check above.
          foreach (var trade in transaction.Trades ?? Enumerable.Empty<GatewayTransactionTrade>())
            CheckTradeStructure(trade);
          break;

        case TSTypeTstat.TSTAT_FILL_CANCEL:
        case TSTypeTstat.TSTAT_BUST:
        case TSTypeTstat.TSTAT_FILL_MODIFY:
          // Fill cancels, busts and fill modifications all refer back to an earlier transaction,
          // so the reference id is required for each.
          checkArgumentOnNullOrEmpty(transaction.ReferenceTransactionId, "TS.reftransid");
          // Only a fill modification has its trades validated, and only when it carries some;
          // cancels and busts are not required to have trades.
          if (transaction.TransactionState == TSTypeTstat.TSTAT_FILL_MODIFY
              && !transaction.Trades.IsNullOrEmpty())
          {
            foreach (var trade in transaction.Trades)
              CheckTradeStructure(trade);
          }
          break;
      }
    }

    /// <summary>
    /// Only the start of the range is required; the end may be missing.
    /// </summary>
    public static void CheckBDRangeStructure(GatewayBusinessDaysRange range)
    {
      checkArgumentOnNullOrEmpty(range.From, "BDRANGE.bd_from");
    }

    /// <summary>
    /// Same rule as the business-day range: the starting business day must be present.
    /// </summary>
    public static void CheckBDToCurStructure(GatewayQueryFilter.BusinessDaysToCurrent range)
    {
      checkArgumentOnNullOrEmpty(range.BusinessDayFrom, "BDTOCUR.bd_from");
    }

    /// <summary>
    /// A trade must carry its statement date, contract type, currency and gateway trade id.
    /// </summary>
    public static void CheckTradeStructure(GatewayTransactionTrade trade)
    {
      checkArgumentOnNullOrEmpty(trade.StatementDate, "TRADE.stmtdate");
      checkArgumentOnNullOrEmpty(trade.ContractType, "TRADE.ctype");
      checkArgumentOnNullOrEmpty(trade.Currency, "TRADE.currency");
      checkArgumentOnNullOrEmpty(trade.TradeId, "TRADE.gwtradeid");
    }

    /// <summary>
    /// Maps each gateway transaction state to a trader transaction type; unlike the other
    /// converters here, an unknown state does not throw.
    /// </summary>
    public static OrderTransactionType ConvertTSTransactionTypeFromGWFormat(
      TSTypeTstat tstat)
    {
      switch (tstat)
      {
        case TSTypeTstat.TSTAT_INTRANSIT: return OrderTransactionType.InTransit;
        case TSTypeTstat.TSTAT_REJECTED_GW: return OrderTransactionType.RejectedByGateway;
        case TSTypeTstat.TSTAT_ACK_PLACED: return OrderTransactionType.AckPlaced;
        case TSTypeTstat.TSTAT_INTRANSIT_TIMEOUT:
          return OrderTransactionType.InTransitTimeout;
        case TSTypeTstat.TSTAT_REJECTED_FCM: return OrderTransactionType.RejectedByFCM;
        case TSTypeTstat.TSTAT_EXPIRED: return OrderTransactionType.Expired;

        case TSTypeTstat.TSTAT_INCANCEL: return OrderTransactionType.InCancel;
        case TSTypeTstat.TSTAT_INMODIFY: return OrderTransactionType.InModify;

        case TSTypeTstat.TSTAT_ACK_MODIFIED: return OrderTransactionType.AckModified;
        case TSTypeTstat.TSTAT_ACK_CANCELLED: return OrderTransactionType.AckCancelled;
        case TSTypeTstat.TSTAT_FILL: return OrderTransactionType.Fill;
        case TSTypeTstat.TSTAT_MODIFY_REJECTED: return OrderTransactionType.ModifyRejected;
        case TSTypeTstat.TSTAT_CANCEL_REJECTED: return OrderTransactionType.CancelRejected;
        case TSTypeTstat.TSTAT_PARKED_GW: return OrderTransactionType.ParkedByGateway;
        case TSTypeTstat.TSTAT_LINKED_CHANGE: return OrderTransactionType.LinkedOrderChange;
        case TSTypeTstat.TSTAT_FILL_MODIFY: return OrderTransactionType.FillModified;
        case TSTypeTstat.TSTAT_LIFFE_DISCONNECT:
          return OrderTransactionType.DisconnectedLiffeDisconnect;
        case TSTypeTstat.TSTAT_FILL_CANCEL: return OrderTransactionType.FillCancelled;
        case TSTypeTstat.TSTAT_BUST: return OrderTransactionType.FillBusted;
        case TSTypeTstat.TSTAT_ACK_ACTIVE_AT: return OrderTransactionType.AckActiveAt;
        case TSTypeTstat.TSTAT_SYNTHETIC_ACTIVATED: return OrderTransactionType.SyntheticActivated;
        case TSTypeTstat.TSTAT_LINKED_CHANGE_REJECT: return OrderTransactionType.LinkedChangeRejected;
        case TSTypeTstat.TSTAT_NOT_OPERATIONAL: return OrderTransactionType.NotOperational;
        case TSTypeTstat.TSTAT_FIX_STATUS_RSP: return OrderTransactionType.SpecialFixServiceStatusResponse;

        case TSTypeTstat.TSTAT_INMODIFY_TIMEOUT:
          return OrderTransactionType.InModifyTimeout;

        case TSTypeTstat.TSTAT_INCANCEL_TIMEOUT:
          return OrderTransactionType.InCancelTimeout;

        case TSTypeTstat.TSTAT_SYNTHETIC_FAILED: return OrderTransactionType.SyntheticFailed;
        case TSTypeTstat.TSTAT_SYNTHETIC_HANG: return OrderTransactionType.SyntheticHang;
        case TSTypeTstat.TSTAT_SYNTHETIC_OVERFILL: return OrderTransactionType.SyntheticOverfill;
        case TSTypeTstat.TSTAT_SET_USR_ATTRIB: return OrderTransactionType.SetUserAttributes;
        case TSTypeTstat.TSTAT_INFO_CHANGE: return OrderTransactionType.InformationChanged;
        case TSTypeTstat.TSTAT_INFO_MESSAGE: return OrderTransactionType.InformationMessage;
        default:
          // The unknown state is logged through the ILogger component and Undefined is returned,
          // so processing goes on and callers must handle Undefined themselves.
          var errorMessage = string.Format(
            "Unknown or unexpected OrderTransactionType: '{0}'", tstat);
          ComponentHome<ILogger>.GetComponent().Error(errorMessage);

          return OrderTransactionType.Undefined;
      }
    }

    /// <summary>
    /// Classifies an instrument by its single-letter gateway flag with ordinal, case-sensitive
    /// comparison.
    /// </summary>
    public static FutureOrOption ConvertFutureOrOptionFromGWFormat(string flag)
    {
      const string future = "F";
      const string option = "O";
      const string fixedIncome = "T";
      const string yieldBook = "W";
      const string cashSpot = "X";

      FutureOrOption typeOf;
      if (flag == future)
        typeOf = FutureOrOption.Future;
      else if (flag == option)
        typeOf = FutureOrOption.Option;
      else if (flag == fixedIncome || flag == yieldBook)
        typeOf = FutureOrOption.FixedIncome;
      else if (flag == cashSpot)
      {
        typeOf = FutureOrOption.CashSpot;
      }
      else
        typeOf = FutureOrOption.Unknown;
      return typeOf;
    }

    public static OrderTransactionType GetTransactionTypeFromTS(
      GatewayTransactionState transaction)
    {
      if (transaction == null)
        throw new ArgumentNullException("transaction");

      return ConvertTSTransactionTypeFromGWFormat(transaction.TransactionState);
    }

    public static OrderType GetPreviousOrderTypeFromTS(GatewayTransactionState transaction)
    {
      if (transaction == null)
        throw new ArgumentNullException("transaction");

      // OldOrderType is an enum field that holds a value even when none was sent, so the Specified
      // flag is what decides whether the previous type exists.
      if (!transaction.OldOrderTypeSpecified)
        throw new ArgumentOutOfRangeException("transaction", "Previous Order Type is n/a");

      // Only the four basic order types map; anything else throws ApplicationException.
      switch (transaction.OldOrderType)
      {
        case GatewayOrderType.MKT: return OrderType.Market;
        case GatewayOrderType.LMT: return OrderType.Limit;
        case GatewayOrderType.STP: return OrderType.Stop;
        case GatewayOrderType.STPLMT: return OrderType.StopLimit;

        default:
          throw new ApplicationException("Unknown OrderType");
      }
    }

    public static OrderType GetNewOrderTypeFromTS(GatewayTransactionState transaction)
    {
      if (transaction == null)
        throw new ArgumentNullException("transaction");

      // Same presence rule as the previous order type: without the Specified flag the new type is
      // treated as not available.
      if (!transaction.NewOrderTypeSpecified)
        throw new ArgumentOutOfRangeException("transaction", "New Order Type is n/a");

      switch (transaction.NewOrderType)
      {
        case GatewayOrderType.MKT: return OrderType.Market;
        case GatewayOrderType.LMT: return OrderType.Limit;
        case GatewayOrderType.STP: return OrderType.Stop;
        case GatewayOrderType.STPLMT: return OrderType.StopLimit;

        default:
          throw new ApplicationException("Unknown OrderType");
      }
    }

    /// <summary>
    /// Maps the trader's trailing peg to the gateway's; Undefined and any value outside the four
    /// listed become NONE.
    /// </summary>
    public static GatewayLimitOrder.TrailPeg ConvertTrailingPegToGWFormat(
      TrailingPeg trailingPeg)
    {
      switch (trailingPeg)
      {
        case TrailingPeg.BestAsk: return GatewayLimitOrder.TrailPeg.ASK;
        case TrailingPeg.BestBid: return GatewayLimitOrder.TrailPeg.BID;
        case TrailingPeg.LastTrade: return GatewayLimitOrder.TrailPeg.LAST;
        case TrailingPeg.Undefined: return GatewayLimitOrder.TrailPeg.NONE;
      }
      return GatewayLimitOrder.TrailPeg.NONE;
    }

    /// <summary>
    /// Inverse of the mapping above, so the four defined values round-trip, e.g. BestBid to BID and
    /// back; any other value becomes Undefined.
    /// </summary>
    public static TrailingPeg ConvertTrailingPegFromGWFormat(GatewayLimitOrder.TrailPeg trailPegType)
    {
      switch (trailPegType)
      {
        case GatewayLimitOrder.TrailPeg.ASK: return TrailingPeg.BestAsk;
        case GatewayLimitOrder.TrailPeg.BID: return TrailingPeg.BestBid;
        case GatewayLimitOrder.TrailPeg.LAST: return TrailingPeg.LastTrade;
        case GatewayLimitOrder.TrailPeg.NONE: return TrailingPeg.Undefined;

      }

      return TrailingPeg.Undefined;
    }

    /// <summary>
    /// A null speculation type, or one outside the three listed, is sent as None.
    /// </summary>
    public static GatewaySpeculationType ConvertSpeculationTypeToGWFormat(SpeculationType? speculationType)
    {
      if (speculationType != null)
      {
        switch (speculationType.GetValueOrDefault())
        {
          case SpeculationType.Speculation:
            return GatewaySpeculationType.SPECULATION;

          case SpeculationType.Hedge:
            return GatewaySpeculationType.HEDGE;

          case SpeculationType.Arbitrage:
            return GatewaySpeculationType.ARBITRAGE;
        }
      }
      return GatewaySpeculationType.None;
    }

    /// <summary>
    /// None maps back to null, so null survives a round trip through
    /// ConvertSpeculationTypeToGWFormat, and Hedge goes to HEDGE and back to Hedge.
    /// </summary>
    public static SpeculationType? ConvertSpeculationTypeFromGWFormat(GatewaySpeculationType speculationType)
    {
      switch (speculationType)
      {
        case GatewaySpeculationType.SPECULATION:
          return SpeculationType.Speculation;
        case GatewaySpeculationType.HEDGE:
          return SpeculationType.Hedge;
        case GatewaySpeculationType.ARBITRAGE:
          return SpeculationType.Arbitrage;
        case GatewaySpeculationType.None:
          return null;
      }

      return null;
    }
    
    /// <summary>
    /// Null or empty text means no speculation type; other text is turned into the gateway enum by
    /// its XML value and then mapped as above.
    /// </summary>
    public static SpeculationType? ConvertSpeculationTypeFromGWFormat(string speculationType)
    {
      if (string.IsNullOrEmpty(speculationType))
        return null;

      return ConvertSpeculationTypeFromGWFormat(EnumHelper<GatewaySpeculationType>.FromXmlValue(speculationType));
    }

    /// <summary>
    /// Shared by most structure checks: the exception message reads "Missing element: " followed by
    /// the name, and the same name is set as the parameter name.
    /// </summary>
    private static void checkArgumentOnNullOrEmpty(string argumentValue, string argumentName)
    {
      if (string.IsNullOrEmpty(argumentValue))
        throw new ArgumentException(string.Format("Missing element: {0}", argumentName), argumentName);
    }

    /// <summary>
    /// Checks the compound order header and that CORDERs exist; the CORDERs themselves are
    /// inspected by CheckCORDERStructure when it is called for each.
    /// </summary>
    public static void CheckPCOStructure(GatewayPlaceCompoundOrder pco)
    {
      if (pco == null)
        throw new ArgumentException("Missing element: PCO");

      checkArgumentOnNullOrEmpty(
        pco.PlaceCompoundOrderGuid, "pcoguid");
      if (pco.CompoundOrders == null || pco.CompoundOrders.Length == 0)
        throw new ArgumentException("There are no CORDERS");
    }

    /// <summary>
    /// A compound order entry must have a position and an order item.
    /// </summary>
    public static void CheckCORDERStructure(CORDERType order)
    {
      if (order == null)
        throw new ArgumentException("Missing element: CORDER");

      checkArgumentOnNullOrEmpty(order.pos, "pos");
      if (order.Item == null)
        throw new ArgumentException("Missing element: OrderItem");
    }

    /// <summary>
    /// Checks that a reject carries its message, reject code and order action guid; these
    /// exceptions carry no parameter name, unlike those from the shared helper.
    /// </summary>
    public static void CheckREJECTStructure(GatewayReject message)
    {
      if (string.IsNullOrEmpty((string)message.Message))
        throw new ArgumentException("Missing element: REJECT.MSG");

      if (string.IsNullOrEmpty(message.RejectCode))
        throw new ArgumentException("Missing element: REJECT.rejectcode");

      if (string.IsNullOrEmpty(message.OrderActionGuid))
        throw new ArgumentException("Missing element: REJECT.oa_guid");
    }
  }
}
