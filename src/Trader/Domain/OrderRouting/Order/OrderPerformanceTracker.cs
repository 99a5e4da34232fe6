/*
 * Measures order latency into two performance counters. The local time at which an order is first
 * seen in state None is stored under its client Guid. A later call for that order in state
 * InOrderBook, or in state Filled for a market order, writes the elapsed milliseconds as the
 * counter's raw value, replacing the previous value.
 */
using System;
using System.Collections;
using QUAREVIA.Trader.Core.Performance;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
  internal static class OrderPerformanceTracker
  {
    static readonly Hashtable _placedTime = new Hashtable();

    static readonly CounterWrapper _millisecondsFromPlaceToFillForMarket =
      Counters.MillisecondsFromPlaceToFillForMarket.Get();

    static readonly CounterWrapper _millisecondsFromPlaceToInOrderBook =
      Counters.MillisecondsFromPlaceToInOrderBook.Get();

    public static void TrackOrder(IOrder order)
    {
      if (order == null)
        return;
      // Only the first None sighting is stored, so repeated calls do not reset the start time; an
      // order first seen in any other state is never timed.
      if (order.State == OrderState.None && !_placedTime.Contains(order.GuidFromClient))
      {
        _placedTime.Add(order.GuidFromClient, DateTime.Now);
      }

      if (order.State == OrderState.InOrderBook)
      {
        if (!_placedTime.Contains(order.GuidFromClient))
          return;

        var placedTime = (DateTime)_placedTime[order.GuidFromClient];
        var duration = DateTime.Now - placedTime;
        long millisecondsFromPlaceToInOrderBook = (long)duration.TotalMilliseconds;
        // Example: placed at 10.000 s and in the book at 10.250 s, the counter reads 250; each
        // later InOrderBook call for the same order overwrites it with a longer span.
        _millisecondsFromPlaceToInOrderBook.RawValue = millisecondsFromPlaceToInOrderBook;
      }

      if ((order.State == OrderState.Filled) && (order.Type == OrderType.Market))
      {
        if (!_placedTime.Contains(order.GuidFromClient))
          return;

        var placedTime = (DateTime) _placedTime[order.GuidFromClient];
        var duration = DateTime.Now - placedTime;
        long millisecondsFromPlaceToFillForMarket = (long)duration.TotalMilliseconds;
        _millisecondsFromPlaceToFillForMarket.RawValue = millisecondsFromPlaceToFillForMarket;
      }
    }
  }
}
