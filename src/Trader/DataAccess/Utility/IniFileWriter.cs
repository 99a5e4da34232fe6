namespace QUAREVIA.Trader.DataAccess.Utility
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Framework.Core.Utility;
    using Core.Logger;

    /// <summary>
    /// This is helper class for writing INI file.
    /// </summary>
    public sealed class IniFileWriter
    {
        private const string LINE_FORMAT = "{0}={1}";
        private const string EXCEPTION_MESSAGE = "Unable to write '{0}' file because {1}";
        private readonly ILogger _logger;
        private readonly string _fullIniFileName;

        /// <summary>
        /// Initializes a new instance of the <see cref="IniFileWriter"/> class.
        /// </summary>
        /// <param name="fullIniFileName">Full name (with path) of ini file.</param>
        /// <param name="logger">The logger.</param>
        public IniFileWriter(string fullIniFileName, ILogger logger)
        {
            _logger = logger;
            _fullIniFileName = fullIniFileName;
        }

        /// <summary>
        /// Writes the configuration to file.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public void Write(IDictionary<string, string> configuration)
        {
            // Runs before the try, so anything it throws reaches the caller rather than the catch
            // below.
            QUAREVIAUtils.VerifyArgumentNotNull(configuration, "configuration");
            try
            {
                // Create truncates an existing file, so the dictionary replaces the whole content.
                // A failure partway leaves only the lines written so far.
                using (var sw = new StreamWriter(File.Open(_fullIniFileName, FileMode.Create, FileAccess.Write)))
                {
                    foreach (var property in configuration)
                    {
                        // Writes one "key=value" line per entry in dictionary order, the form
                        // IniFileReader parses.
                        sw.WriteLine(LINE_FORMAT, property.Key, property.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format(EXCEPTION_MESSAGE, _fullIniFileName, ex.Message), ex);
            }
        }
    }
}
