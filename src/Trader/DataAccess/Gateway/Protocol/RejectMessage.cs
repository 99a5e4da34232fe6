using System;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
  /// <summary>
  /// Immutable view of a gateway rejection of an order action.
  /// </summary>
  public sealed class RejectMessage
  {
    /// <summary>
    /// Textual explanation of the rejection.
    /// </summary>
    public readonly string MessageBody;

    /// <summary>
    /// Time of message.
    /// </summary>
    public readonly DateTime When;

    /// <summary>
    /// Code indicating reason for rejection.
    /// </summary>
    public readonly int RejectCode;

    /// <summary>
    /// GUID of the order action.
    /// </summary>
    public readonly Guid OrderActionGuid;

    /// <summary>
    /// Indicates the type of the order for which the rejection was generated:
    /// L - LWO;
    /// S - synthetic.
    /// An empty string is used for regular orders.
    /// </summary>
    public readonly OrderActionType OrderActionType;

    /// <summary>
    /// Order action order id.
    /// </summary>
    public readonly int OrderActionOrderId;

    /// <summary>
    /// Id from pso-request (handled by gateway; unique for client)
    /// </summary>
    public readonly GatewayId ClientOrderId;

    /// <summary>
    /// The unique gateway ID of the original order in r-request actions.
    /// </summary>
    public readonly GatewayId OriginalClientOrderId;

    /// <summary>
    /// Creates the reject message
    /// </summary>
    /// <param name="message">Protocol object parsed from the cswitch-proto.xml</param>
    public RejectMessage(GatewayReject message)
    {
      // The structure check runs before the fields below are parsed.
      GatewayUtilities.CheckREJECTStructure(message);
      MessageBody = message.Message;
      RejectCode = GatewayUtilities.ConvertIntFromGWFormat(message.RejectCode);
      When = GatewayUtilities.ConvertDateTimeFromGWFormat(message.When);
      // OrderActionGuid must be GUID text, otherwise construction throws.
      OrderActionGuid = new Guid(message.OrderActionGuid);
      // Per the field contract, L means LWO, S means synthetic, and an empty code means a regular
      // order.
      OrderActionType = GatewayUtilities.ConvertOrderActiondTypeFromGWFormat(message.OrderActionType);
      // The order id is optional in the message, so the optional converter is used.
      OrderActionOrderId = GatewayUtilities.ConvertIntFromGWFormatOptional(message.OrderActonOrderId);
      // Both client ids are copied as gateway ids without any conversion.
      ClientOrderId = message.ClientOrderId;
      OriginalClientOrderId = message.OriginalClientOrderId;
    }
  }
}
