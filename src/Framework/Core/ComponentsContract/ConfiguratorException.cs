/*
 * Configurator exception carrying a class name in ClassName; both constructors need the class name
 * and a message, and one also takes an inner exception.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
    [Serializable]
    public class ConfiguratorException : QUAREVIAException
    {
        public readonly String ClassName;


        public ConfiguratorException(String className, String message)
            : base(message)
        {
            ClassName = className;
        }


        public ConfiguratorException(String className, String message, Exception innerException)
            : base(message, innerException)
        {
            ClassName = className;
        }
    }
}
