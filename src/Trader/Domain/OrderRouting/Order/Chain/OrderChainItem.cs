/*
 * Leaf of an order chain tree that wraps one order. Its Guid and gateway id come from that order,
 * it is never a root, and Root is reached through its parent, so it must be attached before Root
 * is read. The child operations throw because a leaf has no children. DestroyItem breaks the link
 * in both directions, and the item must not be used afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Chain
{
  public sealed class OrderChainItem : IOrderChain
  {
    private IOrder _order;
    private IOrderChain _parent;
    private CompoundItemState _state;
    private int _position = Int32.MinValue;

    public OrderChainItem(IOrder order, bool isChainAccepted)
    {
      if (order == null)
        throw new ArgumentNullException("order");

      _order = order;
      // An item built for an already accepted chain starts Accepted; otherwise it stays InClient
      // until SetAccepted is called.
      _state = isChainAccepted ? CompoundItemState.Accepted : CompoundItemState.InClient;
    }

    #region IOrderChain Members

    public Guid GuidFromClient
    {
      get { return _order.GuidFromClient; }
    }

    public GatewayId CompoundIdFromGW
    {
      get { return _order.GetMostRecentIdFromGateway(); }
    }

    public bool IsRoot
    {
      get { return false; }
    }

    public bool CanBeRoot
    {
      get { return false; }
    }

    public CompoundItemType Type
    {
      get { return CompoundItemType.Order; }
    }

    public CompoundItemState State
    {
      get { return _state; }
    }

    public IOrderChain Root
    {
      // Needs a parent; without one, reading this throws NullReferenceException.
      get { return _parent.Root; }
    }

    public IOrderChain Parent
    {
      get
      {
        return _parent;
      }
      set
      {
        _parent = value;
      }
    }

    public int Position
    {
      get
      {
        return _position;
      }
      set
      {
        _position = value;
      }
    }

    public bool IsChildrenAcceptPriceChange
    {
      get; 
      // Nothing in this class sets it, so it is always false for a leaf.
      private set;
    }

    public ICollection<IOrder> GetAllOrdersList()
    {
      // A new one-item collection on each call, so a caller can add to it without changing this
      // item.
      return new Collection<IOrder> { _order };
    }

    public void AddOrReplace(IOrderChain value)
    {
      throw new InvalidOperationException();
    }

    public IEnumerable ChildCollection
    {
      get { return new object[0]; }
    }

    public void RemoveChilds(IOrderChain[] items)
    {
      throw new InvalidOperationException();
    }

    public void DestroyItem()
    {
      Position = Int32.MinValue;
      _parent = null;
      // Clears the order's back-reference and then the order itself; after this, GuidFromClient
      // and CompoundIdFromGW would fail on the null order.
      _order.OrderChain = null;
      _order = null;
    }

    #endregion

    public void SetAccepted()
    {
      _state = CompoundItemState.Accepted;
    }
  }
}
