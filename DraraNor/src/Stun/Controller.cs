/*
 * Runs one UDP socket as a STUN endpoint. It sends requests as retransmitted transactions, answers
 * Binding requests, keeps NAT bindings alive with timed indications, and hands every received
 * datagram to its extensions. Parsing, sending and the handling of responses, requests and
 * indications all go through the ExtensionList, where the built-in StunExtension is added first.
 * Datagrams that no extension claims go to config.multiplexedDataHandler as a Data attribute.
 * Credentials produce the HMAC-SHA1 MESSAGE-INTEGRITY: remote ones are chosen by target end point,
 * and local ones are used to validate incoming requests. Error responses can redirect later
 * traffic to an alternate server or resend a request with a fresh realm and nonce.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using DraraNor;
using DraraNor.Turn;

// see: https://tools.ietf.org/html/rfc5389

namespace DraraNor.Stun {
  /// <summary>
  /// Settings read by one Controller. stunServerEndPoint is the target of every send that has no
  /// override, and HandleErrorAlternateServer replaces it. When username and password are both
  /// non-empty, the Controller constructor turns them into long-term credentials for that end
  /// point.
  /// </summary>
  public class ControllerConfig {
    public IPEndPoint stunServerEndPoint;

    public string username;
    public string password;
    public string origin;

    /// <summary>
    /// Receives datagrams that no extension handled. The Controller wraps them without copying, so
    /// the data points into its receive buffer only for the length of the call.
    /// </summary>
    public Controller.DataHandler multiplexedDataHandler;

    /// <summary>
    /// Times are in milliseconds, as QueueRebind combines them with BINDING_EXPIRATION_TIME. With
    /// the defaults of 200 and 16, the final timeout is 3200 ms. maxRetransmissionCount goes to
    /// each Transaction unless AddTransaction is given an override.
    /// </summary>
    public int defaultRetransmissionTimeout;
    public int maxRetransmissionCount;
    public float finalRetransmissionTimeoutMultiplier;

    public ControllerConfig(IPEndPoint stunServerAddress, string username = "", string password = "") {
      this.stunServerEndPoint = stunServerAddress;
      this.username = username;
      this.password = password;

      this.multiplexedDataHandler = null;

      maxRetransmissionCount = 6;
      finalRetransmissionTimeoutMultiplier = 16;
      defaultRetransmissionTimeout = 200;
    }

  }

  /// <summary>
  /// Base for credentials that sign and check STUN messages. ValidateMessage checks the credential
  /// attributes first and only then the integrity over the raw bytes, so a message with the wrong
  /// credentials never reaches the HMAC.
  /// </summary>
  public abstract class Credentials {
    public AttributeString username;

    public abstract void CalculateHashKey();
    public abstract bool ValidateMessageCredentials(Message m);

    public abstract bool ValidateMessageIntegrity(Message m, byte[] rawBytes);

    /// <summary>
    /// HMAC key that a subclass fills in CalculateHashKey. ComputeHash uses it as it stands, so it
    /// must be recomputed whenever realm or nonce change, as HandleErrorUnauthorizedRequest does.
    /// </summary>
    protected byte[] hashKey;

    public abstract bool IsValid();

    public virtual bool ValidateMessage(Message m, byte[] rawBytes) {
      if (!ValidateMessageCredentials(m))
        return false;

      return ValidateMessageIntegrity(m, rawBytes);
    }

    /// <summary>
    /// Empty here; subclasses append their own credential attributes before the integrity is
    /// computed.
    /// </summary>
    public virtual void AddCredentialsToAttributes(List<Attribute> attributes) {

    }

    // This is called right before the message is about to be serialized and sent over the wire.
    public virtual AttributeRaw GenerateMessageIntegrityAttribute(MessageHeader header, List<Attribute> attributes) {
      // Add message credentials (username, realm, nonce)
      AddCredentialsToAttributes(attributes);

      // remove message integrity attribute if present if it exists
      attributes.RemoveAll(x => x.attributeType == AttributeType.MessageIntegrity);

      // Compute the total length from the attributes so far plus the 24
      // that we are about to add in this attribute.
      ushort totalLength = Message.CalculateValueLength(attributes);
      // 24 is the 4-byte attribute header plus the 20-byte HMAC-SHA1 value. The length field must
      // already count MESSAGE-INTEGRITY when the hash is taken, even though that attribute is not
      // serialized yet. Example: 36 bytes of attributes give a length of 60.
      totalLength += 24 /* size of attribute MESSAGE-INTEGRITY */;

      // The original spec says:
      // Compute the HMAC [RFC2104] of the resulting message, as described
      // in Section 15.4.  For long-term credentials, the key is 16 bytes:
      // 
      //  key = MD5(username ":" realm ":" SASLprep(password))
      // 
      // Write the serialized data including the message integrity attribute
      // with the message length set to totalLength
      BufferView bytesSoFar = new BufferView();
      // The hash covers exactly these bytes under the forced length. For that length to match on
      // the wire, nothing may follow the returned attribute.
      Message.Serialize(bytesSoFar, header, attributes, totalLength);

      byte[] messageIntegrity = ComputeHash(bytesSoFar);

      return new AttributeRaw(AttributeType.MessageIntegrity, messageIntegrity);
    }

    /// <summary>
    /// Copies the view into one array so the byte[] overload can hash it from offset 0.
    /// </summary>
    public byte[] ComputeHash(BufferView bytesSoFar) {
      byte[] data = new byte[bytesSoFar.Length];
      bytesSoFar.CopyToArray(data, 0, -1);
      return ComputeHash(data);
    }

    public byte[] ComputeHash(byte[] messageBytes, int offset = 0, int length = -1) {
      // A length of -1 is replaced by the whole array's length. Each call builds a new HMACSHA1
      // keyed with hashKey.
      if (length == -1)
        length = messageBytes.Length;

      HMACSHA1 hmacsha1 = new HMACSHA1(hashKey);
      return hmacsha1.ComputeHash(messageBytes, offset, length);
    }

  }

  public class Controller : IDisposable {

    /// <summary>
    /// In milliseconds; QueueRebind sends refresh indications shortly before this lifetime ends.
    /// </summary>
    public const int BINDING_EXPIRATION_TIME = 120 * 1000; /*120 seconds*/

    /// <summary>
    /// The single UDP socket used for every send and for the receive loop; Dispose closes it.
    /// </summary>
    Socket socket;
    public BufferPool bufferPool;

    public const uint COOKIE = 0x2112A442;
    public static readonly uint COOKIE_N;

    /// <summary>
    /// On little-endian machines COOKIE_N holds the cookie with its bytes reversed, so writing it
    /// in the machine's byte order produces network (big-endian) order. On big-endian machines it
    /// equals COOKIE.
    /// </summary>
    static Controller() {
      COOKIE_N = COOKIE;
      var cookieBytes = BitConverter.GetBytes(COOKIE);
      if (BitConverter.IsLittleEndian) {
        Array.Reverse(cookieBytes);
        COOKIE_N = BitConverter.ToUInt32(cookieBytes, 0);
      }
    }

    /// <summary>
    /// Requests sent from here that are still waiting for a response. Error and success responses
    /// complete or cancel them, and a failed send cancels them too.
    /// </summary>
    public readonly TransactionList<Message> openTransactions = new TransactionList<Message>();
    /// <summary>
    /// Credentials used for requests and indications sent to a given end point, looked up by exact
    /// target. HandleErrorAlternateServer copies the entry over to the new server.
    /// </summary>
    public Dictionary<IPEndPoint, Credentials> credentialsForEndPoint = new Dictionary<IPEndPoint, Credentials>();
    /// <summary>
    /// Credentials for checking incoming requests, keyed by username. While this is empty,
    /// ValidateMessage accepts every request.
    /// </summary>
    public Dictionary<string, Credentials> localCredentials = new Dictionary<string, Credentials>();

    AsyncCallback receiveCallback;
    /// <summary>
    /// Filled by each EndReceiveFrom with the sender's address. Only one receive is ever in flight,
    /// because the constructor starts one and each callback arms the next. That is why this shared
    /// field is never overwritten before it is read.
    /// </summary>
    EndPoint remoteEndPoint;

    public readonly ControllerConfig config;

    object bindingRefreshTimerLock = new object();
    /// <summary>
    /// One refresh timer per target end point. It is guarded by bindingRefreshTimerLock because
    /// timers are added from response callbacks and removed by RevokeBinding and Dispose.
    /// </summary>
    readonly Dictionary<IPEndPoint, Timer> bindingRefreshTimers = new Dictionary<IPEndPoint, Timer>();

    /// <summary>
    /// Only disposed here; the bandwidth fields are public for use outside this class.
    /// </summary>
    public Timer bandwidthTimer = null;

    public readonly IPEndPoint localEndPoint;

    readonly ExtensionList extensions = new ExtensionList();

    Action<string> onFatalError;

    public delegate void DataHandler(AttributeData data, IPEndPoint source);

    public object bandwidthLock = new object();
    public int bandwidthUsedThisSecond = 0;

    /// <summary>
    /// When no socket is given, a new IPv4 socket with ReuseAddress is bound to any address on port
    /// 0. localEndPoint is read after binding, so it holds the port the system chose.
    /// </summary>
    public Controller(ControllerConfig config, Socket socket = null, Action<string> onFatalError = null) {
      this.onFatalError = onFatalError;
      this.config = config;
      if (!String.IsNullOrEmpty(config.username) && !String.IsNullOrEmpty(config.password)) {
        var credentials = new LongTermCredentials(config.username, config.password);
        this.AddRemoteCredentials(credentials, config.stunServerEndPoint);
      }

      if (socket == null) {
        socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        socket.Bind(new IPEndPoint(IPAddress.Any, 0));
      }

      this.socket = socket;

      this.localEndPoint = (IPEndPoint)socket.LocalEndPoint;

      // StunExtension comes before any extension a caller adds later, such as the TurnExtension in
      // Peer.AddRelayController.
      this.AddExtension(new StunExtension());

      receiveCallback = new AsyncCallback(AsyncReceive);
      remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);

      // 65507 bytes is the largest UDP payload over IPv4, so any datagram fits in one pool buffer.
      this.bufferPool = new BufferPool(32, 65507, 4);

      var buffer = bufferPool.GetFreeBuffer();
      // Starts the receive loop; AsyncReceive reuses this same pool buffer for every later
      // datagram.
      socket.BeginReceiveFrom(buffer.Array, buffer.Offset, buffer.Count, SocketFlags.None, ref remoteEndPoint, receiveCallback, buffer);

    }

    public void AddRemoteCredentials(Credentials c, IPEndPoint endPoint) {
      this.credentialsForEndPoint[endPoint] = c;
    }

    public void AddLocalCredentials(Credentials c) {
      // A second set of credentials with the same username replaces the first.
      this.localCredentials[c.username.value] = c;
    }

    /// <summary>
    /// The message goes to overrideTarget, or else to the configured server. Any extension's
    /// AllowMessageSend can veto it; then false is returned and nothing is sent. True means the
    /// send has started, not that it has finished.
    /// </summary>
    public bool SendMessage(Message message, IPEndPoint overrideTarget = null) {
      IPEndPoint target = config.stunServerEndPoint;
      if (overrideTarget != null)
        target = overrideTarget;

      bool allow = extensions.ForEachUntilFalse((extension) => {
        return extension.AllowMessageSend(message, target);
      });
      if (!allow)
        return false;

      BufferView bufferView = new BufferView();
      message.Serialize(bufferView);

      var sendBuffer = bufferPool.GetFreeBuffer();
      // CopyToArray returns the number of bytes it wrote, and only those bytes go on the wire.
      int length = bufferView.CopyToArray(sendBuffer.Array, sendBuffer.Offset, sendBuffer.Count);

      bool success = true;
      try {
        socket.BeginSendTo(
            sendBuffer.Array,
            sendBuffer.Offset,
            length,
            SocketFlags.None,
            target,
            (IAsyncResult r) => {
              // The pool buffer is returned only after EndSendTo, because the socket reads from it
              // until then.
              OnFinishedSendData(r, null);
              OnFinishedMessageSend(ref sendBuffer);
            },
            socket
            );

      } catch (ObjectDisposedException) {
        success = false;
      } catch (SocketException se) {
        Logger.Log("Failed to send over socket: " + se.Message, Logger.Level.Error);
        success = false;
      } catch (Exception e) {
        Logger.Log("Some unknown exception: " + e.Message + "\n" + e.StackTrace, Logger.Level.Error);
        success = false;
      }

      if (!success) {
        // After a synchronous failure the buffer is freed here instead, and a request's
        // transaction is cancelled so it does not stay open waiting for a response.
        bufferPool.FreeBuffer(ref sendBuffer);

        // if sending the message failed, remove it from the open transactions list
        if (message.MessageClass == MessageClass.Request) {
          this.openTransactions.CancelTransaction(message, true);
        }
      }

      return success;
    }

    void OnFinishedMessageSend(ref PoolBuffer buffer) {
      bufferPool.FreeBuffer(ref buffer);
    }

    /// <summary>
    /// Sends raw bytes with no STUN framing and no pool buffer. The caller's array is read until
    /// the send completes, so it must not be reused before then; Peer.ToPeer copies its receive
    /// buffer for this reason. onDone runs after completion even when EndSendTo failed, but not
    /// when the send is vetoed or BeginSendTo throws.
    /// </summary>
    public void SocketSend(byte[] data, int offset, int count, IPEndPoint destination, Action onDone = null) {
      bool allow = extensions.ForEachUntilFalse((extension) => {
        return extension.AllowSocketSend(data, offset, count, destination);
      });
      if (!allow)
        return;

      try {
        socket.BeginSendTo(data, offset, count, SocketFlags.None, destination, r => OnFinishedSendData(r, onDone), socket);
      } catch (ObjectDisposedException) {
        return;
      } catch (SocketException e) {
        Logger.Log("Socket exception while sending\n" + e.Message + "\n" + e.StackTrace, Logger.Level.Error);
        return;
      } catch (Exception e) {
        Logger.Log("Unknown exception while sending\n" + e.Message + "\n" + e.StackTrace, Logger.Level.Error);
        return;
      }
    }

    /// <summary>
    /// The socket arrives as AsyncState. Errors from completing the send are ignored, and onDone
    /// still runs.
    /// </summary>
    void OnFinishedSendData(IAsyncResult result, Action onDone) {
      try {
        // Get our local socket from the IAsyncResult
        Socket s = (Socket)result.AsyncState;
        s.EndSendTo(result);
      } catch (ObjectDisposedException) {
      } catch (SocketException) {
        // do nothing atm
      }

      if (onDone != null)
        onDone();
    }

    /// <summary>
    /// Completes one receive, hands the datagram on, and arms the next receive with the same
    /// buffer. A ConnectionReset only skips that datagram and the loop continues. OperationAborted
    /// or ObjectDisposedException means the socket was closed and ends the loop quietly. Any other
    /// error also ends it, so nothing more is read.
    /// </summary>
    void AsyncReceive(IAsyncResult result) {
      int received = 0;
      try {
        received = socket.EndReceiveFrom(result, ref remoteEndPoint);
      } catch (SocketException e) {
        if (e.SocketErrorCode == SocketError.ConnectionReset) {
          received = 0;
        } else {
          if (e.SocketErrorCode != SocketError.OperationAborted) // else the socket was closed
            Logger.Log("Fatal socket error: " + e.SocketErrorCode + "\n" + e.StackTrace, Logger.Level.Fatal);
          return;
        }
      } catch (ObjectDisposedException) {
        return;
      } catch (Exception) {
        return;
      }

      PoolBuffer buffer = (PoolBuffer)result.AsyncState;
      // Zero bytes, which is also how a reset is recorded, are not handed on.
      if (received != 0) {
        // Runs on the socket's completion thread and must return before the buffer is reused, so
        // any handler that keeps the bytes has to copy them.
        ReceiveBytes(buffer.Array, buffer.Offset, received, (IPEndPoint)remoteEndPoint, this.localEndPoint);
      }

      try {
        socket.BeginReceiveFrom(buffer.Array, buffer.Offset, buffer.Count, SocketFlags.None, ref remoteEndPoint, receiveCallback, buffer);
      } catch (ObjectDisposedException) {
      } catch (Exception e) {
        bufferPool.FreeBuffer(ref buffer);
        Logger.Log("Fatal socket error: " + e.Message + "\n" + e.StackTrace, Logger.Level.Fatal);
        return;
      }
    }

    /// <summary>
    /// Offers a datagram to the extensions; SDPExtension, for example, claims its own messages.
    /// Whatever none handles goes to config.multiplexedDataHandler as a Data attribute over the
    /// same bytes, or is logged and dropped when no handler is set. Exceptions are logged rather
    /// than thrown, so the receive loop in AsyncReceive keeps running.
    /// </summary>
    public void ReceiveBytes(byte[] buffer, int index, int count, IPEndPoint source, IPEndPoint receivedAt) {
      try {
        bool handled = extensions.ForEachAny(
            extension => extension.HandleReceive(buffer, index, count, source, receivedAt)
            );

        if (!handled) {
          // Finally we assume multiplexed data
          if (config.multiplexedDataHandler != null) {
            var data = new AttributeData(DraraNor.Turn.AttributeType.Data, new ArraySegment<byte>(buffer, index, count));
            config.multiplexedDataHandler(data, source);
          } else {
            Logger.Log("no multiplexed handler " + receivedAt.ToString(), Logger.Level.Warn);
          }
        }

      } catch (Exception e) {
        Logger.Log(e.Message + "\n" + e.StackTrace, Logger.Level.Fatal);
        return;
      }
    }

    /// <summary>
    /// Passes a response to the extensions; when none handles it, only a log line follows.
    /// </summary>
    public void HandleResponse(Transaction<Message> transaction, Message response, IPEndPoint source, IPEndPoint receivedAt) {
      Logger.Log("Handle response from " + source.ToString() + " at " + receivedAt.ToString(), Logger.Level.Developer);
      bool success = extensions.ForEachAny((extension) => {
        return extension.HandleResponse(transaction, response, source, receivedAt);
      });
      if (!success) {
        Logger.Log("Received response for unknown or already completed transaction.");
      }
    }

    // Reads just the message from bytes. Also does the subsequent attribute parsing.
    // buffer: the buffer to parse from.
    public virtual Message ReadMessage(byte[] buffer, ref int bufferIndex, int bufferLength) {
      // The extensions decide method and class from the type bytes at startIndex. The first
      // non-null answer wins, and no answer throws. bufferLength is counted from startIndex, not
      // from zero.
      int startIndex = bufferIndex;
      MessageMethod? method = extensions.ForEachUntilNotNull(
          extension => extension.CreateMessageMethod(buffer, startIndex) 
          );
      if (method == null) {
        throw new Exception("Unable to parse message method");
      }

      MessageClass? messageClass = extensions.ForEachUntilNotNull(
          extension => extension.CreateMessageClass(buffer, startIndex)
          );
      if (messageClass == null) {
        throw new Exception("Unable to parse message class");
      }

      // Advance 2 bytes from message type to arrive at length field
      bufferIndex += 2;

      MessageType type = new MessageType(messageClass, method);
      // The header constructor takes bufferIndex by ref, and the attribute loop starts wherever it
      // leaves it.
      var header = new MessageHeader(type, buffer, ref bufferIndex, bufferLength);

      // Now begin parsing attributes.
      // Here we need to keep track of how many bytes we have read to know when to stop
      // because to-date I am unaware of a standard way to determine how many attributes there
      // are in the entire message.
      var attributes = new List<Attribute>();
      // Attributes are read until the bytes consumed since startIndex reach bufferLength; the
      // message's own length field does not stop the loop.
      while (bufferIndex - startIndex < bufferLength) {
        int index = bufferIndex;
        Attribute attr = extensions.ForEachUntilNotNull(
            extension => extension.CreateAttribute(buffer, index)
            );
        if (attr == null) {
          throw new Exception("Unable to parse attribute");
        }

        int attrSize = attr.GetSize();
        // A size of zero or less would loop forever, and a size beyond the remaining bytes would
        // read past the message; both throw. Example: with bufferLength 48 and 40 bytes consumed,
        // an attribute of size 12 is rejected.
        if (attrSize <= 0 || attrSize > bufferLength - (bufferIndex - startIndex)) {
          throw new Exception("Invalid attribute length");
        }

        bufferIndex += attrSize;
        attributes.Add(attr);
      }

      return new Message(header, attributes);
    }

    /// <summary>
    /// Stops the refresh indications for an end point; an unknown end point is ignored. A later
    /// QueueRebind can start a new timer.
    /// </summary>
    public void RevokeBinding(IPEndPoint transportEndPoint) {
      lock (this.bindingRefreshTimerLock) {
        Timer t = null;
        bool found = this.bindingRefreshTimers.TryGetValue(transportEndPoint, out t);
        if (found) {
          t.Dispose();
          this.bindingRefreshTimers.Remove(transportEndPoint);
        }
      }
    }

    // use this for fine grain control over transactions. Sometimes we need just
    // to send a message without fanfare. If it fails, we are not likely to care.
    // Other times we want a detailed callback chain. This function provides that.
    public Transaction<Message> AddTransaction(Message message, Action<Transaction<Message>> onComplete, Action<Transaction<Message>> onFail, IPEndPoint overrideTarget = null, int overrideRetransmissionCount = -1) {
      // Only requests get transactions, since only they get responses. The Transaction uses ReSend
      // for retransmission, so each timeout sends the same message again with the same transaction
      // ID.
      if (message.MessageClass != MessageClass.Request)
        throw new Exception("Can not add Transaction for message types other than REQUEST");

      int maxRetransmissions = config.maxRetransmissionCount;
      // -1 means the configured count; any other value, including 0, replaces it.
      if (overrideRetransmissionCount != -1) {
        maxRetransmissions = overrideRetransmissionCount;
      }

      IPEndPoint target = config.stunServerEndPoint;
      if (overrideTarget != null)
        target = overrideTarget;

      var t = new Transaction<Message>(localEndPoint, target, message,
        onComplete, ReSend, onFail,
        config.defaultRetransmissionTimeout, maxRetransmissions);
      // Registered before the first send, so a fast response already finds the transaction open.
      this.openTransactions.AddTransaction(t);

      return t;
    }

    public T GetExtension<T>() where T : IStunExtension {
      return extensions.GetExtension<T>();
    }

    public void AddExtension(IStunExtension extension) {
      extensions.AddExtension(extension, this);
    }

    /// <summary>
    /// onBindError receives both error responses, through OnBindComplete, and transactions that
    /// fail without any response.
    /// </summary>
    public void SendBindRequest(Action<Transaction<Message>> onBindComplete = null, Action<Transaction<Message>> onBindError = null, List<Attribute> attributes = null, IPEndPoint overrideTarget = null, int overrideMaxResend = -1) {
      var message = ConstructBindRequest(attributes, overrideTarget);

      SendRequest(message,
                  transaction => OnBindComplete(transaction, onBindComplete, onBindError),
                  onBindError, overrideTarget, overrideMaxResend);
    }

    /// <summary>
    /// Credentials are added only when some are registered for the exact target; otherwise the
    /// request goes out unsigned with the given attributes.
    /// </summary>
    public Message ConstructBindRequest(List<Attribute> attributes = null, IPEndPoint overrideTarget = null) {
      IPEndPoint target = config.stunServerEndPoint;
      if (overrideTarget != null)
        target = overrideTarget;

      MessageType type = new MessageType(MessageClass.Request, MessageMethod.Bind);
      MessageHeader header = new MessageHeader(type, (ushort)0, null);

      Credentials c;
      if (credentialsForEndPoint.TryGetValue(target, out c))
      {
        if (attributes == null) attributes = new List<Attribute>();
        Message.AddCredentials(c, header, attributes);
      }

      return new Message(header, attributes);
    }

    /// <summary>
    /// Any ERROR-CODE attribute makes the bind a failure, even though the transaction completed. A
    /// success also starts keep-alive indications to the request's destination.
    /// </summary>
    public void OnBindComplete(Transaction<Message> transaction, Action<Transaction<Message>> callback = null, Action<Transaction<Message>> errorCallback = null) {
      var message = transaction.Response;
      if (message.GetErrorCode() != null) {
        if (errorCallback != null)
          errorCallback(transaction);
        return;
      }

      if (callback != null)
        callback(transaction);

      this.QueueRebind(transaction.RequestDestination);
    }


    /// <summary>
    /// An indication is not a request, so Send passes it straight to _Send with no transaction and
    /// no retransmission; nothing answers it.
    /// </summary>
    public void SendBindIndication(IPEndPoint overrideTarget = null) {
      var target = this.config.stunServerEndPoint;
      if (overrideTarget != null)
        target = overrideTarget;

      List<Attribute> attributes = new List<Attribute>();

      MessageType type = new MessageType(MessageClass.Indication, MessageMethod.Bind);
      MessageHeader header = new MessageHeader(type, (ushort)0, null);

      Credentials c;
      if (this.credentialsForEndPoint.TryGetValue(target, out c))
      {
        Message.AddCredentials(c, header, attributes);
      }

      var message = new Message(header, attributes);

      this.Send(message, null, null, target);
    }

    /// <summary>
    /// Only the first call for a target starts a timer; later calls leave the timer and its period
    /// unchanged.
    /// </summary>
    public void QueueRebind(IPEndPoint overrideTarget = null) {
      IPEndPoint target = this.config.stunServerEndPoint;
      if (overrideTarget != null)
        target = overrideTarget;

      // The duration of the binding is set to BINDING_EXPIRATION_TIME
      // (120 seconds). While the NAT is alive, re-send binding
      // indications once every duration minus the final retransmission
      // timeout (defaultRetransmissionTimeout * finalRetransmissionTimeoutMultiplier).
      // The re-sent indications keep the association alive in the NAT.
      int resendAfter = Controller.BINDING_EXPIRATION_TIME - (int)(this.config.defaultRetransmissionTimeout * this.config.finalRetransmissionTimeoutMultiplier);

      // With the defaults, 120000 - 200 * 16 = 116800 ms, used as both due time and period.
      lock (this.bindingRefreshTimerLock) {
        if (this.bindingRefreshTimers == null) throw new ObjectDisposedException("bindingRefreshTimers");
        Timer t = null;
        bool found = this.bindingRefreshTimers.TryGetValue(target, out t);
        if (!found) {
          // The callback runs on the thread pool. Exceptions are caught and logged there, because
          // an unhandled exception in a timer callback would end the process.
          this.bindingRefreshTimers[target] = new Timer((object obj) => {
            try {
              this.SendBindIndication(overrideTarget:target);
            } catch (Exception e){
              Logger.Log (e.Message + "\n" + e.StackTrace, Logger.Level.Error);
            }
          }, null, resendAfter, resendAfter);
        }
      }
    }

    /// <summary>
    /// The timers stop first so no indication goes out on a closing socket. The socket closes
    /// before the buffer pool is disposed, and closing it ends AsyncReceive through its
    /// ObjectDisposedException or OperationAborted path.
    /// </summary>
    public void Dispose() {
      lock (this.bindingRefreshTimerLock) {
        foreach (KeyValuePair<IPEndPoint, Timer> item in this.bindingRefreshTimers) {
          item.Value.Dispose();
        }
        this.bindingRefreshTimers.Clear();
      }

      if (this.bandwidthTimer != null) {
        this.bandwidthTimer.Dispose();
      }
      this.bandwidthTimer = null;

      this.openTransactions.Dispose();

      this.extensions.Dispose();

      this.socket.Close();

      this.bufferPool.Dispose();
    }

    /// <summary>
    /// Used by every Transaction made in AddTransaction: it resends the stored request to its
    /// original destination and restarts the timeout.
    /// </summary>
    public void ReSend(Transaction<Message> transaction) {
      _Send(transaction.request, transaction.RequestDestination);

      transaction.StartTimeout();
    }

    /// <summary>
    /// Registers the transaction, then sends once; later sends come from its timeouts through
    /// ReSend.
    /// </summary>
    public void SendRequest(Message message, Action<Transaction<Message>> onResponse = null, Action<Transaction<Message>> onFail = null, IPEndPoint overrideTarget = null, int overrideMaxResend = -1) {

      Transaction<Message> transaction = this.AddTransaction(message, onResponse, onFail, overrideTarget, overrideMaxResend);
      if (transaction == null) return;

      _Send(message, overrideTarget);
    }

    /// <summary>
    /// Requests go through SendRequest; responses and indications are sent once, with no
    /// transaction.
    /// </summary>
    public void Send(Message message, Action<Transaction<Message>> onResponse = null, Action<Transaction<Message>> onFail = null, IPEndPoint overrideTarget = null, int overrideMaxResend = -1) {
      if (message.MessageClass == MessageClass.Request) {
        this.SendRequest(message, onResponse, onFail, overrideTarget, overrideMaxResend);
      } else {
        _Send(message, overrideTarget);
      }
    }

    /// <summary>
    /// The extensions' Send does the actual sending. When there is no override, the log shows the
    /// configured server as the target, the same default that SendMessage uses.
    /// </summary>
    void _Send(Message message, IPEndPoint overrideTarget = null) {
      if (Logger.logLevel == Logger.Level.Developer) {
        var msg = "Sending " + message.MessageMethod + " " + message.MessageClass;
        msg += " [" + message.TransactionID.ToArray().ToByteString() + "]";
        if (this.localEndPoint != null) {
          msg += " from " + this.localEndPoint.ToString();
        }
        msg += " to " + (overrideTarget == null ? this.config.stunServerEndPoint : overrideTarget);
        Logger.Log(msg, Logger.Level.Developer);
      }


      bool success = this.extensions.ForEachUntilTrue((extension) => {
        return extension.Send(message, overrideTarget);
      });
    }

    public void HandleIndication(Message message, IPEndPoint source, IPEndPoint receivedAt) {
      // Logged as an error when no extension reports handling the indication.
      bool success = this.extensions.ForEachAny((extension) => {
        return extension.HandleIndication(message, source, receivedAt);
      });
      if (!success) {
        Logger.Log("Unhandled Indication", Logger.Level.Error);
      }
    }

    /// <summary>
    /// Throws when no open transaction matches, so the caller must look up the transaction before
    /// calling.
    /// </summary>
    public void HandleSuccessResponse(Transaction<Message> transaction, Message response, IPEndPoint source, IPEndPoint receivedAt) {
      if (transaction == null)
        throw new Exception("Transaction ID does not match an open transaction.");

      Logger.Log("Received " + transaction.request.MessageMethod + " SUCCESS RESPONSE ["
          + response.TransactionID.ToArray().ToByteString()
          + "] from " + source.ToString()
          + " at " + ((IPEndPoint)this.socket.LocalEndPoint).ToString(), Logger.Level.Developer);

      openTransactions.CompleteTransaction(response, source, localEndPoint, true);
    }

    public void HandleRequest(Message request, byte[] buffer, IPEndPoint source, IPEndPoint receivedAt) {
      Logger.Log("Received " + request.MessageMethod + " REQUEST ["
          + request.TransactionID.ToArray().ToByteString()
          + "] from " + source.ToString()
          + " at " + receivedAt.ToString(), Logger.Level.Developer);

      // Offered to the extensions through ForEachUntilTrue; logged when that reports no success.
      bool success = this.extensions.ForEachUntilTrue((extension) => {
        return extension.HandleRequest(request, source, receivedAt);
      });

      if (!success) {
        Logger.Log("Unhandled request.", Logger.Level.Error);
      }
    }

    /// <summary>
    /// With no local credentials, every request passes. Otherwise an extension must find
    /// credentials for the request, and those check both the credential attributes and the HMAC
    /// over buffer, the request's raw bytes. Ice.Session re-serializes a parsed request to obtain
    /// those bytes.
    /// </summary>
    public bool ValidateMessage(Message request, byte[] buffer) {
      // if there are no local credentials., then they aren't trying to
      // pass us credentials in the request..
      if (this.localCredentials.Count == 0)
        return true;

      var credentials = FindLocalCredentials(request);
      if (credentials == null)
        return false;

      return credentials.ValidateMessage(request, buffer);
    }

    /// <summary>
    /// Answers the source with its own address as seen from this socket, which tells the sender its
    /// reflexive address.
    /// </summary>
    public void HandleBindRequest(Message request, IPEndPoint source) {
      bool valid = true;
      if (valid) {
        this.SendBindSuccessResponse(source, request.TransactionID);
      } else {
        this.SendBindErrorResponse(source, request.TransactionID);
      }
    }

    Credentials FindLocalCredentials(Message request) {
      var result = this.extensions.ForEachUntilNotNull<Credentials>((extension) => {
        return extension.FindLocalCredentials(request);
      });
      if (result != null)
        return result;

      Logger.Log("No credentials found", Logger.Level.Fatal);
      return null;
    }

    public void SendBindSuccessResponse(IPEndPoint target, ReadOnlyByteArray transactionID) {
      List<Attribute> attributes = new List<Attribute>();

      // Both MAPPED-ADDRESS and XOR-MAPPED-ADDRESS carry the requester's address, with the XOR
      // form first. The response reuses the request's transaction ID so the sender can match it.
      var attr = new AttributeMappedAddress(AttributeType.MappedAddress, (ushort)target.Port, target.Address);
      var xor = new AttributeXORMappedAddress(AttributeType.XORMappedAddress, (ushort)target.Port, target.Address);

      attributes.Add(xor);
      attributes.Add(attr);

      var header = new MessageHeader(new MessageType (MessageClass.SuccessResponse, MessageMethod.Bind),
          (ushort)0, transactionID);

      var m = new Message(header, attributes);
      this.Send(m, null, null, target);
    }

    public void SendBindErrorResponse(IPEndPoint target, ReadOnlyByteArray transactionID) {
      this.SendErrorResponse(MessageMethod.Bind,
                             (ushort)401, "Unauthorized",
                             target, transactionID);
    }

    /// <summary>
    /// Holds only an ERROR-CODE attribute and the request's transaction ID; no credentials or
    /// integrity are added. Ice.Session sends 487 through this path.
    /// </summary>
    public Message ConstructErrorResponse(MessageMethod method, ushort errorCode,
                                          string errorMessage, ReadOnlyByteArray transactionID) {


      var type = new MessageType(
          MessageClass.ErrorResponse,
          method);

      var header = new MessageHeader(type, (ushort)0, transactionID);

      List<Attribute> attributes = new List<Attribute>();
      attributes.Add(new AttributeErrorCode(AttributeType.ErrorCode, errorCode, errorMessage));

      return new Message(header, attributes);
    }

    public void SendErrorResponse(MessageMethod method, ushort errorCode,
                                  string errorMessage, IPEndPoint target, ReadOnlyByteArray transactionID) {
      Message message = this.ConstructErrorResponse(method, errorCode, errorMessage, transactionID);

      this.Send(message, null, null, target);
    }

    /// <summary>
    /// Each extension reports through its return value whether it handled the error, and through
    /// the ref flag whether the transaction is done. The flags are OR-ed across all extensions, and
    /// an error that none handled counts as done. A done transaction is completed; an unfinished
    /// one is disposed and cancelled, so any retry has to run as a new transaction.
    /// </summary>
    public void HandleErrorResponse(Transaction<Message> transaction, Message response, IPEndPoint source, IPEndPoint receivedAt) {

      var errorAttribute = response.GetErrorCode();
      var msg = "Received " + response.MessageMethod + " ERROR RESPONSE ";
      msg += "[" + response.TransactionID.ToArray().ToByteString() + "] ("
      + errorAttribute.errorCode + "): " + errorAttribute.errorMessage;
      Logger.Log(msg, Logger.Level.Developer);

      bool wasCompleted = false;
      bool success = this.extensions.ForEachAny((extension) => {
        bool completed = false;
        var ret = extension.HandleErrorResponse(transaction, response, source, ref completed);
        wasCompleted |= completed;
        return ret;
      });

      if (!success) {
        wasCompleted = true;
        if (response != null) {
          var errorResponse = response.GetErrorCode();
          if (errorResponse != null) {
            Logger.Log("Unhandled error: " + errorResponse.errorMessage, Logger.Level.Error);
          } else {
            Logger.Log("Unhandled error", Logger.Level.Error);
          }
        } else {
          Logger.Log("Unhandled error", Logger.Level.Error);
        }
      }

      // Remove transaction from open transactions
      if (wasCompleted) {
        openTransactions.CompleteTransaction(response, source, localEndPoint, true);
      } else {
        transaction.Dispose();
        bool removed = openTransactions.CancelTransaction(response, false);
        if (!removed) {
          Logger.Log("No transaction to remove, uh oh", Logger.Level.Error);
        }
      }
    }

    /// <summary>
    /// Follows ALTERNATE-SERVER: the credentials registered for the responding server are copied to
    /// the new end point, and the request is resent there with the same callbacks. Returns false
    /// after sending that retry.
    /// </summary>
    public bool HandleErrorAlternateServer(Transaction<Message> transaction, Message response, IPEndPoint source) {
      var attr = response.GetAttribute<AttributeMappedAddress>(AttributeType.AlternateServer);
      IPAddress alternateIP = attr.IPAddress;
      IPEndPoint alternateEndPoint = new IPEndPoint(alternateIP, attr.port);

      Credentials credentials;
      if (credentialsForEndPoint.TryGetValue(source, out credentials))
        this.AddRemoteCredentials(credentials, alternateEndPoint);
      // Every later send without an override now goes to the alternate server, not just this
      // retry.
      this.config.stunServerEndPoint = alternateEndPoint;

      var attributes = transaction.request.attributes;
      // The header has no transaction ID, like any new request, so the retry is a separate
      // transaction. The attribute list is copied, leaving the old request unchanged, and
      // retransmissions return to the configured count.
      var header = new MessageHeader(transaction.request.MessageType, (ushort)0, null);
      var message = new Message(header, attributes.ToList());

      SendRequest(message, transaction.onComplete, transaction.onFail, overrideTarget: null, overrideMaxResend: -1);

      return false;
    }

    /// <summary>
    /// Answers 401 and 438. It returns true when no retry follows and false after the request has
    /// been resent with new realm and nonce.
    /// </summary>
    public bool HandleErrorUnauthorizedRequest(Transaction<Message> transaction, Message response, IPEndPoint source) {

      if (transaction == null) {
        Logger.Log("Transaction ID does not match an open transaction.");
        return false;
      }


      Message request = transaction.request;

      // A request that already carried USERNAME was rejected with these credentials, and then only
      // 438 (Stale Nonce) earns a retry. Example: an unsigned request gets 401 and is resent with
      // realm and nonce; a later 401 to that signed request ends here as fatal.
      if (request.GetUsername() != null && response.GetErrorCode().errorCode != 438) {
        if (this.onFatalError != null)
          onFatalError("Game ID not recognized. Re-copy the Game ID from the dashboard on the DraraNor website to the DraraNorSetting asset: https://fenteza.example/dashboard");
        return true;
      }

      // NOTE: copy the attributes so the original request stays unchanged.
      List<Attribute> attributes = request.attributes.ToList();


      Credentials oldCredentials;
      credentialsForEndPoint.TryGetValue(transaction.RequestDestination, out oldCredentials);
      // Realm and nonce exist only on long-term credentials: the exact type or a subclass of it.
      if (oldCredentials == null || oldCredentials.GetType() != typeof(LongTermCredentials) && !oldCredentials.GetType().IsSubclassOf(typeof (LongTermCredentials))) {
        Logger.Log("Server expects long term credentials that we don't have");
        return true;
      }

      var credentials = (LongTermCredentials)oldCredentials;
      // The object is the one stored in credentialsForEndPoint, so later requests to this
      // destination also use the new realm and nonce. The key is recomputed from them before
      // signing.
      credentials.realm = response.GetRealm();
      credentials.nonce = response.GetNonce();
      credentials.CalculateHashKey();

      var header = new MessageHeader(request.MessageType, (ushort)0, null);

      Message.AddCredentials(credentials, header, attributes);

      var message = new Message(header, attributes);
      // Resent to the same destination with the same callbacks and the same retransmission count.
      Send(message, transaction.onComplete, transaction.onFail, overrideTarget:transaction.RequestDestination, overrideMaxResend: transaction.maxRetransmissions);

      return false;
    }

  }
}
