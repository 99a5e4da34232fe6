namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    /// <summary>
    /// Subscription task <see cref="SubscriptionTask.ProcessInstruction"/> execution result.
    /// </summary>
    internal sealed class SubscriptionTaskInstructionResult
    {
        /// <summary>
        /// Possible values.
        /// </summary>
        public enum ResultStatus : byte { Success, Last, Error }
        /// <summary>
        /// <see cref="ResultStatus"/>.
        /// </summary>
        public readonly ResultStatus Status;

        /// <summary>
        /// Token associated with sent request.
        /// </summary>
        public readonly uint Token;

        /// <summary>
        /// The constructors are private, so instances come only from the three factory methods
        /// below.
        /// </summary>
        private SubscriptionTaskInstructionResult(ResultStatus status, uint token)
        {
            Status = status;
            Token = token;
        }

        /// <summary>
        /// Last and Error results carry a token of 0. Only a Success result holds a token from a
        /// sent request.
        /// </summary>
        private SubscriptionTaskInstructionResult(ResultStatus status)
            : this(status, 0)
        {
        }

        /// <summary>
        /// Factory method.
        /// <see cref="ResultStatus.Success"/> should be returned, when request was successfully constructed and sent.
        /// SubscriptionTask execution must be temporarily ended because of waiting reply from the server.
        /// Subscription manager should update state machine and provide asynchronous waiting to the response.
        /// </summary>
        /// <param name="token">Token that used as regid for sent request.</param>
        /// <returns>reprezentative value.</returns>
        public static SubscriptionTaskInstructionResult CreateSuccessResult(uint token)
        {
            // The token lets the subscription manager match the server reply to this request.
            return new SubscriptionTaskInstructionResult(ResultStatus.Success, token);
        }

        /// <summary>
        /// Factory method.
        /// <see cref="ResultStatus.Last"/> should be returned, when no more instructions in stack.
        /// No actions should be performed with subscription manager - all necessary actions should be performed in instrument methods.
        /// </summary>
        /// <returns>reprezentative value.</returns>
        public static SubscriptionTaskInstructionResult CreateCompleteResult()
        {
            // Status is Last even though the method is named Complete. Callers compare against
            // ResultStatus.Last.
            return new SubscriptionTaskInstructionResult(ResultStatus.Last);
        }

        /// <summary>
        /// Factory method.
        /// <see cref="ResultStatus.Error"/> should be returned, when error occurs.
        /// </summary>
        /// <returns>reprezentative value.</returns>
        public static SubscriptionTaskInstructionResult CreateFailedResult()
        {
            // Returned for an unrecognised instruction. That instruction has already been popped,
            // but any remaining instructions are kept.
            return new SubscriptionTaskInstructionResult(ResultStatus.Error);
        }
    }
}
