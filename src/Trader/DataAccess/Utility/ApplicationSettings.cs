/*
 * Keeps application settings in memory, loaded from ApplicationSettings.ini in the provider's
 * settings folder at construction. The whole set is written back each time ApplicationId is
 * assigned. ApplicationId is the only exposed key, but other keys read from the file are kept and
 * rewritten with it. When the settings folder is null or empty, nothing is read or written and
 * values live only in memory.
 */
namespace QUAREVIA.Trader.DataAccess.Utility
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Core.ComponentFramework;
    using Core.Logger;

    /// <summary>
    /// Class that provides access for application settings values.
    /// </summary>
    public class ApplicationSettings
    {
        private const string APPLICATION_SETTINGS_FILE_NAME = "ApplicationSettings.ini";
        private const string APPLICATION_ID_KEY = "ApplicationId";

        private readonly ILogger _logger;
        private readonly IPathProvider _pathProvider;

        /// <summary>
        /// The ordinal comparer makes keys case-sensitive, so "applicationid" in the file is a
        /// different key from ApplicationId.
        /// </summary>
        private readonly IDictionary<string, string> _parameters = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// Constructor for <see cref="ApplicationSettings"/> instance.
        /// </summary>
        /// <param name="pathProvider">The settings path provider.</param>
        /// <param name="logger">The logger.</param>
        public ApplicationSettings(IPathProvider pathProvider, ILogger logger)
        {
            _pathProvider = pathProvider;
            _logger = logger;

            readApplicationSettings();
        }

        /// <summary>
        /// Gets or sets applicationId value.
        /// </summary>
        public string ApplicationId
        {
            get
            {
                string applicationId;
                if (!_parameters.TryGetValue(APPLICATION_ID_KEY, out applicationId))
                {
                    // A missing key yields an empty string rather than null.
                    return string.Empty;
                }

                return applicationId;
            }

            set
            {
                // Each assignment rewrites the entire file from the dictionary.
                _parameters[APPLICATION_ID_KEY] = value;
                writeApplicationSettings();
            }
        }

        private void readApplicationSettings()
        {
            if (string.IsNullOrEmpty(_pathProvider.SettingsFolder))
                return;

            var iniFileReader = new IniFileReader(Path.Combine(_pathProvider.SettingsFolder, APPLICATION_SETTINGS_FILE_NAME), _logger);
            iniFileReader.Read((key, value) =>
            {
                // A later duplicate key overwrites an earlier one. Returning true tells the reader
                // the pair was accepted, so no warning is logged.
                _parameters[key] = value;
                return true;
            });
        }

        private void writeApplicationSettings()
        {
            if (string.IsNullOrEmpty(_pathProvider.SettingsFolder))
                return;

            // A missing folder is created first. If creation fails it is only logged, and the
            // write that follows fails and is logged by IniFileWriter.
            checkSettingDirectoryExist();
            var iniFileReader = new IniFileWriter(Path.Combine(_pathProvider.SettingsFolder, APPLICATION_SETTINGS_FILE_NAME), _logger);
            iniFileReader.Write(_parameters);
        }

        private void checkSettingDirectoryExist()
        {
            var directory = _pathProvider.SettingsFolder;
            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (Exception ex)
                {
                    _logger.Error("Unable to create setting folder directory", ex);
                }
            }
        }
    }
}
