/*
 * Tracks one contract's subscription state and counts quotes that arrive unexpectedly for it.
 * NeedToForceUnsubscribe compares that count with a limit that depends on whether master-table
 * data has arrived: more than 10 without it, more than 50 with it. While a subscription is in
 * progress or active, going over the limit only logs a warning and resets the counter. The counter
 * also resets when a subscribed level is set, after an exception, and after a forced unsubscribe.
 */
using System.Diagnostics;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	public sealed class ContractStatus {
		// some statistical tests on 2007-06
		// shown that if we subscribe on unreferenced symbol,
		// then average count of response quotes ~3-4, but max ~5
		// - so 10 is very big number, but safe, quotes processing is very quick too.
		private const int NUMBER_OF_QUOTES_FOR_NOT_REFERENCED = 10;

		// whereas if we subscribe on referenced symbol,
		// then average is ~50, max ~120, so 50 is small number for such cases.
		private const int NUMBER_OF_QUOTES_FOR_REFERENCED = 50;

		private int _unexpectedQuote;
		private InstrumentSubscriptionLevel _currentSubscriptionLevel;
		private bool _isMasterTableReceived;

		internal ContractStatus(uint contractNumber) {
			ContractNumber = contractNumber;
		}

		internal uint ContractNumber { get; set; }
		internal bool IsSubscriptionInProgress { get; set; }
		internal bool IsExpired { get; private set; }

		public InstrumentSubscriptionLevel CurrentSubscriptionLevel {
			[DebuggerStepThrough]
			get { return _currentSubscriptionLevel; } internal set { _currentSubscriptionLevel = value;
				// Any level other than None or Unsubscribe clears the count, so quotes counted
				// before the subscription cannot force an unsubscribe afterwards.
				if (IsSubscribed) { _unexpectedQuote = 0; }
			}
		}

		internal bool IsSubscribed {
			get { return (_currentSubscriptionLevel != InstrumentSubscriptionLevel.None && _currentSubscriptionLevel != InstrumentSubscriptionLevel.Unsubscribe); }
		}

		internal void OnMasterTableDataReceived() {
			_isMasterTableReceived = true;
		}

		internal bool NeedToForceUnsubscribe {
			get {
				// With no master table, the 11th unexpected quote makes this true and the 10th
				// does not. With a master table, the 51st quote is the first to count.
				bool unreferencedTrashDetected = !_isMasterTableReceived
					&& (_unexpectedQuote > NUMBER_OF_QUOTES_FOR_NOT_REFERENCED);
				bool referencedTrashDetected = _isMasterTableReceived
					&& (_unexpectedQuote > NUMBER_OF_QUOTES_FOR_REFERENCED);

				// This getter has a side effect. Reading it while subscribed or subscribing can
				// zero the counter and return false.
				if ((referencedTrashDetected || unreferencedTrashDetected)
					&& (IsSubscriptionInProgress || IsSubscribed)) {
					ComponentHome< ILogger >.GetComponent().Warn(string.Format("ST: Contract [{0}] received many unexpected quotes, but doesn't require unsubscription now.", ContractNumber));
					_unexpectedQuote = 0;
					return false;
				}

				if (unreferencedTrashDetected) {
					ILogger logger = ComponentHome< ILogger >.GetComponent();
					if (logger.IsWarnEnabled) {
						logger.Warn(string.Format("ST: We unsubscribe from contract [{0}] but we didn't receive master table for it.", ContractNumber));
					}
					return true;
				}

				return referencedTrashDetected;
			}
		}

		internal void Expire() {
			// Only Expire sets IsExpired, and the contract number is cleared to 0 at the same
			// time.
			ContractNumber = 0;
			IsExpired = true;
		}

		internal void OnExceptionOccurred() {
			// Clearing the flag brings back the lower limit of 10 until master-table data arrives
			// again.
			_isMasterTableReceived = false;
			_unexpectedQuote = 0;
		}

		internal void OnUnexpectedQuote() {
			++_unexpectedQuote;
		}

		internal void OnForceUnsubscribe() {
			_unexpectedQuote = 0;
		}
	}
}
