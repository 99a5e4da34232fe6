using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Data;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    /// <summary>
    /// Holds instructions necessary for subscribe/unsubscribe instrument implementation.
    /// </summary>
    internal sealed class SubscriptionTask
    {
        private readonly ISubscriptionEventsReceiver _instrument;
        /// <summary>
        /// The stack is popped last-in first-out, so the creator must push the first instruction to
        /// run last.
        /// </summary>
        private readonly Stack<SubscriptionInstruction> _instructions = new Stack<SubscriptionInstruction>();
        private readonly string _logMessageInstrumentInfo;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="instrument">Instance of class implementing <see cref="ISubscriptionEventsReceiver"/> interface.</param>
        /// <param name="instructions">Instructions to implement.</param>
        public SubscriptionTask(ISubscriptionEventsReceiver instrument, Stack<SubscriptionInstruction> instructions)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrument, "instrument");
            QUAREVIAUtils.VerifyArgumentNotNull(instructions, "instructions");
            _instructions = instructions;
            _instrument = instrument;

            // Instrument details are formatted once, and only if debug logging is on at
            // construction. Otherwise the text stays null, and later log lines show nothing for
            // the instrument.
            if (ComponentHome<ILogger>.GetComponent().IsDebugEnabled)
            {
                _logMessageInstrumentInfo = string.Format(" Instrument[FullName='{0}' ContractNumber='{1}' InvariantID='{2}']",
                    _instrument.GetMetadata().FullNameInGatewayFormat, 
                    _instrument.ContractStatus.ContractNumber,
                    _instrument.GetMetadata().InvariantID);
            }
        }

        /// <summary>
        /// Extracts and processes next instructions until any action is required by subscription manager.
        /// </summary>
        /// <returns>Instruction processing result. 'Complete' means there are no more instructions.</returns>
        public SubscriptionTaskInstructionResult ProcessInstruction()
        {
            // Unsubscribe instructions send their request and move straight on to the next
            // instruction. Subscribe and flat-quote instructions return with a token so the caller
            // waits for the server reply before calling again.
            while (_instructions.Count > 0)
            {
                // The instruction is popped before it runs. A failed or unknown instruction is
                // dropped, and the next call resumes with the instruction below it.
                SubscriptionInstruction instruction = _instructions.Pop();
                if (ComponentHome<ILogger>.GetComponent().IsDebugEnabled)
                {
                    ComponentHome<ILogger>.GetComponent().Debug(string.Format("ST: Execute Instruction[{0}] for {1}", instruction, _logMessageInstrumentInfo));
                }
                uint token;
                switch (instruction)
                {
                    case SubscriptionInstruction.FilterListSubscribe:
                        token = doFilterListRequest(true);
                        return SubscriptionTaskInstructionResult.CreateSuccessResult(token);
                    case SubscriptionInstruction.FilterListUnsubscribe:
                        // The token is discarded because no reply is awaited for an unsubscribe.
                        doFilterListRequest(false);
                        break;
                    case SubscriptionInstruction.SubscribeDOMData:
                        token = doReqestDom(true);
                        return SubscriptionTaskInstructionResult.CreateSuccessResult(token);
                    case SubscriptionInstruction.UnsubscribeDOMData:
                        doReqestDom(false);
                        break;
                    case SubscriptionInstruction.TurnOffFlatQuotes:
                        token = doFlatFilterRequestOff();
                        return SubscriptionTaskInstructionResult.CreateSuccessResult(token);
                    case SubscriptionInstruction.TurnOnFlatQuotes:
                        token = doFlatFilterRequestOn();
                        return SubscriptionTaskInstructionResult.CreateSuccessResult(token);
                    default:
                        // Instrument must foresee the case when it receives instruction that it doesn't support otherwise -
                        // instrument state machine may be broken.
                        {
                            // Returns at once and leaves any remaining instructions on the stack.
                            string error = string.Format("Unknown SubscriptionInstruction=[{0}]", instruction);
                            ComponentHome<ILogger>.GetComponent().Error(error);
                            return SubscriptionTaskInstructionResult.CreateFailedResult();
                        }

                }
            }
            // A task created with an empty stack returns this result on its first call.
            return SubscriptionTaskInstructionResult.CreateCompleteResult();//Stack is empty
        }

        /// <summary>
        /// Sends Dom request using configuration <see cref="IDataServerSession.SendDomRequest"/>.
        /// </summary>
        /// <param name="subscribe">
        /// true - subscribe, in this mode request should be send even if instrument previously registered the same request. 
        /// false - unsubscribe, in this mode request should be send only if instrument is subscribed to the same request.
        /// </param>
        /// <returns>new generated token value</returns>
        private uint doReqestDom(bool subscribe)
        {
            // DOM requests are keyed by the metadata invariant id, while filter requests use the
            // contract number from the contract status.
            return ComponentHome<IDataServerSession>.GetComponent().SendDomRequest(subscribe, _instrument.GetMetadata().InvariantID);
        }

        /// <summary>
        /// Send subscribe request with TurnOn parameter = on.
        /// </summary>
        /// <returns>new generated token value</returns>
        private uint doFlatFilterRequestOn()
        {
            // Turning flat quotes on and off is the same filtering request; only the flag differs.
            return ComponentHome<IDataServerSession>.GetComponent().SendRealTimeDataFilteringRequest(_instrument.ContractStatus.ContractNumber, true);
        }

        /// <summary>
        /// Sends subscribe request with TurnOn parameter = off.
        /// </summary>
        /// <returns>new generated token value</returns>
        private uint doFlatFilterRequestOff()
        {
            return ComponentHome<IDataServerSession>.GetComponent().SendRealTimeDataFilteringRequest(_instrument.ContractStatus.ContractNumber, false);
        }

        /// <summary>
        /// Sends request for FilterList using configuration<see cref="IDataServerSession.SendFilterListRequest"/>
        /// </summary>
        /// <param name="subscribe">
        /// true - subscribe, in this mode request should be send even if instrument previously registered the same request. 
        ///  false - unsubscribe, in this mode request should be send only if instrument is subscribed to the same request.
        /// </param>
        /// <returns>new generated token value</returns>
        private uint doFilterListRequest(bool subscribe)
        {
            return ComponentHome<IDataServerSession>.GetComponent().SendFilterListRequest(_instrument.ContractStatus.ContractNumber, subscribe);
        }
    }
}
