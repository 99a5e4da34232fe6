/*
 * A node in a tree of linked orders, with a settable parent, a root, a settable position and an
 * untyped child collection. A chain can list its orders, add or replace a child, remove a batch of
 * children or be destroyed. It also reports its gateway compound id, type and state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Chain
{
    public interface IOrderChain
    {
        Guid GuidFromClient { get; }

        GatewayId CompoundIdFromGW { get; }
        bool IsRoot { get; }
        bool CanBeRoot { get; }
        CompoundItemType Type { get; }
        CompoundItemState State { get; }
        IOrderChain Root { get; }
        IOrderChain Parent { get; set; }
        int Position { get; set; }
        IEnumerable ChildCollection { get; }

        ICollection<IOrder> GetAllOrdersList();
        void AddOrReplace(IOrderChain value);
        void RemoveChilds(IOrderChain[] items);
        void DestroyItem();

        bool IsChildrenAcceptPriceChange { get; }
    }
}
