/*
 * Splits streamed gateway query responses into per-account data lists on a dedicated background
 * thread and delivers them through Synchronizer.Context. OnServerResponse queues each response and
 * signals _newData. The parsing thread drains the queue, groups consecutive rows by the gwacctid
 * column, and hands each group to the account callback. After the last chunk, accounts that got no
 * rows receive a final empty delivery, and then the completion callback runs. Close can come from
 * any thread: it sets _closed, which every stage rechecks, and wakes the thread through _exitEvent
 * so the thread exits and closes both wait handles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    internal sealed class AsyncDataListParser
    {
        private readonly IFrameworkLifecycle _frameworkLifecycle;
        private readonly ILogger _logger;
        private readonly string _queryName;
        private readonly DataAvailableForAccountHandler _dataForAccountCallback;
        private readonly Action _completedCallback;

        private Thread _executionThread;
        private const string GW_ACCOUNT_ID_COLUMN_NAME = "gwacctid";
        /// <summary>
        /// Pending account ids mapped to whether nothing has been posted for them yet. The
        /// constructor fills it before the thread starts; after that only the parsing thread
        /// touches it. An id is removed once its complete slice is posted, so the ids left at the
        /// last chunk get an empty final delivery.
        /// </summary>
        private readonly Dictionary<int, bool> _accountIdResponses = new Dictionary<int, bool>();
        /// <summary>
        /// Synchronized because the gateway enqueues on its own thread while the parsing thread
        /// dequeues.
        /// </summary>
        private readonly Queue _responses = Queue.Synchronized(new Queue());
        /// <summary>
        /// Index 0 in the wait array, so a signal here ends the parsing loop; it is also waited on
        /// between deliveries.
        /// </summary>
        private readonly AutoResetEvent _exitEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent _newData = new AutoResetEvent(false);

        private ThreadSafeBoolean _closed;
        private readonly object _syncObject = new object();
        /// <summary>
        /// Set under _syncObject once the thread has closed both events, so Close never signals a
        /// closed handle.
        /// </summary>
        private bool _closedFromParsingThread;

        public delegate void DataAvailableForAccountHandler(int accountId, ParsedGatewayDataList parsedData,
                                                            bool isComplete, bool isFirst);

        public AsyncDataListParser(string queryName, IEnumerable<int> accountIds,
                                   DataAvailableForAccountHandler dataForAccountCallback, Action completedCallback,
                                   IFrameworkLifecycle frameworkLifecycle, ILogger logger)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(dataForAccountCallback, "dataForAccountCallback");
            QUAREVIAUtils.VerifyArgumentNotNull(completedCallback, "completedHandler");
            QUAREVIAUtils.VerifyArgumentNotNull(frameworkLifecycle, "frameworkLifecycle");
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");

            _frameworkLifecycle = frameworkLifecycle;
            _logger = logger;
            _queryName = queryName;
            _closed = new ThreadSafeBoolean();
            _closed.SetValue(false);
            // Duplicate ids collapse to one entry; each entry starts as true, meaning the next
            // post for it is the first.
            foreach (var accountId in accountIds)
                _accountIdResponses[accountId] = true;
            _dataForAccountCallback = dataForAccountCallback;
            _completedCallback = completedCallback;

            _executionThread = new Thread(parsingThread);
            _executionThread.Name = "AsyncDataListParser thread for " + _queryName;
            _executionThread.Priority = ThreadPriority.BelowNormal;
            _executionThread.IsBackground = true;
            _executionThread.Start();
        }

        public void OnServerResponse(S2CQueryResponse queryResponseMessage)
        {
            if (_closed.GetValue())
                return;
            // A broken query manager closes the parser without running the completion callback.
            if (queryResponseMessage.IsQueryManagerBroken)
            {
                Close();
                return;
            }
            // Enqueue before signalling so the woken thread finds the item; because the event is
            // auto-reset, several responses queued before the thread wakes are drained in one
            // pass.
            _responses.Enqueue(queryResponseMessage);
            _newData.Set();
        }

        public void Close()
        {
            // The body runs only when SetValue(true) returns true; under the lock shared with
            // parsingThread, the exit event is set only if the thread has not already closed it.
            if (_closed.SetValue(true))
                lock (_syncObject)
                {
                    if (!_closedFromParsingThread)
                        _exitEvent.Set();
                    _executionThread = null;
                }
        }

        /// <summary>
        /// Returns the index of the gwacctid column by exact, case-sensitive comparison, or -1 when
        /// absent; for columns named a, gwacctid, b it returns 1.
        /// </summary>
        private static int findAccountIdColumnIndex(QCOLUMNType[] columns)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(columns, "columns");
            QUAREVIAUtils.VerifyArgument(columns.Length != 0, "Columns array is empty");

            for (var i = 0; i < columns.Length; i++)
            {
                if (!columns[i].name.Equals(GW_ACCOUNT_ID_COLUMN_NAME))
                    continue;
                return i;
            }
            return -1;
        }

        /// <summary>
        /// Posts one account's rows and returns true when parsing must stop. An id not in
        /// _accountIdResponses, because it was not requested or is already complete, returns false
        /// and its rows are dropped.
        /// </summary>
        private bool sendDataListToAccount(
                                                  int accountId,
                                                  IList<IList<string>> parsedRows,
                                                  GatewayDataList originalDataList,
                                                  bool isComplete
                                                 )
        {
            bool isFirst;
            if (!_accountIdResponses.TryGetValue(accountId, out isFirst))
                return false;
            if (!_frameworkLifecycle.IsWorking || _closed.GetValue())
                return true;

            // With no gateway list the callback gets null; with a list but null rows, as in the
            // final empty delivery, it gets the columns and an empty row list.
            var dataListToPost = originalDataList == null
                                     ? null
                                     : new ParsedGatewayDataList
                                         {
                                             ListType = originalDataList.ListType,
                                             Columns = originalDataList.Columns,
                                             Rows = parsedRows ?? new List<IList<string>>(0)
                                         };
            Synchronizer.Context.Post(
                arg => sendDataForAccountSafe(accountId, dataListToPost, isComplete, isFirst),
                null);

            // Example: account 7 split over two chunks is posted first with isFirst true and
            // isComplete false, then with isFirst false and isComplete true, after which its entry
            // is gone.
            if (isComplete)
                _accountIdResponses.Remove(accountId);
            else
                _accountIdResponses[accountId] = false;

            // Paces deliveries by waiting up to 20 ms; the result is true only if Close signalled
            // the exit event, and since the event is auto-reset that signal is consumed here.
            return _exitEvent.WaitOne(20, true);
        }

        private void queryCompletedSafe()
        {
            if (!_closed.GetValue())
                _completedCallback();
        }

        private void sendDataForAccountSafe(int accountId, ParsedGatewayDataList parsedData, bool isComplete,
                                            bool isFirst)
        {
            if (!_closed.GetValue())
                _dataForAccountCallback(accountId, parsedData, isComplete, isFirst);
        }

        private void parsingThread()
        {
            parsingLoop();

            lock (_syncObject)
            {
                _exitEvent.Close();
                _newData.Close();
                _closedFromParsingThread = true;
            }
        }

        private void parsingLoop()
        {
            var handles = new WaitHandle[] {_exitEvent, _newData};
            // WaitAny returns 0 for the exit event, which ends the loop; the loop also ends when
            // the framework stops working.
            while (WaitHandle.WaitAny(handles) != 0 && _frameworkLifecycle.IsWorking)
            {
                while (_responses.Count > 0 && _frameworkLifecycle.IsWorking)
                {
                    if (_closed.GetValue())
                        return;
                    // An exception from one response, such as a missing gwacctid column or a
                    // non-numeric account id, is logged and the next queued response is parsed.
                    try
                    {
                        if (parseResponseChunk(_responses.Dequeue() as S2CQueryResponse))
                            return;
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Parsing response error", e);
                    }
                }
            }
        }

        private bool parseResponseChunk(S2CQueryResponse queryResponseMessage)
        {
            var gatewayDataList = queryResponseMessage.DList;
            if (gatewayDataList != null)
            {
                var accountIdCol = findAccountIdColumnIndex(gatewayDataList.Columns);
                if (accountIdCol < 0)
                    throw new ApplicationException(String.Format(
                                                       "Wrong response to query {0}. There is no 'gwacctid' column.",
                                                       _queryName));

                var parsedRows = new List<IList<string>>();
                string accountIdAsString = null;
                // A change of account id ends the current group, which is posted as complete. For
                // rows of accounts 5, 5, 9, the two rows of 5 are posted complete when 9 appears,
                // and 9's row is posted after the loop.
                foreach (var dataRow in gatewayDataList.GetData())
                {
                    if (_closed.GetValue())
                        return true;
                    var parsedRow = dataRow.ToList();
                    var accountId = parsedRow[accountIdCol];
                    accountIdAsString = accountIdAsString ?? accountId;

                    if (!accountId.Equals(accountIdAsString))
                    {
                        if (sendDataListToAccount(Convert.ToInt32(accountIdAsString), parsedRows, gatewayDataList, true))
                            return true;
                        parsedRows = new List<IList<string>>();
                        accountIdAsString = accountId;
                    }
                    parsedRows.Add(parsedRow);
                }

                // The trailing group is complete only on the last chunk; otherwise the account
                // stays pending and its rows continue in the next chunk.
                if (accountIdAsString != null)
                {
                    if (sendDataListToAccount(Convert.ToInt32(accountIdAsString), parsedRows, gatewayDataList,
                                              queryResponseMessage.IsLastChunk()))
                        return true;
                }
            }

            // A chunk that is not last, with or without a list, just waits for further responses.
            if (!queryResponseMessage.IsLastChunk())
                return false;

            // Copied to an array because sendDataListToAccount removes keys during the loop. Each
            // requested account still pending receives a final complete delivery with no rows, or
            // with null data when the chunk had no list.
            foreach (var accountId in _accountIdResponses.Keys.ToArray())
            {
                if (sendDataListToAccount(accountId, null, gatewayDataList, true))
                    return true;
            }

            // Completion goes through Send rather than Post, and returning true ends the thread.
            Synchronizer.Context.Send(state => queryCompletedSafe(), null);
            return true;
        }
    }
}
