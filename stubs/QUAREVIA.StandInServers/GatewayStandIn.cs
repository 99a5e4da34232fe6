// Stand-in for the trading platform's order-routing gateway: logs the listed traders on and off over NETS with the
// gateway XML messages (password requests for the password and, when the trader has them, a one-time and a text
// password; the trader agreement; password change; logoff), gives their FCMs and accounts from gateway.txt, answers the
// data list queries and collateral inquiries from the data lists of gateway.txt (GatewayTables; the current-day fills with
// those of its order book) for the trader's accounts,
// answers order actions and current-day order queries from its order book (GatewayOrderBook), leaves the kinds of them it is told to unanswered, and
// sends forced logoffs, environment changes, balance changes and price changes (filling the orders they reach) on demand.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using QUAREVIA.DotNets;
using QUAREVIA.e2ee;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Network;

namespace QUAREVIA.StandInServers
{
    public sealed class GatewayStandIn : NetsStandIn
    {
        /// <summary>Failure message of a logon with a user name or password that is not listed.</summary>
        public const string LogonFailedMessage = "Invalid user name or password.";
        public const string PasswordChangeFailedMessage = "Old password is incorrect.";
        public const string PasswordNotChangedMessage = "New password must differ from the old one.";
        public const string Version = "5.0";
        /// <summary>Name of the collateral inquiries for <see cref="LeaveUnanswered"/>.</summary>
        public const string CollateralInquiry = "collateral";
        /// <summary>Name of the current-day order queries for <see cref="FailQueries"/>.</summary>
        public const string CurrentDayOrderQuery = "currentdayorder";

        private const int LOCATION_ID = 1;
        private const string STATIC_REQUEST = "1";
        private const string ONETIME_REQUEST = "2";
        private const string TEXT_REQUEST = "3";
        private const string OLD_REQUEST = "4";
        private const string NEW_REQUEST = "5";

        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(GatewayXmlRoot));
        private static readonly XmlSerializerNamespaces _noNamespaces = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, string.Empty) });

        private enum Stage
        {
            None,
            Passwords,
            Agreement,
            LoggedOn,
            ChangingPassword,
        }

        private sealed class Session
        {
            public NetsSession Nets;
            public GatewayTrader Trader;
            public Stage Stage;
            public int SessionId;
            public string Token;
            public string Key;
        }

        private readonly IList<GatewayTrader> _traders;
        private readonly GatewayTables _tables;
        private readonly GatewayOrderBook _orderBook;
        private readonly Dictionary<NetsSession, Session> _sessions = new Dictionary<NetsSession, Session>();
        private readonly HashSet<string> _unanswered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _failing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private int _lastSessionId;
        private int _unansweredCount;

        public GatewayStandIn(int port, int subsystemId, IList<GatewayTrader> traders, GatewayTables tables = null)
            : base(port, subsystemId)
        {
            _traders = traders;
            _tables = tables ?? GatewayTables.Load();
            _orderBook = new GatewayOrderBook(_tables);
        }

        public IList<GatewayTrader> Traders
        {
            get { return _traders; }
        }

        /// <summary>Names of the traders of the logged-on sessions (one for each session).</summary>
        public string[] LoggedOnTraders
        {
            get { lock (_sessions) { return loggedOn(null).Select(s => s.Trader.Listed.Name).ToArray(); } }
        }

        /// <summary>The trader of the logged-on session with this session id and token (as the logon result gave them); null: none.</summary>
        public ListedTrader LoggedOnTrader(string sessionId, string sessionToken)
        {
            lock (_sessions)
            {
                Session session = loggedOn(null).FirstOrDefault(s => s.SessionId.ToString(CultureInfo.InvariantCulture) == sessionId && s.Token == sessionToken);
                return session == null ? null : session.Trader.Listed;
            }
        }

        /// <summary>How many queries and inquiries were left unanswered.</summary>
        public int UnansweredCount
        {
            get { lock (_sessions) { return _unansweredCount; } }
        }

        /// <summary>
        /// Leaves the queries of the list type (e.g. "getpreviousbalances"), or the collateral inquiries
        /// (<see cref="CollateralInquiry"/>), unanswered from now on; or answers them again.
        /// </summary>
        public void LeaveUnanswered(string request, bool unanswered = true)
        {
            include(_unanswered, request, unanswered);
        }

        /// <summary>
        /// Answers the queries of the list type, or the current-day order queries (<see cref="CurrentDayOrderQuery"/>),
        /// with an error from now on; or answers them again.
        /// </summary>
        public void FailQueries(string request, bool fail = true)
        {
            include(_failing, request, fail);
        }

        private void include(HashSet<string> requests, string request, bool included)
        {
            lock (_sessions)
            {
                if (included)
                {
                    requests.Add(request);
                }
                else
                {
                    requests.Remove(request);
                }
            }
        }

        /// <summary>
        /// Logs the trader's sessions off with a FORCEDLOGOFF; returns how many there were.
        /// </summary>
        public int ForceLogoff(string traderName, string message)
        {
            lock (_sessions)
            {
                Session[] sessions = loggedOn(traderName).ToArray();
                foreach (Session session in sessions)
                {
                    send(session, new GatewayForcedLogOff { Message = message });
                    session.Stage = Stage.None;
                }
                return sessions.Length;
            }
        }

        /// <summary>
        /// Sends an environment change of the type (e.g. "current_day_balance") with the trader's FCMs and accounts and the
        /// data lists to its logged-on sessions; returns how many there were.
        /// </summary>
        public int SendEnvironmentChange(string traderName, string changeType, params GatewayDataList[] additionalData)
        {
            lock (_sessions)
            {
                Session[] sessions = loggedOn(traderName).ToArray();
                foreach (Session session in sessions)
                {
                    send(session, new GatewayEnvironmentChange
                    {
                        ChangeType = changeType,
                        MessageId = Guid.NewGuid().ToString(),
                        IsLastChunk = GatewayBoolean.Item1,
                        AdditionalData = additionalData,
                        FCMs = session.Trader.FCMs.ToArray()
                    });
                }
                return sessions.Length;
            }
        }

        /// <summary>
        /// Sends an account_authorization environment change that takes the trader's authorization to the account away, or
        /// gives it back, to the logged-on sessions of the account's trader; returns how many there were.
        /// </summary>
        public int ChangeAuthorization(int accountId, bool authorized)
        {
            string account = accountId.ToString(CultureInfo.InvariantCulture);
            return SendEnvironmentChange(traderOf(account).Listed.Name, "account_authorization",
                dataList("account_authorization", new[] { "gwacctid", "authorized" }, new[] { account, authorized ? "1" : "0" }));
        }

        /// <summary>
        /// Sends a statement_event_ex environment change for the account, the statement of the day cut off now, to the
        /// logged-on sessions of its trader: the orders list names the account's orders still working in the order book, which
        /// the statement keeps; returns how many sessions there were.
        /// </summary>
        public int SendStatement(int accountId)
        {
            string account = accountId.ToString(CultureInfo.InvariantCulture);
            DateTime now = DateTime.UtcNow;
            return SendEnvironmentChange(traderOf(account).Listed.Name, "statement_event_ex",
                dataList("date", new[] { "gwacctid", "date", "timestamp", "reconflag", "cutofftimestamp" },
                    new[] { account, now.Date.ToGatewayString(), now.ToGatewayString(), "0", now.ToGatewayString() }),
                dataList("orders", new[] { "gworderid" }, _orderBook.Working(account).Select(id => new[] { id }).ToArray()));
        }

        /// <summary>
        /// Sets a value of the account's balance in a currency and of its collateral report (column of the
        /// getpreviousbalances or collateral list, e.g. "balance", "totalmargin", "purchasingpower") and sends a
        /// current_day_balance environment change to the logged-on sessions of the account's trader; returns how many there were.
        /// </summary>
        public int ChangeBalance(int accountId, string currency, string column, decimal value)
        {
            string account = accountId.ToString(CultureInfo.InvariantCulture);
            string text = value.ToString(CultureInfo.InvariantCulture);
            string table = _tables.Columns("collateral").Contains(column) ? "collateral" : "getpreviousbalances";
            _tables.Set(table, column, text, new KeyValuePair<string, string>("gwacctid", account), new KeyValuePair<string, string>("currency", currency));
            return SendEnvironmentChange(traderOf(account).Listed.Name, "current_day_balance");
        }

        /// <summary>
        /// Sets the stand-in's price of an instrument (e.g. "F.US.EP"): the working limit and stop orders it reaches fill and
        /// their order events go to the logged-on sessions of their traders; returns how many events were sent.
        /// </summary>
        public int SetPrice(string instrument, decimal price)
        {
            lock (_sessions)
            {
                int sent = 0;
                foreach (KeyValuePair<string, GatewayOrderEvent> change in _orderBook.SetPrice(instrument, price))
                {
                    foreach (Session session in loggedOn(change.Key).ToArray())
                    {
                        send(session, change.Value);
                        sent++;
                    }
                }
                return sent;
            }
        }

        protected override void OnPayload(NetsSession nets, short payloadType, byte[] data)
        {
            if (payloadType != (short)PayloadDataType.Gateway)
            {
                return;
            }
            var request = deserialize(data).Item as GatewayClientToServer;
            if (request == null)
            {
                return;
            }

            lock (_sessions)
            {
                Session session;
                if (!_sessions.TryGetValue(nets, out session))
                {
                    session = new Session { Nets = nets };
                    _sessions.Add(nets, session);
                }

                var logon = request.Item as GatewayLogonClient;
                if (logon != null)
                {
                    processLogon(session, logon);
                }
                else if (request.Item is GatewayLogOff && session.Stage != Stage.None)
                {
                    send(session, new GatewayLogOffAck { Success = GatewayBoolean.Item1 });
                    session.Stage = Stage.None;
                }
                else if (request.Item is GatewayQuery && session.Stage == Stage.LoggedOn && !session.Trader.PasswordExpired)
                {
                    var query = (GatewayQuery)request.Item;
                    var list = query.Item as QLISTType;
                    string name = list != null ? list.qtype : query.Item is GatewayQueryCurrentDayOrder ? CurrentDayOrderQuery : null;
                    if (name != null && _failing.Contains(name))
                    {
                        send(session, new GatewayQueryResponse
                        {
                            QueryId = query.QueryId, ErrorCode = "1", IsLastChunk = GatewayBoolean.Item1, Message = new GatewayMessageText { Text = "The query failed." }
                        });
                    }
                    else if (!leftUnanswered(list == null ? null : list.qtype))
                    {
                        send(session, answer(session, query));
                    }
                }
                else if (request.Item is GatewayCollateralInquiry && session.Stage == Stage.LoggedOn && !session.Trader.PasswordExpired
                         && !leftUnanswered(CollateralInquiry))
                {
                    send(session, collateralReport(session, (GatewayCollateralInquiry)request.Item));
                }
                else if (request.Item is GatewayOrderAction && session.Stage == Stage.LoggedOn && !session.Trader.PasswordExpired)
                {
                    GatewayOrderEvent orderEvent = _orderBook.Process(session.Trader, (GatewayOrderAction)request.Item);
                    if (orderEvent != null)
                    {
                        send(session, orderEvent);
                    }
                }
            }
        }

        protected override void OnSessionClosed(NetsSession nets)
        {
            lock (_sessions)
            {
                _sessions.Remove(nets);
            }
        }

        protected override void OnStopped()
        {
            lock (_sessions)
            {
                _sessions.Clear();
            }
        }

        private bool leftUnanswered(string request)
        {
            if (request == null || !_unanswered.Contains(request))
            {
                return false;
            }
            _unansweredCount++;
            return true;
        }

        private void processLogon(Session session, GatewayLogonClient logon)
        {
            if (logon.LogonInit != null)
            {
                session.Trader = logon.LogonInit.Source == null ? null : GatewayTrader.Find(_traders, logon.LogonInit.Source.UserName);
                session.Stage = Stage.Passwords;
                session.SessionId = 0;
                session.Key = Guid.NewGuid().ToString("N");
                send(session, new GatewayLogonServer { PasswordRequest = logonPasswordRequests(session) });
            }
            else if (logon.LogonAbort != null || logon.PasswordChangeAbort != null)
            {
                session.Stage = session.Stage == Stage.ChangingPassword ? Stage.LoggedOn : Stage.None;
            }
            else if (logon.PasswordResponse != null && session.Stage == Stage.Passwords)
            {
                checkLogonPasswords(session, logon.PasswordResponse);
            }
            else if (logon.TraderAgreementAcceptance != null && session.Stage == Stage.Agreement)
            {
                session.Trader.AgreementAccepted = true;
                logOn(session);
            }
            else if (logon.PasswordChangeInit != null && session.Stage == Stage.LoggedOn)
            {
                session.Stage = Stage.ChangingPassword;
                session.Key = Guid.NewGuid().ToString("N");
                send(session, new GatewayLogonServer
                {
                    PasswordRequest = new[] { passwordRequest(session, OLD_REQUEST, GatewayPasswordType.Old, "Old password"), passwordRequest(session, NEW_REQUEST, GatewayPasswordType.New, "New password") }
                });
            }
            else if (logon.PasswordResponse != null && session.Stage == Stage.ChangingPassword)
            {
                changePassword(session, logon.PasswordResponse);
            }
        }

        private static GatewayPasswordRequest[] logonPasswordRequests(Session session)
        {
            GatewayTrader trader = session.Trader;
            var requests = new List<GatewayPasswordRequest> { passwordRequest(session, STATIC_REQUEST, GatewayPasswordType.Static, "Password") };
            if (trader != null && trader.OneTimePassword != null)
            {
                requests.Add(passwordRequest(session, ONETIME_REQUEST, GatewayPasswordType.OneTime, "One-time password"));
            }
            if (trader != null && trader.TextPrompt != null)
            {
                requests.Add(passwordRequest(session, TEXT_REQUEST, GatewayPasswordType.Text, trader.TextPrompt));
            }
            return requests.ToArray();
        }

        /// <summary>
        /// A password request that offers the e2ee stand-in's keyed encoding with the key of the session.
        /// </summary>
        private static GatewayPasswordRequest passwordRequest(Session session, string requestId, GatewayPasswordType type, string prompt)
        {
            return new GatewayPasswordRequest
            {
                RequestId = requestId,
                PasswordType = type,
                UserPromptType = prompt,
                UserPromptTypeAlt = prompt,
                UserPrompt = prompt,
                GatewayEncodings = new[]
                {
                    new GatewayEncoding
                    {
                        EncodingType = PasswordEncryptorFactory.KeyedEncoding,
                        PriorityRank = "1",
                        GatewayEncodingParameters = new[] { new GatewayEncodingParameter { Name = PasswordEncryptorFactory.KeyParameter, Value = session.Key } }
                    }
                }
            };
        }

        private void checkLogonPasswords(Session session, GatewayPasswordResponse[] responses)
        {
            GatewayTrader trader = session.Trader;
            bool valid = trader != null
                         && password(session, responses, STATIC_REQUEST) == trader.Listed.Password
                         && (trader.OneTimePassword == null || password(session, responses, ONETIME_REQUEST) == trader.OneTimePassword)
                         && (trader.TextPrompt == null || password(session, responses, TEXT_REQUEST) == trader.TextPassword);
            if (!valid)
            {
                session.Stage = Stage.None;
                send(session, new GatewayLogonServer
                {
                    LogonResult = new GatewayLogonResult { Status = GatewayLogonStatus.Item1, TraderId = "0", IsLastChunk = GatewayBoolean.Item1, Message = LogonFailedMessage }
                });
            }
            else if (trader.AgreementUrl != null && !trader.AgreementAccepted)
            {
                session.Stage = Stage.Agreement;
                send(session, new GatewayLogonServer { TraderAgreementRequest = new GatewayTraderAgreementRequest { Url = trader.AgreementUrl } });
            }
            else
            {
                logOn(session);
            }
        }

        private void logOn(Session session)
        {
            GatewayTrader trader = session.Trader;
            session.SessionId = ++_lastSessionId;
            session.Token = Guid.NewGuid().ToString("N");
            session.Stage = Stage.LoggedOn;
            send(session, new GatewayLogonServer
            {
                LogonResult = new GatewayLogonResult
                {
                    Status = trader.PasswordExpired ? GatewayLogonStatus.LogonSuccessInHoldMode : GatewayLogonStatus.GatewayLogonSuccess,
                    TraderId = trader.Listed.Id.ToString(CultureInfo.InvariantCulture),
                    GatewayVersion = Version,
                    SessionToken = session.Token,
                    LocationId = LOCATION_ID,
                    InactivityTimeout = trader.InactivityTimeout,
                    IsLastChunk = GatewayBoolean.Item1,
                    FCMs = trader.FCMs.ToArray()
                }
            });
        }

        private void changePassword(Session session, GatewayPasswordResponse[] responses)
        {
            ListedTrader trader = session.Trader.Listed;
            string newPassword = password(session, responses, NEW_REQUEST);
            string failure = password(session, responses, OLD_REQUEST) != trader.Password ? PasswordChangeFailedMessage
                : string.IsNullOrEmpty(newPassword) || newPassword == trader.Password ? PasswordNotChangedMessage
                : null;
            if (failure == null)
            {
                trader.Password = newPassword;
                session.Trader.PasswordExpired = false;
            }
            session.Stage = Stage.LoggedOn;
            send(session, new GatewayLogonServer
            {
                PasswordChangeResult = new GatewayPasswordChangeResult { Success = (failure == null).ToGatewayBoolean(), Message = failure }
            });
        }

        /// <summary>
        /// The password of the response to a request, decrypted with the session's key; null when there is none.
        /// </summary>
        private static string password(Session session, GatewayPasswordResponse[] responses, string requestId)
        {
            GatewayPasswordResponse response = responses.FirstOrDefault(r => r.RequestId == requestId);
            if (response == null || response.EncodingType != PasswordEncryptorFactory.KeyedEncoding || response.Password == null)
            {
                return null;
            }
            try
            {
                return PasswordEncryptorFactory.Decrypt(response.Password, session.Key)[0];
            }
            catch (FormatException)
            {
                return null; // not a text of the encoding: no password
            }
        }

        /// <summary>
        /// The answer to a query: a data list query gets the rows of its table for the session's trader (an empty list when
        /// the stand-in has no such table); a current-day order query gets the orders of the order book for the trader's accounts
        /// it names (all of them when it names none); a historical order query gets the orders of the book its filter selects.
        /// </summary>
        private GatewayQueryResponse answer(Session session, GatewayQuery query)
        {
            var list = query.Item as QLISTType;
            var orders = query.Item as GatewayQueryCurrentDayOrder;
            var historical = query.Item as GatewayQueryHistoricalOrder;
            string[] accounts = session.Trader.FCMs.SelectMany(fcm => fcm.Accounts).Select(account => account.AccountId.Value).ToArray();
            return new GatewayQueryResponse
            {
                QueryId = query.QueryId,
                IsLastChunk = GatewayBoolean.Item1,
                Items = list != null ? new object[] { _tables.Answer(list, accounts) ?? new GatewayDataList { ListType = list.qtype, Columns = list.QCOLUMN, Rows = new GatewayDataRow[0] } }
                    : orders != null ? _orderBook.CurrentDay(orders.AccountIds == null ? accounts : accounts.Intersect(orders.AccountIds.Select(a => a.Value)).ToArray(), orders.Filter)
                    : historical != null ? _orderBook.Historical(accounts.Intersect((historical.Filter.Accounts ?? new GatewayAccountId[0]).Select(a => a.Value)).ToArray(), historical.Filter)
                    : new object[0]
            };
        }

        /// <summary>
        /// The collateral report of the inquired account from the collateral list; rejected for an account that is not the
        /// trader's or not in the list.
        /// </summary>
        private GatewayCollateralReport collateralReport(Session session, GatewayCollateralInquiry inquiry)
        {
            bool own = session.Trader.FCMs.Any(fcm => fcm.Accounts.Any(a => a.AccountId.Value == inquiry.AccountId));
            string[] row = own ? _tables.Find("collateral", "gwacctid", inquiry.AccountId).FirstOrDefault() : null;
            if (row == null)
            {
                return new GatewayCollateralReport
                {
                    InquiryId = inquiry.InquiryId, AccountId = inquiry.AccountId, Status = GatewayCollateralReportStatus.Rejected, Message = new GatewayMessageText { Text = "Unknown account." }
                };
            }
            string[] columns = _tables.Columns("collateral");
            Func<string, string> value = name => row[Array.IndexOf(columns, name)];
            return new GatewayCollateralReport
            {
                InquiryId = inquiry.InquiryId,
                AccountId = inquiry.AccountId,
                Status = GatewayCollateralReportStatus.Accepted,
                TotalMargin = value("totalmargin"),
                PurchasingPower = value("purchasingpower"),
                OffsetProfitLoss = value("offsetpl"),
                Currency = value("currency")
            };
        }

        private GatewayTrader traderOf(string account)
        {
            return _traders.First(t => t.FCMs.Any(fcm => fcm.Accounts.Any(a => a.AccountId.Value == account)));
        }

        private static GatewayDataList dataList(string type, string[] columns, params string[][] rows)
        {
            return new GatewayDataList
            {
                ListType = type,
                Columns = columns.Select(name => new QCOLUMNType { name = name }).ToArray(),
                Rows = rows.Select(row => new GatewayDataRow { Values = row }).ToArray()
            };
        }

        private IEnumerable<Session> loggedOn(string traderName)
        {
            return _sessions.Values.Where(s => s.Stage == Stage.LoggedOn || s.Stage == Stage.ChangingPassword)
                .Where(s => traderName == null || string.Equals(s.Trader.Listed.Name, traderName, StringComparison.OrdinalIgnoreCase));
        }

        private static void send(Session session, GatewayServerToClient.ResponseBase message)
        {
            var root = new GatewayXmlRoot(new GatewayServerToClient { SessionId = session.SessionId.ToString(CultureInfo.InvariantCulture), Item = message });
            Send(session.Nets, (short)PayloadDataType.Gateway, serialize(root));
        }

        /// <summary>
        /// The XML of a message as the client writes it (XmlTransformerImpl): declaration, DOCTYPE O order5_0.dtd, no namespaces.
        /// </summary>
        private static byte[] serialize(GatewayXmlRoot message)
        {
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = false }))
            {
                writer.WriteProcessingInstruction("xml", "version='1.0'");
                writer.WriteDocType("O", null, "order5_0.dtd", null);
                _serializer.Serialize(writer, message, _noNamespaces);
            }
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        private static GatewayXmlRoot deserialize(byte[] data)
        {
            using (XmlReader reader = XmlReader.Create(new MemoryStream(data), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
            {
                return (GatewayXmlRoot)_serializer.Deserialize(reader);
            }
        }
    }
}
