/*
 * Logical session to the instrument metadata server. It serializes outgoing messages into
 * packed-binary payloads and dispatches incoming messages to handlers keyed by their exact runtime
 * type. The static constructor creates the shared serialization factory and registers message
 * types, including LogoutMessage, before any instance exists. ProcessMessage splits each received
 * payload into messages, deserializes them and posts the matching handler to Synchronizer.Context,
 * so handlers run there rather than on the receiving thread. The login module from
 * CreateLoginModule registers its response handler here and calls NotifyRelogon. Channel
 * reconfiguration raises BalancingRequired, and the IMSOverride setting chooses the failover
 * strategy factories.
 */
namespace QUAREVIA.Trader.DataAccess.IMS
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using AuthServiceWebReference;
    using Core.ComponentFramework;
    using Core.Logger;
    using Core.Utility;
    using Market.Domain.Metadata;
    using Network.Unicaster.FailoverStrategy;

    using Framework.Domain.Data;
    using Framework.Domain.Data.Communication;
    using Framework.Domain.DataContract;
    using Network;
    using Network.Unicaster;
    using SessionManager.Session;
    using SessionManager.Session.LoginModule;

    internal sealed class ImsSessionImpl : BaseLogicalSession, IImsSession, IConfigurableSession
    {
        private const string SYSTEM_NAME_RESOURCE_ID = "LoginModule.ImsSystemName";
        private const ServiceTypes SESSION_SERVICE_TYPE = ServiceTypes.MetadataServer;
        /// <summary>
        /// Shared by all instances and assigned only in the static constructor.
        /// </summary>
        private static readonly ISerializationFactory _serializationFactory;
        private const PayloadDataType IMS_PAYLOAD_TYPE_CLIENT = PayloadDataType.PackedBinary;
        private const Framework.Domain.DataContract.Communication.PayloadDataType IMS_PAYLOAD_TYPE_SERVER = Framework.Domain.DataContract.Communication.PayloadDataType.PackedBinary;
        /// <summary>
        /// Maps each concrete message type to one delegate. Repeated registrations for the same
        /// type are combined into a multicast delegate.
        /// </summary>
        private readonly IDictionary<Type, Action<ISerializable>> _messageHandlers = new Dictionary<Type, Action<ISerializable>>();

        public event EventHandler<BalancingRequiredEventArgs> BalancingRequired;

        public ImsSessionImpl()
            : base(SYSTEM_NAME_RESOURCE_ID)
        {
            SetPortFromConfig();
        }

        static ImsSessionImpl()
        {
            _serializationFactory = new SerializationFactory();

            // Message types must be registered before ProcessMessage deserializes anything. Doing
            // it in the static constructor guarantees that order.
            MessageRegistrator.RegisterMessages();
            SerializationFactory.RegisterMessage((MessageType)Protocol.FunctionGroup.Core, (byte)Protocol.CoreMessage.Logout, typeof(LogoutMessage));
        }

        protected override UnicasterChannels ChannelName
        {
            get { return UnicasterChannels.InstrumentMetadataServer; }
        }

        protected override PayloadDataType[] PayloadTypes
        {
            get
            {
                return new[] { IMS_PAYLOAD_TYPE_CLIENT };
            }
        }

        protected override int Subsystem
        {
            [DebuggerStepThrough]
            get { return 7; }
        }

        void IConfigurableSession.Configure(ICollection<string> servers, SecurityToken securityToken)
        {
            ConfigureChannel(servers, securityToken);
        }

        ServiceTypes IConfigurableSession.ServiceType
        {
            get
            {
                return ServiceTypes.MetadataServer;
            }
        }

        public void RegisterImsMessageHandler(Type messageType, Action<ISerializable> handler)
        {
            // A second handler for the same type is chained onto the existing delegate instead of
            // replacing it.
            if (_messageHandlers.ContainsKey(messageType))
            {
                _messageHandlers[messageType] += handler;
                return;
            }

            _messageHandlers.Add(messageType, handler);
        }

        public void UnregisterImsMessageHandler(Type messageType, Action<ISerializable> handler)
        {
            if (_messageHandlers.ContainsKey(messageType))
            {
                // Removing the last handler leaves the key mapped to a null delegate, which
                // callMessageHandlerAsync skips.
                _messageHandlers[messageType] -= handler;
            }
        }

        [DebuggerStepThrough]
        public void SendRequest<TRequestData>(Request<TRequestData> request) where TRequestData : ISerializable
        {
            SendMessage(request);
        }

        public event Action Relogon;

        public void SendMessage(ISerializable message)
        {
            var logger = ComponentHome<ILogger>.GetComponent();
            // The log text is built only when the connection is available and IMS logging is
            // enabled.
            if (ConnectionAvailable && logger.IsImsLoggingEnabled)
            {
                logger.Debug("Sending message to IMS: " + message);
            }

            // The message is serialized by the shared factory and wrapped as the single message of
            // a new payload before it goes to the channel.
            var payloadData = createPayloadData(_serializationFactory.Serialize(0, message));

            SendToChannel(IMS_PAYLOAD_TYPE_CLIENT, payloadData);
        }

        internal override BaseLoginModule CreateLoginModule()
        {
            return new ImsLoginModule(this);
        }

        private void callMessageHandlerAsync(object message)
        {
            Action<ISerializable> handler;
            var messageType = message.GetType();
            // The lookup uses the exact runtime type, so a handler registered for a base type does
            // not receive derived messages.
            if (_messageHandlers.TryGetValue(messageType, out handler))
            {
                // Messages are dropped while the framework lifecycle does not report IsWorking.
                if (handler != null && ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking)
                {
                    // The handler delegate is captured now, and Post queues the call to run later
                    // on the synchronizer context.
                    Synchronizer.Context.Post(obj => handler(message as ISerializable), null);
                }
            }
        }

        private void reportProcessingError(Exception ex, PayloadBase payload)
        {
            ReportProcessingError(ex);
            ExceptionProcessor.Instance.ExceptionOccurred(ex, payload.Data);
        }

        protected override void ProcessMessage(PayloadBase payload)
        {
            try
            {
                var messages = Payload.GetMessages(IMS_PAYLOAD_TYPE_SERVER, payload.Data);

                var logger = ComponentHome<ILogger>.GetComponent();

                foreach (var content in messages)
                {
                    var message = _serializationFactory.Deserialize(content);
                    if (logger.IsImsLoggingEnabled)
                    {
                        logger.Debug("Received Dialogue Message: " + message);
                    }

                    callMessageHandlerAsync(message);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // ThreadAbortException is rethrown so that it is not reported as an ordinary
                // processing error.
                throw;
            }
            catch (Exception ex)
            {
                // A failure on any message stops processing of the rest of this payload. The error
                // is reported together with the raw payload bytes.
                reportProcessingError(ex, payload);
            }
        }

        protected override void ProcessChannelRequiresReconfiguration()
        {
            // Copying the event to a local means an unsubscribe between the null check and the
            // call cannot cause a null invocation.
            EventHandler<BalancingRequiredEventArgs> balancingRequired = BalancingRequired;
            if (balancingRequired != null)
            {
                balancingRequired(this, new BalancingRequiredEventArgs(ServiceTypes.MetadataServer, ChangeLocation));
            }
        }

        protected override IFailoverStrategyFactory CreateLoginFailoverStrategyFactory()
        {
            // Without IMSOverride, login failover uses the balancing-aware factory. With
            // IMSOverride set, the base session's default is used.
            if (!Core.Config.Configuration.IMSOverride)
            {
                IFailoverStrategyFactory failoverStrategyFactory = new LoginFailoverStrategyWithBalancingFactory();
                return failoverStrategyFactory;
            }

            return base.CreateLoginFailoverStrategyFactory();
        }

        protected override IFailoverStrategyFactory CreateReloginFailoverStrategyFactory()
        {
            // The relogin factory receives the inverse of IMSOverride.
            return new ReloginFailoverStrategyFactory(!Core.Config.Configuration.IMSOverride);
        }

        private static byte[] createPayloadData(byte[] message)
        {
            // The outgoing container uses the server payload type constant. Both payload type
            // constants are PackedBinary.
            var payloadForSend = new Payload(IMS_PAYLOAD_TYPE_SERVER);
            payloadForSend.AddMessage(message);
            return payloadForSend.Data;
        }

        internal void NotifyRelogon()
        {
            // Same local-copy pattern as for BalancingRequired, so a concurrent unsubscribe cannot
            // cause a null invocation.
            var relogon = Relogon;
            if (relogon != null)
            {
                relogon();
            }
        }
    }
}
