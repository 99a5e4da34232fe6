using System;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
  /// <summary>
  /// Immutable trade record. It is built either from the protocol message or from values that are
  /// already converted.
  /// </summary>
  public class GatewayTrade
  {
    /// <summary>
    /// Statement date and time.
    /// </summary>
    public readonly DateTime StatementDate;

    /// <summary>
    /// Future or option.
    /// </summary>
    public readonly FutureOrOption ContractType;

    /// <summary>
    /// The currency.
    /// </summary>
    public readonly string Currency;

    /// <summary>
    /// Unique Gateway ID of the trade.
    /// </summary>
    public readonly GatewayId GWTradeID;

    /// <summary>
    /// Trade date.Format from the source is: "YYYYMMDD".
    /// </summary>
    public readonly DateTime TradeDate;

    /// <summary>
    /// Price in display (sometimes hex) format.
    /// </summary>
    public readonly string DisplayPrice;

    /// <summary>
    /// Price expressed as double.
    /// Format from the source is FP8.
    /// </summary>
    public readonly ScaledPrice Price;

    /// <summary>
    /// Buy/sell.
    /// </summary>
    public readonly OrderSide Side;

    /// <summary>
    /// Trade size.
    /// </summary>
    public readonly int Size;

    /// <summary>
    /// Leg number of trade statement; only used for net transactions. Is not specified for non-net transactions.
    /// </summary>
    public readonly int LegNumber;

    /// <summary>
    /// Full contract name.
    /// </summary>
    public readonly string FullSymbol;

    /// <summary>
    /// Time the transaction was created.
    /// </summary>
    public readonly DateTime When;

    /// <summary>
    /// Type of speculation (Speculative or Hedge). 
    /// </summary>
    public readonly SpeculationType? SpeculationType;

    /// <summary>
    /// Creates the gateway transaction
    /// </summary>
    /// <param name="trade">Protocol object parsed from the cswitch-proto.xml</param>
    public GatewayTrade(GatewayTransactionTrade trade)
    {
      StatementDate = GatewayUtilities.ConvertDateTimeFromGWFormat(trade.StatementDate);
      ContractType = GatewayUtilities.ConvertFutureOrOptionFromGWFormat(trade.ContractType);
      Currency = trade.Currency;
      GWTradeID = trade.TradeId;
      // TradeDate comes through ToGatewayDateTime rather than the timestamp converter that
      // StatementDate and When use.
      TradeDate = trade.TradeDate.ToGatewayDateTime();
      DisplayPrice = trade.DisplayPrice;
      // DoublePrice goes through the optional converter, and DisplayPrice is kept as separate
      // text.
      Price = GatewayUtilities.ConvertPriceFromGWFormatOptional(trade.DoublePrice);
      // Any side value other than Buy maps to Sell, including values that are not expected.
      Side = trade.Side == GatewayOrderSide.Buy ? OrderSide.Buy : OrderSide.Sell;
      Size = GatewayUtilities.ConvertIntFromGWFormat(trade.Size);
      // LegNumber is only given for net transactions, so the optional converter is needed here.
      LegNumber = GatewayUtilities.ConvertIntFromGWFormatOptional(trade.LegNumber);
      FullSymbol = trade.FullSymbol;
      When = GatewayUtilities.ConvertDateTimeFromGWFormat(trade.TimeStamp);
      // SpeculationType is nullable, so a trade may carry no speculation type.
      SpeculationType = GatewayUtilities.ConvertSpeculationTypeFromGWFormat(trade.SpeculationType);
    }

    /// <summary>
    /// Creates the gateway transaction
    /// </summary>
    /// <param name="contractType">Future or Option</param>
    /// <param name="currency">currency of transaction</param>
    /// <param name="displayPrice">Price in display format</param>
    /// <param name="fullSymbol">Full contract name</param>
    /// <param name="gWTradeID">TradeID</param>
    /// <param name="legNumber">LegNumber</param>
    /// <param name="price">Price</param>
    /// <param name="orderSide">Buy or Sell</param>
    /// <param name="orderSize">Transaction size</param>
    /// <param name="statementDate">Statement date</param>
    /// <param name="tradeDate">TradeDate</param>
    /// <param name="when">Time the transaction was created</param>
    /// <param name="speculationType">Hedge or speculative</param>
    public GatewayTrade(FutureOrOption contractType, string currency, string displayPrice, string fullSymbol, GatewayId gWTradeID, int legNumber,
                        ScaledPrice price, OrderSide orderSide, int orderSize, DateTime statementDate, DateTime tradeDate, DateTime when, SpeculationType? speculationType)
    {
      // This constructor does no conversion or checking. Callers must pass values that are already
      // in domain form.
      ContractType = contractType;
      Currency = currency;
      DisplayPrice = displayPrice;
      FullSymbol = fullSymbol;
      GWTradeID = gWTradeID;
      LegNumber = legNumber;
      Price = price;
      Side = orderSide;
      Size = orderSize;
      StatementDate = statementDate;
      TradeDate = tradeDate;
      When = when;
      SpeculationType = speculationType;
    }
  }
}
