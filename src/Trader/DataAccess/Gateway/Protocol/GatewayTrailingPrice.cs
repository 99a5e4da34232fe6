using System;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
  /// <summary>
  /// Carries the new trailing prices that an LWORDERMOD message reports for an existing order.
  /// </summary>
  public class GatewayTrailingPrice
  {
    /// <summary>
    /// Time the order was created.
    /// </summary>
    public readonly DateTime When;

    /// <summary>
    /// Original order ID.
    /// </summary>
    public readonly int OriginalIDFromGW;

    /// <summary>
    /// Original GUID.
    /// </summary>
    public readonly Guid GuidFromClient;

    /// <summary>
    /// Account ID.
    /// </summary>
    public readonly int AccountID;

    /// <summary>
    /// New stop price. The value is 0 when the stop price is not set by the LWORDERMOD.
    /// </summary>
    public readonly ScaledPrice TrailingStopPrice;

    /// <summary>
    /// New limit price. The value is 0 when the limit price is not set by the LWORDERMOD.
    /// </summary>
    public readonly ScaledPrice TrailingLimitPrice;

    /// <summary>
    /// Creates the gateway transaction price.
    /// </summary>
    /// <param name="trailingPrice">Protocol object parsed from the cswitch-proto.xml</param>
    public GatewayTrailingPrice(LWORDERMODType trailingPrice)
    {
      // The structure check runs before any field is converted.
      GatewayUtilities.CheckLWORDERMODStructure(trailingPrice);  // preliminary check  
      When = GatewayUtilities.ConvertDateTimeFromGWFormat(trailingPrice.when);
      OriginalIDFromGW = GatewayUtilities.ConvertIntFromGWFormat(trailingPrice.orderid);
      // poguid must be GUID text, otherwise the Guid constructor throws.
      GuidFromClient = new Guid(trailingPrice.poguid);
      AccountID = GatewayUtilities.ConvertIntFromGWFormat(trailingPrice.gwacctid);
      // Both prices are optional. By the field contract, a zero means that price was not changed
      // by this message.
      TrailingStopPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(trailingPrice.newstpprice);
      TrailingLimitPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(trailingPrice.newlmtprice);
    }

  }
}
