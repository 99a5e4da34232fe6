/*
 * Exception for a failure to start a component; like ComponentLoadException, it keeps the
 * component's name in ComponentName and requires a message in every constructor.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
    [Serializable]
    public class ComponentStartException : QUAREVIAException
    {
        public readonly String ComponentName;


        public ComponentStartException(String message, Exception innerException)
            : base(message, innerException)
        {
            // With no name supplied, ComponentName is String.Empty rather than null.
            ComponentName = String.Empty;
        }


        public ComponentStartException(String componentName, String message)
            : base(message)
        {
            ComponentName = componentName;
        }


        public ComponentStartException(String componentName, String message, Exception innerException)
            : base(message, innerException)
        {
            ComponentName = componentName;
        }
    }
}
