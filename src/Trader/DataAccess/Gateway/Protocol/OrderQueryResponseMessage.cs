using System.Collections.Generic;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
  public sealed class OrderQueryResponseMessage
  {
    private GatewayOrderStatus[] _orderStatuses;

    /// <summary>
    /// Gets the order statuses.
    /// </summary>
    public GatewayOrderStatus[] Orders
    {
      get { return _orderStatuses; }
    }

    /// <summary>
    /// Gets the order count.
    /// </summary>
    public int Count
    {
      get
      {
        if (_orderStatuses == null)
          return 0;

        return _orderStatuses.Length;
      }
    }

    /// <summary>
    /// Creates the order query response message. At the moment there is no validation on the parameter.
    /// </summary>
    /// <param name="orderStatusList">List of the GatewayOrderStatusMessages objects from the protocol. Can be null or empty.</param>
    public OrderQueryResponseMessage(GatewayOrderStatusMessage[] orderStatusList)
    {
      // Null and empty input both give an empty array, so Orders is never null after construction.
      if (orderStatusList != null && orderStatusList.Length > 0)
        ValidateAndCreateGatewayOrders(orderStatusList);
      else
        _orderStatuses = new GatewayOrderStatus[0];
    }

    /// <summary>
    /// Validate and create order statuses.
    /// </summary>
    /// <param name="orderStatusList">List of the GatewayOrderStatusMessages objects from the protocol.</param>
    private void ValidateAndCreateGatewayOrders(GatewayOrderStatusMessage[] orderStatusList)
    {
      // The capacity is the input length, which is the most entries that can be kept.
      var validOrderSatuses = new List<GatewayOrderStatus>(orderStatusList.Length);
      foreach (GatewayOrderStatusMessage statusMessage in orderStatusList)
      {
        // Null entries and synthetic orders are dropped, so Count can be lower than the input
        // length. For example, five messages with one synthetic order give a Count of 4.
        if (statusMessage == null ||
            statusMessage.PlaceOrder.IsSyntheticOrder)
        {
          continue;
        }
        validOrderSatuses.Add(new GatewayOrderStatus(statusMessage));
      }
      
      _orderStatuses = validOrderSatuses.ToArray();
    }

  }
}
