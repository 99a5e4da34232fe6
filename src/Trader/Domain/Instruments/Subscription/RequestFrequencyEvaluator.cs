using System;
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription {
	/// <summary>
	/// The class calculate particular situation when some of resolution requests is very "expensive".
	/// "Expensive" mean a lag between sending request and receiving the response.
	///
	/// Under normal operation all requests are processed very fast (87,5% within 100 milliseconds,
	/// and 99,9% within 3 seconds on their own).
	/// But sometime something happens wrong with gateway and some operations are really slowdown
	/// (for example, gateway is starting or symbol is resolved by getting information from web,
	/// for example, O.*/NIN2NP or sturgeon AM/124/242)
	/// 
	/// The class store time of the request sending, as well as time of the response received.
	/// It allows to determine requests might be processed a long time. In this particular case
	/// outbound request sending throughput should be increased (from overall 100 - 500 ms)
	/// in order not to overload the gateway with request queue - it would be useless, and wasting
	/// the resource (both our client and the gate).
	///
	/// During working period Throttling Interval should be slowdowned (increased) again.
	/// It's also important ot respond as soon as (really) possible, because of our goal is trading.
	/// 
	/// </summary>
	internal sealed class RequestFrequencyEvaluator {

		// The minimum processing time of request by gateway
		private const int RESOLUTION_REQUEST_PROCESSING_TIME_DEFAULT = 100;
		
		// the maximum time of server request processing
		private const int RESOLUTION_REQUEST_PROCESSING_TIME_MAX = 3000;

		private const int OUTBOUND_RESOLUTION_REQUEST_THROTTLING_INTERVAL_MIN = 100;		// the lower limit of outbound requests frequency, that could be acceptable.
		private const int OUTBOUND_RESOLUTION_REQUEST_THROTTLING_INTERVAL_MAX = 500;		// the upper limit of outbound requests frequency, that could be acceptable.

		/// <summary>
		/// Message id to send time in UTC. An entry leaves on its answer or on ClearRequestList; a
		/// repeated id overwrites the time.
		/// </summary>
		private readonly SortedDictionary< uint, DateTime > _pendingRequestDateTimeList = new SortedDictionary< uint, DateTime >();
		/// <summary>
		/// The answer whose request was sent last. An older request answered later does not replace
		/// it.
		/// </summary>
		private RequestTimePair _lastProcessedRequestTime;

		public void ProcessResponseMessage(uint messageId) {
			DateTime responseDateTime = DateTime.UtcNow;
			lock(_pendingRequestDateTimeList) {
				DateTime requestDateTime;
				// Ids not recorded, for example after ClearRequestList, are ignored.
				if(_pendingRequestDateTimeList.TryGetValue(messageId, out requestDateTime)) {
					_pendingRequestDateTimeList.Remove(messageId);
					if((null == _lastProcessedRequestTime) || (requestDateTime > _lastProcessedRequestTime.RequestDateTime)) {
						_lastProcessedRequestTime = new RequestTimePair {
							RequestDateTime = requestDateTime,
							ResponseDateTime = responseDateTime
						};
					}
				}
			}
		}

		public void ProcessRequestMessage(uint messageId) {
			DateTime requestDateTime = DateTime.UtcNow;
			lock(_pendingRequestDateTimeList) {
				_pendingRequestDateTimeList[messageId] = requestDateTime;
			}
		}

		/// <summary>
		/// Returns a delay in milliseconds, 100 to 500. Only answers and pending requests younger
		/// than 3000 ms count. The chosen lag minus 100 is clamped. With a request pending for 450
		/// ms and sent after the last answer: 450 - 100 = 350. For 2000 ms: 1900, giving 500. With
		/// no data: 100 - 100 = 0, giving 100.
		/// </summary>
		public int GetDelayToNextRequest() {
			DateTime now = DateTime.UtcNow;
			double delayToNextRequest = RESOLUTION_REQUEST_PROCESSING_TIME_DEFAULT;
			RequestTimePair lastReceivedResponse = null;
			DateTime? expectedOldestResponseTime = null;
			TimeSpan? expectedOldestResponseTimePeriod = null;
			lock(_pendingRequestDateTimeList) {
				if(null != _lastProcessedRequestTime) {
					// let's record least response time, not so often received
					// The GetDelayToNextRequest calling only in the case if any resolution request is pending
					// so we might try to take actual response lag
					// the response must be recent to be taken into account
					if((now - _lastProcessedRequestTime.ResponseDateTime).TotalMilliseconds < RESOLUTION_REQUEST_PROCESSING_TIME_MAX) {
						lastReceivedResponse = _lastProcessedRequestTime;
					}
				}
				// find out the oldest received response on other hands
				foreach(DateTime responseDateTimePending in _pendingRequestDateTimeList.Values) {
					// Entries come in message id order, and the first one younger than 3000 ms is
					// taken. That is the oldest one only if ids grow with send time.
					TimeSpan pendingRequestOldestWaitingTime = now - responseDateTimePending;
					if(pendingRequestOldestWaitingTime.TotalMilliseconds < RESOLUTION_REQUEST_PROCESSING_TIME_MAX) {
						expectedOldestResponseTime = responseDateTimePending;
						expectedOldestResponseTimePeriod = pendingRequestOldestWaitingTime;
						break;
					}
				}
			}
			if((null != expectedOldestResponseTime) && (null != lastReceivedResponse)) {
				// A pending request sent after the last answer gives its waiting time; otherwise
				// the last answer's lag is used.
				delayToNextRequest = expectedOldestResponseTime > lastReceivedResponse.ResponseDateTime
					? expectedOldestResponseTimePeriod.Value.TotalMilliseconds
					: lastReceivedResponse.ProcessingTime.TotalMilliseconds;
			} else if(null != expectedOldestResponseTime) {
				delayToNextRequest = expectedOldestResponseTimePeriod.Value.TotalMilliseconds;
			} else if(null != lastReceivedResponse) {
				delayToNextRequest = lastReceivedResponse.ProcessingTime.TotalMilliseconds;
			}
			
			// The cast truncates the fraction.
			return Math.Min(Math.Max((int)delayToNextRequest - RESOLUTION_REQUEST_PROCESSING_TIME_DEFAULT,
				OUTBOUND_RESOLUTION_REQUEST_THROTTLING_INTERVAL_MIN), OUTBOUND_RESOLUTION_REQUEST_THROTTLING_INTERVAL_MAX);
		}

		public void ClearRequestList() {
			lock(_pendingRequestDateTimeList) {
				_pendingRequestDateTimeList.Clear();
			}
		}

		private sealed class RequestTimePair {

			public DateTime RequestDateTime { get; set; }

			public DateTime ResponseDateTime { get; set; }

			// Response processing time in gate
			public TimeSpan ProcessingTime { get { return ResponseDateTime - RequestDateTime; } }
		}
	}
}
