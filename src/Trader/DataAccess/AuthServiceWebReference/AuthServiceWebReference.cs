namespace QUAREVIA.Trader.DataAccess.AuthServiceWebReference {


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5420")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.vendor.example/Authentication")]
    public enum RequestStatus {

        /// <remarks/>
        Success,

        /// <remarks/>
        InternalSystemError,

        /// <remarks/>
        NotEnabled,

        /// <remarks/>
        AuthorizationFailed,

        /// <remarks/>
        AlreadyLoggedIn,

        /// <remarks/>
        NotAuthenticated,

        /// <remarks/>
        NoAvailableDataServers,

        /// <remarks/>
        NoAvailableMetadataServers,

        /// <remarks/>
        NoAvailableRomNumbers,

        /// <remarks/>
        NoRemoteApiPermission,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void GetVersionCompletedEventHandler(object sender, GetVersionCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void AuthenticateCqgtCompletedEventHandler(object sender, AuthenticateCqgtCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void AuthenticateCqgtExtCompletedEventHandler(object sender, AuthenticateCqgtExtCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void ReauthenticateCqgtCompletedEventHandler(object sender, ReauthenticateCqgtCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void ReauthenticateCqgtExtCompletedEventHandler(object sender, ReauthenticateCqgtExtCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void ReportClientActivityCompletedEventHandler(object sender, ReportClientActivityCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void LogOutCompletedEventHandler(object sender, LogOutCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void BalanceClientCompletedEventHandler(object sender, BalanceClientCompletedEventArgs e);

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5420")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.vendor.example/Authentication")]
    [System.FlagsAttribute()]
    public enum ServiceTypes {

        /// <remarks/>
        DataServer = 1,

        /// <remarks/>
        MetadataServer = 2,
    }
}
