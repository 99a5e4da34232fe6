// Stand-in for the trading platform's instrument metadata server (IMS), its login part: answers the login request
// (the library's bit-packed messages through SerializationFactory) of a client whose ROM number and login session token
// the stand-in AuthService issued, and forgets the login at logout.
using System.Collections.Generic;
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
                    var payload = new Payload(MessagePayloadType.PackedBinary);
                    payload.AddMessage(_serialization.Serialize(0, new Response<LoginResponse>(login,
                        new LoginResponse(authenticated ? InstrumentResolutionErrorLevel.None : NotAuthenticated))));
                    Send(session, (short)PayloadDataType.PackedBinary, payload.Data);
                }
                else if (message is LogoutMessage)
                {
                    forget(session);
                }
            }
        }

        protected override void OnSessionClosed(NetsSession session)
        {
            forget(session);
        }

        protected override void OnStopped()
        {
            lock (_logins) { _logins.Clear(); }
        }

        private void forget(NetsSession session)
        {
            lock (_logins) { _logins.Remove(session); }
        }
    }
}
