// Stand-in: what the stand-in gateway of the trading platform knows of a listed trader besides its name and password:
// its FCMs and accounts and the extra logon prompts it gets (read from gateway.txt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.StandInServers
{
    public sealed class GatewayTrader
    {
        public GatewayTrader(ListedTrader listed)
        {
            Listed = listed;
            FCMs = new List<GatewayFCM>();
        }

        /// <summary>Name, password (a password change stores the new one here) and trader id.</summary>
        public ListedTrader Listed { get; private set; }

        public List<GatewayFCM> FCMs { get; private set; }

        /// <summary>One-time password asked at logon besides the password; null: none asked.</summary>
        public string OneTimePassword { get; set; }

        /// <summary>Prompt of the text password asked at logon besides the password; null: none asked.</summary>
        public string TextPrompt { get; set; }
        public string TextPassword { get; set; }

        /// <summary>Address of the trader agreement to accept at logon; null: none. Once accepted, it is not asked again.</summary>
        public string AgreementUrl { get; set; }
        public bool AgreementAccepted { get; set; }

        /// <summary>The password has expired: the logon succeeds in hold mode until the password is changed.</summary>
        public bool PasswordExpired { get; set; }

        /// <summary>Inactivity timeout that the logon result gives; 0: none.</summary>
        public int InactivityTimeout { get; set; }

        /// <summary>
        /// Reads a gateway file for the listed traders, one fact a line, separated by tabs or spaces; # starts a comment:
        /// "account trader fcmid fcmname fcmtype gwacctid fcmacctid name", "onetime trader password",
        /// "text trader prompt password", "agreement trader url", "expired trader".
        /// Without a path, reads gateway.txt beside this assembly. Every listed trader gets an entry. The "table" and "row"
        /// facts are the data lists of GatewayTables.
        /// </summary>
        public static IList<GatewayTrader> Load(IList<ListedTrader> traders, string path = null)
        {
            path = path ?? Path.Combine(Path.GetDirectoryName(typeof(GatewayTrader).Assembly.Location), "gateway.txt");
            List<GatewayTrader> result = traders.Select(t => new GatewayTrader(t)).ToList();
            foreach (string[] fields in GatewayTables.ReadFacts(path).Where(fields => fields[0] != "table" && fields[0] != "row"))
            {
                GatewayTrader trader = Find(result, fields[1]);
                if (trader == null)
                {
                    throw new InvalidDataException(path + ": " + fields[1] + " is not a listed trader.");
                }
                switch (fields[0])
                {
                    case "account":
                        trader.addAccount(fields[2], fields[3], (GatewayFcmType)Enum.Parse(typeof(GatewayFcmType), fields[4]), fields[5], fields[6], fields[7]);
                        break;
                    case "onetime":
                        trader.OneTimePassword = fields[2];
                        break;
                    case "text":
                        trader.TextPrompt = fields[2];
                        trader.TextPassword = fields[3];
                        break;
                    case "agreement":
                        trader.AgreementUrl = fields[2];
                        break;
                    case "expired":
                        trader.PasswordExpired = true;
                        break;
                    default:
                        throw new InvalidDataException(path + ": unknown fact " + fields[0] + ".");
                }
            }
            return result;
        }

        public static GatewayTrader Find(IEnumerable<GatewayTrader> traders, string name)
        {
            return traders.FirstOrDefault(t => string.Equals(t.Listed.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private void addAccount(string fcmId, string fcmName, GatewayFcmType fcmType, string accountId, string fcmAccountId, string name)
        {
            GatewayFCM fcm = FCMs.FirstOrDefault(f => f.FcmId == fcmId);
            if (fcm == null)
            {
                fcm = new GatewayFCM { FcmId = fcmId, FcmName = fcmName, FcmType = fcmType, Accounts = new GatewayAccount[0] };
                FCMs.Add(fcm);
            }
            var account = new GatewayAccount
            {
                AccountId = new GatewayAccountId { Value = accountId },
                FcmAccountId = fcmAccountId,
                Name = name,
                PreviousCloseDate = previousBusinessDay(DateTime.Today).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            };
            fcm.Accounts = fcm.Accounts.Concat(new[] { account }).ToArray();
        }

        private static DateTime previousBusinessDay(DateTime day)
        {
            do
            {
                day = day.AddDays(-1);
            }
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday);
            return day;
        }
    }
}
