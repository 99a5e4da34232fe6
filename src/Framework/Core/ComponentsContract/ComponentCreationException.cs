/*
 * Exception for a failure to create a component, carrying the name of the class involved in
 * ClassName alongside the message.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;


namespace QUAREVIA.Framework.Core.ComponentsContract
{
    [Serializable]
    public class ComponentCreationException : QUAREVIAException
    {
        /// <summary>
        /// Fixed at construction; stays null when the parameterless constructor is used.
        /// </summary>
        public readonly String ClassName;


        public ComponentCreationException()
        {
        }


        public ComponentCreationException(String className, String message)
            : base(message)
        {
            ClassName = className;
        }


        public ComponentCreationException(String className, String message, Exception innerException)
            : base(message, innerException)
        {
            ClassName = className;
        }
    }
}
