/*
 * Defines two serializable exceptions derived from QUAREVIAException, each with the usual three
 * constructors and no data of its own.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Thrown by CustomRollingFileAppender.GetLogCreationTimeUTC when a log's first line lacks the
    /// header prefix; Log.GetLogCreationTimeUtc catches it and falls back to the file system
    /// creation time.
    /// </summary>
    [Serializable]
    public class IncompatibleLogHeaderException : QUAREVIAException
    {
        public IncompatibleLogHeaderException()
        { }

        public IncompatibleLogHeaderException(string message)
            : base(message)
        { }

        public IncompatibleLogHeaderException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

    [Serializable]
    public class MissingLogsCleaningConfigurationException : QUAREVIAException
    {
        public MissingLogsCleaningConfigurationException()
        { }

        public MissingLogsCleaningConfigurationException(string message)
            : base(message)
        { }

        public MissingLogsCleaningConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
