using System;
using System.Collections.Generic;
using System.Diagnostics;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.Network;
using QUAREVIA.Trader.DataAccess.Network.Unicaster;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy;
using QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    /// <summary>
    /// The session of the data server channel of a <see cref="DataServerSessionImpl"/>: its logon asks the data
    /// line for its time and the data categories it supports. The QPAdapter parses each packet that comes in: the
    /// data server's answers go out as data server messages, the quotes as SecBuf messages of the owner.
    /// </summary>
    internal sealed class DataServerSubSession : BaseDataServerSubSession
    {
        private const string SYSTEM_NAME_RESOURCE_ID = "LoginModule.DataServerSystemName";
        private const PayloadDataType DATA_SERVER_PAYLOAD_TYPE = PayloadDataType.LegacyPacket;

        /// <summary>
        /// The NETS subsystem of the data servers (ours: a stand-in data server must listen on it).
        /// </summary>
        internal const int DATA_SERVER_SUBSYSTEM = 2;

        private readonly DataServerSessionImpl _owner;

        public DataServerSubSession(DataServerSessionImpl owner)
            : base(SYSTEM_NAME_RESOURCE_ID)
        {
            _owner = owner;
            SetPortFromConfig();
        }

        protected override UnicasterChannels ChannelName
        {
            get { return UnicasterChannels.DataServer; }
        }

        protected override PayloadDataType[] PayloadTypes
        {
            // A new array on each read; the base class sends every request with the first entry.
            get { return new[] { DATA_SERVER_PAYLOAD_TYPE }; }
        }

        protected override int Subsystem
        {
            [DebuggerStepThrough]
            get { return DATA_SERVER_SUBSYSTEM; }
        }

        internal void Configure(ICollection<string> servers, SecurityToken securityToken)
        {
            ConfigureChannel(servers, securityToken);
        }

        public uint SendLineTimeUpdateRequest()
        {
            return SendRequest(ClientDataRequestType.LineTimeUpdate);
        }

        /// <summary>
        /// Asks which real-time data categories the data server supports (the bid/ask quantities).
        /// </summary>
        public uint SendRealTimeDataFilteringRequest()
        {
            return SendRequest(ClientDataRequestType.RealTimeDataFilteringRequest, (uint)RTDataRequestSubType.DataCategorySupportRequest, (uint)RTDataCategory.BBAQuantity);
        }

        /// <summary>
        /// The data line did not answer the logon after a reconnection: ask for other servers.
        /// </summary>
        public void ProcessReloginFailed()
        {
            // Goes the same way as a reconfiguration: the owner raises BalancingRequired.
            ProcessChannelRequiresReconfiguration();
        }

        public void NotifyFirstTimeStamp(DateTime stamp)
        {
            _owner.NotifyFirstTimeStamp(stamp);
        }

        internal override BaseLoginModule CreateLoginModule()
        {
            return new DataServerLoginModule(this);
        }

        protected override void ProcessMessage(PayloadBase payload)
        {
            try
            {
                // The parse result must be a LinkedList<object>; anything else throws here and is
                // reported below.
                var parsed = (LinkedList<object>)ComponentHome<IDataLineParserFactory>.GetComponent().GetSerializationFactory().Deserialize(payload.Data);
                var data = new List<IDataServerData>();
                var quotes = new LinkedList<object>();
                // IDataServerData items go to request matching, everything else is a quote; each
                // keeps its order.
                foreach (object item in parsed)
                {
                    var dataServerData = item as IDataServerData;
                    if (dataServerData != null)
                    {
                        data.Add(dataServerData);
                    }
                    else
                    {
                        quotes.AddLast(item);
                    }
                }
                // An empty part raises nothing.
                if (data.Count > 0)
                {
                    // In a packet with both, data server messages are reported before the quotes.
                    ProcessDataServerData(data.ToArray());
                }
                if (quotes.Count > 0)
                {
                    _owner.NotifySecBufMessage(quotes);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Rethrown so a thread abort never reaches ReportProcessingError.
                throw;
            }
            catch (Exception ex)
            {
                // A packet that fails to parse is reported, and the exception does not leave
                // ProcessMessage.
                ReportProcessingError(ex);
            }
        }

        protected override void ProcessChannelRequiresReconfiguration()
        {
            // ChangeLocation is passed through to the owner's balancing event.
            _owner.NotifyBalancingRequired(ChangeLocation);
        }

        protected override IFailoverStrategyFactory CreateLoginFailoverStrategyFactory()
        {
            // Only without DataServerOverride does the login use the balancing failover factory;
            // with it, the base one.
            if (!Core.Config.Configuration.DataServerOverride)
            {
                return new LoginFailoverStrategyWithBalancingFactory();
            }
            return base.CreateLoginFailoverStrategyFactory();
        }

        protected override IFailoverStrategyFactory CreateReloginFailoverStrategyFactory()
        {
            // The flag is true exactly when DataServerOverride is off, as in the login choice
            // above.
            return new ReloginFailoverStrategyFactory(!Core.Config.Configuration.DataServerOverride);
        }
    }
}
