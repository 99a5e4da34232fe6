/*
 * Receives environment-change messages from the gateway session and forwards them to every
 * resolved IEnvironmentChangeProcessor. Start resolves the processors and subscribes only if at
 * least one exists; Stop unsubscribes and releases them. Statement-ex messages are buffered per
 * message ID until their last chunk arrives, then parsed into statement data plus a set of order
 * IDs. Current-day statement, position and balance changes are merged per account into a mask and
 * delivered as one batch when a shared timer fires AggregateTimeout milliseconds later. Start,
 * Stop and a gateway re-login cancel the timer and drop all pending state.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.EventArgs;
using Unity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange
{
    /// <summary>
    /// Splits a gateway data list into authorized and removed accounts: column 0 of each row is the
    /// account ID and column 1 a flag, where 0 means removed, 1 means authorized and other values
    /// are ignored. Rows whose ID is not among accountsData are skipped. Example: rows ("7","1")
    /// and ("9","0") with accounts 7 and 9 known give Authorized [7] and Removed [9].
    /// </summary>
    public sealed class AccountAuthorizationData
    {
        public List<AccountData> AuthorizedAcccounts { get; private set; }
        public List<AccountData> RemovedAcccounts { get; private set; }

        public AccountAuthorizationData(IEnumerable<AccountData> accountsData, GatewayDataList dataList)
        {
            AuthorizedAcccounts = new List<AccountData>();
            RemovedAcccounts = new List<AccountData>();
            // ToDictionary throws ArgumentException if two accounts share an AccountID.
            var accountsDataDict = accountsData.ToDictionary(data => data.AccountID, data => data);

            foreach (var row in dataList.GetData())
            {
                var rowArray = row.ToArray();
                var accountID = int.Parse(rowArray[0], CultureInfo.InvariantCulture);

                if (!accountsDataDict.TryGetValue(accountID, out var accountData))
                    continue;

                // Flags outside 0..255 make byte.Parse throw OverflowException, and non-numeric
                // text throws FormatException.
                var value = byte.Parse(rowArray[1], CultureInfo.InvariantCulture);
                switch (value)
                {
                    case 0:
                        RemovedAcccounts.Add(accountData);
                        break;
                    case 1:
                        AuthorizedAcccounts.Add(accountData);
                        break;
                }
            }
        }
    }

  internal sealed class EnvironmentChangeMediatorImpl : IEnvironmentChangeMediator, IRunnableComponent
  {
    private const int DEFAULT_AGGREGATE_TIMEOUT_VALUE = 30000;
    /// <summary>
    /// Key for this instance's single callback in the shared timer, so cancel can remove exactly
    /// that callback.
    /// </summary>
    private readonly Guid _sharedTimerKey = Guid.NewGuid();
        private readonly IGatewaySession _gatewaySession;
        private readonly ILogger _logger;
        private readonly SharedTimer<Guid> _sharedTimer;
        /// <summary>
        /// Account ID to accumulated change mask. It is also the lock object for the timer arming,
        /// the flush and the cancel. SortedList keeps IDs ascending, so each flushed ID list comes
        /// out in ascending order.
        /// </summary>
        private readonly IDictionary<int, EnvironmentChangeMask> _pendingChanges = new SortedList<int, EnvironmentChangeMask>();
        /// <summary>
        /// Chunks of one STATEMENT_EVENT_EX message, keyed by MessageId and kept in arrival order
        /// until the last chunk comes in.
        /// </summary>
        private readonly IDictionary<string, List<EnvironmentChangeMessage>> _statementChunks = new Dictionary<string, List<EnvironmentChangeMessage>>();
        private List<IEnvironmentChangeProcessor> _processors;

    [InjectionConstructor]
    public EnvironmentChangeMediatorImpl([Dependency("GatewaySession")] IGatewaySession gatewaySession, [Dependency("Logger")] ILogger logger)
    {
      QUAREVIAUtils.VerifyArgumentNotNull((object) gatewaySession, nameof (gatewaySession));
      QUAREVIAUtils.VerifyArgumentNotNull((object) logger, nameof (logger));
      this._gatewaySession = gatewaySession;
      this._logger = logger;
      this._sharedTimer = new SharedTimer<Guid>(Synchronizer.Context);
      // The default is 30000 ms, i.e. 30 seconds. The value is read each time a new batch arms the
      // timer, so a change affects only later batches.
      this.AggregateTimeout = 30000;
    }

    public int AggregateTimeout { get; set; }

    public void Start()
    {
      this._processors = ComponentManager.Container.ResolveAll<IEnvironmentChangeProcessor>().ToList<IEnvironmentChangeProcessor>();
      // With no processors nothing is subscribed and the mediator stays idle.
      if (this._processors.Count <= 0)
        return;
      // Clears leftovers from an earlier run before events start arriving.
      this.cancelActiveCommandAndClearPendingQueue();
      this._gatewaySession.EnvironmentEventReceived += new Action<EnvironmentChangeMessage>(this.processEnvironmentChangeMessage);
      // A re-login discards partial statements and unflushed account changes.
      this._gatewaySession.ReLoginStarted += new Action(this.cancelActiveCommandAndClearPendingQueue);
    }

    public void Stop()
    {
      // Reads _processors, so Start must have run first; unsubscribing before the final clear
      // stops new events from refilling the queues.
      if (this._processors.Count > 0)
      {
        this._gatewaySession.ReLoginStarted -= new Action(this.cancelActiveCommandAndClearPendingQueue);
        this._gatewaySession.EnvironmentEventReceived -= new Action<EnvironmentChangeMessage>(this.processEnvironmentChangeMessage);
        this.cancelActiveCommandAndClearPendingQueue();
      }
      this._processors = (List<IEnvironmentChangeProcessor>) null;
    }

    private void processEnvironmentChangeMessage(EnvironmentChangeMessage message)
    {
      // Plain STATEMENT_EVENT is ignored; any type not listed is only logged as a warning.
      switch (message.EnvChangeType)
      {
        case EnvironmentChangeType.STATEMENT_EVENT:
          return;
        case EnvironmentChangeType.STATEMENT_EVENT_EX:
          this.onStatementEventEx(message);
          break;
        case EnvironmentChangeType.CURRENT_DAY_CURRENCY:
          this.onCurrentDayCurrency(message);
          break;
        case EnvironmentChangeType.CURRENT_DAY_STATEMENT:
        case EnvironmentChangeType.CURRENT_DAY_POSITION:
        case EnvironmentChangeType.CURRENT_DAY_BALANCE:
          this.onAggregatedEvent(message);
          break;
        case EnvironmentChangeType.ACCOUNT_AUTHORIZATION:
          this.onAccountAuthorization(message);
          break;
        default:
          this._logger.Warn((object) string.Format("ECMediator. Unsupported environment change type. Type={0}, ID={1}", (object) message.EnvChangeType, (object) message.MessageId));
          break;
      }
    }

    private void onAggregatedEvent(EnvironmentChangeMessage message)
    {
      var environmentChangeMask = getEnvironmentChangeMask(message.EnvChangeType);
      var list = message.AccountIds.ToList();
      // A message without account IDs is logged and queues nothing.
      if (list.Count == 0)
      {
        this._logger.Info((object) string.Format("ECMediator. Unknown environment change Account Id. Type={0}, ID={1}", (object) message.EnvChangeType, (object) message.MessageId));
      }
      else
      {
        lock (this._pendingChanges)
        {
          // The timer is armed only when the queue is empty, so a batch is flushed
          // AggregateTimeout after its first change, not its last; later changes join the same
          // batch.
          if (this._pendingChanges.Count == 0)
            this._sharedTimer.AddCallback(this._sharedTimerKey, new SendOrPostCallback(this.processTimerCallback), (object) null, TimeSpan.FromMilliseconds((double) this.AggregateTimeout));
          foreach (var id in list)
          {
            EnvironmentChangeMask environmentChangeMask1;
            this._pendingChanges.TryGetValue(id, out environmentChangeMask1);
            // TryGetValue yields the zero default for a new account, so the OR starts from
            // nothing. Example: Position then Balance for account 5 leaves Position|Balance.
            this._pendingChanges[id] = environmentChangeMask1 | environmentChangeMask;
          }
        }
      }
    }

    private void onStatementEventEx(EnvironmentChangeMessage message)
    {
      if (!this._statementChunks.TryGetValue(message.MessageId, out var source))
      {
        source = new List<EnvironmentChangeMessage>();
        this._statementChunks.Add(message.MessageId, source);
      }
      source.Add(message);
      if (!message.IsLastChunk)
        return;
      // The chunks are removed before parsing, so a parse failure cannot leave them behind.
      this._statementChunks.Remove(message.MessageId);
      StatementExData statementDataFrom;
      HashSet<string> orders;
      try
      {
        // Statement fields come from the first chunk only; order IDs from every chunk are merged
        // into one set, so repeats collapse.
        statementDataFrom = getStatementDataFrom(source[0]);
        orders = new HashSet<string>();
        foreach (var message1 in source)
          this.parseOrdersFrom(message1, orders);
      }
      catch (InvalidDataException ex)
      {
        this._logger.Error((object) string.Format("Error while parsing 'statement_event_ex' message. MessageId={0}, Error: {1}", (object) message.MessageId, (object) ex.Message));
        return;
      }
      foreach (var environmentChangeProcessor in this._processors)
        environmentChangeProcessor.ProcessStatementEvent(statementDataFrom, orders);
    }

    private void onCurrentDayCurrency(EnvironmentChangeMessage message)
    {
      // The account ID is the first cell of the first row of the first additional data list.
      var accountId = int.Parse(message.AdditionalData[0].GetData().First<IEnumerable<string>>().First<string>(), CultureInfo.InvariantCulture);
      foreach (var environmentChangeProcessor in this._processors)
        environmentChangeProcessor.ProcessCurrentDayCurrencyEvent(accountId);
    }

    private void onAccountAuthorization(EnvironmentChangeMessage message)
    {
      // Only the first additional data list is read.
      var dataList = message.AdditionalData[0];
      var authorizationData = new AccountAuthorizationData(message.Accounts, dataList);

      foreach (var processor in _processors)
        processor.ProcessAccountAuthorization(authorizationData);
    }

    private void parseOrdersFrom(EnvironmentChangeMessage message, HashSet<string> orders)
    {
      // The list type is matched ignoring case, while the column name below must match exactly.
      var gatewayDataList = message.AdditionalData.FirstOrDefault<GatewayDataList>(list => string.Compare(list.ListType, "orders", StringComparison.OrdinalIgnoreCase) == 0);
      if (gatewayDataList == null)
        throw new InvalidDataException("Message does not contain \"orders\" data list.");
      var index = -1;
      var columns = gatewayDataList.Columns;
      for (var columnIndex = 0; columnIndex < columns.Length; ++columnIndex)
      {
        if (columns[columnIndex].name == "gworderid")
        {
          index = columnIndex;
          break;
        }
      }
      if (index < 0)
        throw new InvalidDataException("DList is missing one or more expected columns.");
      // Each row contributes its gworderid value; duplicates collapse in the set.
      foreach (var row in gatewayDataList.GetData())
      {
        var strArray = row.ToArray();
        orders.Add(strArray[index]);
      }
    }

    private static StatementExData getStatementDataFrom(EnvironmentChangeMessage message)
    {
      var gatewayDataList = message.AdditionalData.FirstOrDefault(list => string.Compare(list.ListType, "date", StringComparison.OrdinalIgnoreCase) == 0);
      if (gatewayDataList == null)
        throw new InvalidDataException("EnvironmentChangeMessage does not contain \"date\" data list.");
      // Only the first row is read; First throws InvalidOperationException if the list has no
      // rows.
      var array1 = gatewayDataList.GetData().First<IEnumerable<string>>().ToArray();
      // Slots hold the column positions of gwacctid, date, timestamp, reconflag and
      // cutofftimestamp in that order; -1 marks a column not yet found.
      int[] numArray = new int[5]{ -1, -1, -1, -1, -1 };
      for (var index = 0; index < gatewayDataList.Columns.Length; ++index)
      {
        switch (gatewayDataList.Columns[index].name)
        {
          case "gwacctid":
            numArray[0] = index;
            break;
          case "date":
            numArray[1] = index;
            break;
          case "timestamp":
            numArray[2] = index;
            break;
          case "reconflag":
            numArray[3] = index;
            break;
          case "cutofftimestamp":
            numArray[4] = index;
            break;
        }
      }
      // All five columns must be present or the whole statement is rejected.
      if (((IEnumerable<int>) numArray).Any<int>((Func<int, bool>) (pos => pos < 0)))
        throw new InvalidDataException("DList is missing one or more expected columns.");
      var array2 = ((IEnumerable<int>) numArray).ToArray<int>();
      return new StatementExData()
      {
        AccountId = int.Parse(array1[array2[0]], CultureInfo.InvariantCulture),
        StatementDate = array1[array2[1]].ToGatewayDateTime(),
        Timestamp = array1[array2[2]].ToGatewayDateTime(),
        State = byte.Parse(array1[array2[3]], CultureInfo.InvariantCulture),
        CutoffTimestamp = array1[array2[4]].ToGatewayDateTime()
      };
    }

    /// <summary>
    /// Other types map to None; callers only pass the three current-day types.
    /// </summary>
    private static EnvironmentChangeMask getEnvironmentChangeMask(EnvironmentChangeType type)
    {
      switch (type)
      {
        case EnvironmentChangeType.CURRENT_DAY_STATEMENT:
          return EnvironmentChangeMask.Statement;
        case EnvironmentChangeType.CURRENT_DAY_POSITION:
          return EnvironmentChangeMask.Position;
        case EnvironmentChangeType.CURRENT_DAY_BALANCE:
          return EnvironmentChangeMask.Balance;
        default:
          return EnvironmentChangeMask.None;
      }
    }

    private void cancelActiveCommandAndClearPendingQueue()
    {
      lock (this._pendingChanges)
      {
        // Removing the armed callback and emptying the queue under the lock means the next
        // aggregated event re-arms the timer for a fresh batch.
        this._sharedTimer.Remove(this._sharedTimerKey);
        this._pendingChanges.Clear();
        this._statementChunks.Clear();
      }
    }

    private void processTimerCallback(object state)
    {
      Dictionary<EnvironmentChangeMask, List<int>> dictionary;

      lock (_pendingChanges)
      {
        // Returns early when a cancel emptied the queue before the timer fired.
        if (_pendingChanges.Count == 0)
          return;

        // Groups accounts by identical mask, e.g. {3: Position, 5: Position|Balance, 8: Position}
        // gives Position→[3,8] and Position|Balance→[5]. The snapshot is taken and cleared under
        // the lock, and processors run outside it, so new events can queue and re-arm the timer
        // meanwhile.
        dictionary = _pendingChanges.GroupBy(pair => pair.Value).ToDictionary(item => item.Key, item => item.Select(pair => pair.Key).ToList());
        _pendingChanges.Clear();
      }

      // Each processor is called once per distinct mask with that mask's account IDs.
      foreach (var keyValuePair in dictionary)
      {
        foreach (var processor in this._processors)
          processor.ProcessAggregatedEnvironmentChangeEvent(keyValuePair.Key, keyValuePair.Value);
      }
    }
  }
}
