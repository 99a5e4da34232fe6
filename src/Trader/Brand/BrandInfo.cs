namespace QUAREVIA.Trader.Brand
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Resources;

    /// <summary>
    /// Information about company that created solution using QUAREVIAApp.
    /// </summary>
    public static class BrandInfo
    {
        /// <summary>
        /// Used when the resource is missing or empty, or when it fails string.Format with three
        /// arguments.
        /// </summary>
        private const string DEFAULT_ACCOUNT_DISPLAY_NAME_FORMAT = "{0} ({1}: {2})";
        private const string DEFAULT_UI_CULTURE = "en-US";
        private const string QUAREVIA_HELP_URL_OBLIGATORY_PART = "/SCHelp/";

        /// <summary>
        /// Caption images are built at 16x16.
        /// </summary>
        private static readonly Size CAPTIONS_IMAGE_SIZE = new Size(16, 16);
        /// <summary>
        /// Default quoteboard symbols may be separated by commas, spaces or both.
        /// </summary>
        private static readonly char[] QUOTEBOARD_SYMBOL_SEPARATORS = new[] {',', ' '};
        
        private static readonly ResourceManager _resources;
        private static Icon _partnerIcon;
        private static Image _partnerImage;


        /// <summary>
        /// Certain application's name.
        /// </summary>
        public static readonly string ApplicationTitle;
        
        /// <summary>
        /// Support title which should be displayed in HelpIndex links.
        /// </summary>
        public static readonly string SupportTitle;

        /// <summary>
        /// Certain partner's website.
        /// </summary>
        public static readonly string PartnerWebsiteUrl;
        
        /// <summary>
        /// Certain partner's support phone.
        /// </summary>
        public static readonly string PartnerPhone;
        
        /// <summary>
        /// Certain partner's support email.
        /// </summary>
        public static readonly string PartnerEmail;
        
        /// <summary>
        /// Certain partner's organization name.
        /// </summary>
        public static readonly string PartnerOrganization;
        
        /// <summary>
        /// Created solution's manufacturer.
        /// </summary>
        public static readonly string Manufacturer;
        
        /// <summary>
        /// Created solution's application name.
        /// </summary>
        public static readonly string ApplicationName;

        /// <summary>
        /// Created solution's private label ID.
        /// </summary>
        public static readonly int PrivateLabelId;
        
        /// <summary>
        /// Created solution's private label name.
        /// </summary>
        public static readonly string PrivateLabelName;

        /// <summary>
        /// UI culture to be used in the application.
        /// </summary>
        public static readonly string UICulture;
        
        /// <summary>
        /// Custom info to be appended to the standard in the About window. Commonly used for "trade at your own risk" statement or so.
        /// </summary>
        public static readonly string CustomAboutInfo;

        /// <summary>
        /// Privacy policy URL.
        /// </summary>
        public static readonly string PrivacyPolicyUrl;

        /// <summary>
        /// Licensing agreement.
        /// </summary>
        public static readonly string Agreement;

        /// <summary>
        /// Template of configuration directory path for customized solution with its own settings and log locations (for copy protected applications only)
        /// </summary>
        public static readonly string SettingsAndLogsFolderTemplate;
        
        /// <summary>
        /// Template of account display name.
        /// </summary>
        public static readonly string AccountDisplayNameFormat;

        /// <summary>
        /// Additional info which should be appended to demo request form.
        /// </summary>
        public static readonly string RequestDemoLoginAdditionalInfo;

        /// <summary>
        /// Template of URLs where translations for partner specific properties could be found. 
        /// </summary>
        public static readonly string TranslationUrlTemplate;

        public static readonly bool ShowApiHelp;

        public static readonly bool IsCQGLABSSpecial;
        public static readonly bool IsComApiDisabledForActiveX;
        public static readonly bool IsOnlineHelpDisabled;

        public static readonly int? DomSubscriptionLimit;

        /// <summary>
        /// Used until UpdateHelpUrl replaces it.
        /// </summary>
        private static string _helpUrl = "http://www.vendor.example";

        private static readonly string _symbolListUrl;
        private static readonly byte _symbolsDialect;

        public static string UEApplicationNamePrefix { get; private set; }

#region Auto logon only related content

        /// <summary>
        /// Public key to verify DomAuto user name.
        /// </summary>
        public static readonly byte[] RSAModulus;
        
        /// <summary>
        /// Public key to verify DomAuto user name.
        /// </summary>
        public static readonly byte[] RSAExponent;
        
        /// <summary>
        /// Indicates that only auto logon is allowed; set when the public key is present.
        /// </summary>
        public static readonly bool AutoLogonOnly;

#endregion
        /// <summary>
        /// Exact, case-sensitive comparison, so "en-us" does not count as the default culture.
        /// </summary>
        public static bool IsDefaultCulture
        {
            get { return UICulture == DEFAULT_UI_CULTURE; }
        }
        
        public static bool HasCustomAboutInfo
        {
            get { return !string.IsNullOrEmpty(CustomAboutInfo); }
        }

        public static bool HasAgreement
        {
            get { return !string.IsNullOrEmpty(Agreement); }
        }

        public static ResourceManager Resources
        {
            get { return _resources; }
        }

        public static IEnumerable<string> DefaultQuoteboardSymbols { get; private set; }

        /// <summary>
        /// Partner's icon.
        /// </summary>
        public static Icon PartnerIcon
        {
            // Loaded lazily. If the resource is missing, nothing is cached and the load is tried
            // again on each get.
            get 
            {
                if(_partnerIcon == null)
                {
                    Type type = typeof(BrandInfo);
                    Stream stream = type.Assembly.GetManifestResourceStream(type.Namespace + ".Application.ico");
                    if(stream != null)
                    {
                        _partnerIcon = new Icon(stream);
                    }
                }
                return _partnerIcon; 
            }
        }

        /// <summary>
        /// Partner's image.
        /// </summary>
        public static Image PartnerImage
        {
            get
            {
                // Also reached through PartnerIcon, so a missing icon leaves this null.
                // resizeImage is applied when ToBitmap does not give exactly 16x16.
                if (_partnerImage == null && PartnerIcon != null)
                {
                    using (Icon icon = new Icon(PartnerIcon, CAPTIONS_IMAGE_SIZE))
                        _partnerImage = resizeImage(icon.ToBitmap(), CAPTIONS_IMAGE_SIZE);
                }
                return _partnerImage;
            }
        }
        
        /// <summary>
        /// Partner's logo
        /// </summary>
        public static Image PartnerLogo
        {
            // Not cached. Each get builds a new Image from a new stream, or returns null when the
            // resource is missing or empty. The stream is left open because Image.FromStream needs
            // it for the lifetime of the image.
            get
            {
                Type type = typeof (BrandInfo);
                Stream stream = type.Assembly.GetManifestResourceStream(type.Namespace + ".Logo.bmp");
                if (stream == null || stream.Length == 0) 
                    return null;
                return Image.FromStream(stream);
            }
        }

        /// <summary>
        /// Primary logo to be used in compact places.
        /// </summary>
        public static Image PartnerSmallLogo
        {
            get
            {
                Type type = typeof(BrandInfo);
                Stream stream = type.Assembly.GetManifestResourceStream(type.Namespace + ".SmallLogo.bmp");
                if (stream == null || stream.Length == 0) return null;
                return Image.FromStream(stream);
            }
        }

        /// <summary>
        /// Url to symbol list page.
        /// </summary>
        public static string SymbolListUrl
        {
            get { return _symbolListUrl; }
        }

        /// <summary>
        /// Dialect to be used for symbol submitting. If 0, default dialect of QUAREVIAApp will be used.
        /// </summary>
        public static byte SymbolsDialect
        {
            get { return _symbolsDialect; }
        }

        public static string HelpUrl
        {
            get { return _helpUrl; }
        }

        /// <summary>
        /// Prepare branding for the demonstration.
        /// </summary>
        static BrandInfo()
        {
            Type type = typeof(BrandInfo);
            // All branding is read once here from "<namespace>.Brand". Missing keys come back as
            // null.
            _resources = new ResourceManager(string.Format("{0}.Brand", type.Namespace), type.Assembly);
            ApplicationTitle = Resources.GetString("ApplicationTitle");
            SupportTitle = Resources.GetString("PartnerSupportTitle");
            PartnerWebsiteUrl = Resources.GetString("PartnerWebsite");
            PartnerPhone = Resources.GetString("PartnerPhone");
            PartnerEmail = Resources.GetString("PartnerEmail");
            PartnerOrganization = Resources.GetString("PartnerOrganization");
            Manufacturer = Resources.GetString("Manufacturer");
            ApplicationName = Resources.GetString("ApplicationName");

            // A missing or unparsable value leaves PrivateLabelId at 0.
            int.TryParse(Resources.GetString("PrivateLabel"), out PrivateLabelId);
            PrivateLabelName = Resources.GetString("PrivateLabelName");
            TranslationUrlTemplate = Resources.GetString("TranslationUrlTemplate");
            UICulture = Resources.GetString("UICulture");
            CustomAboutInfo = Resources.GetString("CustomAboutInfo");
            RequestDemoLoginAdditionalInfo = Resources.GetString("RequestDemoLoginAdditionalInfo");
            Agreement = Resources.GetString("Agreement");
            SettingsAndLogsFolderTemplate = Resources.GetString("SettingsLogsFolderTemplate");
            // The fallbacks apply only to null, so an empty resource value is kept as empty.
            PrivacyPolicyUrl = Resources.GetString("PrivacyPolicyUrl") ?? "www.vendor.example/privacy";
            _symbolListUrl = Resources.GetString("SymbolListUrl") ?? "http://www.vendor.example/partners/exchanges/symbols";
            // A missing or invalid value gives 0, which selects the default dialect.
            byte.TryParse(Resources.GetString("SymbolsDialect"), out _symbolsDialect);
            RSAModulus = getByteArray("RSAModulus");
            RSAExponent = getByteArray("RSAExponent");
            // Both key parts must decode to non-empty arrays. A missing or invalid part turns auto
            // logon only mode off.
            AutoLogonOnly = RSAModulus.Length > 0 && RSAExponent.Length > 0;

            DefaultQuoteboardSymbols = getDefaultQuoteboardSymbols();
            UEApplicationNamePrefix = Resources.GetString("UEApplicationNamePrefix");

            string formatFromResources = Resources.GetString("AccountDisplayNameFormat");
            if (String.IsNullOrEmpty(formatFromResources))
                AccountDisplayNameFormat = DEFAULT_ACCOUNT_DISPLAY_NAME_FORMAT;
            else
            {
                try
                {
                    // Trial format with three arguments. A format using an index of 3 or more, for
                    // example "{0} {3}", throws and falls back to the default.
                    string.Format(formatFromResources, string.Empty, string.Empty, string.Empty);
                    AccountDisplayNameFormat = formatFromResources;
                }
                catch (FormatException)
                {
                    AccountDisplayNameFormat = DEFAULT_ACCOUNT_DISPLAY_NAME_FORMAT;
                }
            }
            
            // Missing or unparsable flags stay false.
            bool.TryParse(Resources.GetString("ShowApiHelp"), out ShowApiHelp);
            bool.TryParse(Resources.GetString("IsOnlineHelpDisabled"), out IsOnlineHelpDisabled);
            bool.TryParse(Resources.GetString("Labs"), out IsCQGLABSSpecial);
            bool.TryParse(Resources.GetString("IsComApiDisabledForActiveX"), out IsComApiDisabledForActiveX);

            int domSubscriptionLimit;
            // Null when missing or unparsable, so "no limit" stays distinct from a limit of 0.
            DomSubscriptionLimit = int.TryParse(Resources.GetString("DomSubscriptionLimit"),
                                                out domSubscriptionLimit)
                                       ? (int?) domSubscriptionLimit
                                       : null;
        }

        public static void UpdateHelpUrl(string helpUrl)
        {
            var uriHelpUrl = new Uri(helpUrl);
            if (uriHelpUrl.Segments.Length > 0 && helpUrl.Contains(QUAREVIA_HELP_URL_OBLIGATORY_PART))
            {
                _helpUrl = helpUrl.Insert(helpUrl.IndexOf(uriHelpUrl.Segments[uriHelpUrl.Segments.Length - 1]),
                    UICulture + "/");
            }
            else
            {
                _helpUrl = helpUrl;
            }
        }

        private static byte[] getByteArray(string resourceName)
        {
            try
            {
                // A null resource becomes "", which decodes to an empty array. Invalid Base64 also
                // yields an empty array.
                return Convert.FromBase64String(Resources.GetString(resourceName) ?? string.Empty);
            }
            catch (FormatException)
            {
                return new byte[0];
            }
        }

        private static IEnumerable<string> getDefaultQuoteboardSymbols()
        {
            string defaultQuoteboardSymbolsList = Resources.GetString("DefaultQuoteboardSymbols");
            // Returns null, not an empty sequence, when the resource is missing or empty.
            return String.IsNullOrEmpty(defaultQuoteboardSymbolsList) ? null : 
                defaultQuoteboardSymbolsList.Split(QUOTEBOARD_SYMBOL_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
        }

        private static Image resizeImage(Image image, Size size)
        {
            // An image already at the requested size is returned as the same instance.
            if (image.Size == size) return image;
            Bitmap resized = new Bitmap(size.Width, size.Height);
            using (Graphics graphic = Graphics.FromImage(resized))
            {
                graphic.CompositingQuality = CompositingQuality.HighQuality;
                graphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphic.SmoothingMode = SmoothingMode.HighQuality;
                graphic.DrawImage(image, 0, 0, resized.Width, resized.Height);
            }
            return resized;
        }
    }
}
