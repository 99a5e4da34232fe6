/*
 * Builds the client's logon-phase requests. Each static factory wraps one kind of logon-client
 * content in a new LogonMessage: initial logon, password responses, aborts, agreement acceptance
 * or the start of a password change. CreateDoc always sends these with session id 0. The initial
 * logon also subscribes to environment changes, using the same lower-case names that
 * EnvironmentChangeMessage parses back.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using QUAREVIA.Trader.DataAccess.Gateway.Protocol.EventArgs;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName;
using QUAREVIA.Trader.DataAccess.Utility;

using ComponentFramework = QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Because MessageFactory is an internale, the linter can't find Dispose methods.")]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Class instantiated dinamically.")]
    public sealed class LogonMessage : GatewayRequestMessage
    {
        private const string LOGON_DEVICE_MODEL = "PC";

        /// <summary>
        /// Fills identity, client version, device and subscription details. The user name and
        /// client id come from the caller, while the numeric id is fixed at "0". Auto-subscribe and
        /// dropping a concurrent session are both set to GatewayBoolean.Item1.
        /// </summary>
        static public LogonMessage CreateLogonInit(string userName, string clientId, string fingerprint, string operatingSystem)
        {
            GatewayLogonInit logonInit = new GatewayLogonInit();
            logonInit.Source = new SRCType();
            logonInit.ClientType = "CQGLITE";
            logonInit.ClientVersion = createClientInfo();
            logonInit.Source.UserName = userName;
            logonInit.Source.QuareviaId = "0";
            logonInit.Source.ClientId = clientId;
            logonInit.GatewayEnvSubscribeTypes = getEnvSubscribeTypesList();
            logonInit.PrivateLabelName = QUAREVIA.Trader.Brand.BrandInfo.PrivateLabelName;
            logonInit.AutoSubscribe = GatewayBoolean.Item1;
            logonInit.DropConcurentSession = GatewayBoolean.Item1;
            logonInit.Fingerprint = fingerprint;
            logonInit.OperatingSystem = operatingSystem;
            logonInit.DeviceModel = LOGON_DEVICE_MODEL;
            
            var clientToServer = new GatewayLogonClient {LogonInit = logonInit}; 
            // The object initializer can set the protected ClientToServerItem because this code
            // runs inside LogonMessage.
            return new LogonMessage { ClientToServerItem = clientToServer };
        }

        static public LogonMessage CreatePasswordResponse(GatewayPasswordResponse[] responses)
        {
            var clientToServer = new GatewayLogonClient { PasswordResponse = responses }; 
            return new LogonMessage {ClientToServerItem = clientToServer};
        }

        static public LogonMessage CreateLogonAbort(string error)
        {
            // The caller's text goes into Comments; CreatePasswordChangeAbort does the same with
            // its reason.
            GatewayLogonAbort logonAbort = new GatewayLogonAbort() { Comments = error };
            var clientToServer = new GatewayLogonClient { LogonAbort = logonAbort }; 
            return new LogonMessage { ClientToServerItem = clientToServer };
        }

        static public LogonMessage CreateTraderAgreementAcceptance()
        {
            var clientToServer = new GatewayLogonClient {TraderAgreementAcceptance = new GatewayTraderAgreementAcceptance()}; 
            return new LogonMessage {ClientToServerItem = clientToServer};
        }

        static public LogonMessage CreatePasswordChangeInit()
        {
            var clientToServer = new GatewayLogonClient {PasswordChangeInit = new GatewayPasswordChangeInit()}; 
            return new LogonMessage {ClientToServerItem = clientToServer};
        }

        static public LogonMessage CreatePasswordChangeAbort(string reason)
        {
            GatewayPasswordChangeAbort passwordChangeAbort = new GatewayPasswordChangeAbort() { Comments = reason };
            var clientToServer = new GatewayLogonClient { PasswordChangeAbort = passwordChangeAbort }; 
            return new LogonMessage { ClientToServerItem = clientToServer };
        }

        /// <summary>
        /// Overrides any SessionId set on the instance, so a message with SessionId 17 still goes
        /// out as "0".
        /// </summary>
        protected override GatewayXmlRoot CreateDoc()
        {
            SessionId = 0;
            return base.CreateDoc();
        }

        /// <summary>
        /// Joins client version, UI culture and delivery-type letter with dots, so version 5.1,
        /// culture en-US and letter R give "5.1.en-US.R". The letter comes from the registered
        /// name-provider component.
        /// </summary>
        static private string createClientInfo()
        {
            return string.Format("{0}.{1}.{2}",
                ConfigurationSettings.ClientVersion,
                QUAREVIA.Trader.Brand.BrandInfo.UICulture,
                ComponentFramework.ComponentHome<IUENameProvider>.GetComponent().GetDeliveryTypeLetter());
        }

        /// <summary>
        /// Subscribes to all seven supported change types and leaves out UNSUPPORTED. A type added
        /// here needs a matching case in the parser, or its events come back as UNSUPPORTED.
        /// </summary>
        static private GatewayEnvSubscribeType[] getEnvSubscribeTypesList()
        {
            GatewayEnvSubscribeType[] res =
                {
                    getEnvSubscribeTypeByName(EnvironmentChangeType.STATEMENT_EVENT),
                    getEnvSubscribeTypeByName(EnvironmentChangeType.CURRENT_DAY_POSITION),
                    getEnvSubscribeTypeByName(EnvironmentChangeType.CURRENT_DAY_BALANCE),
                    getEnvSubscribeTypeByName(EnvironmentChangeType.CURRENT_DAY_STATEMENT),
                    getEnvSubscribeTypeByName(EnvironmentChangeType.CURRENT_DAY_CURRENCY),
                    getEnvSubscribeTypeByName(EnvironmentChangeType.ACCOUNT_AUTHORIZATION),
                    getEnvSubscribeTypeByName(EnvironmentChangeType.STATEMENT_EVENT_EX) 
                };
            return res;
        }

        static private GatewayEnvSubscribeType getEnvSubscribeTypeByName(EnvironmentChangeType type)
        {
            // The enum name is lower-cased with invariant culture, so CURRENT_DAY_POSITION becomes
            // "current_day_position", the exact text the environment-change parser matches.
            return new GatewayEnvSubscribeType { ChangeType = type.ToString().ToLower(CultureInfo.InvariantCulture), };
        }
    }
}
