/*
 * Reads key=value lines from an INI-style file and passes each accepted pair to a callback. Lines
 * are read until end of file. Blank lines are skipped, malformed lines and pairs the callback
 * rejects are logged as warnings, and values starting with ":" are ignored silently. Any I/O
 * failure is logged and ends the read without throwing.
 */
namespace QUAREVIA.Trader.DataAccess.Utility
{
    using System;
    using System.IO;
    using Core.ComponentFramework;
    using Core.Logger;

    /// <summary>
    /// This is helper class for reading INI file.
    /// </summary>
    public sealed class IniFileReader
    {
        private const string DELIMITER = "=";
        private const string DISABLER = ":";
        private const string SKIP_LINE_MESSAGE = "Error in '{0}' file. Line '{1}' contains error and skipped.";
        private const string EXCEPTION_MESSAGE = "Unable to read '{0}' file because {1}";
        private readonly ILogger _logger;
        private readonly string _fullIniFileName;

        /// <summary>
        /// Initializes a new instance of the <see cref="IniFileReader"/> class.
        /// </summary>
        /// <param name="fullIniFileName">Full name (with path) of ini file.</param>
        /// <param name="logger">The logger.</param>
        public IniFileReader(string fullIniFileName, ILogger logger)
        {
            _logger = logger;
            _fullIniFileName = fullIniFileName;
        }

        /// <summary>
        /// Parses the ini file line by line and calls the parser callback method for each line.
        /// </summary>
        /// <param name="singleLineParseCallback">The single line parse callback.</param>
        public void Read(Func<string, string, bool> singleLineParseCallback)
        {
            try
            {
                // OpenOrCreate means a missing file is created and reads as empty. The loop ends
                // only when parseSingleLine returns false, which happens only at end of file.
                using (var sr = new StreamReader(File.Open(_fullIniFileName, FileMode.OpenOrCreate, FileAccess.Read)))
                {
                    while (parseSingleLine(sr.ReadLine(), singleLineParseCallback)) ;
                }
            }
            catch (Exception ex)
            {
                // This error goes to the component logger, not the injected _logger.
                ComponentHome<ILogger>.GetComponent().Error(string.Format(EXCEPTION_MESSAGE, _fullIniFileName, ex.Message), ex);
            }
        }

        private bool parseSingleLine(string line, Func<string, string, bool> singleLineParseCallback)
        {
            if (line == null)
            {
                return false;
            }

            if (line.Length == 0)
            {
                return true;
            }

            var delimiterIndex = line.IndexOf(DELIMITER);
            // The line is split on the first "=". "=x" (index 0), "key=" (the last character) and
            // "key" (no "=", index -1) are rejected. "a=b=c" yields key "a" and value "b=c".
            if (delimiterIndex <= 0 || delimiterIndex == line.Length - 1)
            {
                return logWarningAndContinue(line);
            }

            var key = line.Substring(0, delimiterIndex).Trim();
            var value = line.Substring(delimiterIndex + 1).Trim();

            // Catches lines such as "key =  " that pass the position check but leave an empty
            // value after trimming.
            if (key.Length == 0 || value.Length == 0)
            {
                return logWarningAndContinue(line);
            }

            // For example, "key=:value" is skipped without a warning or a callback.
            if (value.StartsWith(DISABLER))
            {
                return true;
            }

            if (!singleLineParseCallback(key, value))
            {
                logWarningAndContinue(line);
            }

            return true;
        }

        private bool logWarningAndContinue(string line)
        {
            if (_logger.IsWarnEnabled)
            {
                _logger.Warn(string.Format(SKIP_LINE_MESSAGE, _fullIniFileName, line));
            }

            // Always returns true, so a bad line never stops the read.
            return true;
        }
    }
}
