/*
 * A static facade over one named log4net logger. The static constructor tries a chain of
 * configuration file paths, looks up the six levels and configures log4net with file watching; if
 * any step throws, it writes the failure to the Windows event log. Each configuration change
 * refreshes the cached enabled flags and the list of file appenders on the root logger. The last
 * appender in that list supplies the current file name, the directory and the cleanup limits. The
 * level methods check only the cached flags, so nothing is logged until a configuration change or
 * TEST_SwitchLogger fills them. The cleanup methods list the rotated logs of the current file,
 * sort them newest first, and delete logs by total size or by age.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace QUAREVIA.Framework.Core.Utility
{
    public static class Log
    {
        private static readonly string _quareviaLoggerName = "quarevia";
        private static readonly string _log4NetConfigurationFilePathKey = "Log4NetConfigurationFilePath";
        private static readonly string _defaultLog4NetConfigurationFilePath = "Log4NetConfig.xml";
        private const string LAST_LOG_COPY_SUFFIX = ".last";
        /// <summary>
        /// Same value as the appender's unset limits, so comparing against it tells whether a limit
        /// was configured.
        /// </summary>
        internal const int EMPTY_VALUE = int.MinValue;
        private const string LOG_DIRECTORY_PROPERTY = "LogDirectory";

        private static log4net.Core.ILogger _logger;
        private static readonly log4net.Core.Level _levelFatal;
        private static bool _isFatalEnabled;
        private static readonly log4net.Core.Level _levelError;
        private static bool _isErrorEnabled;
        private static readonly log4net.Core.Level _levelWarn;
        private static bool _isWarnEnabled;
        private static readonly log4net.Core.Level _levelInfo;
        private static bool _isInfoEnabled;

        private static readonly log4net.Core.Level _levelDebug;
        private static bool _isDebugEnabled;

        private static readonly log4net.Core.Level _levelVerbose;
        private static bool _isVerboseEnabled;

        /// <summary>
        /// True only if the static constructor ran to its end; cleanup and PreviousLogFilename
        /// return early while it is false.
        /// </summary>
        private static readonly bool _isInitialized;

        /// <summary>
        /// Replaced as a whole in repositoryConfigurationChanged instead of changed in place, so a
        /// reader sees either the old list or the new one.
        /// </summary>
        private static List<FileAppender> _fileAppenders = new List<FileAppender>();
        private static string _log4NetConfigurationFilePath = string.Empty;

        static Log()
        {
            // Placeholders, so the error message in the catch can still name the application if
            // reading the setup information fails.
            String applicationBaseFolder = @"<unknown>";
            String applicationName = @"<unknown>";
            try
            {
                applicationBaseFolder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                applicationName = AppDomain.CurrentDomain.SetupInformation.ApplicationName;

                GlobalContext.Properties["ApplicationBaseDirectory"] = applicationBaseFolder;
                // Stored with a trailing separator added; appendClosingDirectorySeparator throws
                // if the base folder is empty.
                GlobalContext.Properties[LOG_DIRECTORY_PROPERTY] = appendClosingDirectorySeparator(applicationBaseFolder);

                var applicationNameIsValid = !string.IsNullOrEmpty(applicationName);

                // Candidates are tried in order: the app setting, then
                // "<applicationName>.log4net", then Log4NetConfig.xml in roaming app data, then in
                // a folder named after the application, then bare. Each candidate is resolved
                // against the base folder, and the first that exists wins. If none exists, a
                // fallback path is stored even though no file is there: the application subfolder
                // if it exists, else the base folder, else the bare name.
                if (!tryThisConfigFilePath(ConfigurationManager.AppSettings[_log4NetConfigurationFilePathKey]))
                    if (!(applicationNameIsValid && tryThisConfigFilePath(applicationName + @".log4net")))
                        if (
                            !tryThisConfigFilePath(Path.Combine(ApplicationFolders.RoamingApplicationDataFolderPathSafe,
                                _defaultLog4NetConfigurationFilePath)))
                            if (
                                !(applicationNameIsValid &&
                                  tryThisConfigFilePath(Path.Combine(applicationName, _defaultLog4NetConfigurationFilePath))))
                                if (!tryThisConfigFilePath(_defaultLog4NetConfigurationFilePath))
                                    if (!string.IsNullOrEmpty(applicationBaseFolder) &&
                                        !string.IsNullOrEmpty((applicationName)) &&
                                        Directory.Exists(Path.Combine(applicationBaseFolder, applicationName)))
                                        _log4NetConfigurationFilePath = Path.Combine(
                                            Path.Combine(applicationBaseFolder, applicationName),
                                            _defaultLog4NetConfigurationFilePath);
                                    else if (!string.IsNullOrEmpty(applicationBaseFolder) &&
                                             Directory.Exists(applicationBaseFolder))
                                        _log4NetConfigurationFilePath = Path.Combine(applicationBaseFolder,
                                            _defaultLog4NetConfigurationFilePath);
                                    else
                                        _log4NetConfigurationFilePath = _defaultLog4NetConfigurationFilePath;

                // The handler is attached before ConfigureAndWatch, so the first configuration
                // raises it and fills the flags and the appender list.
                _logger = LogManager.GetLogger(_quareviaLoggerName).Logger;
                _logger.Repository.ConfigurationChanged += new LoggerRepositoryConfigurationChangedEventHandler(repositoryConfigurationChanged);

                _levelFatal = LogManager.GetRepository().LevelMap["FATAL"];
                QUAREVIAUtils.Verify(_levelFatal != null, @"Error in Log4Net.  Couldn't find the Fatal logging level");
                _levelError = LogManager.GetRepository().LevelMap["ERROR"];
                QUAREVIAUtils.Verify(_levelError != null, @"Error in Log4Net.  Couldn't find the Error logging level");
                _levelWarn = LogManager.GetRepository().LevelMap["WARN"];
                QUAREVIAUtils.Verify(_levelWarn != null, @"Error in Log4Net.  Couldn't find the Warn logging level");
                _levelInfo = LogManager.GetRepository().LevelMap["INFO"];
                QUAREVIAUtils.Verify(_levelInfo != null, @"Error in Log4Net.  Couldn't find the Info logging level");
                _levelDebug = LogManager.GetRepository().LevelMap["DEBUG"];
                QUAREVIAUtils.Verify(_levelDebug != null, @"Error in Log4Net.  Couldn't find the Debug logging level");
                _levelVerbose = LogManager.GetRepository().LevelMap["VERBOSE"];
                QUAREVIAUtils.Verify(_levelVerbose != null, "Error in Log4Net.  Couldn't find the Verbose logging level");

                // If the chosen path does not exist, log4net is not configured here and the cached
                // flags stay false until one of the Configure methods is called.
                if (File.Exists(_log4NetConfigurationFilePath))
                    XmlConfigurator.ConfigureAndWatch(new FileInfo(_log4NetConfigurationFilePath));

                _isInitialized = true;

                // Written only if the configuration above enabled debug, because the level method
                // checks the cached flag.
                Debug(@"Log4Net configuration file: {0}.", _log4NetConfigurationFilePath);
            }
            catch (Exception ex)
            {
                // Reached on any failure above, which leaves _isInitialized false and possibly
                // some level fields null.
                errorToEventLogSafe(SafeFormatter.SafeFormat(@"Failed to initialize log for '{0}\{1}':{2}{3}", applicationBaseFolder, applicationName, Environment.NewLine, ex));
            }
        }

        /// <summary>
        /// Swallows any failure, such as missing rights to the event log, so the static constructor
        /// does not throw from its error path.
        /// </summary>
        private static void errorToEventLogSafe(string message)
        {
            try
            {
                new EventLog { Source = @"Application" }.WriteEntry(message, EventLogEntryType.Error);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The last file appender found on the root logger, or null when there is none or it is not
        /// a CustomRollingFileAppender.
        /// </summary>
        private static CustomRollingFileAppender customAppender
        {
            get { return _fileAppenders.Count == 0 ? null : _fileAppenders[_fileAppenders.Count - 1] as CustomRollingFileAppender; }
        }

        private static int maxTotalLogsSizeInBytes
        {
            get
            {
                if (customAppender == null || customAppender.MaxTotalLogsSizeInMegabytes == EMPTY_VALUE)
                    return EMPTY_VALUE;

                // Converts megabytes to bytes as a long, then clamps. For example, 4096 MB is
                // 4,294,967,296 bytes, which becomes int.MaxValue. CleanLogsBySize uses this value
                // only for the unset check and repeats the conversion in long.
                return (int)Math.Min((long)customAppender.MaxTotalLogsSizeInMegabytes * 1024 * 1024, int.MaxValue);
            }
        }

        private static int maxDaysToKeepAppLog
        {
            get
            {
                return customAppender == null ? EMPTY_VALUE : customAppender.MaxDaysToKeepAppLog;
            }
        }

        /// <summary>
        /// The current file name without its directory; it is the prefix used to find rotated
        /// copies.
        /// </summary>
        private static string baseLogName 
        {
            get { return Path.GetFileName(CurrentLogFileName); }
        }

        public static string Log4NetConfigurationFile
        {
            get { return _log4NetConfigurationFilePath; }
        }

        /// <summary>
        /// Null when there is no file appender, because Path.GetDirectoryName returns null for a
        /// null path.
        /// </summary>
        public static string LogDirectory
        {
            get { return Path.GetDirectoryName(CurrentLogFileName); }
        }

        public static string CurrentLogFileName
        {
            get { return _fileAppenders.Count == 0 || _fileAppenders[_fileAppenders.Count - 1] == null ? null :  _fileAppenders[_fileAppenders.Count - 1].File; }
        }

        /// <summary>
        /// The most recently written log other than the current one; null before initialization,
        /// when there are none, or when listing fails.
        /// </summary>
        internal static string PreviousLogFilename
        {
            get
            {
                if (!_isInitialized)
                    return null;

                var comparer = new FileLastModificationTimeComparer();
                var previousLogs = GetSortedLogsArray(comparer, false);

                return previousLogs == null || previousLogs.Length == 0 ? null : previousLogs[0].FullName;
            }
        }

        /// <summary>
        /// These ask the logger directly on each call, unlike the cached flags that the level
        /// methods use.
        /// </summary>
        public static bool IsVerboseEnabled
        {
            get { return _logger != null && _logger.IsEnabledFor(_levelVerbose); }
        }

        public static bool IsDebugEnabled
        {
            get { return _logger != null && _logger.IsEnabledFor(_levelDebug); }
        }

        public static bool IsInfoEnabled
        {
            get { return _logger != null && _logger.IsEnabledFor(_levelInfo); }
        }

        public static bool IsWarnEnabled
        {
            get { return _logger != null && _logger.IsEnabledFor(_levelWarn); }
        }

        public static bool IsErrorEnabled
        {
            get { return _logger != null && _logger.IsEnabledFor(_levelError); }
        }

        public static bool IsFatalEnabled
        {
            get { return _logger != null && _logger.IsEnabledFor(_levelFatal); }
        }

        /// <summary>
        /// A relative path is resolved against the application base folder, and an absolute path
        /// passes through Path.Combine unchanged. The stored path changes only when the file
        /// exists.
        /// </summary>
        private static bool tryThisConfigFilePath(string configFilePath)
        {
            if (string.IsNullOrEmpty(configFilePath))
                return false;

            String applicationBaseFolder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            if (!string.IsNullOrEmpty(applicationBaseFolder))
                configFilePath = Path.Combine(applicationBaseFolder, configFilePath);
            
            if (!File.Exists(configFilePath))
                return false;

            _log4NetConfigurationFilePath = configFilePath;
            return true;
        }


        /// <summary>
        /// Cached so each level method only reads a bool. The cache must be refreshed whenever the
        /// logger or its configuration changes, or the level methods keep the old levels.
        /// </summary>
        private static void configureEnabledLogLevelCache()
        {
            _isVerboseEnabled = IsVerboseEnabled;
            _isDebugEnabled = IsDebugEnabled;
            _isInfoEnabled = IsInfoEnabled;
            _isWarnEnabled = IsWarnEnabled;
            _isErrorEnabled = IsErrorEnabled;
            _isFatalEnabled = IsFatalEnabled;
        }

        /// <summary>
        /// Collects only appenders attached to the root logger. If the repository is not a
        /// Hierarchy, the loop throws and the old list is kept.
        /// </summary>
        private static void repositoryConfigurationChanged(object sender, EventArgs e)
        {
            configureEnabledLogLevelCache();
            
            var h = _logger.Repository as Hierarchy;

            try
            {
                var fileAppenders = new List<FileAppender>();
                foreach (var appender in h.Root.Appenders)
                {
                    var fileAppender = appender as FileAppender;
                    if (fileAppender != null)
                        fileAppenders.Add(fileAppender);
                }
                _fileAppenders = fileAppenders;
            }
            catch (Exception ex)
            {
                Error(@"Failed changing configuration: {0}", ex);
            }
        }
        
        /// <summary>
        /// The directory property is set before configuring, so the new configuration reads the new
        /// value. The stored path is also updated, so Log4NetConfigurationFile reports it.
        /// </summary>
        public static void Configure(string log4NetConfigurationFilePath, string logDirectoryProperty)
        {
            QUAREVIAUtils.Verify(File.Exists(log4NetConfigurationFilePath),
                            @"{0} does not exist, cannot reconfigure logging.", log4NetConfigurationFilePath);
            GlobalContext.Properties[LOG_DIRECTORY_PROPERTY] = appendClosingDirectorySeparator(logDirectoryProperty);
            _log4NetConfigurationFilePath = log4NetConfigurationFilePath;
            XmlConfigurator.ConfigureAndWatch(new FileInfo(log4NetConfigurationFilePath));
            Info(string.Format(@"[Log]: Logger was reconfigured from file {0}, logging directory property was set  to {1}.", log4NetConfigurationFilePath, logDirectoryProperty));
        }

        /// <summary>
        /// Clears the stored path because this configuration has no file behind it, and nothing is
        /// watched for changes.
        /// </summary>
        public static void Configure(Stream configStream)
        {
            _log4NetConfigurationFilePath = string.Empty;
            XmlConfigurator.Configure(configStream);
        }

        /// <summary>
        /// Configures from the application's own config file and leaves the stored path as it was.
        /// </summary>
        public static void Configure()
        {
            XmlConfigurator.Configure();
        }

        /// <summary>
        /// Sets the log directory property passed into the log4Net configuration.
        /// </summary>
        /// <param name="logDirectoryProperty">The log directory property passing into log4Net configuration</param>
        public static void SetLogDirectoryPropertyValue(string logDirectoryProperty)
        {
            GlobalContext.Properties[LOG_DIRECTORY_PROPERTY] = appendClosingDirectorySeparator(logDirectoryProperty);
        }

        /// <summary>
        /// We use this class statically, but to enable testing at runtime to use a different logger.  We 
        /// provide this method.  It is not intended for production use, hence the TEST" to warn everyone.
        /// </summary>
        /// <param name="newLoggerName">The new name of the logger.</param>
        public static void TEST_SwitchLogger(string newLoggerName)
        {
            // LogManager.Exists returns null when no logger of that name exists in the repository.
            QUAREVIAUtils.Verify(LogManager.Exists(newLoggerName) != null, "Problem in the log4net config file.  {0} is not configured", newLoggerName);
            _logger = LogManager.GetLogger(newLoggerName).Logger;
            configureEnabledLogLevelCache();
        }

        /// <summary>
        /// Matches the appender name ignoring case, and returns an empty string, not null, when
        /// nothing matches.
        /// </summary>
        public static string GetFileByAppenderName(string appenderName)
        {
            var appender = _fileAppenders.Find(a => string.Equals(a.Name, appenderName, StringComparison.InvariantCultureIgnoreCase));
            return appender == null ? string.Empty : appender.File;
        }

        /// <summary>
        /// Each call wraps a new Logger around the log4net logger for the type, so loggers can be
        /// created freely.
        /// </summary>
        public static Logger GetLogger(Type type)
        {
            return new Logger(LogManager.GetLogger(type));
        }

        /// <summary>
        /// typeof(Log) is passed as the caller boundary, so log4net's location info skips this
        /// class and points at the caller. Formatting runs only when the level is enabled.
        /// </summary>
        public static void Verbose(string format, params object[] args)
        {
            if (_isVerboseEnabled)
                _logger.Log(typeof(Log), _levelVerbose, SafeFormatter.SafeFormat(format, args), null);
        }

        public static void Verbose(Exception t, string format, params object[] args)
        {
            if (_isVerboseEnabled) 
                _logger.Log(typeof(Log), _levelVerbose, SafeFormatter.SafeFormat(format, args), t);
        }

        public static void Debug(string format, params object[] args)
        {
            if (_isDebugEnabled)
                _logger.Log(typeof(Log), _levelDebug, SafeFormatter.SafeFormat(format, args), null);
        }

        public static void Debug(Exception t, string format, params object[] args)
        {
            if (_isDebugEnabled) 
                _logger.Log(typeof(Log), _levelDebug, SafeFormatter.SafeFormat(format, args), t);
        }

        public static void Info(string format, params object[] args)
        {
            if (_isInfoEnabled)
                _logger.Log(typeof(Log), _levelInfo, SafeFormatter.SafeFormat(format, args), null);
        }

        public static void Info(Exception t, string format, params object[] args)
        {
            if (_isInfoEnabled)
                _logger.Log(typeof(Log), _levelInfo, SafeFormatter.SafeFormat(format, args), t);
        }

        public static void Warn(string format, params object[] args)
        {
            if (_isWarnEnabled)
                _logger.Log(typeof(Log), _levelWarn, SafeFormatter.SafeFormat(format, args), null);
        }

        public static void Warn(Exception t, string format, params object[] args)
        {
            if (_isWarnEnabled)
                _logger.Log(typeof(Log), _levelWarn, SafeFormatter.SafeFormat(format, args), t);
        }

        public static void Error(string format, params object[] args)
        {
            if (_isErrorEnabled)
                _logger.Log(typeof(Log), _levelError, SafeFormatter.SafeFormat(format, args), null);
        }

        public static void Error(Exception t, string format, params object[] args)
        {
            if (_isErrorEnabled)
                _logger.Log(typeof(Log), _levelError, SafeFormatter.SafeFormat(format, args), t);
        }

        public static void Fatal(string format, params object[] args)
        {
            if (_isFatalEnabled)
                _logger.Log(typeof(Log), _levelFatal, SafeFormatter.SafeFormat(format, args), null);
        }

        public static void Fatal(Exception t, string format, params object[] args)
        {
            if (_isFatalEnabled)
                _logger.Log(typeof(Log), _levelFatal, SafeFormatter.SafeFormat(format, args), t);
        }

        /// <summary>
        /// Shutting down the repository closes its appenders; for the async appender, this runs its
        /// drain in OnClose.
        /// </summary>
        public static void Shutdown()
        {
            if (_logger != null && _logger.Repository != null)
                _logger.Repository.Shutdown();
        }

        /// <summary>
        /// Lists files named "&lt;baseLogName&gt;.*" in the log directory, skipping the current
        /// file when asked and skipping any ".last" copy. Returns null and logs an error on
        /// failure, for example when there is no file appender and the directory is null.
        /// </summary>
        public static IList<string> GetAppLogsList(bool includeCurrent)
        {
            try
            {
                var logs = Directory.GetFiles(LogDirectory, String.Format("{0}.*", baseLogName));
                var resultList = new List<string>();
                foreach (var log in logs) 
                {
                    if (!includeCurrent && log.Equals(CurrentLogFileName, StringComparison.InvariantCultureIgnoreCase))
                        continue;
                    if (log.Contains(LAST_LOG_COPY_SUFFIX))
                        continue;
                    resultList.Add(log);
                }
                return resultList;
            }
            catch(Exception ex)
            {
                Error("Application retrieving logs exception: {0}", ex);
                return null;
            }
        }
        
        /// <summary>
        /// Returns null when listing failed, and an empty array when no logs match.
        /// </summary>
        public static FileInfo[] GetSortedLogsArray(IComparer<FileInfo> comparer, bool includeCurrent)
        {
            var appLogs = GetAppLogsList(includeCurrent);
            if(appLogs != null)
            {
                var logs = new FileInfo[appLogs.Count];
                var counter = 0;
                foreach (var str in appLogs)
                    logs[counter++] = new FileInfo(str);
                // With FileLastModificationTimeComparer, index 0 is the most recently written log.
                Array.Sort(logs, comparer);
                return logs;
            }
            return null;
        }

        /// <summary>
        /// For example, app.log is copied to app.log.last in the same directory, overwriting any
        /// earlier copy. GetAppLogsList skips such copies by their suffix.
        /// </summary>
        public static string MakeCurrentLogCopy()
        {
            var newFileName = string.Format(@"{0}\{1}{2}", LogDirectory, baseLogName, LAST_LOG_COPY_SUFFIX);
            File.Copy(CurrentLogFileName, newFileName, true);
            return newFileName;
        }
        
        /// <summary>
        /// Reads the header only when the last appender is a CustomRollingFileAppender. Any
        /// failure, including an empty appender list or a bad header, falls back to the file system
        /// creation time.
        /// </summary>
        public static DateTime GetLogCreationTimeUtc(FileInfo fileInfo)
        {
            try
            {
                if (_fileAppenders[_fileAppenders.Count - 1] is CustomRollingFileAppender)
                    return CustomRollingFileAppender.GetLogCreationTimeUTC(fileInfo.FullName);
            }
            catch (Exception ex)
            {
                Warn(@"Failed to extract creation time from log: {0}", ex);
            }

            return fileInfo.CreationTimeUtc;
        }

        /// <summary>
        /// Counts the current file's size against the limit first, then walks the other logs from
        /// newest to oldest, summing their sizes. The first log that pushes the sum over the limit
        /// is deleted, and so is every older one. For example, with a 10 MB limit and a 2 MB
        /// current file, 8 MB is allowed; logs of 3, 4, 2 and 5 MB sum to 3, 7 and then 9, so the
        /// last two are deleted.
        /// </summary>
        public static void CleanLogsBySize()
        {
            try
            {
                if (!_isInitialized || maxTotalLogsSizeInBytes == EMPTY_VALUE)
                    return;

                var comparer = new FileLastModificationTimeComparer();
                var logs = GetSortedLogsArray(comparer, false);
                if(logs != null)
                {
                    long sum = 0;
                    bool filesWillBeDeleted = false;
                    long allowedSize = (long)customAppender.MaxTotalLogsSizeInMegabytes * 1024 * 1024;
                    if(File.Exists(CurrentLogFileName))
                        allowedSize = allowedSize - new FileInfo(CurrentLogFileName).Length;
                    foreach (var file in logs)
                    {
                        // The list was built without the current file; this ordinal check is a
                        // second guard so the open file is never deleted.
                        if (file.FullName == CurrentLogFileName)
                            continue;
                        if(filesWillBeDeleted)
                        {
                            File.Delete(file.FullName);                        
                        }
                        else
                        {
                            sum += file.Length;
                            if (sum > allowedSize)
                            {
                                File.Delete(file.FullName);
                                filesWillBeDeleted = true;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Error("Cleaning application logs by size exception: {0}", ex);
            }
        }

        /// <summary>
        /// Does nothing until initialized or when no age limit is configured; errors are logged,
        /// not thrown.
        /// </summary>
        public static void CleanLogsByDate()
        {
            try
            {
                if (!_isInitialized || maxDaysToKeepAppLog == EMPTY_VALUE)
                    return;

                var userLogs = GetAppLogsList(false);
                if (userLogs != null)
                    cleanFilesByDate(userLogs, maxDaysToKeepAppLog);
            }
            catch(Exception ex)
            {
                Error("Cleaning application logs by date exception: {0}", ex);
            }
        }

        private static void cleanFilesByDate(IList<string> files, int daysToKeepFile)
        {
            foreach (var path in files)
            {
                var fileInfo = new FileInfo(path);
                // The cutoff is midnight today minus the given days, in local time. For example,
                // with 7, every log last written before midnight seven days ago is deleted.
                if (fileInfo.LastWriteTime < DateTime.Today.AddDays(-daysToKeepFile))
                    File.Delete(path);
            }
        }

        /// <summary>
        /// Needs a non-empty string: an empty string throws IndexOutOfRangeException and null
        /// throws NullReferenceException.
        /// </summary>
        private static string appendClosingDirectorySeparator(string directory)
        {
            if (directory[directory.Length - 1] != Path.DirectorySeparatorChar)
                directory += Path.DirectorySeparatorChar;
            return directory;
        }

        private class FileLastModificationTimeComparer : IComparer<FileInfo>
        {
            public int Compare(FileInfo x, FileInfo y)
            {
                // The arguments are reversed, which sorts in descending order, newest first.
                return DateTime.Compare(y.LastWriteTime, x.LastWriteTime);
            }
        }
    }
}
