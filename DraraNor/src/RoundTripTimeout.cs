using System;

/**
 * Calculate the round trip time (RTT) between the client and the other party. This timeout is used for identifying successful and unsuccessful requests.
 *
 */
namespace DraraNor {
	/// <summary>
	/// Adaptive retransmission timeout in milliseconds, in the style of TCP's RTO: smoothed RTT
	/// plus four times the RTT variation, floored by the clock granularity and capped at
	/// MAX_TIMEOUT.
	/// </summary>
	public class RoundTripTimeout {
		const ushort K = 4;
		/// <summary>
		/// 1000/64 = 15.625 ms, the smallest variation term ever added to the smoothed RTT.
		/// </summary>
		const float CLOCK_GRANULARITY = 1000.0f/64f;
		const float ALPHA = 0.125f;
		const float BETA = 0.25f;
		//from the rfc3489bis timeout calcuation has a max value only the rfc doesn't specify a value.
		const int MAX_TIMEOUT = 60000;

		const int NUM_TIMEOUTS_BEFORE_RECALCULATING = 4;



		int _timeout;
		public int Timeout {
			get {
				return _timeout;
			}
		}

		float smoothedRTT;
		float rttVariation;
		bool resetVariationAndSmoothedRTT = true;
		int consecutiveFailedRequestCount;

		public RoundTripTimeout(int initialTimeout = 500) {
			_timeout = initialTimeout;
		}
		//called when the controller receives a response from a request initiated to the corresponding ip address
		public void ReceivedResponse(int roundTripTime) {
			if (resetVariationAndSmoothedRTT) {
				resetVariationAndSmoothedRTT = false;
				//set initial rttVariation and smoothedRTT
				smoothedRTT = roundTripTime;
				// Integer division, so a first sample of 101 ms gives a variation of 50, not 50.5.
				// Example: 100 ms gives smoothed 100, variation 50, timeout 100 + max(15.625, 200)
				// = 300.
				rttVariation = roundTripTime / 2;
			} else {
				// Variation must be updated before smoothedRTT, because it measures the new sample
				// against the previous smoothed value.
				rttVariation = (1 - BETA) * rttVariation + BETA * Math.Abs(smoothedRTT - roundTripTime);
				smoothedRTT = (1 - ALPHA) * smoothedRTT + ALPHA * roundTripTime;
			}

			//per the rfc when the timeout calculates to below 1 second round it to 1 second. this is becuase applications that use the regular backoff (500, 1000, 2000, 4000, 8000) will work, although inefficiently. if the first timeout is 624 then the backoff will not work.
			//let the application determine the lower limit
			_timeout = (int)(smoothedRTT + Math.Max(CLOCK_GRANULARITY, K * rttVariation));
			_timeout = Math.Min(_timeout, MAX_TIMEOUT);

			consecutiveFailedRequestCount = 0;
		}

		//called each time a request has been resent because there was no response back. so we double the timeout.
		public void ResendingFailedRequest() {
			// Doubling can only reach MAX_TIMEOUT: 500 becomes 1000, then 2000, and 40000 becomes
			// 60000, not 80000.
			_timeout *= 2;
			_timeout = Math.Min(_timeout, MAX_TIMEOUT);

			consecutiveFailedRequestCount++;
			//if this ip fails to give us a response four times in a row don't use the rtt to calculate a new timeout but use an increasingly larger timeout. this timeout can be easily calculated but should backoff over time.

			if (consecutiveFailedRequestCount == NUM_TIMEOUTS_BEFORE_RECALCULATING) {
				resetVariationAndSmoothedRTT = true;
			}
		}
	}
}
