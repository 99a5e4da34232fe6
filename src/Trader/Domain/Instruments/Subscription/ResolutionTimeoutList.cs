using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	internal sealed class ResolutionTimeoutList {
		private const int MIN_RERESOLVING_TIMEOUT = 10 * 60;		// re-resolving will be executed after this time
		private const int MAX_RERESOLVING_TIMEOUT = 30 * 60;		// re-resolving will be executed after this time + random
		private readonly IList< uint > _storage = new List< uint >();
		private static readonly Random _random = new Random();
		
		// we need to randomize time between resolution requests, to not send them forth and back too often
		public static TimeSpan GetTimeout(){
			// Until symbol enablement data is complete, retry after one minute; afterwards
			// Next(600, 1800) yields 600–1799 seconds, 10 to just under 30 minutes.
			return ComponentHome< ISymbolEnablementProvider >.GetComponent().DataComplete == false 
				? TimeSpan.FromMinutes(1) 
				: TimeSpan.FromSeconds(_random.Next( MIN_RERESOLVING_TIMEOUT, MAX_RERESOLVING_TIMEOUT));
		}

		public bool TryInsert(uint messageId) {
			// _random is static, so this lock is shared by every instance.
			lock(_random) {
				if(_storage.Contains(messageId) == false) {
					_storage.Add(messageId);
					return true;
				}
				return false;
			}
		}

		public bool TryRemove(uint messageId) {
			lock(_random) {
				if(false != _storage.Contains(messageId)) {
					_storage.Remove(messageId);
					return true;
				}
				return false;
			}
		}

		public void Clear() {
			lock(_random) {
				_storage.Clear();
			}
		}
	}
}
