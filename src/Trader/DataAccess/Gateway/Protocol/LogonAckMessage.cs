/*
 * Decodes one gateway logon-server reply into a flat, read-only message. The reply can hold one of
 * four kinds of content. The constructor checks them in a fixed order, takes the first one present
 * and records which it was in MessageType; fields of the other kinds keep their default values.
 * Only a logon result fills accounts, ids, session token and status, and only the failure status
 * fills the failure texts. The nested factory is the only way to build it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Resources;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Because MessageFactory is an internale, the linter can't find Dispose methods.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Waiting for refactoring.")]
    public sealed class LogonAckMessage : GatewayResponseMessage
    {
        public readonly LogonServerTypes MessageType;

        public readonly GatewayPasswordRequest[] PasswordRequest;
        public readonly GatewayTraderAgreementRequest TraderAgreementRequest;
        public readonly PasswordChangeResults PasswordChangeResult;

        /// <summary>
        /// Null unless MessageType is LogonResult; then it is an array, empty when no FCMs are
        /// listed.
        /// </summary>
        public readonly AccountData[] Accounts;

        public readonly int TraderId;
        public readonly string GatewayVersion;
        public readonly string SessionToken;
        public readonly int LocationId;
        public readonly string FailureMessage;
        public readonly GatewayLogonStatus Status;
        public readonly bool IsLastChunk;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "This class is sealed.")]
        public readonly int InactivityTimeout;

        public readonly string LocalizableFailureMessage;
        /// <summary>
        /// Set through the localization lookup's out argument, and only for the failure status;
        /// false otherwise.
        /// </summary>
        public readonly bool IsUsernameOrPasswordRelatedError;

        internal static void RegisterFactory(IDictionary<Type, IGatewayResponseMessageFactory> factories)
        {
            (new MessageFactory()).Register(factories);
        }

        private LogonAckMessage(GatewayLogonServer response)
        {
            // Order matters: a reply carrying both a password request and a logon result is
            // treated only as a password request.
            if( response.PasswordRequest != null )
            {
                MessageType = LogonServerTypes.PasswordRequest;
                PasswordRequest = response.PasswordRequest;
                // Single-part reply kinds are always marked as the last chunk; only a logon result
                // reads this flag from the payload.
                IsLastChunk = true;
            }
            else if( response.TraderAgreementRequest != null )
            {
                MessageType = LogonServerTypes.TraderAgreementRequest;
                TraderAgreementRequest = response.TraderAgreementRequest;
                IsLastChunk = true;
            }
            else if( response.LogonResult != null )
            {
                MessageType = LogonServerTypes.LogonResult;
                GatewayLogonResult result = response.LogonResult;

                Accounts = getAccounts(result);

                Status = result.Status;
                // The trader id arrives as text; int.Parse throws on non-numeric text, so
                // construction fails.
                TraderId = int.Parse(result.TraderId, CultureInfo.InvariantCulture);
                GatewayVersion = result.GatewayVersion;
                SessionToken = result.SessionToken;
                LocationId = result.LocationId;
                InactivityTimeout = result.InactivityTimeout;
                IsLastChunk = result.IsLastChunk.ToBoolean();
                // Only for status Item1 is the failure text read. It defaults to empty and is
                // passed to the lookup, which yields the localized text and the username/password
                // flag.
                if (Status == GatewayLogonStatus.Item1)
                {
                    FailureMessage = result.Message ?? string.Empty;
                    LocalizableFailureMessage = GatewayMessagesResourceUtility.GetLocalizedMessageForLogonAckFailureMessage(FailureMessage, out IsUsernameOrPasswordRelatedError);
                }
            }
            else if( response.PasswordChangeResult != null )
            {
                MessageType = LogonServerTypes.PasswordChangeResult;
                PasswordChangeResult = new PasswordChangeResults(response.PasswordChangeResult);
                IsLastChunk = true;
            }
            else
            {
                // With no known content, an error is logged and no exception is raised. The
                // message keeps its default values, with IsLastChunk false.
                string errMsg = "Unknown message inside LogonServer. Can't convert into LogonAckMessage.";
                ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent().Error(errMsg);
            }
        }

        /// <summary>
        /// Same flattening as for environment changes, but into an array. Accounts are added FCM by
        /// FCM in payload order, each tagged with its FCM's id, name and type; null FCMs give an
        /// empty array.
        /// </summary>
        static private AccountData[] getAccounts(GatewayLogonResult data)
        {
            if (data.FCMs == null)
            {
                return new AccountData[0];
            }

            var result = new List<AccountData>();
            for (int fcmIndex = 0; fcmIndex < data.FCMs.Length; fcmIndex++)
            {
                GatewayFCM fcm = data.FCMs[fcmIndex];
                result.AddRange(
                    from accountObj in fcm.Accounts
                    let accountId = accountObj.AccountId 
                    let account = new AccountData(int.Parse(accountId.Value, CultureInfo.InvariantCulture), accountObj.FcmAccountId,
                                        accountObj.Name, accountObj.PreviousCloseDate.ToGatewayDateTime(), fcm.FcmId,
                                        fcm.FcmName, fcm.FcmType)
                    select account);
            }
            return result.ToArray();
        }

        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Class instantiated dinamically.")]
        private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayLogonServer>
        {
            protected override GatewayResponseMessage GetMessage(GatewayLogonServer data)
            {
                return new LogonAckMessage(data);
            }
        }
    }
}
