using System;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

namespace DraraNor {
	//T is a stun message
	public class Transaction<T> : IDisposable where T : IMessage {
		/// <summary>
		/// AutoReset is false, so each timer start gives at most one ResendTimeout call; the
		/// onTimeout handler is expected to resend and restart it.
		/// </summary>
		readonly System.Timers.Timer resendTimer;
		public readonly Action<Transaction<T>> onComplete;
		public readonly Action<Transaction<T>> onFail;
		public readonly Action<Transaction<T>> onTimeout;

		RoundTripTimeout timeoutHandler;

		Object responseLock = new Object();
		public readonly T request;
		readonly IPEndPoint _requestSource;
		readonly IPEndPoint _requestDestination;
		IPEndPoint _responseSource;
		IPEndPoint _responseDestination;
		T _response;

		bool _isComplete;

		public IPEndPoint RequestSource {
			get {
				return _requestSource;
			}
		}
		public IPEndPoint RequestDestination {
			get {
				return _requestDestination;
			}
		}
		public IPEndPoint ResponseSource {
			get {
				return _responseSource; 
			}
		}
		public IPEndPoint ResponseDestination {
			get {
				return _responseDestination;
			}
		}
		public T Response {
			get {
				return _response;
			}
		}
		public bool IsComplete {
			get {
				return _isComplete;
			}
		}
		/// <summary>
		/// Reads the stopwatch, so it is the elapsed time at Complete only after the stopwatch has
		/// stopped; it throws until a response is set.
		/// </summary>
		public int RoundTripTime {
			get {
				if (_response == null)
					throw new Exception("Attempting to access the round trip time of an imcomplete transaction");
				return (int)stopWatch.ElapsedMilliseconds;
			}
		}

		public readonly int maxRetransmissions = 2;
		int retransmissionCount = 0;

		Stopwatch stopWatch = new Stopwatch();

		/// <summary>
		/// With the default -1 there is no timeout handler, so the timer never starts here;
		/// StartTimeout would then throw on the null handler.
		/// </summary>
		public Transaction(IPEndPoint source,  IPEndPoint destination, T request, Action<Transaction<T>> onSuccess = null, Action<Transaction<T>> onTimeout = null, Action<Transaction<T>> onFail = null, int retransmissionTimeout = -1, int maxRetransmissions = 3) {
			if (retransmissionTimeout != -1) {
				timeoutHandler = new RoundTripTimeout(retransmissionTimeout);
			}

			_requestSource = source;
			_requestDestination = destination;
			this.request = request;
			this.onComplete = onSuccess;
			this.onFail = onFail;
			this.onTimeout = onTimeout;
			this.maxRetransmissions = maxRetransmissions;

			resendTimer = new System.Timers.Timer();
			resendTimer.AutoReset = false;
			resendTimer.Elapsed += new System.Timers.ElapsedEventHandler(ResendTimeout);
			if (timeoutHandler != null && onTimeout != null) {
				StartTimeout();
			}
		}

		public void StartTimeout() {
			stopWatch.Start();
			resendTimer.Stop();
			// The AutoReset true-then-false toggle leaves it false, so only one Elapsed event
			// fires per start.
			resendTimer.AutoReset = true;
			resendTimer.Interval = timeoutHandler.Timeout;
			resendTimer.AutoReset = false;
			resendTimer.Start();
		}

		void ResendTimeout(object sender, EventArgs args) {
			if (_isComplete)
				return;
			try {
				resendTimer.Stop();
				// After maxRetransmissions resends, the next timeout completes the transaction as
				// failed with no response.
				if (retransmissionCount < maxRetransmissions) {
					timeoutHandler.ResendingFailedRequest();
					retransmissionCount += 1;
					onTimeout(this);
				} else {
					Complete(default(T), null, null, false);
				}

			} catch (ObjectDisposedException) {
				//timeout occurred after transaction completed so ignore
			} catch (System.Exception e) {
				Logger.Log(e.Message, Logger.Level.Fatal);
				// The resend failed, so no timer runs for it: the transaction fails.
				Complete(default(T), null, null, false);
			}
		}
		public void Cancel() {
			stopWatch.Stop();
			resendTimer.Elapsed -= ResendTimeout;
			resendTimer.Stop();
			
			_isComplete = true;
			resendTimer.Dispose();
		}
		public void Complete(T response, IPEndPoint source, IPEndPoint destination, bool success = true) {
			try {
				// Guards against completing twice, for example when a response and the final
				// timeout race: the check and the mark are one step under the lock.
				lock (responseLock) {
					if (IsComplete)
						return;
					_isComplete = true;
				}
				
				stopWatch.Stop();
				resendTimer.Elapsed -= ResendTimeout;
				resendTimer.Stop();
				
				// Disposing the timer makes a later restart throw ObjectDisposedException, which
				// ResendTimeout catches.
				resendTimer.Dispose();

				lock (responseLock) {
					_response = response;
					_responseDestination = destination;
					_responseSource = source;
				}
				
				//update the timeout with the response's round trip time. only calculate the round trip time for responses that come from the first request. subsequent request will have different round trip time values depending on which transaction they actually reply to
				if (timeoutHandler != null && retransmissionCount == 0) {
					if (_response != null) {
						//set the new timeout value down or up depending on the current network
						timeoutHandler.ReceivedResponse(RoundTripTime);
					}
				}
			} catch(Exception e){
				Logger.Log(e.Message, Logger.Level.Error);
			}

			// Callbacks run outside the try, so exceptions from them reach the caller.
			if (success) {
				if (onComplete != null) {
					onComplete(this);
				}
			} else {
				if (onFail != null) {
					onFail(this);
				}
			}
		}

		public void Dispose() {
			Cancel();
		}
	}




	public class TransactionList<T> : IDisposable where T : IMessage {
		readonly Dictionary<ReadOnlyByteArray, Transaction<T>> transactions = new Dictionary<ReadOnlyByteArray, Transaction<T>>();
		readonly object transactionLock = new object();

		//only returns true when the request was sent. does not return true if the transaction completed on its own.
		public bool CancelTransaction(T request, bool shouldComplete = true) {
			ReadOnlyByteArray transactionID = request.TransactionID;
			Transaction<T> transaction;
			//only remove this transaction
			bool exists;
			lock (transactionLock) {
				exists = transactions.TryGetValue(transactionID, out transaction);
				if (exists)
					transactions.Remove(transactionID);
			}

			if (exists && transaction != null) {
				if (shouldComplete) {
					transaction.Complete(default(T), null, transaction.RequestSource, false);
				} else {
					transaction.Cancel();
				}
			}

			return exists && transaction != null;
		}

		public Transaction<T> GetTransaction(T message) {
			Transaction<T> transaction = null;
			lock (transactionLock) {
				transactions.TryGetValue(message.TransactionID, out transaction);
			}
			return transaction;
		}

		//finds the stored transaction by id and invokes the transactions complete method
		public Transaction<T> CompleteTransaction(T response, IPEndPoint source, IPEndPoint receivedAt, bool success = true) {
			Transaction<T> transaction = GetTransaction(response);
			if (transaction == null)
				return null;
			transaction.Complete(response, source, receivedAt, success);

			lock (transactionLock) {
				// Complete runs before removal, so a second matching response can find the
				// transaction, but Complete ignores it.
				transactions.Remove(response.TransactionID);
			}
		
			return transaction;
		}

		//adds a transaction to be completed later
		public void AddTransaction(Transaction<T> transaction) {
			lock (transactionLock) {
				// Dictionary.Add throws ArgumentException if a transaction with the same ID is
				// already pending.
				transactions.Add(transaction.request.TransactionID, transaction);
			}
		}

		public void Dispose() {
			lock (transactionLock) {	
				foreach (KeyValuePair<ReadOnlyByteArray, Transaction<T>> pair in transactions) {
					pair.Value.Dispose();
				}
				transactions.Clear();
			}
		}

		public void CancelAllTransactions() {
			lock (transactionLock) {
				foreach (KeyValuePair<ReadOnlyByteArray, Transaction<T>> pair in transactions) {
					pair.Value.Cancel();
				}
				transactions.Clear();
			}
		}
	}
}
