using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
  /// <summary>
  /// Represents the compount order structure. 
  /// Can be used for clients which process P2C(on db states changes) messages.
  /// </summary>
  /// <remarks>
  /// This class should be used only for the clients which use P2C(compound-info.xml)
  /// </remarks>
  public class GatewayCompoundOrder
  {
    /// <summary>
    /// Compound order type
    /// </summary>
    public readonly CompoundOrderType CompoundType;
    /// <summary>
    /// Compound order guid
    /// </summary>
    public readonly Guid CompoundOrderGuid;
    /// <summary>
    /// Compound order id
    /// </summary>
    public readonly GatewayId CompoundOrderid;
    /// <summary>
    /// Flag which indicates order processing when partial fill arrived.
    /// If true then corresponding child orders should be submitted.
    /// If false then orders which already are partially filled should be deleted.
    /// The parameter make sense only for Trigger order
    /// </summary>
    public readonly bool ExecuteOnpartialFill;
    /// <summary>
    /// Private storage for all cds of the structure.
    /// It contains GatewayPlaceOrders (for root and not root POs), GatewayPlaceCompoundOrders (for not root PCOs), 
    /// UWOType(for UWOs), UWCOType(for UWCOs) and GatewayPlaceOrder(for CPOs)
    /// </summary>
    private readonly SortedList _itemsCollection = new SortedList();

    /// <summary>
    /// Creates the compund structure
    /// </summary>
    /// <param name="pco">Protocol object parsed from the cswitch-db.xml where c2s-enable-compound-oders=true</param>
    public GatewayCompoundOrder(GatewayPlaceCompoundOrder pco)
    {
      // preliminary check
      GatewayUtilities.CheckPCOStructure(pco);
      // extract base properties
      CompoundType = GatewayUtilities.ConvertOrderCompoundTypeFromGWFormat(pco.CompoundOrderType);
      // PlaceCompoundOrderGuid must be GUID text. The Guid constructor throws on null or malformed
      // input, so a bad structure fails here.
      CompoundOrderGuid = new Guid(pco.PlaceCompoundOrderGuid);
      CompoundOrderid = pco.CompoundOrderId;
      ExecuteOnpartialFill = pco.ExecuteOnPartialFill.ToBoolean();

      foreach (CORDERType cord in pco.CompoundOrders)
      {
        GatewayUtilities.CheckCORDERStructure(cord); // preliminary check        
        // Positions are int keys of a SortedList, so they sort numerically. For example, positions
        // 10 and 2 come out of OrdersByPosition as 2 then 10, whatever their arrival order.
        // SortedList.Add throws ArgumentException for a key already present.
        int currPosition = GatewayUtilities.ConvertIntFromGWFormat(cord.pos);
        if (_itemsCollection.ContainsKey(currPosition))
        {
          new ArgumentException("Compound order structure contains CORDERs with the same positions", "pco");
        }
        // add item to the structure according to their types 
        if (cord.Item is GatewayPlaceCompoundOrder)
        {
          // GatewayPlaceCompoundOrder
          _itemsCollection.Add(currPosition, new GatewayCompoundOrder(cord.Item as GatewayPlaceCompoundOrder));
        }
        // Plain orders, UWOs and CompoundOrderGuid items are kept only as guid references of kind
        // Order. An item of any type not tested here adds nothing for its position.
        if (cord.Item is GatewayPlaceOrder)
        {
          // GatewayPlaceOrder
          _itemsCollection.Add(currPosition, new GatewayGuid(GatewayGuidType.Order, new Guid(((GatewayPlaceOrder)cord.Item).PlaceOrderGuid)));
        }
        else
          if (cord.Item is UWOType)
          {
            _itemsCollection.Add(currPosition, new GatewayGuid(GatewayGuidType.Order, new Guid(((UWOType)cord.Item).poguid)));
          }
          else
            if (cord.Item is UWCOType)
            {
              // UWCO references are the only items stored with the CompoundOrder guid kind.
              _itemsCollection.Add(currPosition, new GatewayGuid(GatewayGuidType.CompoundOrder, new Guid(((UWCOType)cord.Item).pcoguid)));
            }
            else
              if (cord.Item is GatewayCompoundOrderGuid)
              {
                _itemsCollection.Add(currPosition, new GatewayGuid(GatewayGuidType.Order, new Guid(((GatewayCompoundOrderGuid)cord.Item).PlaceOrderGuid)));
              }
      }
    }


    /// <summary>
    /// All child items in the structure sorted by position.
    /// </summary>
    public IDictionary OrdersByPosition { get { return _itemsCollection; } }
  }
}
