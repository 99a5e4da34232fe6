/*
 * Caches the algorithm identifier that the gateway assigns to each algorithm description.
 * GetAlgorithmId answers from the cache, or returns null and marks the description as pending.
 * UpdateMap later scans gateway order statuses and fills in only pending descriptions, using
 * transactions that carry both a description and an identifier. The whole cache is cleared about
 * once a week, checked on each lookup, so callers must accept null and ask again after the next
 * status update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket
{
    internal sealed class AlgorithmIdEngine
    {
        private readonly long _oneWeek = TimeSpan.FromDays(7).Ticks;
        /// <summary>
        /// Starts at zero, so the first lookup always runs the expiry step and sets the first real
        /// deadline.
        /// </summary>
        private long _expirationTickCount;
        private readonly Dictionary<string, string> _algorithmDescriptionToIdMap = new Dictionary<string, string>();
        private readonly HashSet<string> _waitingForMapping = new HashSet<string>();

        public string GetAlgorithmId(string algorithmDescription) 
        {
            expireMapIfRequired();
            string algorithmId;
            if (_algorithmDescriptionToIdMap.TryGetValue(algorithmDescription, out algorithmId))
            {
                return algorithmId;
            }
            // Marking the description pending is what lets UpdateMap record it; a description that
            // is never looked up is never cached.
            _waitingForMapping.Add(algorithmDescription);
            return null;
        }

        public static string BracketDefaultAlgorithmDescription { get { return "CQGT Bracket v1"; } }

        public void UpdateMap(IEnumerable<GatewayOrderStatus> gatewayOrderStatuses)
        {
            // With nothing pending, no transaction could add a mapping, so the status scan is
            // skipped.
            if (_waitingForMapping.Count == 0)
            {
                return;
            }
            foreach(GatewayOrderStatus gatewayOrderStatus in gatewayOrderStatuses)
            {
                foreach (GatewayTransaction transaction in gatewayOrderStatus.Transactions)
                {
                    if (
                        !string.IsNullOrEmpty(transaction.AlgorithmDescription) &&
                        !string.IsNullOrEmpty(transaction.AlgorithmId) &&
                        _waitingForMapping.Contains(transaction.AlgorithmDescription)
                        )
                    {
                        // Removing it from pending means only the first matching transaction is
                        // used; later ones with another identifier are ignored until the map
                        // expires and the description is looked up again.
                        _waitingForMapping.Remove(transaction.AlgorithmDescription);
                        _algorithmDescriptionToIdMap[transaction.AlgorithmDescription] = transaction.AlgorithmId;
                        ComponentHome<ILogger>.GetComponent().Info(string.Format("AlgorithmIdEngine: new mapping added \"{0}\":{1}", transaction.AlgorithmDescription, transaction.AlgorithmId));
                    }
                }
            }
        }
        
        private void expireMapIfRequired()
        {
            var nowUtc = DateTime.UtcNow;
            var nowTicks = nowUtc.Ticks;
            if (nowTicks > _expirationTickCount)
            {
                expireAllMappings(nowTicks);
            }
        }

        internal void expireAllMappings(long currentTicks)
        {
            if (_algorithmDescriptionToIdMap.Count > 0)
            {
                ComponentHome<ILogger>.GetComponent().Info(string.Format("AlgorithmIdEngine: {0} mapping(s) expired.", _algorithmDescriptionToIdMap.Count));                
            }
            // Only the map is cleared; pending descriptions stay, so they can still be filled
            // after an expiry.
            _algorithmDescriptionToIdMap.Clear();
            // Example: expiring at tick count T sets the next deadline to T plus seven days of
            // ticks.
            _expirationTickCount = currentTicks + _oneWeek;
        }
    }
}
