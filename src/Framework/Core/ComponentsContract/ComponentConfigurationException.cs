/*
 * Exception type for component configuration failures, derived from QUAREVIAException, with the
 * usual empty, message and message-plus-inner constructors.
 */
using System;
using System.Runtime.Serialization;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;


namespace QUAREVIA.Framework.Core.ComponentsContract
{
    [Serializable]
    public class ComponentConfigurationException : QUAREVIAException
    {
        public ComponentConfigurationException()
        {
        }


        public ComponentConfigurationException(String message)
            : base(message)
        {
        }


        public ComponentConfigurationException(String message, Exception innerException)
            : base(message, innerException)
        {
        }


        /// <summary>
        /// Rebuilds the exception from serialized data by passing info and context to the base;
        /// protected, so outside code reaches it only through deserialization or a subclass.
        /// </summary>
        protected ComponentConfigurationException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
