/*
 * Exception for a failure to instantiate a component, with message-only, message-plus-inner and
 * serialization constructors that all forward to QUAREVIAException.
 */
using System;
using System.Runtime.Serialization;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;


namespace QUAREVIA.Framework.Core.ComponentsContract
{
    [Serializable]
    public class ComponentInstantiationException : QUAREVIAException
    {
        public ComponentInstantiationException()
        {
        }


        public ComponentInstantiationException(String message)
            : base(message)
        {
        }


        public ComponentInstantiationException(String message, Exception innerException)
            : base(message, innerException)
        {
        }


        /// <summary>
        /// Deserialization constructor; public here, so any caller may also build one from
        /// SerializationInfo.
        /// </summary>
        public ComponentInstantiationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
