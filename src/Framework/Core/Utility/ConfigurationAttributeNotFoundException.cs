/*
 * Exception for a missing configuration attribute;
 * ApplicationFolders.RoamingApplicationDataFolderPathSafe catches it and falls back to the bare
 * ApplicationData folder path instead of the company and product subfolder.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Core.Utility
{
    [Serializable]
    public class ConfigurationAttributeNotFoundException : QUAREVIAException
    {
        public ConfigurationAttributeNotFoundException()
            : base()
        {
        }

        public ConfigurationAttributeNotFoundException(string message)
            : base(message)
        {
        }

        public ConfigurationAttributeNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
