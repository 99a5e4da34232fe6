/*
 * Drives the subscription level of one instrument through a chain of data-server instructions. A
 * requested level becomes the pending next level. When no task is active, processNextRequest turns
 * that level into a SubscriptionTask built from the instrument's current level. Each successful
 * instruction raises RequestSent with a token. The matching server response then calls
 * processNextInstruction, which runs the next instruction, until the task reports Last (the level
 * is committed) or Error (the task is dropped). Unsubscribe from below DOM is deferred: the object
 * is only marked pending until CompletePendingUnsubscribeOperation queues the real Unsubscribe.
 * All state changes run under _syncRoot. Monitor locks are reentrant, so the nested lock calls
 * made here do not deadlock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    internal sealed class InstrumentSubscription
    {
        /// <summary>
        /// Raised for every instruction that returns Success. The token identifies the request
        /// sent, so the owner can route the server's reply back to this object.
        /// </summary>
        public delegate void RequestSentHandler(uint token, InstrumentSubscription instrumentSubscription);
        
        private readonly object _syncRoot = new object();
        private readonly bool _isDebugEnabled = ComponentHome<ILogger>.GetComponent().IsDebugEnabled;
        /// <summary>
        /// Filled only when debug logging is enabled, in EnqueueSubscriptionRequest. The later log
        /// and warning messages reuse it.
        /// </summary>
        private string _logMessageInstrumentInfo;
        
        /// <summary>
        /// Receiver taken from the instrument's internal interface. All contract status, metadata
        /// and responses go through it.
        /// </summary>
        private readonly ISubscriptionEventsReceiver _instrument;
        /// <summary>
        /// Non-null while a task is running. processNextRequest starts a new task only when this is
        /// null.
        /// </summary>
        private SubscriptionTask _currentSubscriptionTask;
        /// <summary>
        /// Level of the running task. Unknown means no active request, which is what
        /// HandleException checks before it reports an error.
        /// </summary>
        private InstrumentSubscriptionLevel _currentRequestLevel;
        /// <summary>
        /// Single queued level, not a queue: a newer request overwrites it. The exception is a
        /// queued Resubscribe, which later requests never overwrite.
        /// </summary>
        private InstrumentSubscriptionLevel _nextRequestLevel;
        /// <summary>
        /// Last explicit level requested. A Resubscribe task rebuilds this level.
        /// </summary>
        private InstrumentSubscriptionLevel _levelForResubscription;
        /// <summary>
        /// False from task creation until the task returns Last. Expire acts only while it is
        /// false.
        /// </summary>
        private bool _completed;
        
        public InstrumentSubscription(IInstrument instrument)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrument, "instrument");
            // The instrument must also implement IInstrumentInternal, because the events receiver
            // is read from that interface.
            QUAREVIAUtils.Verify(instrument is IInstrumentInternal, "Object that implements IInstrument doesn't provide service interface IInstrumentService");
            _instrument = ((IInstrumentInternal)instrument).SubscriptionEventsReceiver;
        }

        public event RequestSentHandler RequestSent;

        public uint ContractNumber
        {
            get { return _instrument.ContractStatus.ContractNumber; }
        }

        public bool PendingForUnsubscription { get; private set; }

        public void EnqueueSubscriptionRequest(InstrumentSubscriptionLevel subscriptionLevel)
        {
            // Unknown means "nothing queued" in _nextRequestLevel, so accepting it as a request
            // would have no effect; it is ignored.
            if (subscriptionLevel == InstrumentSubscriptionLevel.Unknown)
            {
                return;
            }

            if (_isDebugEnabled)
            {
                _logMessageInstrumentInfo = string.Format("Instrument[FullName='{0}' ContractNumber='{1}' InvariantID='{2}']",
                                                _instrument.GetMetadata().FullNameInGatewayFormat,
                                                _instrument.GetMetadata().ContractNumber,
                                                _instrument.GetMetadata().InvariantID);
                string logMessageCurrentRequestLevel = _instrument.ContractStatus.IsSubscriptionInProgress 
                                                        ? string.Format("; subscription to {0} in progress.", _currentRequestLevel) 
                                                        : "; no subscriptions in progress.";
                ComponentHome<ILogger>.GetComponent().Debug(string.Format("ST: New request for {0} Requested Level={1}; Current Level={2}{3}",
                                                _logMessageInstrumentInfo,
                                                subscriptionLevel,
                                                _instrument.ContractStatus.CurrentSubscriptionLevel,
                                                logMessageCurrentRequestLevel));
            }

            
            // Everything below changes shared request state and may start a task, so it runs under
            // the lock.
            lock (_syncRoot)
            {
                if (subscriptionLevel == InstrumentSubscriptionLevel.Unsubscribe)
                {
                    // Leaving DOM downgrades to RealTimeTicks immediately. Any other level is only
                    // marked pending and waits for the group unsubscribe pass.
                    if (_instrument.ContractStatus.CurrentSubscriptionLevel == InstrumentSubscriptionLevel.RealTimeDOM)
                    {
                        _nextRequestLevel = InstrumentSubscriptionLevel.RealTimeTicks;
                        processNextRequest();
                    }
                    else
                    {
                        this.markAsPendingForUnsubscription();
                    }
                    return;
                }

                if (subscriptionLevel == InstrumentSubscriptionLevel.Resubscribe)
                {
                    // A Resubscribe for an instrument waiting to be unsubscribed is dropped, so
                    // the pending unsubscribe is not undone.
                    if (this.PendingForUnsubscription)
                    {
                        return;
                    }

                    // If the instrument is not subscribed there is nothing to rebuild. The caller
                    // gets a None response right away and no task is queued.
                    if (!_instrument.ContractStatus.IsSubscribed)
                    {
                        _instrument.ProcessSubscriptionResponse(new SubscriptionResponseEventArgs(InstrumentSubscriptionLevel.None));
                        return;
                    }
                }
                else
                {
                    // Every explicit level is remembered, so a later Resubscribe knows which level
                    // to restore.
                    _levelForResubscription = subscriptionLevel;
                }

                // Any new subscription or resubscribe cancels a pending unsubscribe.
                this.resurrectFromUnsubscription();

                // A queued Resubscribe is kept. For example, with Resubscribe queued and a new DOM
                // request, _nextRequestLevel stays Resubscribe, _levelForResubscription becomes
                // DOM, and the resubscribe task builds DOM.
                if (_nextRequestLevel != InstrumentSubscriptionLevel.Resubscribe)
                {
                    _nextRequestLevel = subscriptionLevel;
                }

                processNextRequest();
            }
        }

        /// <summary>
        /// Reply to a master-table request. It is ignored when no task is active; otherwise the
        /// task moves to its next instruction.
        /// </summary>
        public void ProcessMasterTableCompleteResponse()
        {
            lock(_syncRoot)
            {
                if (_currentSubscriptionTask == null)
                {
                    return;
                }

                logResponse("MasterTableCompleteResponse");
                processNextInstruction();
            }
        }

        // Operates with lock internally        
        public bool ApplyMasterTableData(IContractData contractData)
        {
            lock(_syncRoot)
            {
                if (_currentSubscriptionTask == null)
                {
                    logResponse("MasterTableDataResponseByContract - Error: No current subscription task");
                    return false;
                }

                logResponse("MasterTableDataResponseByContract");
                _instrument.ApplyMasterTableData(contractData);
            }

            return true;
        }

        /// <summary>
        /// Applies the raw book data before moving on, so the next instruction or the completion
        /// sees it. Locking happens inside processNextInstruction.
        /// </summary>
        public void ProcessDOMBookInfoResponse(DoMBookInfoResponse response)
        {
            logResponse("DOMBookInfoResponse");
            _instrument.ApplyDoMBookRawData(response.DoMBookRawData);
            processNextInstruction();
        }

        public void ProcessRealTimeDataFilteringResponse(RealTimeDataFilteringResponse response)
        {
            logResponse("RealTimeDataFilteringResponse");
            processNextInstruction();
        }

        /// <summary>
        /// When a request was active, it is cleared and the exception is reported as its response.
        /// In every case, the in-progress flag is reset, the contract status is told, and the
        /// queued level is started.
        /// </summary>
        public void HandleException(Exception exception)
        {
            if (_isDebugEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Debug("ST: Handle exception for " + _logMessageInstrumentInfo, exception);
            }
            
            lock(_syncRoot)
            {
                if (_currentRequestLevel != InstrumentSubscriptionLevel.Unknown)
                {
                    clearActiveRequestAndTask();
                    _instrument.ProcessSubscriptionResponse(new SubscriptionResponseEventArgs(exception));
                }
                _instrument.ContractStatus.IsSubscriptionInProgress = false;
                _instrument.ContractStatus.OnExceptionOccurred();
                processNextRequest();
            }
        }

        /// <summary>
        /// Timeout path. It runs only when the current task has not reached Last, and it is then
        /// handled exactly like any other failure via ClientRequestTimeoutException.
        /// </summary>
        public void Expire()
        {
            if (!_completed)
            {
                ILogger logger = ComponentHome<ILogger>.GetComponent();
                if (logger.IsWarnEnabled)
                {
                    logger.Warn(string.Format("ST: Subscription for {0} is expired.", _logMessageInstrumentInfo));
                }
                HandleException(new ClientRequestTimeoutException());
            }
        }

        /// <summary>
        /// Commits the task's level to the contract status and reports it. Only then is the task
        /// cleared and the queued level started; reordering these steps would start the next task
        /// before the level is recorded.
        /// </summary>
        private void complete()
        {
            lock (_syncRoot)
            {
                if (_isDebugEnabled)
                {
                    ComponentHome<ILogger>.GetComponent().Debug(string.Format("ST: Task for {0} Level={1} is completed.", _logMessageInstrumentInfo, _currentRequestLevel));
                }

                _instrument.ContractStatus.CurrentSubscriptionLevel = _currentRequestLevel;
                _instrument.ContractStatus.IsSubscriptionInProgress = false;
                _instrument.ProcessSubscriptionResponse(new SubscriptionResponseEventArgs(_currentRequestLevel));
                clearActiveRequestAndTask();
                processNextRequest();
            }
        }

        private void clearActiveRequestAndTask()
        {
            _currentSubscriptionTask = null;
            _currentRequestLevel = InstrumentSubscriptionLevel.Unknown;
        }

        /// <summary>
        /// Error path for a task. Unlike HandleException, it sends no response to the instrument.
        /// It clears the task and the in-progress flag, then starts the queued level.
        /// </summary>
        private void abort()
        {
            if (_isDebugEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Debug("ST: Abort subscription task for " + _logMessageInstrumentInfo);
            }
            clearActiveRequestAndTask();
            _instrument.ContractStatus.IsSubscriptionInProgress = false;
            processNextRequest();
        }

        /// <summary>
        /// Starts work only if no task runs and a level is queued. The queued level moves to
        /// current and the queue is reset to Unknown. The new task's first instruction is then run.
        /// If no task can be built, the active request is cleared; a response was already sent from
        /// buildSubscriptionTask.
        /// </summary>
        private void processNextRequest()
        {
            lock (_syncRoot)
            {
                if (_currentSubscriptionTask == null && _nextRequestLevel != InstrumentSubscriptionLevel.Unknown)
                {
                    _instrument.ContractStatus.IsSubscriptionInProgress = true;
                    _currentRequestLevel = _nextRequestLevel;
                    _nextRequestLevel = InstrumentSubscriptionLevel.Unknown;
                    _currentSubscriptionTask = buildSubscriptionTask();
                    if (_currentSubscriptionTask != null)
                    {
                        if (_isDebugEnabled)
                        {
                            ComponentHome<ILogger>.GetComponent().Debug(string.Format("ST: Task for {0} Level={1} is created.", _logMessageInstrumentInfo, _currentRequestLevel));
                        }
                        _completed = false;
                        processNextInstructionForCurrentTask();
                    }
                    else
                    {
                        clearActiveRequestAndTask();
                    }
                }
            }  // lock
        }

        /// <summary>
        /// Entry point for server replies: it continues the active task, or starts the queued level
        /// when no task is active.
        /// </summary>
        private void processNextInstruction()
        {
            lock(_syncRoot)
            {
                if (_currentSubscriptionTask == null)
                {
                    processNextRequest();
                }
                else
                {
                    processNextInstructionForCurrentTask();
                }
            }
        }

        /// <summary>
        /// Callers must ensure _currentSubscriptionTask is non-null. Last completes the task, Error
        /// or any unexpected status aborts it, and Success hands the token to the RequestSent
        /// handlers and waits for the reply.
        /// </summary>
        private void processNextInstructionForCurrentTask()
        {
            SubscriptionTaskInstructionResult result = _currentSubscriptionTask.ProcessInstruction();
            switch (result.Status)
            {
                case SubscriptionTaskInstructionResult.ResultStatus.Last:
                    {
                        _completed = true;
                        complete();
                        break;
                    }
                case SubscriptionTaskInstructionResult.ResultStatus.Error:
                    {
                        abort();
                        break;
                    }
                case SubscriptionTaskInstructionResult.ResultStatus.Success:
                    {
                        // The handler is copied to a local first, so the null check and the call
                        // use the same delegate.
                        RequestSentHandler requestSent = RequestSent;
                        if (requestSent != null)
                        {
                            requestSent(result.Token, this);
                        }
                        break;
                    }
                default:
                    {
                        abort();
                        break;
                    }
            }
        }

        private void markAsPendingForUnsubscription()
        {
            if (!this.PendingForUnsubscription)
            {
                if (_isDebugEnabled)
                {
                    ComponentHome<ILogger>.GetComponent().Debug(string.Format("ST: {0} is not referenced and ready for unsubscription.", _logMessageInstrumentInfo));
                }
                this.PendingForUnsubscription = true;
            }
        }        
        
        private void resurrectFromUnsubscription()
        {
            if (_isDebugEnabled && this.PendingForUnsubscription)
            {
                ComponentHome<ILogger>.GetComponent().Debug(string.Format("ST: {0} is resurrected from unsubscription.", _logMessageInstrumentInfo));
            }
            this.PendingForUnsubscription = false;
        }

        /// <summary>
        /// Called from the group unsubscribe pass. It queues a real Unsubscribe, clears the pending
        /// flag, and starts it if no task is running.
        /// </summary>
        public void CompletePendingUnsubscribeOperation()
        {
            if (this.PendingForUnsubscription)
            {
                _nextRequestLevel = InstrumentSubscriptionLevel.Unsubscribe;
                this.PendingForUnsubscription = false;
                processNextRequest();
            }
        }

        /// <summary>
        /// Turns _currentRequestLevel into a list of instructions. Instructions are pushed in
        /// reverse of the order a Stack returns them. A Resubscribe is replaced by the remembered
        /// level, and the current level is reset to Unknown so the builders produce the full
        /// sequence: RealTimeTicks then gives TurnOffFlatQuotes and FilterListSubscribe. None and
        /// unrecognised levels get an exception response and no task.
        /// </summary>
        private SubscriptionTask buildSubscriptionTask()
        {
            Stack<SubscriptionInstruction> instructions = new Stack<SubscriptionInstruction>();
            if (_currentRequestLevel == InstrumentSubscriptionLevel.Resubscribe)
            {
                _currentRequestLevel = _levelForResubscription;
                _instrument.ContractStatus.CurrentSubscriptionLevel = InstrumentSubscriptionLevel.Unknown;
            }

            switch (_currentRequestLevel)
            {
                case InstrumentSubscriptionLevel.RealTimeTicks:
                    {
                        buildInstructionsForSubscribeToRealTimeDataWithoutFlat(instructions);
                        break;
                    }
                case InstrumentSubscriptionLevel.RealTimeBestBidAskWithVolume:
                    {
                        buildInstructionsForSubscribeToRealTimeDataWithFlat(instructions);
                        break;
                    }
                case InstrumentSubscriptionLevel.RealTimeDOM:
                    {
                        buildInstructionsForSubscribeToRealTimeDoMData(instructions);
                        break;
                    }
                case InstrumentSubscriptionLevel.Unsubscribe:
                    {
                        buildInstructionForUnsubscribe(instructions);
                        break;
                    }
                default:
                    {
                        // subscription level is None or unknown - no task is built
                        _instrument.ProcessSubscriptionResponse(new SubscriptionResponseEventArgs(new UnknownInstrumentSubscriptionLevelException(_currentRequestLevel)));
                        return null;
                    }
            }
            return new SubscriptionTask(_instrument, instructions);
        }

        /// <summary>
        /// Stack order returns UnsubscribeDOMData, then TurnOffFlatQuotes, then
        /// FilterListUnsubscribe.
        /// </summary>
        private static void buildInstructionForUnsubscribe(Stack<SubscriptionInstruction> instructions)
        {
            instructions.Push(SubscriptionInstruction.FilterListUnsubscribe);
            instructions.Push(SubscriptionInstruction.TurnOffFlatQuotes);
            instructions.Push(SubscriptionInstruction.UnsubscribeDOMData);
        }

        /// <summary>
        /// Nothing is pushed when DOM is already active, so the task has no instructions. When
        /// InvariantID is int.MinValue, the DOM data step is left out and only flat quotes and the
        /// filter list are requested.
        /// </summary>
        private void buildInstructionsForSubscribeToRealTimeDoMData(Stack<SubscriptionInstruction> instructions)
        {
            if (_instrument.ContractStatus.CurrentSubscriptionLevel == InstrumentSubscriptionLevel.RealTimeDOM)
            {
                return;
            }

            if (_instrument.GetMetadata().InvariantID != int.MinValue)
            {
                instructions.Push(SubscriptionInstruction.SubscribeDOMData);
            }
            instructions.Push(SubscriptionInstruction.TurnOnFlatQuotes);
            instructions.Push(SubscriptionInstruction.FilterListSubscribe);
        }

        /// <summary>
        /// Target RealTimeTicks. Which steps are pushed depends on the current level. From DOM:
        /// drop DOM data and turn flat quotes off. From BestBidAskWithVolume: flat quotes off only.
        /// From Unknown, Unsubscribe or any other level: the filter-list subscription plus flat
        /// quotes off. From RealTimeTicks: nothing.
        /// </summary>
        private void buildInstructionsForSubscribeToRealTimeDataWithoutFlat(Stack<SubscriptionInstruction> instructions)
        {
            switch (_instrument.ContractStatus.CurrentSubscriptionLevel)
            {
                case InstrumentSubscriptionLevel.RealTimeDOM:
                    {
                        instructions.Push(SubscriptionInstruction.UnsubscribeDOMData);
                        instructions.Push(SubscriptionInstruction.TurnOffFlatQuotes);
                        break;
                    }
                case InstrumentSubscriptionLevel.RealTimeBestBidAskWithVolume:
                    {
                        instructions.Push(SubscriptionInstruction.TurnOffFlatQuotes);
                        break;
                    }
                case InstrumentSubscriptionLevel.Unsubscribe:
                case InstrumentSubscriptionLevel.Unknown:
                    {
                        instructions.Push(SubscriptionInstruction.TurnOffFlatQuotes);
                        instructions.Push(SubscriptionInstruction.FilterListSubscribe);
                        break;
                    }
                case InstrumentSubscriptionLevel.RealTimeTicks:  // do nothing
                    {
                        break;
                    }
                default:                
                    {
                        instructions.Push(SubscriptionInstruction.TurnOffFlatQuotes);
                        instructions.Push(SubscriptionInstruction.FilterListSubscribe);
                        break;
                    }
            }
        }

        /// <summary>
        /// Target RealTimeBestBidAskWithVolume, mirroring the ticks builder with flat quotes turned
        /// on. From DOM, only the DOM data is dropped and the filter list is kept. From
        /// RealTimeTicks, the filter list is requested again along with flat quotes.
        /// </summary>
        private void buildInstructionsForSubscribeToRealTimeDataWithFlat(Stack<SubscriptionInstruction> instructions)
        {
            switch (_instrument.ContractStatus.CurrentSubscriptionLevel)
            {
                case InstrumentSubscriptionLevel.RealTimeDOM:
                    {
                        instructions.Push(SubscriptionInstruction.UnsubscribeDOMData);
                        instructions.Push(SubscriptionInstruction.TurnOnFlatQuotes);
                        break;
                    }
                case InstrumentSubscriptionLevel.RealTimeTicks:
                    {
                        instructions.Push(SubscriptionInstruction.TurnOnFlatQuotes);
                        instructions.Push(SubscriptionInstruction.FilterListSubscribe);
                        break;
                    }
                case InstrumentSubscriptionLevel.Unsubscribe:
                case InstrumentSubscriptionLevel.Unknown:
                    {
                        instructions.Push(SubscriptionInstruction.TurnOnFlatQuotes);
                        instructions.Push(SubscriptionInstruction.FilterListSubscribe);
                        break;
                    }
                case InstrumentSubscriptionLevel.RealTimeBestBidAskWithVolume:  // do nothing
                    {
                        break;
                    }
                default:                
                    {
                        instructions.Push(SubscriptionInstruction.TurnOnFlatQuotes);
                        instructions.Push(SubscriptionInstruction.FilterListSubscribe);
                        break;
                    }
            }
        }

        private void logResponse(string responseName)
        {
            if (_isDebugEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Debug(string.Format("ST: Process [{0}] for {1}", responseName, _logMessageInstrumentInfo));
            }
        }
    }
}
