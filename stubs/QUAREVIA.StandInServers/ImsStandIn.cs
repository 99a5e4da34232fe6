// Stand-in for the trading platform's instrument metadata server (IMS): answers the login request (the library's
// bit-packed messages through SerializationFactory) of a client whose ROM number and login session token the stand-in
// AuthService issued, and forgets the login at logout; answers from its instrument file (ImsInstruments): symbol
// resolution (an unknown symbol gets the InvalidSymbol error level), batch resolution, metadata by exchange or
// instrument type in chunks, instrument lists and metadata subscriptions with their updates (AddInstrument), search
// conditions and symbol search, the dialect user interface blob, and the sessions and holidays of a commodity.
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.DotNets;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata;
using QUAREVIA.Market.Domain.Metadata.Protocol;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using PayloadDataType = QUAREVIA.Trader.DataAccess.Network.PayloadDataType;
using MessagePayloadType = QUAREVIA.Framework.Domain.DataContract.Communication.PayloadDataType;

namespace QUAREVIA.StandInServers
{
    public sealed class ImsStandIn : NetsStandIn
    {
        /// <summary>NETS subsystem of the IMS (ImsSessionImpl connects to it).</summary>
        public const int Subsystem = 7;

        /// <summary>Error level of a login whose ROM number and token are not of an AuthService session.</summary>
        public const InstrumentResolutionErrorLevel NotAuthenticated = InstrumentResolutionErrorLevel.NoSessionsConfigured;

        private static readonly ISerializationFactory _serialization = new SerializationFactory();

        private readonly AuthServiceStandIn _authService;
        private readonly ImsInstruments _instruments = ImsInstruments.Load();
        private readonly Dictionary<NetsSession, List<InstrumentListRequest>> _listSubscriptions = new Dictionary<NetsSession, List<InstrumentListRequest>>();
        private readonly Dictionary<NetsSession, HashSet<int>> _metadataSubscriptions = new Dictionary<NetsSession, HashSet<int>>();
        private readonly Dictionary<NetsSession, int> _logins = new Dictionary<NetsSession, int>();

        static ImsStandIn()
        {
            MessageRegistrator.RegisterMessages();
        }

        public ImsStandIn(int port, AuthServiceStandIn authService)
            : base(port, Subsystem)
        {
            _authService = authService;
        }

        /// <summary>Gateway trader ids of the logged-in sessions (one for each session).</summary>
        public int[] LoggedInTraders
        {
            get { lock (_logins) { return new List<int>(_logins.Values).ToArray(); } }
        }

        protected override void OnPayload(NetsSession session, short payloadType, byte[] data)
        {
            if (payloadType != (short)PayloadDataType.PackedBinary)
            {
                return;
            }
            foreach (byte[] content in Payload.GetMessages(MessagePayloadType.PackedBinary, data))
            {
                object message = _serialization.Deserialize(content);
                var login = message as Request<LoginRequest>;
                if (login != null)
                {
                    bool authenticated = _authService.IsSession((uint)login.ClientROM, login.LoginSessionToken);
                    if (authenticated)
                    {
                        lock (_logins) { _logins[session] = login.DataToSend.GatewayTraderId; }
                    }
                    reply(session, new Response<LoginResponse>(login,
                        new LoginResponse(authenticated ? InstrumentResolutionErrorLevel.None : NotAuthenticated)));
                }
                else if (message is Request<InstrumentResolutionRequest>)
                {
                    reply(session, resolve((Request<InstrumentResolutionRequest>)message));
                }
                else if (message is Request<BatchInstrumentResolutionRequest>)
                {
                    var request = (Request<BatchInstrumentResolutionRequest>)message;
                    reply(session, new Response<BatchInstrumentResolutionResponse>(request, _instruments.ResolveBatch(request.DataToSend)));
                }
                else if (message is Request<MetadataRequest>)
                {
                    var request = (Request<MetadataRequest>)message;
                    foreach (var chunk in _instruments.Metadata(request.DataToSend))
                    {
                        reply(session, new Response<MetadataResponse>(request, chunk));
                    }
                }
                else if (message is Request<CommoditySessionMetadataRequest>)
                {
                    var request = (Request<CommoditySessionMetadataRequest>)message;
                    reply(session, new Response<MetadataResponse>(request, _instruments.Sessions(request.DataToSend)));
                }
                else if (message is Request<SymbolSearchRequest>)
                {
                    var request = (Request<SymbolSearchRequest>)message;
                    reply(session, new Response<SymbolSearchResponse>(request, _instruments.Search(request.DataToSend)));
                }
                else if (message is Request<SearchConditionsRequest>)
                {
                    var request = (Request<SearchConditionsRequest>)message;
                    reply(session, new Response<SearchConditionsResponse>(request, _instruments.SearchConditions(request.DataToSend)));
                }
                else if (message is Request<DialectUserInterfaceRequest>)
                {
                    var request = (Request<DialectUserInterfaceRequest>)message;
                    reply(session, new Response<DialectUserInterfaceResponse>(request, _instruments.DialectUserInterface(request.DataToSend)));
                }
                else if (message is Request<InstrumentListRequest>)
                {
                    var request = (Request<InstrumentListRequest>)message;
                    followList(session, request.DataToSend);
                    reply(session, new Response<InstrumentListResponse>(request, _instruments.List(request.DataToSend)));
                }
                else if (message is Request<SubscriptionRequest>)
                {
                    var request = (Request<SubscriptionRequest>)message;
                    reply(session, new Response<SubscriptionResponse>(request, subscribe(session, request.DataToSend)));
                }
                else if (message is LogoutMessage)
                {
                    forget(session);
                }
            }
        }

        /// <summary>
        /// Adds an instrument (a line of instruments.txt's format) and sends its update to the sessions that follow its list;
        /// an instrument of a known id replaces it and its metadata update goes to the sessions subscribed to it.
        /// </summary>
        public void AddInstrument(string line)
        {
            var instrument = _instruments.Add(line);
            var metadata = _instruments.Describe(instrument);
            List<NetsSession> listFollowers;
            List<NetsSession> subscribers;
            lock (_listSubscriptions)
            {
                listFollowers = _listSubscriptions.Where(s => s.Value.Any(r => _instruments.InListOf(instrument, listKey(r), r.InstrumentListType)))
                    .Select(s => s.Key).ToList();
                subscribers = _metadataSubscriptions.Where(s => s.Value.Contains(instrument.InstrumentId)).Select(s => s.Key).ToList();
            }
            listFollowers.ForEach(session => reply(session, new InstrumentListItemUpdate(metadata, instrument.InstrumentId, int.MinValue, instrument.CommodityId)));
            subscribers.ForEach(session => reply(session, new MetadataUpdate<MetadataContainer>(metadata)));
        }

        private SubscriptionResponse subscribe(NetsSession session, SubscriptionRequest request)
        {
            var instrument = request.EntityType == MetadataType.InstrumentMetadata ? _instruments.Get(request.EntityId) : null;
            if (instrument == null)
            {
                return new SubscriptionResponse(request.SubscriptionLevel, SubscriptionErrorLevel.InvalidEntityId, request, null);
            }
            lock (_listSubscriptions)
            {
                HashSet<int> ids;
                if (!_metadataSubscriptions.TryGetValue(session, out ids))
                {
                    _metadataSubscriptions[session] = ids = new HashSet<int>();
                }
                if (request.SubscriptionLevel == SubscriptionLevel.MetadataUpdates)
                {
                    ids.Add(instrument.InstrumentId);
                }
                else
                {
                    ids.Remove(instrument.InstrumentId);
                }
            }
            return new SubscriptionResponse(request.SubscriptionLevel, SubscriptionErrorLevel.None, request, _instruments.Describe(instrument));
        }

        private void followList(NetsSession session, InstrumentListRequest request)
        {
            lock (_listSubscriptions)
            {
                List<InstrumentListRequest> lists;
                if (!_listSubscriptions.TryGetValue(session, out lists))
                {
                    _listSubscriptions[session] = lists = new List<InstrumentListRequest>();
                }
                if ((request.ActionType & RequestActionType.UnSubscribeAll) != 0)
                {
                    lists.Clear();
                }
                lists.RemoveAll(r => r.Prefix == request.Prefix && r.InstrumentListType == request.InstrumentListType);
                if ((request.ActionType & RequestActionType.SubscribeToMetadataUpdate) != 0)
                {
                    lists.Add(request);
                }
            }
        }

        private int listKey(InstrumentListRequest request)
        {
            return _instruments.List(request).SymbolPrefixKey;
        }

        private Response<InstrumentResolutionResponse> resolve(Request<InstrumentResolutionRequest> request)
        {
            var data = request.DataToSend;
            var instrument = _instruments.Find(data.InstrumentSymbol, data.SymbolType);
            var response = instrument == null
                ? new InstrumentResolutionResponse(null, 0, InstrumentResolutionErrorLevel.InvalidSymbol, data, data.DialectCode, null)
                : new InstrumentResolutionResponse(_instruments.Describe(instrument), instrument.InstrumentId, InstrumentResolutionErrorLevel.None, data, data.DialectCode, null);
            return new Response<InstrumentResolutionResponse>(request, response);
        }

        private void reply(NetsSession session, ISerializable message)
        {
            var payload = new Payload(MessagePayloadType.PackedBinary);
            payload.AddMessage(_serialization.Serialize(0, message));
            Send(session, (short)PayloadDataType.PackedBinary, payload.Data);
        }

        protected override void OnSessionClosed(NetsSession session)
        {
            forget(session);
        }

        protected override void OnStopped()
        {
            lock (_logins) { _logins.Clear(); }
            lock (_listSubscriptions) { _listSubscriptions.Clear(); _metadataSubscriptions.Clear(); }
        }

        private void forget(NetsSession session)
        {
            lock (_logins) { _logins.Remove(session); }
            lock (_listSubscriptions) { _listSubscriptions.Remove(session); _metadataSubscriptions.Remove(session); }
        }
    }
}
