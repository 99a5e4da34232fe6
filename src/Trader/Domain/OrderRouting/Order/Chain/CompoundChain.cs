/*
 * Inner node of an order chain tree. It holds child chains keyed by client Guid, links each child
 * back through Parent, and finds Root by walking parent links up to a node with no parent.
 * GetAllOrdersList collects the leaf orders of every descendant. State starts InClient and becomes
 * Accepted only when a valid gateway compound id is set, through the id-taking constructor or
 * SetCompoundId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Chain
{
	public class CompoundChain : IOrderChain
	{
		private readonly Guid _guid;
		private readonly CompoundItemType _conmpoundType;
		private GatewayId _compoundId;
		private CompoundItemState _state;
    private IOrderChain _parent;
    private readonly HybridDictionary _childrenByGuid = new HybridDictionary(); //Guid, IOrder
    /// <summary>
    /// Int32.MinValue is the value a new or destroyed chain carries.
    /// </summary>
    private int _position = Int32.MinValue;

    public CompoundChain(Guid coGuid, CompoundItemType conmpoundType)
		{
			_state = CompoundItemState.InClient;
			_guid = coGuid;
			_conmpoundType = conmpoundType;
			_compoundId = GatewayId.Empty;
		}

		/// <summary>
		/// Runs the Guid constructor first, so state and id start as InClient and Empty; an invalid
		/// compoundId leaves them that way.
		/// </summary>
		public CompoundChain(CompoundItemType conmpoundType, GatewayId compoundId, Guid guid)
			: this(guid, conmpoundType)
		{
			SetCompoundId(compoundId);
		}

    public CompoundChain(Guid coGuid, CompoundItemType conmpoundType, bool isChildrenAcceptPriceChange)
      :this(coGuid,conmpoundType)
    {
      IsChildrenAcceptPriceChange = isChildrenAcceptPriceChange;
    }

		#region IOrderChain Members

    public IDictionary ChildsByGuid
    {
      get { return _childrenByGuid; }
    }

    public Guid GuidFromClient
		{
			get { return _guid; }
		}

    public GatewayId CompoundIdFromGW
		{
			get { return _compoundId; }
		}

    public bool IsRoot
		{
			get { return _parent == null; }
		}

    public bool CanBeRoot
		{
			get { return true; }
		}

    public CompoundItemState State
		{
			get { return _state; }
		}

    public IOrderChain Root
		{
			get
			{
				if (IsRoot)
					return this;
				else
					return _parent.Root;
			}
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
      private set;
  	}

    public ICollection<IOrder> GetAllOrdersList()
    {
      // The capacity is only the direct child count, a starting size, because a nested compound
      // child can add several orders.
      var list = new List<IOrder>(_childrenByGuid.Count);
      foreach (IOrderChain child in _childrenByGuid.Values)
      {
        list.AddRange(child.GetAllOrdersList());
      }
      return list;
    }

    /// <summary>
    /// A child with the same client Guid replaces the stored one; the new child's Parent is set to
    /// this chain in either case.
    /// </summary>
    public virtual void AddOrReplace(IOrderChain value)
    {
      value.Parent = this;
      _childrenByGuid[value.GuidFromClient] = value;
    }

    public CompoundItemType Type
    {
        get
        {
            return _conmpoundType;
        }
    }

    public IEnumerable ChildCollection
    {
        get
        {
            return _childrenByGuid.Values;
        }
    }

    public void RemoveChilds(IOrderChain[] items)
    {
        foreach (IOrderChain child in items)
        {
        // Removing a Guid that is not stored does nothing, but the item's Parent is still cleared.
        _childrenByGuid.Remove(child.GuidFromClient);
          child.Parent = null;
        }
    }

    /// <summary>
    /// Resets Position to its unset value and drops the parent link and all child entries.
    /// </summary>
    public void DestroyItem()
    {
      Position = Int32.MinValue;
      _parent = null;
      _childrenByGuid.Clear();
    }

    public void SetCompoundId(GatewayId compoundId)
    {
      // An invalid id is ignored and state and id stay as they were; no code here moves the state
      // back from Accepted.
      if (compoundId.IsValid)
      {
        _state = CompoundItemState.Accepted;
        _compoundId = compoundId;
      }
    }
		#endregion
	}
}
