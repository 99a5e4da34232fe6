/*
 * Carries requests to the trade routing gateway as XML over the Gateway unicaster channel and
 * routes its replies back to callers and events. Commands and queries go into a queue that a
 * one-shot timer drains one message per 10 ms tick. Logon, logoff, password-change and raw
 * messages are sent at once. Incoming payloads are deserialized, offered to the commands
 * dispatcher, decoded, and then posted to the synchronization context, where they are filtered by
 * logon state and session id and routed. One-shot callbacks are kept per response type, query
 * callbacks per message id, and the _ignoreMessagesAfterLogoff flag gates traffic in both
 * directions between a logoff and the next logon.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Performance;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.EventArgs;
using QUAREVIA.Trader.DataAccess.Gateway.GatewayAuthentificationManager;
using QUAREVIA.Trader.DataAccess.Network;
using QUAREVIA.Trader.DataAccess.Network.Unicaster;
using QUAREVIA.Trader.DataAccess.Resources;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule;
using Unity;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// Represents a class that allows to send requests and receives responses from the Gateway trade routing system
    /// </summary>
    internal sealed class GatewaySessionImpl : BaseLogicalSession, IGatewaySession
    {
        /// <summary>
        /// Passed to the base constructor; the name shown to users comes from SystemNameResourceId
        /// on the base class.
        /// </summary>
        private const string SYSTEM_NAME_RESOURCE_ID = "LoginModule.TradeRoutingSystemName";
        /// <summary>
        /// Session id carried by messages not tied to any session; CMessages with this id are let
        /// through the session check in dispatchAbnormalClientMessage.
        /// </summary>
        private const int NULL_SESSION_ID = 0;

        /// <summary>
        /// Delay in milliseconds before the one-shot timer sends the next queued message; at most
        /// one queued message goes out per tick, so a burst of N messages takes about N times 10 ms
        /// to drain.
        /// </summary>
        private const int OUTBOUND_MESSAGES_THROTTLING_INTERVAL = 10;
        /// <summary>
        /// Text that replaces every password attribute in logged XML.
        /// </summary>
        private const string PASSWORD_REPLACEMENT_STRING = "password=\"****\"";
        /// <summary>
        /// Matches password="..." with a non-empty value in any letter case; for example
        /// password="abc" is logged as password="****".
        /// </summary>
        private static readonly Regex _replacePasswordRegex = new Regex("password=\"[^\"]+\"", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// One-shot timer whose callback is dequeueOutboundMessage; it does not fire until
        /// enqueueOutboundMessage or dequeueOutboundMessage arms it with Change.
        /// </summary>
        private readonly System.Threading.Timer _outboundMessagesThrottlingTimer;
        private readonly IUnicasterFramework _unicaster;
        private readonly IPathProvider _pathProvider;

        /// <summary>
        /// Occurs when connect is initiated.
        /// </summary>
        public event Action ConnectStarted;

        /// <summary>
        /// Shared by callers of ExecuteCommand and Query and by the timer thread; it also serves as
        /// the lock for all access to itself.
        /// </summary>
        private readonly Queue<GatewayXmlRoot> _outboundMessagesQueue = new Queue<GatewayXmlRoot>();
        /// <summary>
        /// Incremented once for each incoming decoded message that passes the post-logoff filter in
        /// processGatewayMessageSafe.
        /// </summary>
        private readonly CounterWrapper _gwInboundCounter = Counters.GWInboundPerSec.Get();
        /// <summary>
        /// Incremented only after SendToChannel reports success.
        /// </summary>
        private readonly CounterWrapper _gwOutboundCounter = Counters.GWOutboundPerSec.Get();

        /// <summary>
        /// Non-null only while a password-change sequence is running; set in ChangePassword and
        /// cleared when the sequence completes or is replaced.
        /// </summary>
        private GatewayChangePasswordHelper _changePasswordHelper;
        /// <summary>
        /// Set by SendLogoffMessage and cleared by SendLogonMessage; while set, outgoing requests
        /// are dropped and only a LogoffAckMessage is processed.
        /// </summary>
        private bool _ignoreMessagesAfterLogoff;

        private readonly ILogger _logger;
        private readonly IGatewayTransformer _gatewayTransformer;
        private readonly IGatewayAuthentificationManager _authentificationManager;
        private readonly ISessionManager _sessionManager;

        /// <summary>
        /// Maps a query MessageId to its callback; an entry stays until the response chunk marked
        /// as last has been handled.
        /// </summary>
        private readonly DelegateMap _queryResponseMap = new DelegateMap(typeof(Action<S2CQueryResponse>));
        /// <summary>
        /// One delegate per response message type, possibly combining several callbacks; an entry
        /// is removed when its final response arrives, so each registration fires for one response
        /// sequence.
        /// </summary>
        private readonly Dictionary<Type, Action<GatewayResponseMessage>> _callbacks = new Dictionary<Type, Action<GatewayResponseMessage>>();

        /// <summary>
        /// Gets the first chance at every deserialized incoming root in ProcessMessage; commands
        /// are registered with it in ExecuteCommand.
        /// </summary>
        private readonly GatewayCommandsDispatcher _commandsDispatcher = new GatewayCommandsDispatcher();

        /// <summary>
        /// Unity builds the session from the named dependencies; each argument is checked for null
        /// before it is stored.
        /// </summary>
        [InjectionConstructor]
        public GatewaySessionImpl(
            [Dependency("SessionManager")] ISessionManager sessionManager,
            [Dependency("GatewayAuthentificationManager")] IGatewayAuthentificationManager authentificationManager,
            [Dependency("Logger")] ILogger logger,
            [Dependency("GatewayTransformer")] IGatewayTransformer gatewayTransformer,
            [Dependency("Unicaster")] IUnicasterFramework unicaster,
            [Dependency] IPathProvider pathProvider) :
                base(SYSTEM_NAME_RESOURCE_ID)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            QUAREVIAUtils.VerifyArgumentNotNull(authentificationManager, "authentificationManager");
            QUAREVIAUtils.VerifyArgumentNotNull(sessionManager, "sessionManager");
            QUAREVIAUtils.VerifyArgumentNotNull(gatewayTransformer, "gatewayTransformer");
            QUAREVIAUtils.VerifyArgumentNotNull(unicaster, "unicaster");
            QUAREVIAUtils.VerifyArgumentNotNull(pathProvider, "pathProvider");

            _logger = logger;
            _authentificationManager = authentificationManager;
            _sessionManager = sessionManager;
            _gatewayTransformer = gatewayTransformer;

            _outboundMessagesThrottlingTimer = new System.Threading.Timer(dequeueOutboundMessage);

            _unicaster = unicaster;
            _pathProvider = pathProvider;
        }

        /// <summary>
        /// Occurs when a <see cref="ForcedLogoffMessage"/> is received from the Gateway
        /// </summary>
        public event Action<QUAREVIALocalizableException> ForcedLogoffEvent;

        /// <summary>
        /// Occurs when an <see cref="OrderStatus"/> is received from the Gateway
        /// </summary>
        public event Action<GatewayOrderStatus[], GatewayTrailingPrice[]> OrderEvent;

        /// <summary>
        /// Occurs when a <see cref="OrderEventMessageReceived"/> is received from the Gateway.
        /// </summary>
        public event Action<byte[]> OrderEventMessageReceived;

        /// <summary>
        /// Occurs when a <see cref="CMessageMessage"/> is received from the Gateway
        /// </summary>
        public event Action<CMessageMessage> CMessageEvent;

        /// <summary>
        /// Occured when incoming reject message is received from the Gateway.
        /// </summary>
        public event Action<RejectMessage> RejectMessage;


        /// <summary>
        /// Occurs when it is time to re-login the user
        /// </summary>
        public event Action ReLoginStarted;

        /// <summary>
        /// Occurs when Accounts are received
        /// </summary>
        public event Action<AccountData[]> AccountsReceived;

        /// <summary>
        /// Occurs when Environment Change Events are received.
        /// </summary>
        public event Action<EnvironmentChangeMessage> EnvironmentEventReceived;

        /// <summary>
        /// Occurs when unexpected logon result is received.
        /// </summary>
        internal event Action<LogonAckMessage> UnexpectedLogonResult;

        /// <summary>
        /// Gets or sets the session id.
        /// </summary>
        /// <value>The session id.</value>
        /// <remarks>The session id returned from the LogonAck in CGate or Login in Full Order.</remarks>
        public int SessionId { get; internal set; }

        /// <summary>
        /// Set by internal code during logon; only SessionId is read in this class.
        /// </summary>
        public string SessionToken { get; internal set; }
        public int LocationId { get; internal set; }
        public int GatewayTraderId { get; internal set; }
        public int InactivityTimeout { get; internal set; }

        /// <summary>
        /// Ties this session to the Gateway unicaster channel in the base class.
        /// </summary>
        protected override UnicasterChannels ChannelName
        {
            [DebuggerStepThrough]
            get { return UnicasterChannels.Gateway; }
        }

        /// <summary>
        /// Builds a new single-element array on each read.
        /// </summary>
        protected override PayloadDataType[] PayloadTypes
        {
            [DebuggerStepThrough]
            get { return new PayloadDataType[] { PayloadDataType.Gateway }; }
        }

        /// <summary>
        /// Execute the specified command
        /// <remarks>This method is blocking, will return only when the command has been processed by the Gateway.
        /// </remarks>
        /// </summary>
        /// <param name="gatewayCommand">gateway command to be executed.</param>
        public void ExecuteCommand(IGatewayCommand gatewayCommand)
        {
            // After a logoff the command is dropped with only a warning, and the dispatcher never
            // learns of it.
            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing command " + gatewayCommand.GetType().Name);
                return;
            }

            // Registered before its request is queued, so the dispatcher already knows the command
            // when its reply reaches ProcessMessage.
            _commandsDispatcher.AddCommand(gatewayCommand);

            // The session id is captured now, at enqueue time, not when the timer actually sends
            // the message.
            GatewayXmlRoot xmlMessage = new GatewayXmlRoot(new GatewayClientToServer(SessionId, gatewayCommand.GetRequestMessage()));
            enqueueOutboundMessage(xmlMessage);
        }

        /// <summary>
        /// Sends the message to the Gateway
        /// </summary>
        /// <param name="message">The message to send to the Gateway</param>
        public void SendMessageToGateway(GatewayRequestMessage message)
        {
            // Stamps the current session id; unlike commands and queries this message skips the
            // throttling queue.
            message.SessionId = SessionId;
            QUAREVIAUtils.VerifyArgumentNotNull(message, "message");

            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing message " + message.GetType().Name);
                return;
            }

            sendAndLogGatewayMessage(_gatewayTransformer.SerializeGatewayXmlRoot(message.GetXmlRoot()), false);
        }

        /// <summary>
        /// Sends the raw xml message to the Gateway.
        /// </summary>
        /// <param name="xmlGatewayMessage">The XML message to send to the Gateway.</param>
        public void SendRawXmlMessage(string xmlGatewayMessage)
        {
            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing xml message (1) " + xmlGatewayMessage);
                return;
            }

            sendAndLogGatewayMessage(xmlGatewayMessage, false);
        }

        /// <summary>
        /// The callback is stored under messageId before sending, so a quick reply finds it in
        /// onQueryResponseMessage; it is removed once the last chunk arrives.
        /// </summary>
        public void SendRawXmlMessageWithCallback(Guid messageId, string xmlGatewayMessage, Action<S2CQueryResponse> callback)
        {
            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing xml message (2) " + xmlGatewayMessage);
                return;
            }

            _queryResponseMap.Add(messageId, callback);

            sendAndLogGatewayMessage(xmlGatewayMessage, false);
        }

        [DebuggerStepThrough]
        internal override BaseLoginModule CreateLoginModule()
        {
            // Each login module gets this session along with the shared logger, paths,
            // authentication and session managers.
            return new GatewayLoginModule(this, _logger, _pathProvider, _authentificationManager, _sessionManager);
        }

        /// <summary>
        /// Channel reconnection is stopped first, then subscribers get the exception describing the
        /// logoff.
        /// </summary>
        internal void FireForcedLogoff(QUAREVIALocalizableException exception)
        {
            _unicaster.StopReconnectingChannels();

            if (ForcedLogoffEvent != null)
            {
                ForcedLogoffEvent(exception);
            }
        }

        private void onConnectStarted()
        {
            var handler = ConnectStarted;
            if (handler != null) handler();
        }

        /// <summary>
        /// Raises ConnectStarted and clears the application-level error flag that
        /// onQueryResponseMessage may have set, before the base class connects.
        /// </summary>
        public override void Connect()
        {
            onConnectStarted();
            ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = false;
            base.Connect();
        }

        /// <summary>
        /// The login module is reset only when the session is already closed; otherwise the base
        /// disconnect runs alone.
        /// </summary>
        public override void Disconnect()
        {
            if (IsClosed)
            {
                LoginModule.Reset();
            }

            base.Disconnect();
        }

        /// <summary>
        /// With no LogonAck callback registered, only messages of type LogonResult reach
        /// UnexpectedLogonResult and all others are dropped. With a callback, every chunk goes to
        /// it, and the entry is removed on the last chunk so later acks need a new registration.
        /// </summary>
        private void processLogonAckMessageCallback(LogonAckMessage message)
        {
            Action<GatewayResponseMessage> callback;
            if (!_callbacks.TryGetValue(typeof(LogonAckMessage), out callback))
            {
                if (message.MessageType == LogonServerTypes.LogonResult &&
                    UnexpectedLogonResult != null)
                {
                        UnexpectedLogonResult(message);
                }
                return;
            }

            if (message.IsLastChunk)
            {
                _callbacks.Remove(typeof(LogonAckMessage));
            }

            if (callback != null)
            {
                callback(message);
            }
        }

        /// <summary>
        /// Returns true when the message was consumed here, which stops further routing in
        /// processGatewayMessageSafe.
        /// </summary>
        private bool dispatchAbnormalClientMessage(GatewayResponseMessage message)
        {
            if (message is CMessageMessage)
            {
                // Only a sessionless CMessage arriving while still connecting can be the error
                // that aborts logon.
                if (message.SessionId == NULL_SESSION_ID && State == LogicalSessionStates.Connecting)
                {
                    // This case handles NOT_ACCEPTING_NEW_ORDERS during logon sending
                    var cMessage = message as CMessageMessage;
                    if (cMessage.MessageData.Severity == MessageSeverity.Error && cMessage.MessageData.ErrorCode == 709)
                    {
                        string notAbnormalState = String.Format(ResourceUtility.ResourceManager.GetString("Failover.SystemIsUnavailable.Error"),
                            SystemNameResourceId, BrandInfo.PartnerPhone);

                        ExceptionProcessor.Instance.AbnormalApplicationStateOccured(notAbnormalState, cMessage.MessageData.Body);
                        return true;
                    }
                }

                // A CMessage for another, non-null session is logged and dropped; a sessionless
                // one continues down the normal path.
                if (message.SessionId != SessionId && message.SessionId != NULL_SESSION_ID)
                {
                    reportAboutIncorrectSessionId(SessionId, message.ToString());
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Until the session id is initialized every message is consumed here: logon acks go to the
        /// callback path and anything else is logged and dropped. Afterwards logon acks still take
        /// the callback path, for example the acks of a password change.
        /// </summary>
        private bool dispatchLogonAckMessage(GatewayResponseMessage message)
        {
            var logonMessage = message as LogonAckMessage;

            if (!GatewayLoginModule.IsSessionInitialized(SessionId))
            {
                if (logonMessage != null)
                {
                    processLogonAckMessageCallback(logonMessage);
                }
                else
                {
                    _logger.Error("GatewaySession: Session Id is not initialized yet. LogonAckMessage expected. Ignoring incoming " + message.GetType().Name);
                }
                return true;
            }

            if (logonMessage != null)
            {
                processLogonAckMessageCallback(logonMessage);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reached only after the logon checks, so logon acks are never rejected for an id
        /// mismatch.
        /// </summary>
        private bool isSessionIdIncorrect(GatewayResponseMessage message)
        {
            if (message.SessionId != SessionId)
            {
                reportAboutIncorrectSessionId(SessionId, message.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs on the synchronization context. The order matters: the abnormal CMessage check
        /// comes before dispatchLogonAckMessage, which would otherwise drop the error during
        /// connecting because no session id exists yet.
        /// </summary>
        private void processGatewayMessageSafe(GatewayResponseMessage message)
        {
            // Checked again here because the flag can be set between posting and running this
            // method.
            if (_ignoreMessagesAfterLogoff && !(message is LogoffAckMessage))
            {
                _logger.Warn("GatewaySession ignores incoming message, waiting only LogoffAckMessage.");
                return;
            }

            _gwInboundCounter.Increment();
            try
            {
                if(dispatchAbnormalClientMessage(message))
                {
                    return;
                }

                if (dispatchLogonAckMessage(message))
                {
                    return;
                }

                if (isSessionIdIncorrect(message))
                {
                    return;
                }

                // Goes to the one-shot callback registered by SendLogoffMessage, if any.
                if (message is LogoffAckMessage)        //It's possible a LogoffAckMessage will be received which closes the session
                {
                    processCallbackForResponse(message);
                    return;
                }

                if (message is OrderEventMessage)
                {
                    onOrderEvent((OrderEventMessage)message);
                    return;
                }

                if (message is CMessageMessage)
                {
                    onCMessage((CMessageMessage)message);
                    return;
                }

                if (message is S2CQueryResponse)
                {
                    onQueryResponseMessage((S2CQueryResponse)message);
                    return;
                }

                if (message is EnvironmentChangeMessage)
                {
                    onEnvironmentEventReceived((EnvironmentChangeMessage)message);
                    return;
                }

                // Message types that match none of these checks are ignored without a log entry.
                if (message is ForcedLogoffMessage)
                {
                    onForcedLogoff((ForcedLogoffMessage)message);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from handlers and events are reported here instead of escaping onto
                // the synchronization context.
                reportProcessingError(ex, message);
            }
        }

        /// <summary>
        /// Deserializes the payload on the calling thread and posts the decoded message for
        /// processing on the synchronization context.
        /// </summary>
        protected override void ProcessMessage(PayloadBase payload)
        {
            GatewayXmlRoot gatewayXmlRoot;
            using (Stream ms = new MemoryStream(payload.Data))
            {
                if (_logger.IsInfoEnabled)
                {
                    // Reading the whole stream for the log moves its position to the end, so the
                    // next line rewinds it for the deserializer.
                    _logger.Info("Received XML from Gateway: " + new StreamReader(ms).ReadToEnd());
                    ms.Position = 0;
                }
                gatewayXmlRoot = _gatewayTransformer.DeserializeGatewayXmlRoot(ms);
            }

            if (gatewayXmlRoot == null)
            {
                _logger.Error("Failed to deserialize gateway message");
                return;
            }

            // Filtering on the raw root skips the dispatcher and decoding for everything but a
            // logoff ack after a logoff.
            if (_ignoreMessagesAfterLogoff && !messageIsLogoffAck(gatewayXmlRoot))
            {
                _logger.Warn("GatewaySession ignores incoming message, waiting only LogoffAckMessage.");
                return;
            }

            // A root consumed by a registered command is not decoded or raised as a message.
            if(_commandsDispatcher.Dispatch(gatewayXmlRoot))
            {
                return;
            }

            var message = _gatewayTransformer.DecodeGatewayXmlRoot(gatewayXmlRoot);

            if (message == null)
            {
                _logger.Error("Failed to deserialize gateway message");
                return;
            }

            // The original bytes travel with the message.
            message.RawData = payload.Data;           
            try
            {
                // When the framework is not working the decoded message is dropped without
                // processing.
                if (ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking)
                {
                    Synchronizer.Context.Post(arg => processGatewayMessageSafe(message), null);
                }
            }
            catch (ThreadAbortException)
            {
                // Rethrown unchanged instead of being reported as a processing error.
                throw;
            }
            catch (Exception ex)
            {
                //See exception on the post thread
                reportProcessingError(ex, message);
            }

            // Raw order bytes are posted after the decoded message, and this happens whether or
            // not the framework-working check above passed.
            if (message is OrderEventMessage)
            {
                Synchronizer.Context.Post(arg => onOrderEventMessageReceived(payload.Data), null);
            }
        }

        /// <summary>
        /// True only for a server-to-client root whose inner item is a GatewayLogOffAck; null roots
        /// give false.
        /// </summary>
        private static bool messageIsLogoffAck(GatewayXmlRoot gatewayXmlRoot)
        {
            return gatewayXmlRoot != null
                   && gatewayXmlRoot.Item is GatewayServerToClient
                   && ((GatewayServerToClient) gatewayXmlRoot.Item).Item is GatewayLogOffAck;
        }

        protected override int Subsystem { [DebuggerStepThrough] get { return 21; } }

        /// <summary>
        /// Converts the server text and its localized form into the exception passed to
        /// ForcedLogoffEvent.
        /// </summary>
        private void onForcedLogoff(ForcedLogoffMessage msg)
        {
            FireForcedLogoff(new QUAREVIALocalizableException(msg.Message, msg.LocalizedMessage));
        }

        /// <summary>
        /// OrderEvent fires only when orders or trailing prices are present, and rejects are
        /// checked separately, so a message carrying only a reject raises RejectMessage alone.
        /// </summary>
        private void onOrderEvent(OrderEventMessage msg)
        {
            if (OrderEvent != null)
            {
                if (!msg.Orders.IsNullOrEmpty() || !msg.TrailingPrices.IsNullOrEmpty())
                {
                    OrderEvent(msg.Orders, msg.TrailingPrices);
                }
            }

            if (msg.Reject != null && msg.Reject.RejectCode != GatewayEnums.RejectCode.NoRejects)
            {
                onRejectMessage(msg);
            }
        }

        private void onRejectMessage(OrderEventMessage rejectMessage)
        {
            if (RejectMessage != null)
            {
                RejectMessage(rejectMessage.Reject);
            }
        }

        private void onEnvironmentEventReceived(EnvironmentChangeMessage message)
        {
            // Unsupported change types never reach subscribers.
            if (message.EnvChangeType == EnvironmentChangeType.UNSUPPORTED) return;

            if (EnvironmentEventReceived != null)
            {
                EnvironmentEventReceived(message);
            }
        }

        private void onCMessage(CMessageMessage msg)
        {
            if (CMessageEvent != null)
            {
                CMessageEvent(msg);
            }
        }

        /// <summary>
        /// A running sequence is replaced: the helper is cleared, an abort is sent, and its caller
        /// is told the change was canceled. Only then is a new helper created and started with the
        /// new passwords and callback.
        /// </summary>
        public void ChangePassword(SecureString oldPassword, SecureString newPassword, Action<PasswordChangeResults> callback)
        {
            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing PasswordChangeMessage.");
                return;
            }
           
            if (_changePasswordHelper != null)
            {
                var externalCallback = _changePasswordHelper.ExternalCallback;
                _changePasswordHelper = null;
                processChangePasswordHelperSendMessage(LogonMessage.CreatePasswordChangeAbort("Client requested password change while previous sequence not completed. Abort current sequence."));
                externalCallback(PasswordChangeResults.CreateForPasswordChangeCanceled());
            }

            // The helper sends its messages through processChangePasswordHelperSendMessage and
            // reports its result through processChangePasswordHelperCompleted.
            _changePasswordHelper = new GatewayChangePasswordHelper(
                processChangePasswordHelperSendMessage,
                processChangePasswordHelperCompleted);

            _changePasswordHelper.Initiate(oldPassword, newPassword, callback);
        }

        /// <summary>
        /// Registered only for LogonAckMessage responses, which makes the cast valid; replies
        /// arriving with no active helper are dropped.
        /// </summary>
        private void processGatewayResponseForPasswordChange(GatewayResponseMessage message)
        {
            if (_changePasswordHelper != null)
            {
                var logonAckMessage = (LogonAckMessage)message;
                _changePasswordHelper.OnServerRequest(logonAckMessage);
            }
        }

        /// <summary>
        /// Re-registers before each send because processLogonAckMessageCallback removes the
        /// callback after the last chunk; RemoveAll in registerCallbackForResponse keeps it from
        /// being added twice. The true flag masks the password in the log.
        /// </summary>
        private void processChangePasswordHelperSendMessage(LogonMessage message)
        {
            registerCallbackForResponse<LogonAckMessage>(processGatewayResponseForPasswordChange);
            sendAndLogGatewayMessage(_gatewayTransformer.SerializeGatewayXmlRoot(message.GetXmlRoot()), true);
        }

        /// <summary>
        /// On success the session manager's stored password becomes the new one. The helper is
        /// cleared before the caller's callback runs, so that callback may start another change.
        /// </summary>
        private void processChangePasswordHelperCompleted(PasswordChangeResults results)
        {
            if (_changePasswordHelper != null)
            {
                if (results.Success)
                {
                    _sessionManager.Password = _changePasswordHelper.Password;
                }

                var externalCallback = _changePasswordHelper.ExternalCallback;
                _changePasswordHelper = null;

                externalCallback(results);
            }
        }

        /// <summary>
        /// Clearing the flag first lets the logon ack through the incoming filters, and the
        /// callback is registered before sending so an early reply finds it.
        /// </summary>
        public void SendLogonMessage(LogonMessage message, Action<GatewayResponseMessage> callback)
        {            
            _ignoreMessagesAfterLogoff = false;
            registerCallbackForResponse<LogonAckMessage>(callback);
            sendAndLogGatewayMessage(_gatewayTransformer.SerializeGatewayXmlRoot(message.GetXmlRoot()), true);
        }

        /// <summary>
        /// The logoff is sent before the flag is set; after that, outgoing requests are dropped,
        /// queued ones are discarded at dequeue, and only the logoff ack is processed.
        /// </summary>
        public void SendLogoffMessage(Action<GatewayResponseMessage> callback)
        {
            registerCallbackForResponse<LogoffAckMessage>(callback);
            sendAndLogGatewayMessage(_gatewayTransformer.SerializeGatewayXmlRoot(new LogoffMessage().GetXmlRoot()), false);
            _ignoreMessagesAfterLogoff = true;
        }

        /// <summary>
        /// Removes every copy of the callback before adding it, so repeats do not stack:
        /// registering A then A leaves A, while A then B leaves A and B combined.
        /// </summary>
        private void registerCallbackForResponse<TResponseMessage>(Action<GatewayResponseMessage> callback)
            where TResponseMessage : GatewayResponseMessage
        {
            Action<GatewayResponseMessage> existingHandler;
            if (_callbacks.TryGetValue(typeof(TResponseMessage), out existingHandler))
            {
                existingHandler = Delegate.RemoveAll(existingHandler, callback) as Action<GatewayResponseMessage>;
                existingHandler += callback;
            }
            else
            {
                existingHandler = callback;
            }
            _callbacks[typeof(TResponseMessage)] = existingHandler;
        }

        /// <summary>
        /// The entry is removed before the callback runs, so the callback may register a new one
        /// for the same type.
        /// </summary>
        private void processCallbackForResponse(GatewayResponseMessage message)
        {
            var responseType = message.GetType();
            Action<GatewayResponseMessage> callback;
            if (!_callbacks.TryGetValue(responseType, out callback))
            {
                return;
            }
            _callbacks.Remove(responseType);
            if (callback != null)
            {
                callback(message);
            }
        }


        /// <summary>
        /// The callback is stored before the query is queued, and the query then waits its turn in
        /// the throttling queue.
        /// </summary>
        public void Query(C2SQueryMessage queryMessage, Action<S2CQueryResponse> callback)
        {
            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing query " + queryMessage.GetType().Name);
                return;
            }

            _logger.Info(string.Format("[GatewaySession][Query] QueryId: {0}, Name: {1}",
                queryMessage.MessageId, queryMessage.GetType().Name));
            _queryResponseMap.Add(queryMessage.MessageId, callback);
            enqueueOutboundMessage(queryMessage.GetXmlRoot());
        }

        /// <summary>
        /// Throws for a message without a client id; processGatewayMessageSafe catches and reports
        /// this.
        /// </summary>
        private void onQueryResponseMessage(S2CQueryResponse queryResponseMessage)
        {
            if (queryResponseMessage.MessageId == Guid.Empty)
                throw new ArgumentException("queryResponseMessage must have the client assigned ID");

            // If the lookup gives no handler of the expected delegate type, a warning is logged
            // and the response is dropped.
            Action<S2CQueryResponse> responseHandler = _queryResponseMap[queryResponseMessage.MessageId] as Action<S2CQueryResponse>;

            if (responseHandler == null)
            {
                if (_logger.IsWarnEnabled)
                    _logger.Warn("Received a QueryResponseMessage, but the ClientID does not map to a QueryResponseEventHandler");
                return;
            }

            _logger.Info(string.Format("[GatewaySession][QueryResponse], QueryId:{0}, ",
                queryResponseMessage.MessageId) +
                string.Format("dltype:{0}, ", queryResponseMessage.DList?.ListType ?? "N/A") +
                string.Format("lastchunk:{0}", queryResponseMessage.IsLastChunk())
                );

            // Marks application-level communication errors on the status monitor; Connect clears
            // the mark again.
            if (queryResponseMessage.IsQueryManagerBroken)
            {
                ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = true;
            }

            responseHandler(queryResponseMessage);

            // Removed only after the handler has run on the last chunk, so every earlier chunk
            // reaches the same handler.
            if (queryResponseMessage.IsLastChunk())
                _queryResponseMap.Remove(queryResponseMessage.MessageId);
        }

        #region Private methods

        private void reportAboutIncorrectSessionId(int sessionId, string lastMessage)
        {
            _logger.Error(string.Format(
                "Message with incorrect session ID is received, current session ID is {0}, message: {1}",
                sessionId.ToString(CultureInfo.InvariantCulture), lastMessage));
        }

        /// <summary>
        /// Reports to the base session and also to the exception processor together with the
        /// message text.
        /// </summary>
        private void reportProcessingError(Exception ex, GatewayResponseMessage message)
        {
            ReportProcessingError(ex);

            ExceptionProcessor.Instance.ExceptionOccurred(ex, message.ToString());
        }

        /// <summary>
        /// Raises the event with the raw bytes of an order message, which ProcessMessage posts
        /// apart from the decoded message.
        /// </summary>
        private void onOrderEventMessageReceived(byte[] rawData)
        {
            if (OrderEventMessageReceived != null)
            {
                OrderEventMessageReceived(rawData);
            }
        }

        /// <summary>
        /// ASCII encoding turns any non-ASCII character into '?'. The counter and the log entry
        /// happen only when SendToChannel returns true.
        /// </summary>
        private void sendAndLogGatewayMessage(string xmlMessage, bool containsPassword)
        {
            if (!SendToChannel(PayloadDataType.Gateway, Encoding.ASCII.GetBytes(xmlMessage)))
                return;

            _gwOutboundCounter.Increment();

            if (_logger.IsInfoEnabled)
            {
                string s = containsPassword
                           ? _replacePasswordRegex.Replace(xmlMessage, PASSWORD_REPLACEMENT_STRING)
                           : xmlMessage;
                _logger.Info("Sending XML to Gateway: " + s);
            }
        }

        /// <summary>
        /// The timer is armed only when the queue goes from empty to one; later messages rely on
        /// dequeueOutboundMessage to re-arm it. The critical-limit warning is logged once, when the
        /// count reaches exactly 1000.
        /// </summary>
        private void enqueueOutboundMessage(GatewayXmlRoot xmlMessage)
        {
            lock (_outboundMessagesQueue)
            {
                _outboundMessagesQueue.Enqueue(xmlMessage);
                if (_outboundMessagesQueue.Count == 1)
                {
                    _outboundMessagesThrottlingTimer.Change(OUTBOUND_MESSAGES_THROTTLING_INTERVAL, -1);
                }

                if (_outboundMessagesQueue.Count == 1000)
                {
                    _logger.Warn("Outgoing Gateway requests queue reach critical limit!");
                }
            }
        }

        /// <summary>
        /// Timer callback that takes one message, re-arms the timer inside the lock if more remain,
        /// and sends outside the lock.
        /// </summary>
        private void dequeueOutboundMessage(object state)
        {
            GatewayXmlRoot xmlMessage;
            lock (_outboundMessagesQueue)
            {
                //There is just one producer here so no chance there is no messages left in the queue at producer side.
                //Consumer guaranties to call Dequeue no more than once.
                if (_outboundMessagesQueue.Count == 0)
                {
                    return;
                }

                xmlMessage = _outboundMessagesQueue.Dequeue();
                if (_outboundMessagesQueue.Count != 0)
                {
                    _outboundMessagesThrottlingTimer.Change(OUTBOUND_MESSAGES_THROTTLING_INTERVAL, -1);
                }
            }

            // Messages already queued before a logoff are discarded here.
            if (_ignoreMessagesAfterLogoff)
            {
                _logger.Warn("GatewaySession ignores outgoing command / query taken from queue " + ((GatewayClientToServer)xmlMessage.Item).Item.GetType().Name);
                return;
            }
            
            sendAndLogGatewayMessage(_gatewayTransformer.SerializeGatewayXmlRoot(xmlMessage), false);
        }

        #endregion

        /// <summary>
        /// Clears pending commands and queries so that none is sent after the re-login starts, then
        /// raises ReLoginStarted.
        /// </summary>
        internal void NotifyReLoginStarted()
        {
            lock (_outboundMessagesQueue)
            {
                _outboundMessagesQueue.Clear();
            }

            if (ReLoginStarted != null)
            {
                ReLoginStarted();
            }
        }

        /// <summary>
        /// Forwards the received accounts to AccountsReceived subscribers.
        /// </summary>
        internal void OnAccountsListReceived(AccountData[] accountsList)
        {
            if (AccountsReceived != null)
            {
                AccountsReceived(accountsList);
            }
        }

        /// <summary>
        /// Assumes LoginModule is the GatewayLoginModule that CreateLoginModule builds, and lets it
        /// continue the logon with the given result.
        /// </summary>
        public void NotifyAccountsDataIsReady(bool isSussessfull)
        {
            ((GatewayLoginModule)LoginModule).ProceedWithLogon(isSussessfull);
        }

        /// <summary>
        /// Forces a failover on the outbound channel, passing false.
        /// </summary>
        protected override void ProcessChannelRequiresReconfiguration()
        {
            ((IOutboundChannelInternal)Channel).ForceChannelFailover(false);
        }
    }
}
