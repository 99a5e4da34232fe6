using System;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Resources;

// The reasons a logical session fails to log on or is logged off, with the texts of DataAccess/Resources/Strings.resx.
namespace QUAREVIA.Trader.Core.Exceptions
{
    /// <summary>
    /// A server did not answer in time.
    /// </summary>
    [Serializable]
    public class QUAREVIATimeoutException : QUAREVIALocalizableException
    {
        /// <summary>
        /// Private, so instances come only from the factory methods, which pair each resource id
        /// with its arguments.
        /// </summary>
        private QUAREVIATimeoutException(string messageId, params string[] args)
            : base(messageId, ResourceUtility.ResourceManager, args)
        {
        }

        public static QUAREVIATimeoutException CreateGatewayLogonTimeoutException()
        {
            return new QUAREVIATimeoutException("GatewayLogon.Timeout");
        }

        public static QUAREVIATimeoutException CreateSymbolResolutionTimeoutException(string symbol)
        {
            // The symbol fills the first placeholder in both texts.
            return new QUAREVIATimeoutException("SymbolResolution.Timeout", symbol);
        }
    }

    /// <summary>
    /// The gateway refused the logon (its failure message) or the logon protocol failed.
    /// </summary>
    [Serializable]
    public sealed class GatewayLogonAckException : QUAREVIALocalizableException
    {
        /// <summary>
        /// Both texts come from the gateway's message, not from resources. This is the only
        /// constructor that sets IsUsernameOrPasswordRelatedError.
        /// </summary>
        public GatewayLogonAckException(LogonAckMessage message)
            : base(message.FailureMessage, message.LocalizableFailureMessage)
        {
            IsUsernameOrPasswordRelatedError = message.IsUsernameOrPasswordRelatedError;
        }

        /// <summary>
        /// Built from resources, so IsUsernameOrPasswordRelatedError stays false.
        /// </summary>
        private GatewayLogonAckException(string messageId)
            : base(messageId, ResourceUtility.ResourceManager)
        {
        }

        /// <summary>
        /// True when the gateway refused the user name or the password.
        /// </summary>
        public bool IsUsernameOrPasswordRelatedError { get; private set; }

        public static GatewayLogonAckException CreateLogonProtocolUnsupported()
        {
            return new GatewayLogonAckException("GatewayLogon.ProtocolUnsupported");
        }
    }

    /// <summary>
    /// A session found none of its servers: the channel gave up connecting.
    /// </summary>
    [Serializable]
    public sealed class SystemUnavailableException : QUAREVIALocalizableException
    {
        /// <summary>
        /// systemName fills the first placeholder and the partner phone the second, in both the
        /// invariant and the localized text.
        /// </summary>
        public SystemUnavailableException(string systemName)
            : base("Failover.SystemIsUnavailable.Error", ResourceUtility.ResourceManager, systemName, Brand.BrandInfo.PartnerPhone)
        {
        }
    }

    [Serializable]
    public sealed class NoLogonAckMessageException : QUAREVIALocalizableException
    {
        /// <summary>
        /// No arguments are passed, so the resource texts are used without formatting.
        /// </summary>
        public NoLogonAckMessageException() : base("GatewayLogon.NoLogonAck", ResourceUtility.ResourceManager) { }
    }

    [Serializable]
    public sealed class NoAccountsForUserException : QUAREVIALocalizableException
    {
        public NoAccountsForUserException() : base("GatewayLogon.NoAccounts", ResourceUtility.ResourceManager) { }
    }

    [Serializable]
    public sealed class NoTradingInterfacesEnabledException : QUAREVIALocalizableException
    {
        public NoTradingInterfacesEnabledException() : base("GatewayLogon.NoTradingInterfaces", ResourceUtility.ResourceManager) { }
    }

    /// <summary>
    /// The expired password was changed: the trader logs on again with the new one.
    /// </summary>
    [Serializable]
    public sealed class PasswordChangeCompleteException : QUAREVIALocalizableException
    {
        public PasswordChangeCompleteException() : base("PasswordChange.Complete", ResourceUtility.ResourceManager) { }
    }

    [Serializable]
    public sealed class PasswordChangeCanceledOnLogonException : QUAREVIALocalizableException
    {
        /// <summary>
        /// A separate type from the failover case, so callers can tell whether the password change
        /// was cancelled at logon or during failover.
        /// </summary>
        public PasswordChangeCanceledOnLogonException() : base("PasswordChange.CanceledOnLogon", ResourceUtility.ResourceManager) { }
    }

    [Serializable]
    public sealed class PasswordChangeCanceledOnFailoverException : QUAREVIALocalizableException
    {
        public PasswordChangeCanceledOnFailoverException() : base("PasswordChange.CanceledOnFailover", ResourceUtility.ResourceManager) { }
    }

    [Serializable]
    public sealed class SessionInactivityTimeoutException : QUAREVIALocalizableException
    {
        public SessionInactivityTimeoutException() : base("Session.InactivityTimeout", ResourceUtility.ResourceManager) { }
    }
}
