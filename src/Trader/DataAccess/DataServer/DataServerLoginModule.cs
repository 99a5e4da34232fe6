/*
 * Runs the data server part of logon. It subscribes to the session's data server messages, sends a
 * LineTimeUpdate request and remembers its token, then sends a real-time filtering request.
 * Incoming batches are walked by a nested visitor, and logon completes only when a
 * LineTimeUpdateResponse with that same token arrives; its timestamp is handed to the session
 * first. An error reply for that token ends the wait instead: a failed relogin is reported to the
 * session if already logged in, otherwise login fails with a DataServerConnectionTimeoutException.
 * Success, that error and Logoff each unsubscribe the handler.
 */
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    internal sealed class DataServerLoginModule : BaseLoginModule
    {
        // The session that owns this login module
        private readonly DataServerSubSession _session;

        /// <summary>
        /// Token of the latest LineTimeUpdate request, used to match both its reply and its error;
        /// it is overwritten on every Logon.
        /// </summary>
        private uint _lineTimeUpdateRequestToken;

        public DataServerLoginModule(DataServerSubSession session)
            : base(session)
        {
            _session = session;
        }

        public override void Logon()
        {
            // The handler is attached before the request is sent, so a fast reply cannot arrive
            // before anyone is listening.
            _session.DataServerMessageReceived += dataServerMessageReceived;

            _lineTimeUpdateRequestToken = _session.SendLineTimeUpdateRequest();

            _session.SendRealTimeDataFilteringRequest();
        }

        [System.Diagnostics.DebuggerStepThrough]
        public override void Reset()
        {
            // Cancels by the stored token, which is 0 until the first Logon.
            BaseDataServerSubSession.CancelPendingRequest(_lineTimeUpdateRequestToken);
        }

        public override void Logoff()
        {
            base.Logoff();
            // Detaching here stops a late reply from completing a logon after logoff has begun.
            unsubscribeFromDataServerMessage();
            NotifyLogoffCompleted();
        }

        private void dataServerMessageReceived(object sender, ClientResponseEventArgs<IDataServerData[]> args)
        {
            if (args.Exception != null)
            {
                // Errors carrying any other token, including one for the filtering request, are
                // ignored and the wait continues.
                if (_lineTimeUpdateRequestToken == args.RequestData.Token)
                {
                    unsubscribeFromDataServerMessage();

                    // in case of relogin, do not fail  
                    if (IsLoggedIn)
                    {
                        _session.ProcessReloginFailed();
                    }
                    else
                    {
                        NotifyLoginFailed(new DataServerConnectionTimeoutException("Failed to receive LineTimeUpdate response from DataServer during logon.", args.Exception));
                    }
                }
            }
            else if (args.Data != null)
            {
                // The visitor carries the token so that replies to older LineTimeUpdate requests
                // cannot complete this logon.
                var visitor = new LineTimeUpdateVisitor(this, _lineTimeUpdateRequestToken);
                foreach (IDataServerData data in args.Data)
                {
                    data.AcceptDataServerDataVisitor(visitor);
                }
            }
        }

        private void notifyFirstTimeStamp(System.DateTime stamp)
        {
            _session.NotifyFirstTimeStamp(stamp);
        }

        private void unsubscribeFromDataServerMessage()
        {
            _session.DataServerMessageReceived -= dataServerMessageReceived;
        }

        /// <summary>
        /// Overrides only the LineTimeUpdateResponse visit; every other data type falls through to
        /// BaseDataServerDataVisitor.
        /// </summary>
        private sealed class LineTimeUpdateVisitor : BaseDataServerDataVisitor
        {
            private readonly DataServerLoginModule _dataServerLoginModule;
            private readonly uint _requestToken;

            public LineTimeUpdateVisitor(DataServerLoginModule dataServerLoginModule, uint requestToken)
            {
                _dataServerLoginModule = dataServerLoginModule;
                _requestToken = requestToken;
            }

            public override void VisitLineTimeUpdateResponse(LineTimeUpdateResponse response)
            {
                if (response.Token == _requestToken)
                {
                    _dataServerLoginModule.unsubscribeFromDataServerMessage();
                    // The first timestamp reaches the session before logon is reported complete.
                    _dataServerLoginModule.notifyFirstTimeStamp(response.TimeStamp);
                    _dataServerLoginModule.NotifyLogonCompleted();
                }
            }
        }
    }
}
