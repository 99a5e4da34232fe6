/*
 * Adds an xmlConfiguration element to Unity's XML configuration that passes a config node's raw
 * XML to a constructor as an injection value. It also supplies the folder paths and the
 * synchronization context used elsewhere in the framework. Unity calls Deserialize while reading
 * the file and GetInjectionParameterValue when building the registration, passing on the
 * RawXmlElement parsed in between.
 */
using System;
using QUAREVIA.Trader.Core.Logger;

using Unity;
using Unity.Injection;
using InjectionParameterValue = Unity.Injection.ParameterValue;
using Microsoft.Practices.Unity.Configuration;
using System.IO;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
    internal sealed class XmlConfigurationUnityExtension : SectionExtension
    {
	    /// <summary>
	    /// Registers RawXmlConfiguration under the tag xmlConfiguration, so that tag is accepted
	    /// where Unity reads a parameter value.
	    /// </summary>
	    public override void AddExtensions(SectionExtensionContext context)
	    {
		    context.AddElement<RawXmlConfiguration>("xmlConfiguration");	
	    }
    }

    public class ConfigurationValueElement<TElement> : ParameterValueElement
        where TElement : ICustomConfigurationElement, new()
    {
        private TElement _element;

        /// <summary>
        /// parameterType is ignored, and the parsed element is injected typed as TElement. Before
        /// Deserialize runs, the value is TElement's default.
        /// </summary>
        public override InjectionParameterValue GetInjectionParameterValue(
            IUnityContainer container,
            Type parameterType)
        {
            return new InjectionParameter(typeof (TElement), _element);
        }

        public override void Deserialize(System.Xml.XmlReader reader)
        {
            // Creates a new element on each call, so reading a node again replaces the earlier
            // result.
            _element = new TElement();
            _element.DeserializeElement(reader);
        }
    }

    internal sealed class CommonPathProvider : IPathProvider
    {
        /// <summary>
        /// A non-empty brand template overrides both arguments and gives both folders the same
        /// path. Otherwise each argument is converted on its own, and an empty one falls back to a
        /// default under CommonApplicationData that skips PathConverter.
        /// </summary>
        public CommonPathProvider(string logFilesFolderTemplate, string settingsFolderTemplate)
        {
            if (!string.IsNullOrEmpty(Brand.BrandInfo.SettingsAndLogsFolderTemplate))
            {
                _logFilesFolder = Brand.PathConverter.Convert(Brand.BrandInfo.SettingsAndLogsFolderTemplate);
                _settingsFolder = Brand.PathConverter.Convert(Brand.BrandInfo.SettingsAndLogsFolderTemplate);
            }
            else
            {
                _logFilesFolder = string.IsNullOrEmpty(logFilesFolderTemplate) ? getDefaultLogFilesFolderTemplate() : Brand.PathConverter.Convert(logFilesFolderTemplate);
                _settingsFolder = string.IsNullOrEmpty(settingsFolderTemplate) ? getDefaultSettingsFolderTemplate() : Brand.PathConverter.Convert(settingsFolderTemplate);
            }
        }

        #region IPathProvider Members

        public string LogFilesFolder
        {
            get { return _logFilesFolder; }
        }

        public string SettingsFolder
        {
            get { return _settingsFolder; }
        }
        #endregion

        /// <summary>
        /// The default log folder is the settings folder plus log, for example
        /// CommonApplicationData\Manufacturer\ApplicationName\log.
        /// </summary>
        private static string getDefaultLogFilesFolderTemplate()
        {
            return Path.Combine(getDefaultSettingsFolderTemplate(),
                                "log");
        }
        private static string getDefaultSettingsFolderTemplate()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                Path.Combine(
                                    Brand.BrandInfo.Manufacturer,
                                    Brand.BrandInfo.ApplicationName));
        }

        private readonly string _logFilesFolder;
        private readonly string _settingsFolder;
    }

    public sealed class RawXmlConfiguration : ConfigurationValueElement<RawXmlElement>
    {
    }

    public sealed class RawXmlElement : ICustomConfigurationElement
    {
        public void DeserializeElement(System.Xml.XmlReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "Reader is empty");
            _doc = new System.Xml.XmlDocument();
            // A null resolver keeps the document from fetching external DTDs or entities while
            // loading.
            _doc.XmlResolver = null;
            // ReadOuterXml returns the current element with its children and moves the reader past
            // it.
            _doc.LoadXml(reader.ReadOuterXml());
        }

        /// <summary>
        /// Requires DeserializeElement to have run, because the document is null until then.
        /// </summary>
        public System.Xml.XmlNode Root
        {
            get { return _doc.DocumentElement; }
        }
        private System.Xml.XmlDocument _doc;
    }

    /// <summary>
    /// Helper for component synchronization.
    /// </summary>
    public static class Synchronizer
    {
        public static System.Threading.SynchronizationContext Context
        {
            // The first read captures SynchronizationContext.Current of the reading thread; if
            // that is null, a later read tries again. A value set through the setter is kept.
            get {
                if (_context == null)
                {
                    _context = System.Threading.SynchronizationContext.Current;
                }

                return _context;
            }
            set { _context = value; }
        }

        /// <summary>
        /// Returns true when the calling thread has no current SynchronizationContext.
        /// </summary>
        public static bool InvokeRequired()
        {
            return System.Threading.SynchronizationContext.Current == null;
        }

        #region Static Fields

        private static System.Threading.SynchronizationContext _context;
        #endregion
    }
}
