namespace QUAREVIA.Trader.DataAccess.SCWebService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2114.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
    public class CheckForUpdateResult {
        
        private bool updateRequiredField;
        
        private bool updateAvailableField;
        
        private string updateURLField;
        
        private string updateVersionField;
        
        private string updateDetailsField;
        
        private ServiceInfo gatewayServerField;
        
        private bool agreementRequiredField;
        
        private string helpURLField;
        
        private SmartClientWebServiceError errorField;
        
        private string versionField;
        
        private ServiceInfo[] gatewayServersField;
        
        private string[] newsServersField;
        
        private string[] loginServersField;
        
        private string locationField;
        
        private int traderIDField;
        
        private bool oneTimePasswordRequiredField;
        
        private int dataFeedVersionField;

        public bool UpdateRequired {
            get {
                return this.updateRequiredField;
            }
            set {
                this.updateRequiredField = value;
            }
        }

        public bool UpdateAvailable {
            get {
                return this.updateAvailableField;
            }
            set {
                this.updateAvailableField = value;
            }
        }

        public string UpdateURL {
            get {
                return this.updateURLField;
            }
            set {
                this.updateURLField = value;
            }
        }

        public string UpdateVersion {
            get {
                return this.updateVersionField;
            }
            set {
                this.updateVersionField = value;
            }
        }

        public string UpdateDetails {
            get {
                return this.updateDetailsField;
            }
            set {
                this.updateDetailsField = value;
            }
        }

        public ServiceInfo GatewayServer {
            get {
                return this.gatewayServerField;
            }
            set {
                this.gatewayServerField = value;
            }
        }

        public bool AgreementRequired {
            get {
                return this.agreementRequiredField;
            }
            set {
                this.agreementRequiredField = value;
            }
        }

        public string HelpURL {
            get {
                return this.helpURLField;
            }
            set {
                this.helpURLField = value;
            }
        }

        public SmartClientWebServiceError Error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }

        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }

        public ServiceInfo[] GatewayServers {
            get {
                return this.gatewayServersField;
            }
            set {
                this.gatewayServersField = value;
            }
        }

        public string[] NewsServers {
            get {
                return this.newsServersField;
            }
            set {
                this.newsServersField = value;
            }
        }

        public string[] LoginServers {
            get {
                return this.loginServersField;
            }
            set {
                this.loginServersField = value;
            }
        }

        public string Location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }

        public int TraderID {
            get {
                return this.traderIDField;
            }
            set {
                this.traderIDField = value;
            }
        }

        public bool OneTimePasswordRequired {
            get {
                return this.oneTimePasswordRequiredField;
            }
            set {
                this.oneTimePasswordRequiredField = value;
            }
        }

        public int DataFeedVersion {
            get {
                return this.dataFeedVersionField;
            }
            set {
                this.dataFeedVersionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2114.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
    public class ServiceInfo {
        
        private string addressField;
        
        private int portField;
        
        private string targetSubsystemField;
        
        private bool isCompressedField;
        
        private bool isEncryptedField;

        public string Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }

        public int Port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
            }
        }

        public string TargetSubsystem {
            get {
                return this.targetSubsystemField;
            }
            set {
                this.targetSubsystemField = value;
            }
        }

        public bool IsCompressed {
            get {
                return this.isCompressedField;
            }
            set {
                this.isCompressedField = value;
            }
        }

        public bool IsEncrypted {
            get {
                return this.isEncryptedField;
            }
            set {
                this.isEncryptedField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2114.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
    public class FeatureEnablement {
        
        private int idField;
        
        private int groupIDField;
        
        private string nameField;
        
        private int infoBitField;
        
        private int infoGroupField;

        public int ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        public int GroupID {
            get {
                return this.groupIDField;
            }
            set {
                this.groupIDField = value;
            }
        }

        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        public int InfoBit {
            get {
                return this.infoBitField;
            }
            set {
                this.infoBitField = value;
            }
        }

        public int InfoGroup {
            get {
                return this.infoGroupField;
            }
            set {
                this.infoGroupField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2114.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
    public class GetFeatureEnablementsResult {
        
        private SmartClientWebServiceError errorField;
        
        private FeatureEnablement[] featureEnablementsField;

        public SmartClientWebServiceError Error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }

        public FeatureEnablement[] FeatureEnablements {
            get {
                return this.featureEnablementsField;
            }
            set {
                this.featureEnablementsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2114.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
    public class SmartClientWebServiceError {
        
        private int numberField;
        
        private string messageField;

        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }

        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2114.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
    public class OperationResultOfParsedOrdersExtDS {
        
        private SmartClientWebServiceError errorField;
        
        private ParsedOrdersExtDS resultField;

        public SmartClientWebServiceError Error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }

        public ParsedOrdersExtDS Result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2114.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
    public class UpdateInfo {
        
        private UpdateStatus statusField;
        
        private string newVersionField;
        
        private string urlField;
        
        private string detailsField;

        public UpdateStatus Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }

        public string NewVersion {
            get {
                return this.newVersionField;
            }
            set {
                this.newVersionField = value;
            }
        }

        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }

        public string Details {
            get {
                return this.detailsField;
            }
            set {
                this.detailsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2114.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TraderLoginInfo))]
    public class TraderLoginInfo2 {
        
        private SmartClientWebServiceError errorCodeField;
        
        private ServiceInfo[] gatewayServersField;
        
        private string helpUrlField;
        
        private string locationField;
        
        private string[] loginServersField;
        
        private string[] newsServersField;
        
        private string serviceVersionField;
        
        private UpdateInfo updateField;
        
        private ServiceInfo gatewayServiceField;
        
        private int dataFeedVersionField;

        public SmartClientWebServiceError ErrorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }

        public ServiceInfo[] GatewayServers {
            get {
                return this.gatewayServersField;
            }
            set {
                this.gatewayServersField = value;
            }
        }

        public string HelpUrl {
            get {
                return this.helpUrlField;
            }
            set {
                this.helpUrlField = value;
            }
        }

        public string Location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }

        public string[] LoginServers {
            get {
                return this.loginServersField;
            }
            set {
                this.loginServersField = value;
            }
        }

        public string[] NewsServers {
            get {
                return this.newsServersField;
            }
            set {
                this.newsServersField = value;
            }
        }

        public string ServiceVersion {
            get {
                return this.serviceVersionField;
            }
            set {
                this.serviceVersionField = value;
            }
        }

        public UpdateInfo Update {
            get {
                return this.updateField;
            }
            set {
                this.updateField = value;
            }
        }
        
        public ServiceInfo GatewayService {
            get {
                return this.gatewayServiceField;
            }
            set {
                this.gatewayServiceField = value;
            }
        }

        public int DataFeedVersion {
            get {
                return this.dataFeedVersionField;
            }
            set {
                this.dataFeedVersionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2114.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
    public class TraderLoginInfo : TraderLoginInfo2 {
        
        private bool agreementRequiredField;
        
        private bool oneTimePasswordRequiredField;
        
        private int traderIdField;

        public bool AgreementRequired {
            get {
                return this.agreementRequiredField;
            }
            set {
                this.agreementRequiredField = value;
            }
        }

        public bool OneTimePasswordRequired {
            get {
                return this.oneTimePasswordRequiredField;
            }
            set {
                this.oneTimePasswordRequiredField = value;
            }
        }

        public int TraderId {
            get {
                return this.traderIdField;
            }
            set {
                this.traderIdField = value;
            }
        }
    }
}
