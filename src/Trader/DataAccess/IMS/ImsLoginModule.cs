/*
 * Drives the login and logout exchange with the instrument metadata session. The constructor
 * subscribes processLoginResponse to Response<LoginResponse> messages. Logon registers a
 * pending-call entry with a 60-second timeout, then sends a LoginRequest built from the brand
 * symbol dialect, the gateway trader id and this assembly's file major and minor version. A
 * response is acted on only while that entry is still pending, so a response arriving after a
 * timeout, Reset or Logoff is dropped. Success reports logon completion, while an error response
 * or a timeout reports failure with InstrumentMetadataNotAvailableException.
 */
namespace QUAREVIA.Trader.DataAccess.IMS
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using AuthServiceWebReference;
    using Brand;
    using Core.ComponentFramework;
    using Core.Utility;
    using Market.Domain.Metadata.Protocol;

    using Framework.Domain.Data.Communication;
    using Framework.Domain.DataContract;
    using SessionManager;
    using SessionManager.Session.LoginModule;

    internal sealed class ImsLoginModule : BaseLoginModule
    {
        private const int IMS_LOGIN_TIMEOUT_IN_SECONDS = 60;

        private readonly Guid _logonRequestPendingCallsGuid = Guid.NewGuid();

        private readonly ImsSessionImpl _session;

        public ImsLoginModule(ImsSessionImpl session)
            : base(session)
        {
            _session = session;
            _session.RegisterImsMessageHandler(typeof(Response<LoginResponse>), processLoginResponse);
        }

        public override bool IsReconfigurationAllowedOnFailedLogin
        {
            [DebuggerStepThrough]
            get
            {
                return true;
            }
        }

        public override void Logon()
        {
            // The pending entry is registered before the request is sent, so even a very fast
            // response finds it. If no response removes it within IMS_LOGIN_TIMEOUT_IN_SECONDS,
            // processLoginResponseTimeout runs on Synchronizer.Context.
            PendingCalls.Add(
                _logonRequestPendingCallsGuid,
                processLoginResponseTimeout,
                Synchronizer.Context,
                new object[0],
                IMS_LOGIN_TIMEOUT_IN_SECONDS);

            var ver = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            var ssm = ComponentHome<ISessionManager>.GetComponent();
            _session.SendMessage(
                ssm.MakeRequestMessage(
                    new LoginRequest(BrandInfo.SymbolsDialect, ssm.GatewayTraderId, ver.FileMajorPart, ver.FileMinorPart)));
        }

        [DebuggerStepThrough]
        public override void Reset()
        {
            PendingCalls.Remove(_logonRequestPendingCallsGuid);
        }

        public override void Logoff()
        {
            // Removing the pending entry first makes processLoginResponse ignore any login
            // response still in flight.
            PendingCalls.Remove(_logonRequestPendingCallsGuid);

            var token = ComponentHome<ISessionManager>.GetComponent().AuthResult.Token;
            _session.SendMessage(new LogoutMessage((int)token.ClientRomNumber, new Guid(token.SessionInfo)));
            
            base.Logoff();
            NotifyLogoffCompleted();
        }

        private void processLoginResponseTimeout()
        {
            NotifyLoginFailed(new InstrumentMetadataNotAvailableException());
        }

        private void processLoginResponse(ISerializable message)
        {
            if (!PendingCalls.Contains(_logonRequestPendingCallsGuid))
            {
                return;
            }

            // Removing the entry here stops the timeout callback from also firing for this
            // attempt.
            PendingCalls.Remove(_logonRequestPendingCallsGuid);
            var loginResponse = ((Response<LoginResponse>)message).ResponseResult;

            // A null result or any nonzero ErrorLevel is handled exactly like a timeout.
            if (loginResponse == null || loginResponse.ErrorLevel != 0)
            {
                processLoginResponseTimeout();
                return;
            }

            // When the session is already logged in, Relogon subscribers on the session are
            // notified before logon completion is reported.
            if (IsLoggedIn)
            {
                _session.NotifyRelogon();
            }

            NotifyLogonCompleted();
        }
    }
}
