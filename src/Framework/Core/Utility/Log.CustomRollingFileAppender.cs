/*
 * Extends log4net's rolling file appender. The configured file name is resolved under a log
 * directory, every write is flushed at once, and each footer write runs the date- and size-based
 * cleanup in Log. The class also holds the two cleanup limits that Log reads. It parses a log
 * file's creation time from a header line at the top of the file.
 */
using System;
using System.Globalization;
using System.IO;
using log4net.Appender;

namespace QUAREVIA.Framework.Core.Utility
{
    internal class CustomRollingFileAppender : RollingFileAppender
    {
        internal const string LOG_HEADER_PREFIX = @"[HEADER] Log creation time: ";
        internal const string LOG_HEADER_DATE_FORMAT = @"yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Must be set before ActivateOptions, which combines it with the file name. If the
        /// configured file name is already absolute, Path.Combine returns it unchanged and this
        /// directory is ignored.
        /// </summary>
        private string _logDirectory = ApplicationFolders.RoamingApplicationDataFolderPath;
        internal string LogDirectory
        {
            get { return _logDirectory; }
            set { _logDirectory = value; }
        }

        public override void ActivateOptions()
        {
            File = Path.Combine(LogDirectory, File);
            ImmediateFlush = true;
            base.ActivateOptions();
        }

        /// <summary>
        /// Static, so setting it on any instance changes the limit for every instance. int.MinValue
        /// matches Log.EMPTY_VALUE and means no size limit, so size cleanup is skipped.
        /// </summary>
        private static int _maxTotalLogsSizeInMegabytes = int.MinValue;

        public int MaxTotalLogsSizeInMegabytes 
        {
            get { return _maxTotalLogsSizeInMegabytes; } 
            set { _maxTotalLogsSizeInMegabytes = value; }
        }

        /// <summary>
        /// Also static and shared by all instances; int.MinValue means no age limit, so date
        /// cleanup is skipped.
        /// </summary>
        private static int _maxDaysToKeepAppLog = int.MinValue;

        public int MaxDaysToKeepAppLog 
        { 
            get { return _maxDaysToKeepAppLog; }
            set { _maxDaysToKeepAppLog = value; }
        }
        
        protected override void WriteFooter()
        {
            base.WriteFooter();
            // The footer is written as the current file is closed, so cleanup runs when a file is
            // finished and not on every write.
            Log.CleanLogsByDate();
            Log.CleanLogsBySize();
        }

        /// <summary>
        /// Reads only the first line. The text after the prefix must match yyyy-MM-dd HH:mm:ss,
        /// with extra white space allowed. An empty file gives a null first line, which throws here
        /// instead of raising the header exception; Log.GetLogCreationTimeUtc catches both cases.
        /// </summary>
        internal static DateTime GetLogCreationTimeUTC(string file)
        {
            using (var reader = new StreamReader(file))
            {
                var header = reader.ReadLine();
                if (header.StartsWith(LOG_HEADER_PREFIX))
                {
                    var generationTime = DateTime.ParseExact(header.Remove(0, LOG_HEADER_PREFIX.Length), LOG_HEADER_DATE_FORMAT,
                                                  CultureInfo.InvariantCulture,
                                                  DateTimeStyles.AssumeUniversal | DateTimeStyles.AllowInnerWhite |
                                                  DateTimeStyles.AllowLeadingWhite |
                                                  DateTimeStyles.AllowTrailingWhite);
                    // AssumeUniversal alone returns the parsed instant as local time, so this
                    // converts it back to a UTC value.
                    generationTime = generationTime.ToUniversalTime();
                    return generationTime;
                }
                throw new IncompatibleLogHeaderException(@"Application log doesn't have correct header");
            }
        }
    }
}
