// Stand-in for Microsoft.Practices.Unity.Configuration (not served by any registry):
// reads the <unity> configuration section onto a Unity 5 container.
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using Unity;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>
    /// The &lt;unity&gt; configuration section. The raw XML is kept when the section
    /// is read and interpreted by <see cref="Configure(IUnityContainer)"/>.
    /// </summary>
    public class UnityConfigurationSection : ConfigurationSection
    {
        public const string SectionName = "unity";

        private XmlElement _root;

        protected override void DeserializeSection(XmlReader reader)
        {
            reader.MoveToContent();
            var settings = new XmlReaderSettings
            {
                IgnoreComments = true,
                IgnoreWhitespace = true,
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };
            var doc = new XmlDocument { XmlResolver = null };
            using (var inner = XmlReader.Create(new StringReader(reader.ReadOuterXml()), settings))
            {
                doc.Load(inner);
            }
            _root = doc.DocumentElement;
        }

        /// <summary>
        /// Applies the &lt;container&gt; element to <paramref name="container"/>.
        /// </summary>
        public void Configure(IUnityContainer container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));
            if (_root == null)
                throw new ConfigurationErrorsException("The '" + SectionName + "' section has not been read.");

            new SectionConfigurator(_root).Configure(container);
        }
    }
}
