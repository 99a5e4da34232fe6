/*
 * Keeps the per-instrument subscription objects and routes server replies back to them.
 * GetOrCreate builds one object per InstrumentID and subscribes to its RequestSent event. Each
 * token it raises is stored with an expiration time until the reply removes it or
 * ExtractExpiredSubscription collects it. A separate map keeps ContractStatus objects keyed by
 * contract number. That map supports re-keying and the list of contracts that must be unsubscribed
 * by force.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Core.Config;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    internal sealed class InstrumentSubscriptionCollection
    {
        /// <summary>
        /// One subscription per InstrumentID. Entries are added here and removed only by Clear.
        /// </summary>
        private readonly IDictionary<int, InstrumentSubscription> _instrumentSubscriptionsByInstrument = new Dictionary<int, InstrumentSubscription>();
        /// <summary>
        /// Outstanding requests only: a token is added when a request is sent and removed by
        /// Remove, CompleteMasterTable, RemoveSubscription, ExtractExpiredSubscription or Clear.
        /// </summary>
        private readonly IDictionary<uint, SubscriptionInfo> _instrumentSubscriptionsByToken = new Dictionary<uint, SubscriptionInfo>();
        private readonly Dictionary<uint, ContractStatus> _contractStatuses = new Dictionary<uint, ContractStatus>();

        public InstrumentSubscription Remove(uint token)
        {
            SubscriptionInfo subscriptionInfo;
            if (_instrumentSubscriptionsByToken.TryGetValue(token, out subscriptionInfo))
            {
                _instrumentSubscriptionsByToken.Remove(token);
                return subscriptionInfo.Subscription;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike Remove, Find leaves the token registered, so a later reply with the same token
        /// still finds the subscription.
        /// </summary>
        public InstrumentSubscription Find(uint token)
        {
            SubscriptionInfo subscriptionInfo;
            _instrumentSubscriptionsByToken.TryGetValue(token, out subscriptionInfo);
            return subscriptionInfo == null ? null : subscriptionInfo.Subscription;
        }

        public InstrumentSubscription GetOrCreate(IInstrument instrument)
        {
            InstrumentSubscription subscription;
            if (_instrumentSubscriptionsByInstrument.TryGetValue(instrument.InstrumentID, out subscription))
            {
                return subscription;
            }
            else
            {
                subscription = new InstrumentSubscription(instrument);

                _instrumentSubscriptionsByInstrument[instrument.InstrumentID] = subscription;
                // Subscribed once, at creation, so every token the subscription raises lands in
                // _instrumentSubscriptionsByToken.
                subscription.RequestSent += this.processSubscriptionRequestSent;

                return subscription;
            }
        }

        public void Clear()
        {
            // Handlers are detached first, so objects still held elsewhere no longer register
            // tokens with this collection.
            foreach (InstrumentSubscription instrumentSubscription in _instrumentSubscriptionsByInstrument.Values)
            {
                instrumentSubscription.RequestSent -= this.processSubscriptionRequestSent;
            }

            _instrumentSubscriptionsByInstrument.Clear();
            _instrumentSubscriptionsByToken.Clear();
            _contractStatuses.Clear();
        }

        /// <summary>
        /// The master-table completion ends that request, so its token is removed before the
        /// subscription moves on.
        /// </summary>
        public void CompleteMasterTable(uint responseToken)
        {
            InstrumentSubscription instrumentSubscription = Remove(responseToken);
            if (instrumentSubscription != null)
            {
                instrumentSubscription.ProcessMasterTableCompleteResponse();
            }
        }

        /// <summary>
        /// Gathers every token whose deadline has passed, then removes them in a second loop,
        /// because a Dictionary cannot be changed while it is enumerated. Comparing the difference
        /// with zero, rather than the two values, gives the right answer across a wrap of
        /// Environment.TickCount in unchecked arithmetic.
        /// </summary>
        public Dictionary<uint, InstrumentSubscription> ExtractExpiredSubscription()
        {
            Dictionary<uint, InstrumentSubscription> expiredSubscriptions = new Dictionary<uint, InstrumentSubscription>();

            int ticks = Environment.TickCount;
            foreach (KeyValuePair<uint, SubscriptionInfo> subscriptionByToken in _instrumentSubscriptionsByToken)
            {
                if ((subscriptionByToken.Value.ExpirationTime - ticks) <= 0)
                {
                    expiredSubscriptions.Add(subscriptionByToken.Key, subscriptionByToken.Value.Subscription);
                }
            }

            foreach (uint expiredSubscriptionToken in expiredSubscriptions.Keys)
            {
                _instrumentSubscriptionsByToken.Remove(expiredSubscriptionToken);
            }
            return expiredSubscriptions;
        }

        /// <summary>
        /// Linear scan that removes only the first token whose subscription has this contract
        /// number. Dictionary order is not defined, so with several matches the one removed is not
        /// fixed. The removal happens after the loop, outside the enumeration.
        /// </summary>
        public InstrumentSubscription RemoveSubscription(uint contractNumber)
        {
            KeyValuePair<uint, SubscriptionInfo>? containedSubscription = null;
            foreach (KeyValuePair<uint, SubscriptionInfo> instrumentSubscriptionByToken in _instrumentSubscriptionsByToken)
            {
                if (instrumentSubscriptionByToken.Value.Subscription.ContractNumber == contractNumber)
                {
                    containedSubscription = instrumentSubscriptionByToken;
                    break;
                }
            }

            if (containedSubscription.HasValue)
            {
                _instrumentSubscriptionsByToken.Remove(containedSubscription.Value.Key);
                return containedSubscription.Value.Value.Subscription;
            }
            return null;
        }

        /// <summary>
        /// The lookup runs first, so Add never meets a duplicate key.
        /// </summary>
        public ContractStatus GetOrCreateContractStatus(uint contractNumber)
        {
            ContractStatus result = this.GetContractStatus(contractNumber);
            if (result == null)
            {
                result = new ContractStatus(contractNumber);
                _contractStatuses.Add(contractNumber, result);
            }
            return result;
        }

        /// <summary>
        /// Second stage of a deferred unsubscribe: every subscription marked pending now queues its
        /// real Unsubscribe.
        /// </summary>
        public void ProcessGroupDelayedUnsubscription()
        {
            foreach (InstrumentSubscription instrumentSubscription in _instrumentSubscriptionsByInstrument.Values)
            {
                if (instrumentSubscription.PendingForUnsubscription)
                {
                    instrumentSubscription.CompletePendingUnsubscribeOperation();
                }
            }
        }

        public ContractStatus GetContractStatus(uint contractNumber)
        {
            ContractStatus result;
            _contractStatuses.TryGetValue(contractNumber, out result);
            return result;
        }

        /// <summary>
        /// Re-keys a status under its new number and updates the number it holds. An existing entry
        /// under newContractNumber is overwritten, and a missing old number does nothing.
        /// </summary>
        public void UpdateContractNumber(uint oldContractNumber, uint newContractNumber)
        {
            ContractStatus contractStatus;
            if (_contractStatuses.TryGetValue(oldContractNumber, out contractStatus))
            {
                contractStatus.ContractNumber = newContractNumber;
                _contractStatuses.Remove(oldContractNumber);
                _contractStatuses[newContractNumber] = contractStatus;
            }
        }

        public void RemoveContractStatus(uint contractNumber)
        {
            _contractStatuses.Remove(contractNumber);
        }

        /// <summary>
        /// Collects numbers of statuses flagged NeedToForceUnsubscribe; the HashSet drops repeats.
        /// The array order is not defined, and with no matches an empty array is returned.
        /// </summary>
        public uint[] GetContractNumbersForUnsubscribe()
        {
            HashSet<uint> result = new HashSet<uint>();
            foreach (ContractStatus contractStatusInfo in _contractStatuses.Values)
            {
                if (contractStatusInfo.NeedToForceUnsubscribe)
                {
                    result.Add(contractStatusInfo.ContractNumber);
                }
            }

            if (result.Count == 0)
            {
                return new uint[0];
            }

            uint[] resultArray = new uint[result.Count];
            result.CopyTo(resultArray);
            return resultArray;
        }


        /// <summary>
        /// Overwrites any entry with the same token and restarts its expiration clock.
        /// </summary>
        private void processSubscriptionRequestSent(uint token, InstrumentSubscription instrumentSubscription)
        {
            _instrumentSubscriptionsByToken[token] = new SubscriptionInfo(instrumentSubscription);
        }

        private sealed class SubscriptionInfo
        {
            public readonly InstrumentSubscription Subscription;
            public readonly int ExpirationTime;

            public SubscriptionInfo(InstrumentSubscription subscription)
            {
                Subscription = subscription;
                ExpirationTime = Environment.TickCount + SUBSCRIPTION_EXPIRATION_TIMEOUT;
            }

            /// <summary>
            /// The expiration window is twice the configured request timeout, in milliseconds. For
            /// example, a 30-second timeout gives 60000 ms after the request is sent.
            /// </summary>
            private static readonly int SUBSCRIPTION_EXPIRATION_TIMEOUT = (int)Configuration.DataServerRequestsTimeout.TotalMilliseconds * 2;
        }
    }
}
