namespace QUAREVIA.Trader.DataAccess.SCWebService {
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Net;
    using System.Threading;
    using System.Web.Services;
    using System.Web.Services.Protocols;


    /// <remarks>Proxy of the SmartClient web service (document/literal SOAP).</remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2053.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name = "SmartClientServicesSoap", Namespace = SmartClientServices.Namespace)]
    public partial class SmartClientServices : SoapHttpClientProtocol {

        internal const string Namespace = "http://quarevia.com/webservices/";

        public SmartClientServices() {
            this.Url = global::QUAREVIA.Trader.DataAccess.Properties.Settings.Default.QUAREVIA_Trader_DataAccess_SCWebService_SmartClientServices;
        }

        public event GetTraderLoginInformation_2CompletedEventHandler GetTraderLoginInformation_2Completed;

        public event GetFeatureEnablements_2CompletedEventHandler GetFeatureEnablements_2Completed;

        public event RequestDemoLogin_4_1CompletedEventHandler RequestDemoLogin_4_1Completed;

        public event ParseOrdersExt_4_9CompletedEventHandler ParseOrdersExt_4_9Completed;

        public event ReportQUAREVIATraderErrorCompletedEventHandler ReportQUAREVIATraderErrorCompleted;

        [SoapDocumentMethodAttribute(Namespace + "GetTraderLoginInformation_2", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public TraderLoginInfo2 GetTraderLoginInformation_2(string username, string version, string labelName) {
            object[] results = this.Invoke("GetTraderLoginInformation_2", new object[] {username, version, labelName});
            return ((TraderLoginInfo2)(results[0]));
        }

        public void GetTraderLoginInformation_2Async(string username, string version, string labelName, object userState) {
            this.invokeAsync("GetTraderLoginInformation_2", new object[] {username, version, labelName}, userState, e => {
                GetTraderLoginInformation_2CompletedEventHandler handler = this.GetTraderLoginInformation_2Completed;
                if (handler != null) handler(this, new GetTraderLoginInformation_2CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            });
        }

        [SoapDocumentMethodAttribute(Namespace + "GetFeatureEnablements_2", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public GetFeatureEnablementsResult GetFeatureEnablements_2(string sessionId, string sessionToken, int locationId) {
            object[] results = this.Invoke("GetFeatureEnablements_2", new object[] {sessionId, sessionToken, locationId});
            return ((GetFeatureEnablementsResult)(results[0]));
        }

        public void GetFeatureEnablements_2Async(string sessionId, string sessionToken, int locationId, object userState) {
            this.invokeAsync("GetFeatureEnablements_2", new object[] {sessionId, sessionToken, locationId}, userState, e => {
                GetFeatureEnablements_2CompletedEventHandler handler = this.GetFeatureEnablements_2Completed;
                if (handler != null) handler(this, new GetFeatureEnablements_2CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            });
        }

        [SoapDocumentMethodAttribute(Namespace + "RequestDemoLogin_4_1", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public SmartClientWebServiceError RequestDemoLogin_4_1(string firstName, string lastName, string email, string labelName) {
            object[] results = this.Invoke("RequestDemoLogin_4_1", new object[] {firstName, lastName, email, labelName});
            return ((SmartClientWebServiceError)(results[0]));
        }

        public void RequestDemoLogin_4_1Async(string firstName, string lastName, string email, string labelName, object userState) {
            this.invokeAsync("RequestDemoLogin_4_1", new object[] {firstName, lastName, email, labelName}, userState, e => {
                RequestDemoLogin_4_1CompletedEventHandler handler = this.RequestDemoLogin_4_1Completed;
                if (handler != null) handler(this, new RequestDemoLogin_4_1CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            });
        }

        [SoapDocumentMethodAttribute(Namespace + "ParseOrdersExt_4_9", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public OperationResultOfParsedOrdersExtDS ParseOrdersExt_4_9(string sessionId, string sessionToken, int locationId, string[] orders) {
            object[] results = this.Invoke("ParseOrdersExt_4_9", new object[] {sessionId, sessionToken, locationId, orders});
            return ((OperationResultOfParsedOrdersExtDS)(results[0]));
        }

        public void ParseOrdersExt_4_9Async(string sessionId, string sessionToken, int locationId, string[] orders, object userState) {
            this.invokeAsync("ParseOrdersExt_4_9", new object[] {sessionId, sessionToken, locationId, orders}, userState, e => {
                ParseOrdersExt_4_9CompletedEventHandler handler = this.ParseOrdersExt_4_9Completed;
                if (handler != null) handler(this, new ParseOrdersExt_4_9CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            });
        }

        [SoapDocumentMethodAttribute(Namespace + "ReportQUAREVIATraderError", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void ReportQUAREVIATraderError(string errorReport) {
            this.Invoke("ReportQUAREVIATraderError", new object[] {errorReport});
        }

        public void ReportQUAREVIATraderErrorAsync(string errorReport) {
            this.invokeAsync("ReportQUAREVIATraderError", new object[] {errorReport}, null, e => {
                ReportQUAREVIATraderErrorCompletedEventHandler handler = this.ReportQUAREVIATraderErrorCompleted;
                if (handler != null) handler(this, new AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            });
        }

        private void invokeAsync(string methodName, object[] parameters, object userState, Action<InvokeCompletedEventArgs> raiseCompleted) {
            this.InvokeAsync(methodName, parameters, arg => raiseCompleted((InvokeCompletedEventArgs)arg), userState);
        }

        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }

        /// <summary>
        /// Requests the current Url once so that the web proxy of this machine is set up; tells
        /// <paramref name="httpProxyAuthenticationFailed"/> about the proxy when it asks for credentials (HTTP 407).
        /// </summary>
        public void TryToEstablishConnectionToCurrentUrl(Action<IWebProxy> httpProxyAuthenticationFailed) {
            WebRequest request = this.GetWebRequest(new Uri(this.Url));
            request.Method = "GET";
            try {
                request.GetResponse().Close();
            }
            catch (WebException ex) {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null) {
                    return;
                }
                HttpStatusCode statusCode = response.StatusCode;
                response.Close();
                if (statusCode == HttpStatusCode.ProxyAuthenticationRequired) {
                    httpProxyAuthenticationFailed(request.Proxy);
                }
            }
        }
    }

    /// <remarks>Orders parsed by ParseOrdersExt_4_9, as the data set that the service returns.</remarks>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("ParsedOrdersExtDS")]
    public partial class ParsedOrdersExtDS : DataSet {

        public ParsedOrdersExtDS() {
            this.DataSetName = "ParsedOrdersExtDS";
        }
    }

    /// <remarks>Completion arguments of a web method called asynchronously: Result is its return value.</remarks>
    public abstract class WebMethodCompletedEventArgs<T> : AsyncCompletedEventArgs {

        private readonly object[] results;

        internal WebMethodCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public T Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((T)(this.results[0]));
            }
        }
    }

    public partial class GetTraderLoginInformation_2CompletedEventArgs : WebMethodCompletedEventArgs<TraderLoginInfo2> {
        internal GetTraderLoginInformation_2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class GetFeatureEnablements_2CompletedEventArgs : WebMethodCompletedEventArgs<GetFeatureEnablementsResult> {
        internal GetFeatureEnablements_2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class RequestDemoLogin_4_1CompletedEventArgs : WebMethodCompletedEventArgs<SmartClientWebServiceError> {
        internal RequestDemoLogin_4_1CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    public partial class ParseOrdersExt_4_9CompletedEventArgs : WebMethodCompletedEventArgs<OperationResultOfParsedOrdersExtDS> {
        internal ParseOrdersExt_4_9CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }

    // The completion arguments named by the other *CompletedEventHandler delegates of the reference:
    // the proxy has no method that raises them.

    public partial class CheckForUpdateCompletedEventArgs : AsyncCompletedEventArgs {
        internal CheckForUpdateCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class GetFeatureEnablementsCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetFeatureEnablementsCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class GetFeatureEnablements_4_1CompletedEventArgs : AsyncCompletedEventArgs {
        internal GetFeatureEnablements_4_1CompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class GetTraderLoginInformationCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetTraderLoginInformationCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class ParseOrdersCompletedEventArgs : AsyncCompletedEventArgs {
        internal ParseOrdersCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class ParseOrdersExtCompletedEventArgs : AsyncCompletedEventArgs {
        internal ParseOrdersExtCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class ParseOrdersExt_4_1CompletedEventArgs : AsyncCompletedEventArgs {
        internal ParseOrdersExt_4_1CompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class ParseOrders_4_1CompletedEventArgs : AsyncCompletedEventArgs {
        internal ParseOrders_4_1CompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class RequestDemoLoginCompletedEventArgs : AsyncCompletedEventArgs {
        internal RequestDemoLoginCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class SetTraderAcceptanceCompletedEventArgs : AsyncCompletedEventArgs {
        internal SetTraderAcceptanceCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }

    public partial class SetTraderAcceptance_4_1CompletedEventArgs : AsyncCompletedEventArgs {
        internal SetTraderAcceptance_4_1CompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
    }
}
