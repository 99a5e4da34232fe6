/*
 * Limits how fast order action messages go to the gateway. Messages wait in one first-in,
 * first-out queue per account. Each pump first drops send times older than the tracking interval,
 * then sends while both the session-wide and the per-account count of sends inside that window
 * stay under their limits. Whatever is left is retried by a 100 ms shared-timer callback, with at
 * most one pending at a time, which pumps again and schedules itself again until the backlog is
 * empty.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
  internal sealed class OrderActionQueue
  {
    private readonly ILogger _logger;
    /// <summary>
    /// Length of the sliding window, in the units of the time callback; the log messages treat it
    /// as milliseconds.
    /// </summary>
    private readonly int _trackingInterval;
    private readonly IGatewaySession _gatewaySession;
    private readonly Func<int> _timeGetterCallback;
    private readonly TimeSpan _orderActionPollingTime = TimeSpan.FromMilliseconds(100);
    /// <summary>
    /// Fixed key under which this queue registers its timer callback.
    /// </summary>
    private readonly Guid _guidCallback=Guid.NewGuid();
    /// <summary>
    /// Unsent messages for each account id, kept in arrival order.
    /// </summary>
    private readonly Dictionary<int, Queue<GatewayOrderActionMessage>> _notSentQueue = new Dictionary<int, Queue<GatewayOrderActionMessage>>();
    /// <summary>
    /// Send times inside the window, per account and for the whole session; their counts are what
    /// the limits are compared against.
    /// </summary>
    private readonly Dictionary<int, Queue<int>> _sentForAccount = new Dictionary<int, Queue<int>>();
    private readonly Queue<int> _sentForSession = new Queue<int>();
    private bool _isTimerActive;
    private readonly ISharedTimer<Guid> _sharedTimer;
    /// <summary>
    /// Total unsent messages across all account queues; the pump stops sending once it reaches
    /// zero.
    /// </summary>
    private int _notSentAmount;
    private readonly int _sessionLimit, _accountLimit;
    private const int LOG_WARNING_LIMIT = 20;

    public OrderActionQueue(ISharedTimer<Guid> sharedTimer, ILogger logger, IGatewaySession gatewaySession, Func<int> timeGetterCallback, int sessionLimit, int accountLimit, int trackingInterval)
    {
      _sharedTimer = sharedTimer;
      _logger = logger;
      _gatewaySession = gatewaySession;
      _timeGetterCallback = timeGetterCallback;
      _sessionLimit = sessionLimit;
      _accountLimit = accountLimit;
      _trackingInterval = trackingInterval;

      _logger.Info("Order Action Queue: buffering with tracking interval " + _trackingInterval + " ms.");
      _logger.Info("Order Action Queue: buffering for account - " + (_accountLimit == 0 ? "unlimited" : _accountLimit + " per tracking interval."));
      _logger.Info("Order Action Queue: buffering for session - " + (_sessionLimit == 0 ? "unlimited" : _sessionLimit + " per tracking interval."));

      // A limit of zero was logged as unlimited above and becomes Int32.MaxValue here, so
      // canSendRightNow never blocks on it.
      if (_accountLimit == 0) _accountLimit = Int32.MaxValue;
      if (_sessionLimit == 0) _sessionLimit = Int32.MaxValue;
    }

    public void Send(GatewayOrderActionMessage message)
    {
      if (!_notSentQueue.ContainsKey(message.AccountId))
        _notSentQueue[message.AccountId] = new Queue<GatewayOrderActionMessage>();
      _notSentQueue[message.AccountId].Enqueue(message);
      _notSentAmount++;
      // Pumps at once, so a message that is under the limits goes out during this call.
      pumpTheQueue();
    }

    private void sendToGateway(GatewayOrderActionMessage message)
    {
      int accountId = message.AccountId;
      // The message is still sent and counted under the Int32.MinValue key; only the log entry
      // differs.
      if (accountId == Int32.MinValue && !(message is CancelAllOrdersMessage || message is ActivateAllMessage))
        _logger.Error("Order Action Queue: account id is not identified for order action message. " + message);
      int now = _timeGetterCallback();
      _sentForSession.Enqueue(now);
      if (!_sentForAccount.ContainsKey(accountId))
        _sentForAccount[accountId] = new Queue<int>();
      _sentForAccount[accountId].Enqueue(now);
      _gatewaySession.SendMessageToGateway(message);
      _logger.Debug(String.Format("Order Action Queue: sent for account[{0}]: {1}, for session {2}. time {3}", accountId, _sentForAccount[accountId].Count, _sentForSession.Count, now));
    }

    private void pumpTheQueue()
    {
      pruneSentItems();
      // Accounts are served in dictionary order, so an earlier account can use up the session
      // limit before later accounts send.
      foreach (int accountId in _notSentQueue.Keys)
      {
        while (_notSentAmount > 0 && (canSendRightNow(accountId) && _notSentQueue[accountId].Count > 0))
        {
          _notSentAmount--;
          sendToGateway(_notSentQueue[accountId].Dequeue());
        }
      }

      // A callback is scheduled only when work remains and none is pending, so there is never more
      // than one in flight.
      if (_notSentAmount == 0 || _isTimerActive)
        return;

      string logMessage = String.Format("Order Action Queue: {0} items in queue", _notSentAmount);
      if (_notSentAmount > LOG_WARNING_LIMIT)
        _logger.Warn(logMessage);
      else
        _logger.Debug(logMessage);

      _isTimerActive = true;
      _sharedTimer.AddCallback(_guidCallback, processTimerCallback, null, _orderActionPollingTime);
    }

    /// <summary>
    /// Example: with an account limit of 2, three quick actions from one account send two at once,
    /// and the third waits on the timer until the oldest send time falls out of the window.
    /// </summary>
    private bool canSendRightNow(int accountId)
    {
      return _sentForSession.Count < _sessionLimit && (!_sentForAccount.ContainsKey(accountId) || _sentForAccount[accountId].Count < _accountLimit);
    }

    private void pruneSentItems()
    {
      int now = _timeGetterCallback();
      int cutoff = now - _trackingInterval;
      pruneItemsForQueue(_sentForSession, cutoff, now);
      foreach (Queue<int> queue in _sentForAccount.Values)
      {
        pruneItemsForQueue(queue, cutoff, now);
      }
    }

    private static void pruneItemsForQueue(Queue<int> queue, int cutoffTime, int nowTime)
    {
      // Comparing differences instead of raw values keeps working when the int clock wraps, as
      // long as the gaps are small; send times ahead of now are also dropped. Example: interval
      // 1000 and now 5000 give cutoff 4000, so 3999 is removed and 4000 stays; times are queued in
      // send order, so the scan stops at the first one inside the window.
      while (queue.Count > 0 && (cutoffTime - queue.Peek() > 0 || queue.Peek() - nowTime > 0))
      {
        queue.Dequeue();
      }
    }

    private void processTimerCallback(object state)
    {
      // Cleared before pumping so the pump can schedule the next callback if a backlog remains.
      _isTimerActive = false;
      pumpTheQueue();
    }
  }
}
