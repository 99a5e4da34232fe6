namespace QUAREVIA.Trader.DataAccess.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.3.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://authservice.example/AUTHENTICATIONWEBSERVICE/AUTHSERVICE.ASMX")]
        public string QUAREVIA_Trader_DataAccess_AuthServiceWebReference_AuthService
        {
            get
            {
                return ((string)(this["QUAREVIA_Trader_DataAccess_AuthServiceWebReference_AuthService"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://updateservice.example/WebServices/SmartClientUpdateWS.asmx")]
        public string QUAREVIA_Trader_DataAccess_SCWebService_SmartClientServices
        {
            get
            {
                return ((string)(this["QUAREVIA_Trader_DataAccess_SCWebService_SmartClientServices"]));
            }
        }
    }
}
