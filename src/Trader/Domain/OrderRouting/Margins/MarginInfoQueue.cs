/*
 * Throttles collateral (margin) inquiries per account against a gateway session and passes the
 * parsed results to an IMarginDataListener. StartDataUpdate marks an account as pending and arms a
 * short throttle timer. When the timer fires, the account is sent a CollateralsCommand, or queued
 * if the parallel limit is reached, and each sent command gets a timeout timer. Replies are posted
 * to Synchronizer.Context, where the command is removed, the queue is pumped and the result is
 * either forwarded or recorded as a failure. Failures get a retry timer whose delay triples with
 * each consecutive failure, up to a cap. One shared timer keyed by account id serves the throttle,
 * timeout and retry steps.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
  /// <summary>
  /// Represents queue of MarginInfo acquition requests.
  /// </summary>
  internal sealed class MarginInfoQueue
  {
    /// <summary>
    /// Growth factor for the backoff delay: each consecutive failure multiplies the base timeout by
    /// 3.
    /// </summary>
    private const int TIMEOUT_MULTIPLIER = 3;

    /// <summary>
    /// Accounts waiting for the throttle delay to end, or for their active command to finish before
    /// a new cycle starts.
    /// </summary>
    private readonly HashSet<int> m_pendingAccounts = new HashSet<int>();
    /// <summary>
    /// Accounts whose throttle delay has ended but that are waiting for a free parallel slot.
    /// </summary>
    private readonly LinkedList<int> m_collateralInquiriesQueue = new LinkedList<int>();
    /// <summary>
    /// At most one in-flight command per account, keyed by account id; the count is compared
    /// against m_maxParallelRequests.
    /// </summary>
    private readonly Dictionary<int, CollateralsCommand> m_activeCollateralsCommands = new Dictionary<int, CollateralsCommand>();

    private readonly IGatewaySession m_gatewaySession;
    private readonly ILogger m_logger;
    /// <summary>
    /// Consecutive failures per account; the entry is removed on success or Stop, which resets the
    /// backoff.
    /// </summary>
    private readonly Dictionary<int, int> m_delayCounter = new Dictionary<int, int>();

    /// <summary>
    /// Accounts in their retry wait; StartDataUpdate ignores them until processFailedQueryTick
    /// removes them.
    /// </summary>
    private readonly HashSet<int> m_failedRequests = new HashSet<int>();
    /// <summary>
    /// Base timeout in seconds, used for both request timeouts and retry delays.
    /// </summary>
    private readonly double m_timeoutValue = 10.0;
    private readonly int m_timeoutMaxValue;
    private readonly IMarginDataListener m_marginDataListener;
    private readonly TimeSpan m_initialDelayValue = TimeSpan.FromMilliseconds(500);

    private readonly int m_maxParallelRequests = 10;
    private readonly ISharedTimer<int> m_sharedTimer;

    /// <summary>
    /// Creates new instance of the <see cref="MarginInfoQueue"/>.
    /// </summary>
    /// <param name="gatewaySession">Data node to work with.</param>
    /// <param name="logger">Logger to write internal information.</param>
    /// <param name="marginDataListener">Object that has to handle updates from server.</param>
    public MarginInfoQueue(IGatewaySession gatewaySession, ILogger logger, IMarginDataListener marginDataListener)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
      QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
      QUAREVIAUtils.VerifyArgumentNotNull(marginDataListener, "marginDataListener");

      m_gatewaySession = gatewaySession;
      m_logger = logger;
      m_marginDataListener = marginDataListener;
      m_sharedTimer = new SharedTimer<int>(Synchronizer.Context);
      // Configuration values replace the field defaults of 10 seconds and 10 parallel requests.
      m_timeoutValue = Configuration.CollateralInquiryRequestTimeout;
      m_timeoutMaxValue = Configuration.CollateralInquiryMaxRequestTimeout;
      m_maxParallelRequests = Configuration.CollateralInquiryParallelRequestCount;
    }

    /// <summary>
    /// Used for testing purposes.
    /// </summary>
    public MarginInfoQueue(IGatewaySession gatewaySession, ILogger logger, IMarginDataListener marginDataListener,
      int initialDelay, int timeout, int maxTimeout, ISharedTimer<int> timer, int maxParallelRequests)
      : this(gatewaySession, logger, marginDataListener)
    {
      // The test values are in milliseconds. The timeout becomes fractional seconds, and
      // maxTimeout is truncated to whole seconds by integer division, so 2500 becomes 2.
      m_initialDelayValue = TimeSpan.FromMilliseconds(initialDelay);
      m_timeoutValue = timeout / 1000.0;
      m_timeoutMaxValue = maxTimeout / 1000;
      m_sharedTimer = timer;
      m_maxParallelRequests = maxParallelRequests;
    }

    /// <summary>
    /// Requests are ignored while the account is pending, queued, or waiting to retry a failure, so
    /// repeated calls do not stack up requests.
    /// </summary>
    public void StartDataUpdate(int accountId)
    {
      // Duplicate request.
      // Account is waiting for margin info.
      // Last failed request for the account.
      if (m_pendingAccounts.Contains(accountId) ||
        m_failedRequests.Contains(accountId) ||
        m_collateralInquiriesQueue.Contains(accountId))
      {
        return;
      }

      m_pendingAccounts.Add(accountId);

      // If there is an active query, no need to start timer. Margin update will be started after the query is complete.
      if (m_activeCollateralsCommands.ContainsKey(accountId))
        return;

      // This line is reached only when no command is active. With an active command, the pending
      // flag alone makes the completion handler restart the throttle timer.
      startTimer(accountId, processPendingAccountThrottlingCompleted, m_initialDelayValue);
    }

    private void processPendingAccountThrottlingCompleted(int accountId)
    {
      // Remove returns false if Stop cleared the account during the delay; in that case nothing is
      // sent.
      if (m_pendingAccounts.Remove(accountId))
      {
        trySendMessage(accountId);
      }
    }

    private void trySendMessage(int accountId)
    {
      // At capacity, the account is queued and waits for pumpTheQueue when a slot frees up.
      if (m_activeCollateralsCommands.Count >= m_maxParallelRequests)
      {
        m_collateralInquiriesQueue.Enqueue(accountId);
        return;
      }

      sendMessage(accountId);
    }

    private void pumpTheQueue()
    {
      // Sends at most one queued account. Each path that frees a slot calls this once, which keeps
      // the number of active commands within the limit.
      if (m_collateralInquiriesQueue.Count > 0 && m_activeCollateralsCommands.Count < m_maxParallelRequests)
      {
        sendMessage(m_collateralInquiriesQueue.Dequeue());
      }
    }

    private void sendMessage(int accountId)
    {
      // A disconnected session takes the failure path, so the account is retried after the backoff
      // delay.
      if (!m_gatewaySession.IsConnected)
      {
        addToFailedRequests(accountId, "Session is disconnected.");
        return;
      }

      var command = new CollateralsCommand(accountId, processCollateralCompleteInGwProcessingThread);
      // The command is recorded before it is executed so the completion handler and the timeout
      // can find it by account id.
      m_activeCollateralsCommands.Add(accountId, command);
      startTimer(accountId, processRequestTimeout, getTimeoutForAccount(accountId));
      m_gatewaySession.ExecuteCommand(command);
    }

    /// <summary>
    /// Runs on the gateway's thread; Post hands the report to Synchronizer.Context, where all the
    /// queue state is handled.
    /// </summary>
    private void processCollateralCompleteInGwProcessingThread(GatewayCollateralReport gatewayCollateralReport)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(gatewayCollateralReport, "gatewayCollateralReport");

      Synchronizer.Context.Post(state =>
      {
        processCollateralCompleteInUIThread((GatewayCollateralReport)state);
      }, gatewayCollateralReport);
    }

    private void processCollateralCompleteInUIThread(GatewayCollateralReport gatewayCollateralReport)
    {
      int accountId;
      // When the report's account id is not numeric, the account is found by matching InquiryId
      // among the active commands. int.MinValue in the log marks a report that matched none.
      if (!int.TryParse(gatewayCollateralReport.AccountId, out accountId))
      {
        CollateralsCommand command =
            m_activeCollateralsCommands.Values.FirstOrDefault(item => item.InquiryId == gatewayCollateralReport.InquiryId);
        if (command == null)
        {
          logErrormessage(int.MinValue, "Broken Collateral Report was received");
          return;
        }

        accountId = command.AccountId;
      }

      // Cancels this account's request timeout timer.
      stopTimer(accountId);

      if (m_activeCollateralsCommands.ContainsKey(accountId))
      {
        m_activeCollateralsCommands.Remove(accountId);
      }
      else
      {
        // A late report after a timeout or Stop has already removed the command is logged and
        // dropped.
        logErrormessage(accountId, "Collateral report was received for the not-requested account.");
        return;
      }

      // The slot is freed for a queued account whether the report was rejected or not.
      pumpTheQueue();

      if (gatewayCollateralReport.Status == GatewayCollateralReportStatus.Rejected)
      {
        addToFailedRequests(accountId, gatewayCollateralReport.Message.Text);
        return;
      }

      // StartDataUpdate was called while the request was in flight, so a new throttle cycle
      // begins.
      if (m_pendingAccounts.Contains(accountId))
      {
        startTimer(accountId, processPendingAccountThrottlingCompleted, m_initialDelayValue);
      }

      // A successful report resets the backoff, so the next failure starts again at the base
      // timeout.
      clearFailedInfo(accountId);

      // The report fields are strings; any that fail to parse reach the listener as null.
      m_marginDataListener.ProcessMarginDataResponse(accountId, castToNulableDecimal(gatewayCollateralReport.TotalMargin),
        castToNulableDecimal(gatewayCollateralReport.PurchasingPower), castToNulableDecimal(gatewayCollateralReport.OffsetProfitLoss), gatewayCollateralReport.Currency);
    }

    private void processRequestTimeout(int accountId)
    {
      CollateralsCommand command;
      // If the report already arrived, the command is gone and the timeout does nothing.
      if (!m_activeCollateralsCommands.TryGetValue(accountId, out command))
        return;

      command.Cancel();
      m_activeCollateralsCommands.Remove(accountId);
      pumpTheQueue();
      addToFailedRequests(accountId, "Margin info throttle timeout was occurred.");
    }

    /// <summary>
    /// Removing the pending flag drops any refresh requested in the meantime; the retry timer will
    /// send a fresh request instead.
    /// </summary>
    private void addToFailedRequests(int accountId, string message)
    {
      m_failedRequests.Add(accountId);
      m_pendingAccounts.Remove(accountId);
      // The delay is computed before the counter is incremented. With a base of 10 s, the first
      // failure waits 10 s, the second 30 s and the third 90 s, unless the cap is lower.
      startTimer(accountId, processFailedQueryTick, getTimeoutForAccount(accountId));

      updateFailCounter(accountId);
      logErrormessage(accountId, message);

    }

    private void processFailedQueryTick(int accountId)
    {
      m_failedRequests.Remove(accountId);
      // Retries skip the throttle delay but still respect the parallel limit.
      trySendMessage(accountId);
    }

    /// <summary>
    /// Removes every trace of the account: its timer, failed, queued and pending state, its active
    /// command (freeing a slot), and its backoff counter.
    /// </summary>
    public void Stop(int accountId)
    {
      stopTimer(accountId);
      m_failedRequests.Remove(accountId);
      m_collateralInquiriesQueue.Remove(accountId);
      m_pendingAccounts.Remove(accountId);

      CollateralsCommand command;
      if (m_activeCollateralsCommands.TryGetValue(accountId, out command))
      {
        command.Cancel();
        m_activeCollateralsCommands.Remove(accountId);

        pumpTheQueue();
      }

      clearFailedInfo(accountId);
    }

    private void clearFailedInfo(int accountId)
    {
      if (m_delayCounter.ContainsKey(accountId))
      {
        m_delayCounter.Remove(accountId);
      }
    }

    private void updateFailCounter(int accountId)
    {
      if (m_delayCounter.ContainsKey(accountId))
      {
        m_delayCounter[accountId] += 1;
        return;
      }

      m_delayCounter.Add(accountId, 1);
    }

    private TimeSpan getTimeoutForAccount(int accountId)
    {
      int count;
      if (m_delayCounter.TryGetValue(accountId, out count))
      {
        // Example with a 10 s base and a 60 s cap: a count of 1 gives 10*3^1 = 30 s, and a count
        // of 2 gives 90 s, which is capped to 60 s. With no counter entry, the base is used as is.
        return TimeSpan.FromSeconds(Math.Min(m_timeoutMaxValue,
          m_timeoutValue*Math.Pow(TIMEOUT_MULTIPLIER, count)));
      }

      return TimeSpan.FromSeconds(m_timeoutValue);
    }

    private void logErrormessage(int accountId, string message)
    {
      m_logger.Error("MarginInfoQueue: Account Id: " + accountId + ", Message: " + message);
    }

    private void startTimer(int accountId, Action<int> callback, TimeSpan timeout)
    {
      m_sharedTimer.AddCallback(accountId,
        state => callback((int)state), accountId, timeout);
    }

    private void stopTimer(int accountId)
    {
      m_sharedTimer.Remove(accountId);
    }

    /// <summary>
    /// NumberStyles.Currency with the invariant culture accepts thousands separators and
    /// parentheses for negatives, so "(1,234.50)" becomes -1234.50. Null, empty or other text gives
    /// null.
    /// </summary>
    private static decimal? castToNulableDecimal(string value)
    {
      decimal result;
      if (!decimal.TryParse(value, NumberStyles.Currency, CultureInfo.InvariantCulture, out result))
        return null;

      return result;
    }
  }
}
