/*
 * Builds and caches the client info XML sent with authentication, which holds the data feed
 * version as a single named key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    public static class AuthenticationContext
    {
        private static string _сlientInfoXml;

        /// <summary>
        /// The cache is checked with IsNullOrEmpty, so a failed build, which returns an empty
        /// string, is retried on the next call rather than kept.
        /// </summary>
        public static string GetClientInfoXml()
        {
            if (string.IsNullOrEmpty(_сlientInfoXml))
            {
                _сlientInfoXml = createClientInfoXml();
            }
            return _сlientInfoXml;
        }

        private static string createClientInfoXml()
        {
            try
            {
                // For example, a version of 5 yields a params element containing one key element
                // whose name attribute is FeedVersion and whose text is 5.
                int usedHistoryFeedVersionValue = Core.Config.Configuration.DataFeedVersion;

                // The invariant culture keeps the number's text independent of regional settings.
                string usedHistoryFeedVersionString = usedHistoryFeedVersionValue.ToString(CultureInfo.InvariantCulture);

                var nameValues = new List<KeyValuePair<string, string>>
                                    {
                                            new KeyValuePair<string, string>("FeedVersion", usedHistoryFeedVersionString)
                                    };
                var stringBuilder = new StringBuilder();
                // No XML declaration is written, so the string starts directly with the root
                // element.
                var offsetSettings = new XmlWriterSettings { OmitXmlDeclaration = true };
                using (var writer = XmlWriter.Create(stringBuilder, offsetSettings))
                {
                    // write the opening tag
                    writer.WriteStartElement("params");
                    foreach (var nameValue in nameValues)
                    {
                        writer.WriteStartElement("key");
                        writer.WriteAttributeString("name", nameValue.Key);
                        writer.WriteValue(nameValue.Value);
                        writer.WriteEndElement();
                    }
                    // write the closing tag
                    writer.WriteEndElement();
                }

                return stringBuilder.ToString();
            }
            catch (Exception e)
            {
                // Any failure while reading the configuration or writing the XML is logged when
                // error logging is enabled, and the method then returns an empty string instead of
                // throwing.
                ILogger log = ComponentHome<ILogger>.GetComponent();
                if (log.IsErrorEnabled)
                {
                    log.Error("Failed to create client info xml string for auth service.", e);
                }
            }
            return string.Empty;
        }
    }
}
