// Stand-in for the trading platform's SmartClient web service: login information pointing at the stand-in gateway and
// AuthService of this machine, the feature enablements of each trader (traders.txt), demo login requests, batch order
// parsing and error reports, for the sessions that the stand-in gateway issued.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.DataAccess.SCWebService;
using UpdateStatus = QUAREVIA.Trader.DataAccess.SCWebService.UpdateStatus;

namespace QUAREVIA.StandInServers
{
    public sealed class SmartClientStandIn : ISoapService
    {
        /// <summary>Error number of an unknown user name (the client marks it as a user name or password error).</summary>
        public const int UnknownUserError = 1;
        public const int NotLoggedOnError = 2;
        public const int InvalidDemoRequestError = 3;

        private static readonly FeatureEnablement[] _featureEnablements =
        {
            new FeatureEnablement { ID = 1, GroupID = 1, Name = "SMART orders" },
            new FeatureEnablement { ID = 2, GroupID = 1, Name = "OCO orders" },
            new FeatureEnablement { ID = 34, GroupID = 4, Name = "COM API, 10 DOM levels" },
            new FeatureEnablement { ID = 36, GroupID = 5, Name = "RTD" },
            new FeatureEnablement { ID = 50, GroupID = 6, Name = "Market news", InfoGroup = 26, InfoBit = 3 },
        };

        private readonly IList<ListedTrader> _traders;
        private readonly StandInSettings _settings;
        private readonly Func<string> _authServiceUrl;
        private readonly List<string> _errorReports = new List<string>();
        private readonly List<string> _demoLoginRequests = new List<string>();

        public SmartClientStandIn(IList<ListedTrader> traders, StandInSettings settings, Func<string> authServiceUrl)
        {
            _traders = traders;
            _settings = settings;
            _authServiceUrl = authServiceUrl;
        }

        /// <summary>The trader of a gateway session (id and token) that the stand-ins issued; null: none (the host sets it).</summary>
        public Func<string, string, ListedTrader> GatewaySession { get; set; }

        public string Namespace { get { return "http://quarevia.com/webservices/"; } }
        public string BindingName { get { return "SmartClientServicesSoap"; } }

        public string[] ErrorReports
        {
            get { lock (_errorReports) { return _errorReports.ToArray(); } }
        }

        /// <summary>E-mail addresses of the accepted demo login requests.</summary>
        public string[] DemoLoginRequests
        {
            get { lock (_demoLoginRequests) { return _demoLoginRequests.ToArray(); } }
        }

        public object Call(string method, SoapRequest request)
        {
            switch (method)
            {
                case "GetTraderLoginInformation_2":
                    return loginInformation(request.Text("username"));
                case "GetFeatureEnablements_2":
                    return isSession(request)
                        ? new GetFeatureEnablementsResult { FeatureEnablements = _featureEnablements.Where(f => trader(request).Features.Contains(f.ID)).ToArray() }
                        : new GetFeatureEnablementsResult { Error = error(NotLoggedOnError, "The session is not logged on.") };
                case "RequestDemoLogin_4_1":
                    return requestDemoLogin(request.Text("firstName"), request.Text("lastName"), request.Text("email"));
                case "ParseOrdersExt_4_9":
                    return isSession(request)
                        ? new OperationResultOfParsedOrdersExtDS { Result = parseOrders(request.Strings("orders")) }
                        : new OperationResultOfParsedOrdersExtDS { Error = error(NotLoggedOnError, "The session is not logged on.") };
                case "ReportQUAREVIATraderError":
                    lock (_errorReports) { _errorReports.Add(request.Text("errorReport")); }
                    return null;
            }
            throw new ArgumentException("SmartClient has no method " + method);
        }

        private TraderLoginInfo2 loginInformation(string userName)
        {
            ListedTrader trader = ListedTrader.Find(_traders, userName);
            if (trader == null)
            {
                return new TraderLoginInfo2 { ErrorCode = error(UnknownUserError, "Unknown user name " + userName + ".") };
            }

            var gateway = new ServiceInfo { Address = "127.0.0.1", Port = _settings.GatewayPort, TargetSubsystem = _settings.GatewaySubsystem.ToString(CultureInfo.InvariantCulture) };
            return new TraderLoginInfo2
            {
                ErrorCode = error(0, string.Empty),
                GatewayServers = new[] { gateway },
                GatewayService = gateway,
                LoginServers = new[] { _authServiceUrl() },
                NewsServers = new string[0],
                Location = trader.Location,
                ServiceVersion = "1.0",
                Update = new UpdateInfo { Status = UpdateStatus.Unavailable },
                DataFeedVersion = _settings.DataFeedVersion
            };
        }

        private SmartClientWebServiceError requestDemoLogin(string firstName, string lastName, string email)
        {
            if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName) || email == null || !email.Contains("@"))
            {
                return error(InvalidDemoRequestError, "A first name, a last name and an e-mail address are required.");
            }
            lock (_demoLoginRequests) { _demoLoginRequests.Add(email); }
            return error(0, string.Empty);
        }

        /// <summary>
        /// Parses order lines "BUY|SELL quantity symbol MKT|LMT|STP [price]" into one row each; a line that does not parse
        /// gets a row with its Error.
        /// </summary>
        private static ParsedOrdersExtDS parseOrders(string[] orders)
        {
            var result = new ParsedOrdersExtDS();
            DataTable table = result.Tables.Add("ParsedOrder");
            foreach (var column in new[] { "Side", "Quantity", "Symbol", "OrderType", "Price", "Error" })
            {
                table.Columns.Add(column);
            }
            table.Columns.Add("Line", typeof(int));

            for (int line = 0; line < orders.Length; line++)
            {
                string[] fields = orders[line].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int quantity;
                decimal price;
                bool priced = fields.Length == 5 && decimal.TryParse(fields[4], NumberStyles.Number, CultureInfo.InvariantCulture, out price);
                bool valid = fields.Length >= 4 && (fields[0] == "BUY" || fields[0] == "SELL")
                             && int.TryParse(fields[1], NumberStyles.None, CultureInfo.InvariantCulture, out quantity) && quantity > 0
                             && (fields[3] == "MKT" ? fields.Length == 4 : (fields[3] == "LMT" || fields[3] == "STP") && priced);
                if (valid)
                    table.Rows.Add(fields[0], fields[1], fields[2], fields[3], priced ? fields[4] : null, null, line);
                else
                    table.Rows.Add(null, null, null, null, null, "Cannot parse order '" + orders[line] + "'.", line);
            }
            return result;
        }

        private bool isSession(SoapRequest request)
        {
            return trader(request) != null;
        }

        private ListedTrader trader(SoapRequest request)
        {
            return GatewaySession == null ? null : GatewaySession(request.Text("sessionId"), request.Text("sessionToken"));
        }

        private static SmartClientWebServiceError error(int number, string message)
        {
            return new SmartClientWebServiceError { Number = number, Message = message };
        }
    }
}
