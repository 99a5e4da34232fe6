/*
 * Writes the trader's log through log4net and deletes old rolling log files at startup. The
 * wrapper's constructor publishes the log folder as a log4net global property, loads the log4net
 * XML file from the assembly folder and runs the cleanup over the configured appenders. It then
 * caches each level check once, so later calls read fields. SubsystemLogger adds a fixed prefix
 * for one area, and LoggerHome exposes the container-resolved ILogger through the ComponentHome
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Core.Logger
{
    internal sealed class LogFileCleanupTask
    {
        public LogFileCleanupTask(IEnumerable<IAppender> appenders)
        {
            _appenders = appenders;
        }

        public void Execute()
        {
            // The type must match exactly, so subclasses of RollingFileAppender are left out.
            IEnumerable<RollingFileAppender> rollingFileAppenders = from x in _appenders
                                                                    where x.GetType() == typeof(RollingFileAppender)
                                                                    select x as RollingFileAppender;

            // Check parameters of opened file appenders.
            var conditionedFileAppenders = rollingFileAppenders
                .Where(a => a.RollingStyle != RollingFileAppender.RollingMode.Size
                            && a.MaxSizeRollBackups > 0
                            && !string.IsNullOrEmpty(a.DatePattern)
                            && !string.IsNullOrEmpty(a.File));

            // Only appenders that roll by date (any style but Size) and have a positive backup
            // count, a date pattern and a file path are cleaned.
            foreach (RollingFileAppender appender in conditionedFileAppenders)
            {
                string dir = Path.GetDirectoryName(appender.File);
                string file = Path.GetFileName(appender.File);
                // Each y, m or d becomes ?, and other pattern characters stay literal. Example:
                // yyyy-MM-dd becomes ????-??-?? (10 chars). For the file name trace-abcdefghij,
                // the last 10 chars are cut, giving the search pattern trace-????-??-??*.
                string datePattern = _datePatternParts.Replace(appender.DatePattern, "?");
                // The file name must be at least as long as the pattern, or Substring throws.
                file = file.Substring(0, file.Length - datePattern.Length) + datePattern + "*";

                DateTime today = DateTime.Today;
                // MaxSizeRollBackups counts days here: with 7, files created before midnight seven
                // days ago are deleted.
                DateTime cutOffDate = today.AddDays(-appender.MaxSizeRollBackups);

                DirectoryInfo info = new DirectoryInfo(dir);
                // A missing folder is skipped, and an error from Delete propagates out of Execute.
                if (info.Exists)
                {
                    IEnumerable<FileInfo> logFiles = info.GetFiles(file)
                                                         .Where(info1 => info1.CreationTime < cutOffDate);
                    foreach (var fileInfo in logFiles)
                    {
                        fileInfo.Delete();
                    }
                }
            }
        }

        private readonly IEnumerable<IAppender> _appenders;
        /// <summary>
        /// Case-insensitive, so MM and mm both match.
        /// </summary>
        private static readonly Regex _datePatternParts = new Regex("[ymd]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }

    public abstract class SubsystemLogger
    {
        private readonly string _messagePrefix;
        private readonly ILogger _logger;

        /// <summary>
        /// Prefix and message are concatenated directly, so the prefix must carry its own
        /// separator.
        /// </summary>
        protected SubsystemLogger(ILogger logger, string messagePrefix)
        {
            _logger = logger;
            _messagePrefix = messagePrefix;
        }

        public ILogger InternalLogger
        {
            get { return _logger; }
        }

        public void Debug(string message)
        {
            if (_logger.IsDebugEnabled)
                _logger.Debug(appendLogPrefix(message));
        }

        /// <summary>
        /// The functor runs only when the level is enabled, so an expensive message costs nothing
        /// otherwise; the Error and Info overloads work the same way.
        /// </summary>
        public void Debug(Func<string> messageFunctor)
        {
            if (_logger.IsDebugEnabled)
                _logger.Debug(appendLogPrefix(messageFunctor()));
        }

        public void Error(string message)
        {
            if (_logger.IsErrorEnabled)
                _logger.Error(appendLogPrefix(message));
        }

        public void Error(Func<string> messageFunctor)
        {
            if (_logger.IsErrorEnabled)
                _logger.Error(appendLogPrefix(messageFunctor()));
        }

        public void Info(string message)
        {
            if (_logger.IsInfoEnabled)
                _logger.Info(appendLogPrefix(message));
        }

        public void Info(Func<string> messageFunctor)
        {
            if (_logger.IsInfoEnabled)
                _logger.Info(appendLogPrefix(messageFunctor()));
        }

        private string appendLogPrefix(string message)
        {
            return _messagePrefix + message;
        }
    }

    /// <summary>
    /// Log4Net wrapper class for simple use and configure of log4net features.
    /// </summary>
    internal sealed class Log4NetWrapperLoggerImpl : ILogger
    {
        #region Constant and Static Fields

        private const string LOGGER_NAME = "DEFAULT";
        private const string LOG_DIRECTORY_PROPERTY = "QuareviaApiLogDirectory";
        private const string LEVEL_NAME_VERBOSE = "VERBOSE";

        #endregion

        #region Constructors/Destructor

        /// <summary>
        /// Order matters: the global property is set before configuring so the log4net file can use
        /// it, and the appenders exist before the cleanup runs.
        /// </summary>
        public Log4NetWrapperLoggerImpl(string configFile, IPathProvider pathProvider)
        {
            _log4net = LogManager.GetLogger(LOGGER_NAME);

            // Log directory property used by the log4net configuration.
            GlobalContext.Properties[LOG_DIRECTORY_PROPERTY] = pathProvider.LogFilesFolder;
            
            // The file name is resolved against the assembly folder, and a missing file throws
            // FileNotFoundException here.
            configureLog4NetSubsystem(Path.Combine(Configuration.GetAssemblyPath(), configFile));

            IAppender[] appenders = _log4net.Logger.Repository.GetAppenders();
            new LogFileCleanupTask(appenders).Execute();

            // The VERBOSE level is looked up by name in the default repository's level map.
            _levelVerbose = LogManager.GetRepository().LevelMap[LEVEL_NAME_VERBOSE];

            // Level flags are read once, so later changes to log4net levels are not reflected by
            // these properties.
            _isDebugEnabled = _log4net.IsDebugEnabled;
            _isInfoEnabled = _log4net.IsInfoEnabled;
            _isWarnEnabled = _log4net.IsWarnEnabled;
            _isErrorEnabled = _log4net.IsErrorEnabled;
            _isFatalEnabled = _log4net.IsFatalEnabled;
            _isVerboseEnabled = _log4net.Logger.IsEnabledFor(_levelVerbose);

            // Quote and IMS logging need both the debug level and their configuration flag. The
            // IsQuotesLoggingEnabled setter can later change the quote flag alone.
            _logQuotes = _isDebugEnabled && Configuration.LogQuotes;
            _isImsLoggingEnabled = _isDebugEnabled && Configuration.ImsLoggingEnabled;

            // OfType also matches subclasses, so a rolling appender qualifies, and the first match
            // defines LogFilesFolder.
            var fileAppender = appenders.OfType<FileAppender>().FirstOrDefault();
            if (fileAppender != null)
            {
                LogFilesFolder = Path.GetDirectoryName(fileAppender.File);
            }
            else
            {
                LogFilesFolder = string.Empty;
                // Logged through log4net itself, so the message still reaches any non-file
                // appenders.
                Error("Can not get Logs location. File appender doesn`t exist in log4net configuration file.");
            }
        }

        #endregion

        #region ILogger Members

        public bool IsDebugEnabled
        {
            [DebuggerStepThrough]
            get { return _isDebugEnabled; }
        }

        public bool IsInfoEnabled
        {
            [DebuggerStepThrough]
            get { return _isInfoEnabled; }
        }

        public bool IsWarnEnabled
        {
            [DebuggerStepThrough]
            get { return _isWarnEnabled; }
        }

        public bool IsErrorEnabled
        {
            [DebuggerStepThrough]
            get { return _isErrorEnabled; }
        }

        public bool IsFatalEnabled
        {
            [DebuggerStepThrough]
            get { return _isFatalEnabled; }
        }

        public bool IsVerboseEnabled
        {
            get { return _isVerboseEnabled; }
        }

        public bool IsQuotesLoggingEnabled
        {
            [DebuggerStepThrough]
            get { return _logQuotes; }
            [DebuggerStepThrough]
            set { _logQuotes = value; }
        }

        /// <summary>
        /// Gateway logging has no flag of its own and follows the debug level.
        /// </summary>
        public bool IsGWLoggingEnabled
        {
            [DebuggerStepThrough]
            get { return _isDebugEnabled; }
        }

        public bool IsImsLoggingEnabled
        {
            [DebuggerStepThrough]
            get { return _isImsLoggingEnabled; }
        }

        [DebuggerStepThrough]
        public void Debug(object message)
        {
            _log4net.Debug(message);
        }

        [DebuggerStepThrough]
        public void Debug(object message, Exception exception)
        {
            _log4net.Debug(message, exception);
        }

        [DebuggerStepThrough]
        public void Info(object message)
        {
            _log4net.Info(message);
        }

        [DebuggerStepThrough]
        public void Info(object message, Exception exception)
        {
            _log4net.Info(message, exception);
        }

        [DebuggerStepThrough]
        public void Warn(object message)
        {
            _log4net.Warn(message);
        }

        [DebuggerStepThrough]
        public void Warn(object message, Exception exception)
        {
            _log4net.Warn(message, exception);
        }

        [DebuggerStepThrough]
        public void Error(object message)
        {
            _log4net.Error(message);
        }

        [DebuggerStepThrough]
        public void Error(object message, Exception exception)
        {
            _log4net.Error(message, exception);
        }

        [DebuggerStepThrough]
        public void Fatal(object message)
        {
            _log4net.Fatal(message);
        }

        [DebuggerStepThrough]
        public void Fatal(object message, Exception exception)
        {
            _log4net.Fatal(message, exception);
        }

        /// <summary>
        /// Checks the cached flag, then logs at VERBOSE with LogImpl as the stack boundary type
        /// that log4net uses to locate the caller.
        /// </summary>
        public void Verbose(object message)
        {
            if (!_isVerboseEnabled) return;
            _log4net.Logger.Log(typeof(LogImpl), _levelVerbose, message, null);
        }

        public void Verbose(object message, Exception exception)
        {
            if (!_isVerboseEnabled) return;
            _log4net.Logger.Log(typeof(LogImpl), _levelVerbose, message, exception);
        }

        public string LogFilesFolder { get; private set; }
        #endregion

        #region Puplic

        /// <summary>
        /// Any other LogLevel value matches no case, and nothing is logged.
        /// </summary>
        public void LogByLevel(LogLevel level, object message)
        {
            switch (level)
            {
                case LogLevel.Debug: Debug(message); break;
                case LogLevel.Info: Info(message); break;
                case LogLevel.Warn: Warn(message); break;
                case LogLevel.Error: Error(message); break;
                case LogLevel.Fatal: Fatal(message); break;
            }
        }
        #endregion

        #region Private

        #region Metods

        /// <summary>
        /// Default log4net configuration.
        /// </summary>
        private static void configureLog4NetSubsystem(string configFile)
        {
            // Throws FileNotFoundException carrying the path before log4net reads the file.
            if (!File.Exists(configFile))
            {
                throw new FileNotFoundException("Missing Logger configuration file:  " + configFile + ".", configFile);
            }
            XmlConfigurator.Configure(new FileInfo(configFile));
        }

        #endregion
        #endregion

        #region Fields

        private readonly ILog _log4net;
        private bool _logQuotes;
        private readonly bool _isDebugEnabled;
        private readonly bool _isInfoEnabled;
        private readonly bool _isWarnEnabled;
        private readonly bool _isErrorEnabled;
        private readonly bool _isVerboseEnabled;
        private readonly bool _isFatalEnabled;
        private readonly bool _isImsLoggingEnabled;

        private readonly Level _levelVerbose;
        #endregion
    }

    /// <summary>
    /// Gives ComponentHome&lt;ILogger&gt; a named type; the inherited static GetComponent returns
    /// the cached logger.
    /// </summary>
    public sealed class LoggerHome : ComponentHome<ILogger>
    {
        private LoggerHome()
        {
        }
    }
}
