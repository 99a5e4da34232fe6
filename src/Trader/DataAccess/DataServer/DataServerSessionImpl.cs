/*
 * Wraps one DataServerSubSession and re-raises its answers, state changes and connection failures
 * as its own events, with itself as sender. The subsession calls back into the Notify methods for
 * time stamps, quotes and balancing. Each Send method turns its arguments into a request type plus
 * a list of uint parameters, and returns the token that the answers carry. The state, connection
 * and naming properties read straight from the subsession.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    /// <summary>
    /// The market data session: sends the master table, filter list, real-time filtering and DOM requests
    /// to the data server over its <see cref="DataServerSubSession"/> and reports the answers. Its servers come
    /// from the balancing of the logon; after a reconnection it asks its users to subscribe again.
    /// </summary>
    internal sealed class DataServerSessionImpl : IDataServerSession, IConfigurableSession
    {
        private readonly DataServerSubSession _dataServerSubSession;
        /// <summary>
        /// True after a Connected state until Closed or NotConnected; any other state leaves it
        /// unchanged, so a reconnection can be told apart from a first connection.
        /// </summary>
        private bool _wasConnected;

        public DataServerSessionImpl()
        {
            // The handlers are attached once here and never detached; the subsession keeps this
            // instance so it can report time stamps, quotes and balancing.
            _dataServerSubSession = new DataServerSubSession(this);
            _dataServerSubSession.DataServerMessageReceived += processDataServerMessage;
            _dataServerSubSession.StateChanged += processStateChanged;
            _dataServerSubSession.ConnectionFailed += processConnectionFailed;
        }

        public event EventHandler<ClientResponseEventArgs<IDataServerData[]>> DataServerMessage;
        public event EventHandler<ClientResponseEventArgs<LinkedList<object>>> SecBufMessage;
        public event EventHandler<QUAREVIAEventArgs<DateTime>> FirstTimeStampReceived;
        public event EventHandler NeedResubscribe;
        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;
        public event EventHandler<BalancingRequiredEventArgs> BalancingRequired;

        public LogicalSessionStates State
        {
            get { return _dataServerSubSession.State; }
        }

        public bool IsConnected
        {
            get { return _dataServerSubSession.IsConnected; }
        }

        public bool ConnectionAvailable
        {
            get { return _dataServerSubSession.ConnectionAvailable; }
        }

        public bool IsClosed
        {
            get { return _dataServerSubSession.IsClosed; }
        }

        public string HostName
        {
            get { return _dataServerSubSession.HostName; }
        }

        public ConnectionQuality ConnectionQuality
        {
            get { return _dataServerSubSession.ConnectionQuality; }
        }

        public string SystemName
        {
            get { return _dataServerSubSession.SystemName; }
        }

        public ServiceTypes ServiceType
        {
            get { return ServiceTypes.DataServer; }
        }

        public void Connect()
        {
            _dataServerSubSession.Connect();
        }

        public void Disconnect()
        {
            _dataServerSubSession.Disconnect();
        }

        public void Configure(ICollection<string> servers, SecurityToken securityToken)
        {
            _dataServerSubSession.Configure(servers, securityToken);
        }

        public uint SendRequestContractList(uint cNum)
        {
            // Parameters in order: the master table sub-request, then the contract number.
            return _dataServerSubSession.SendRequest(ClientDataRequestType.MasterTableData3, (uint)MTRequestType.ContractListByNumber, cNum);
        }

        public uint SendRealTimeDataFilteringRequest(uint cNum, bool flag)
        {
            // Parameters in order: the filter update subtype, the bid/ask quantity category, the
            // contract number and the on or off flag.
            return _dataServerSubSession.SendRequest(ClientDataRequestType.RealTimeDataFilteringRequest,
                (uint)RTDataRequestSubType.DataFilterUpdateRequest, (uint)RTDataCategory.BBAQuantity, cNum,
                (uint)(flag ? RTDataFilterUpdateFlag.On : RTDataFilterUpdateFlag.Off));
        }

        public uint SendFilterListRequest(uint cNum, bool subscribe)
        {
            // Sends the add-list or delete-list form for one contract and returns its token, so
            // the answer is matched to this request.
            return _dataServerSubSession.SendRequest(ClientDataRequestType.FilterListRequest3, filterListType(subscribe), cNum);
        }

        public void SendFilterListRequestForUnsubscribe(uint[] cNums)
        {
            if (cNums.Length == 0 || !_dataServerSubSession.ConnectionAvailable)
            {
                // the data server forgot the filter list of the dropped connection: there is nothing to remove
                return;
            }
            // The list type goes first and the contracts follow: cNums {7, 9} gives {delete-list
            // type, 7, 9}.
            var parameters = new uint[cNums.Length + 1];
            parameters[0] = filterListType(false);
            cNums.CopyTo(parameters, 1);
            // Cancelled at once, so the answer is reported with no request and no timeout is ever
            // reported for it.
            BaseDataServerSubSession.CancelPendingRequest(_dataServerSubSession.SendRequest(ClientDataRequestType.FilterListRequest3, parameters));
        }

        public uint SendDomRequest(bool flag, int invariantId)
        {
            // The subscribe or unsubscribe flag comes first, then the id cast to uint.
            return _dataServerSubSession.SendRequest(ClientDataRequestType.DOMBookInfo,
                (uint)(flag ? DOMBookRequestFlag.Subscribe : DOMBookRequestFlag.Unsubscribe), (uint)invariantId);
        }

        internal void NotifyFirstTimeStamp(DateTime stamp)
        {
            raise(FirstTimeStampReceived, new QUAREVIAEventArgs<DateTime>(stamp));
        }

        internal void NotifySecBufMessage(LinkedList<object> quotes)
        {
            raise(SecBufMessage, new ClientResponseEventArgs<LinkedList<object>>(null, quotes));
        }

        internal void NotifyBalancingRequired(bool changeLocation)
        {
            // Tells listeners that the data server needs new servers; changeLocation comes from
            // the subsession.
            raise(BalancingRequired, new BalancingRequiredEventArgs(ServiceTypes.DataServer, changeLocation));
        }

        private static uint filterListType(bool subscribe)
        {
            // Combines the contracts flag with add or delete, so every request in one direction
            // uses the same value.
            return (uint)(FilterListTypes.ContractsInv | (subscribe ? FilterListTypes.AddList : FilterListTypes.DeleteList));
        }

        private void processDataServerMessage(object sender, ClientResponseEventArgs<IDataServerData[]> e)
        {
            raise(DataServerMessage, e);
        }

        private void processStateChanged(object sender, StateChangedEventArgs e)
        {
            // Listeners see the new state before any resubscribe request.
            raise(StateChanged, e);
            if (e.State == LogicalSessionStates.Connected)
            {
                // NeedResubscribe is raised only for a Connected that follows an earlier Connected
                // with no Closed or NotConnected between them. Connected, another state, Connected
                // raises it; Connected, Closed, Connected does not.
                if (_wasConnected)
                {
                    EventHandler needResubscribe = NeedResubscribe;
                    if (needResubscribe != null)
                    {
                        needResubscribe(this, EventArgs.Empty);
                    }
                }
                _wasConnected = true;
            }
            else if (e.State == LogicalSessionStates.Closed || e.State == LogicalSessionStates.NotConnected)
            {
                _wasConnected = false;
            }
        }

        private void processConnectionFailed(object sender, ConnectionFailedEventArgs e)
        {
            raise(ConnectionFailed, e);
        }

        /// <summary>
        /// The handler is read once by the caller and passed in; sending with this instance lets
        /// listeners see the session rather than its subsession.
        /// </summary>
        private void raise<TArgs>(EventHandler<TArgs> handler, TArgs args) where TArgs : EventArgs
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
