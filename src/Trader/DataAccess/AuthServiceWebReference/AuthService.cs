namespace QUAREVIA.Trader.DataAccess.AuthServiceWebReference {
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;


    /// <remarks>Proxy of the AuthService web service (document/literal SOAP).</remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name = "AuthServiceSoap", Namespace = AuthService.Namespace)]
    public partial class AuthService : SoapHttpClientProtocol {

        internal const string Namespace = "http://www.vendor.example/Authentication";

        public AuthService() {
            this.Url = global::QUAREVIA.Trader.DataAccess.Properties.Settings.Default.QUAREVIA_Trader_DataAccess_AuthServiceWebReference_AuthService;
        }

        [SoapDocumentMethodAttribute(Namespace + "/GetVersion", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetVersion() {
            object[] results = this.Invoke("GetVersion", new object[0]);
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute(Namespace + "/AuthenticateCqgtExt", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public AuthenticationResult AuthenticateCqgtExt(int gwTraderId, string gwTraderName, string gwLocationCode, string clientInfo) {
            object[] results = this.Invoke("AuthenticateCqgtExt", new object[] {gwTraderId, gwTraderName, gwLocationCode, clientInfo});
            return ((AuthenticationResult)(results[0]));
        }

        [SoapDocumentMethodAttribute(Namespace + "/ReauthenticateCqgtExt", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public AuthenticationResult ReauthenticateCqgtExt(int gwTraderId, string gwTraderName, string gwLocationCode, string clientInfo, uint previousRomNumber) {
            object[] results = this.Invoke("ReauthenticateCqgtExt", new object[] {gwTraderId, gwTraderName, gwLocationCode, clientInfo, previousRomNumber});
            return ((AuthenticationResult)(results[0]));
        }

        [SoapDocumentMethodAttribute(Namespace + "/BalanceClient", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public BalancingResult BalanceClient(SecurityToken token, ServiceTypes type, bool changeLocation) {
            object[] results = this.Invoke("BalanceClient", new object[] {token, type, changeLocation});
            return ((BalancingResult)(results[0]));
        }

        [SoapDocumentMethodAttribute(Namespace + "/LogOut", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public RequestStatus LogOut(SecurityToken token) {
            object[] results = this.Invoke("LogOut", new object[] {token});
            return ((RequestStatus)(results[0]));
        }

        [SoapDocumentMethodAttribute(Namespace + "/ReportClientActivity", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public RequestStatus ReportClientActivity(SecurityToken token) {
            object[] results = this.Invoke("ReportClientActivity", new object[] {token});
            return ((RequestStatus)(results[0]));
        }
    }

    /// <remarks>Identifies an authenticated client in the calls after AuthenticateCqgtExt.</remarks>
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = AuthService.Namespace)]
    public partial class SecurityToken {

        public uint ClientRomNumber { get; set; }

        public byte[] SessionInfo { get; set; }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = AuthService.Namespace)]
    public partial class AuthenticationResult {

        public RequestStatus RequestStatus { get; set; }

        public SecurityToken Token { get; set; }
    }

    /// <remarks>A server that BalanceClient assigns to the client.</remarks>
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = AuthService.Namespace)]
    public partial class ServerInfo {

        public ServiceTypes ServiceType { get; set; }

        /// <remarks>host:port</remarks>
        public string ExternalAddress { get; set; }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = AuthService.Namespace)]
    public partial class BalancingResult {

        public RequestStatus RequestStatus { get; set; }

        public ServerInfo[] Servers { get; set; }
    }

    // The completion arguments named by the *CompletedEventHandler delegates of the reference.

    public partial class GetVersionCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetVersionCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class AuthenticateCqgtCompletedEventArgs : AsyncCompletedEventArgs {
        internal AuthenticateCqgtCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class AuthenticateCqgtExtCompletedEventArgs : AsyncCompletedEventArgs {
        internal AuthenticateCqgtExtCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class ReauthenticateCqgtCompletedEventArgs : AsyncCompletedEventArgs {
        internal ReauthenticateCqgtCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class ReauthenticateCqgtExtCompletedEventArgs : AsyncCompletedEventArgs {
        internal ReauthenticateCqgtExtCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class ReportClientActivityCompletedEventArgs : AsyncCompletedEventArgs {
        internal ReportClientActivityCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class LogOutCompletedEventArgs : AsyncCompletedEventArgs {
        internal LogOutCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class BalanceClientCompletedEventArgs : AsyncCompletedEventArgs {
        internal BalanceClientCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }
}
