/*
 * Runs gateway account queries in two independent ways and routes results into accounts through
 * the subclass's OnDataReceived. ExecuteDelayed sends one batch query whose responses feed an
 * AsyncDataListParser, which calls handleDataReceived per account and handleQueryCompleted at the
 * end; IsCompleted is false only while such a batch runs. RequestOneAccountDataDelayed instead
 * issues a GatewayQueryCommand per account, tracked in _activeCommands and answered by
 * processOneAccountDataResults. Both can be deferred through PendingCalls, keyed by
 * _delayedRequestGuid for the batch and by a per-account string otherwise, and Cancel tears down
 * both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using Microsoft.Practices.ObjectBuilder2;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    internal abstract class GatewayAsynchronousQueryBase
    {
        private readonly IGatewaySession _gatewaySession;
        private readonly string _requestName;

        /// <summary>
        /// Accounts of the running batch; an entry is removed when its complete data arrives, so
        /// entries left at completion are logged as unprocessed.
        /// </summary>
        private readonly Dictionary<int, IAccount> _requestedAccounts = new Dictionary<int, IAccount>();
        private readonly Dictionary<int, GatewayQueryCommand> _activeCommands = new Dictionary<int, GatewayQueryCommand>();
        /// <summary>
        /// Per single-account request, whether a chunk has already arrived; its negation becomes
        /// isFirst.
        /// </summary>
        private readonly Dictionary<int, bool> _firstChunkReceivedForAccount = new Dictionary<int, bool>();
        private AsyncDataListParser _asyncDataListParser;
        private readonly Guid _delayedRequestGuid = Guid.NewGuid();
        private readonly IFrameworkLifecycle _frameworkLifecycle;
        private readonly ILogger _logger;

        protected abstract C2SQueryMessage CreateQuery();
        protected abstract C2SQueryMessage CreateQuery(int[] accountIds);
        protected abstract QLISTType CreateQueryForOneAccount(int account);
        protected abstract void OnDataReceived(IAccountInternal account, ParsedGatewayDataList dListType,
                                               bool isComplete, bool isFirst);

        protected GatewayAsynchronousQueryBase(IGatewaySession gatewaySession, string requestName,
                                               IFrameworkLifecycle frameworkLifecycle, ILogger logger)
        {
            _gatewaySession = gatewaySession;
            _requestName = requestName;
            _frameworkLifecycle = frameworkLifecycle;
            _logger = logger;
            // Starts true so the first ExecuteDelayed is allowed to run.
            IsCompleted = true;
        }

        public bool IsCompleted { get; private set; }

        public void RequestOneAccountData(IAccount account)
        {
            RequestOneAccountDataDelayed(account, 0);
        }

        public void RequestOneAccountDataDelayed(IAccount account, int delay)
        {
            // A second request for the same account cancels the first command and its pending
            // delayed start before replacing it.
            if (_activeCommands.ContainsKey(account.AccountId))
            {
                ComponentHome<ILogger>.GetComponent().Warn(
                    string.Format(
                        "RequestOneAccountData called for query {0}, account {1}, which is still InProgress. Canceling previous query.",
                        _requestName, account.AccountId));

                _activeCommands[account.AccountId].Cancel();
                PendingCalls.Remove(getPendingCallsKeyForAccount(account.AccountId));
            }

            ComponentHome<ILogger>.GetComponent().Info(
                    string.Format("RequestOneAccountData called for query {0}, for account {1}",
                        _requestName, account.AccountId));

            var q = new GatewayQuery(CreateQueryForOneAccount(account.AccountId));
            var cmd = GatewayQueryCommand.ForParticularQuery(account, processOneAccountDataResults, q);
            _activeCommands[account.AccountId] = cmd;
            // Reset so the first chunk of the new command is reported with isFirst true.
            _firstChunkReceivedForAccount[account.AccountId] = false;

            // A positive delay defers the start through PendingCalls on Synchronizer.Context; zero
            // or a negative delay runs it at once.
            if (delay > 0)
                PendingCalls.Add(getPendingCallsKeyForAccount(account.AccountId),
                                 new Action<int>(executeCommandForAccount),
                                 Synchronizer.Context,
                                 new object[] { account.AccountId }, delay);
            else
                executeCommandForAccount(account.AccountId);
        }

        /// <summary>
        /// Looks the command up when the call fires, so a request cancelled during the delay does
        /// nothing and a replaced one runs the newer command.
        /// </summary>
        private void executeCommandForAccount(int accountId)
        {
            GatewayQueryCommand cmd;
            if (_activeCommands.TryGetValue(accountId, out cmd))
            {
                _gatewaySession.ExecuteCommand(cmd);
            }
        }

        public void CancelOneAccountDataRequest(int accountId)
        {
            GatewayQueryCommand cmd;
            if (_activeCommands.TryGetValue(accountId, out cmd))
            {
                ComponentHome<ILogger>.GetComponent().Info(
                    string.Format("Cancel single request called for query {0}, for account: {1}", _requestName, accountId));

                cmd.Cancel();
                _activeCommands.Remove(accountId);
                PendingCalls.Remove(getPendingCallsKeyForAccount(accountId));
            }
            // Cleared even when no command was active.
            _firstChunkReceivedForAccount.Remove(accountId);
        }

        public void Execute(IEnumerable<IAccountInternal> accountList, bool forAllAccounts)
        {
            ExecuteDelayed(accountList, forAllAccounts, 0);
        }

        public void ExecuteDelayed(IEnumerable<IAccountInternal> accountList, bool forAllAccounts, int delay)
        {
            // A batch already in progress is left untouched; the call only logs an error.
            if (!IsCompleted)
            {
                var error = string.Format("Execute called for query {0}, which is still InProgress.", _requestName);
                ComponentHome<ILogger>.GetComponent().Error(error);
                return;
            }
            // Dictionary.Add throws ArgumentException on a duplicate account id, before
            // IsCompleted changes.
            accountList.ForEach(a => _requestedAccounts.Add(a.AccountId, a));

            var accountsIds = _requestedAccounts.Keys.ToArray();
            ComponentHome<ILogger>.GetComponent().Info(
                    string.Format("Execute called for query {0}, for {1} accounts: {2}",
                        _requestName, _requestedAccounts.Count,
                        _requestedAccounts.Keys.Select(id => id.ToString(CultureInfo.InvariantCulture)).JoinStrings(", ")));

            IsCompleted = false;
            // Closes any leftover parser so its late callbacks are dropped before a new parser is
            // created.
            closeBatchQueryHelper();

            // Even an all-accounts query only reaches requested accounts, because the parser drops
            // rows for ids it was not given.
            var query = forAllAccounts
                            ? CreateQuery()
                            : CreateQuery(accountsIds);

            // The parser thread starts before the query is sent, so it is waiting for the first
            // response.
            _asyncDataListParser = new AsyncDataListParser(
                _requestName, accountsIds,
                handleDataReceived, handleQueryCompleted,
                _frameworkLifecycle, _logger);

            // The delayed send is keyed by the batch guid, which Cancel removes.
            if (delay > 0)
                PendingCalls.Add(_delayedRequestGuid, new Action<C2SQueryMessage>(sendQueryToGW),
                                 Synchronizer.Context, new object[] { query }, delay);
            else
                sendQueryToGW(query);
        }

        private void sendQueryToGW(C2SQueryMessage query)
        {
            // Skips the send when Cancel ran during the delay.
            if (IsCompleted)
                return;
            _gatewaySession.Query(query, _asyncDataListParser.OnServerResponse);
        }

        public void Cancel()
        {
            ComponentHome<ILogger>.GetComponent().Info(
                string.Format("Cancel called for query {0}, for {1} accounts: {2}",
                    _requestName, _requestedAccounts.Count,
                    _requestedAccounts.Keys.Select(id => id.ToString(CultureInfo.InvariantCulture)).JoinStrings(", ")));

            // Closing the parser below makes its closed checks ignore data still queued for
            // delivery.
            _requestedAccounts.Clear();
            IsCompleted = true;
            PendingCalls.Remove(_delayedRequestGuid);
            closeBatchQueryHelper();

            if (_activeCommands.Any())
            {
                ComponentHome<ILogger>.GetComponent().Info(
                    string.Format("Cancel single request called for query {0}, for accounts: {1}",
                        _requestName, _activeCommands.Select(obj => obj.Key.ToString(CultureInfo.InvariantCulture)).JoinStrings(", ")));

                foreach (var k in _activeCommands)
                {
                    k.Value.Cancel();
                    PendingCalls.Remove(getPendingCallsKeyForAccount(k.Key));
                }
                _activeCommands.Clear();
            }
            _firstChunkReceivedForAccount.Clear();
        }

        private void closeBatchQueryHelper()
        {
            if (_asyncDataListParser != null)
            {
                _asyncDataListParser.Close();
                _asyncDataListParser = null;
            }
        }

        /// <summary>
        /// Reached through the parser after the last chunk; any account still listed received no
        /// complete data.
        /// </summary>
        private void handleQueryCompleted()
        {
            closeBatchQueryHelper();

            if (_requestedAccounts.Count > 0)
            {
                var error = string.Format("Query {0} is completed but {1} account(s) was not processed.",
                                          _requestName, _requestedAccounts.Count);
                _requestedAccounts.Clear();

                ComponentHome<ILogger>.GetComponent().Error(error);
            }
            IsCompleted = true;
        }

        private void handleDataReceived(int accountId, ParsedGatewayDataList dListType, bool isComplete, bool isFirst)
        {
            IAccount account;
            _requestedAccounts.TryGetValue(accountId, out account);
            // Removed on completion even when the account is unauthorized, so it does not count as
            // unprocessed.
            if (isComplete)
                _requestedAccounts.Remove(accountId);

            // Batch entries came from IAccountInternal items, so the cast holds for them.
            if (account != null && account.IsAuthorized)
                OnDataReceived((IAccountInternal)account, dListType, isComplete, isFirst);
        }

        private void processOneAccountDataResults(IAccount account, S2CQueryResponse response)
        {
            ComponentHome<ILogger>.GetComponent().Info(
                    string.Format("Processing OneAccountDataResults for query {0}, for account {1}.{2}",
                        _requestName, account.AccountId,
                        response.IsLastChunk() ? " Last chunk." : string.Empty));

            var gatewayDataList = response.DList;
            // Each command serves one account, so all rows stay together; a missing list becomes
            // null data.
            var parsedData = gatewayDataList == null
                                 ? null
                                 : new ParsedGatewayDataList()
                                    {
                                        ListType = gatewayDataList.ListType,
                                        Columns = gatewayDataList.Columns,
                                        Rows = gatewayDataList.GetData().Select(dataRow => (IList<string>)dataRow.ToList()).ToList()
                                    };

            // isFirst is true until the first chunk of this request has been processed.
            OnDataReceived((IAccountInternal)account, parsedData, response.IsLastChunk(), !_firstChunkReceivedForAccount[account.AccountId]);
            _firstChunkReceivedForAccount[account.AccountId] = true;

            // The last chunk ends the request, so the next request for the account starts without
            // cancelling anything.
            if (response.IsLastChunk())
            {
                _activeCommands.Remove(account.AccountId);
                _firstChunkReceivedForAccount.Remove(account.AccountId);
            }
        }

        /// <summary>
        /// Built from the batch guid but distinct from it, for example the guid followed by
        /// _account_42 for account 42, so per-account delays never collide with the batch delay.
        /// </summary>
        private string getPendingCallsKeyForAccount(int accountId)
        {
            return _delayedRequestGuid + "_account_" + accountId;
        }
    }
}
