/*
 * Turns a gateway environment-change payload into a read-only message. The nested factory
 * registers under the GatewayEnvironmentChange type, and each payload of that type is passed to
 * the constructor. The constructor maps the change-type text to an enum value and flattens every
 * FCM's accounts into one list. MessageId and IsLastChunk are copied from the payload, so a change
 * sent in several chunks can be matched and its last part recognised.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

using QUAREVIA.Trader.DataAccess.Gateway.Protocol.EventArgs;

using ComponentFramework = QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public sealed class EnvironmentChangeMessage : GatewayResponseMessage
    {
        private readonly EnvironmentChangeType _environmentChangeType;
        /// <summary>
        /// Built once in the constructor; never null, and empty when the payload carries no FCMs.
        /// </summary>
        private readonly IEnumerable<AccountData> _accounts;

        /// <summary>
        /// Adds this type's factory to the shared table keyed by payload type; calling it twice on
        /// the same table fails because the table already holds that key.
        /// </summary>
        internal static void RegisterFactory(IDictionary<Type, IGatewayResponseMessageFactory> factories)
        {
            (new MessageFactory()).Register(factories);
        }

        internal EnvironmentChangeMessage(GatewayEnvironmentChange data)
        {
            _environmentChangeType = convertToEnvironmentChangeType(data.ChangeType);
            MessageId = data.MessageId;
            IsLastChunk = data.IsLastChunk.ToBoolean();
            AdditionalData = data.AdditionalData;
            _accounts = getAccounts(data);
        }

        public string MessageId { get; private set; }
        public bool IsLastChunk { get; private set; }
        public IEnumerable<AccountData> Accounts
        {
            get { return _accounts; }
        }
        /// <summary>
        /// Projected again on each enumeration, so each pass walks Accounts and yields their
        /// AccountID values in the same order.
        /// </summary>
        public IEnumerable<int> AccountIds
        {
            get { return _accounts.Select(account => account.AccountID); }
        }
        public EnvironmentChangeType EnvChangeType
        {
            get { return _environmentChangeType; }
        }
        public GatewayDataList[] AdditionalData { get; private set; }

        /// <summary>
        /// Matching ignores case through ToLowerInvariant, so "Current_Day_Balance" and
        /// "current_day_balance" both give CURRENT_DAY_BALANCE; null, empty or unknown text gives
        /// UNSUPPORTED rather than an exception.
        /// </summary>
        static private EnvironmentChangeType convertToEnvironmentChangeType(string ecType)
        {
            if (string.IsNullOrEmpty(ecType))
            {
                return EnvironmentChangeType.UNSUPPORTED;
            }
            
            switch (ecType.ToLowerInvariant())
            {
                case "statement_event":
                    return EnvironmentChangeType.STATEMENT_EVENT;
                
                case "statement_event_ex":
                    return EnvironmentChangeType.STATEMENT_EVENT_EX;
                
                case "current_day_position":
                    return EnvironmentChangeType.CURRENT_DAY_POSITION;

                case "current_day_balance":
                    return EnvironmentChangeType.CURRENT_DAY_BALANCE;

                case "current_day_statement":
                    return EnvironmentChangeType.CURRENT_DAY_STATEMENT;

                case "current_day_currency":
                    return EnvironmentChangeType.CURRENT_DAY_CURRENCY;

                case "account_authorization":
                    return EnvironmentChangeType.ACCOUNT_AUTHORIZATION;

                default:
                    return EnvironmentChangeType.UNSUPPORTED;
                }
        }

        /// <summary>
        /// Accounts are added FCM by FCM in payload order, each carrying its FCM's id, name and
        /// type; an account id that int.Parse can't read as an invariant-culture integer throws,
        /// and the message is not built.
        /// </summary>
        static private IEnumerable<AccountData> getAccounts(GatewayEnvironmentChange data)
        {
            if (data.FCMs == null)
            {
                return Enumerable.Empty<AccountData>();
            }

            var result = new List<AccountData>();
            foreach (var fcm in data.FCMs)
            {
                result.AddRange(
                    from accountObj in fcm.Accounts
                    let accountId = accountObj.AccountId
                    let account = new AccountData(int.Parse(accountId.Value, CultureInfo.InvariantCulture), accountObj.FcmAccountId,
                                        accountObj.Name, accountObj.PreviousCloseDate.ToGatewayDateTime(), fcm.FcmId,
                                        fcm.FcmName, fcm.FcmType)
                                        select account);
            }
            return result;
        }

        /// <summary>
        /// Private, so instances are created only through RegisterFactory and the table it fills.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Class instantiated dinamically.")]
        private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayEnvironmentChange>
        {
            protected override GatewayResponseMessage GetMessage(GatewayEnvironmentChange data)
            {
                return new EnvironmentChangeMessage(data);
            }
        }

    }
}
