/*
 * Exception for a failure to load a component, recording the component's name in ComponentName;
 * there is no parameterless constructor, so a message is always required.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
    [Serializable]
    public class ComponentLoadException : QUAREVIAException
    {
        public readonly String ComponentName;


        public ComponentLoadException(String message, Exception innerException)
            : base(message, innerException)
        {
            // No name is given, so ComponentName is set to String.Empty and never left null.
            ComponentName = String.Empty;
        }


        public ComponentLoadException(String componentName, String message)
            : base(message)
        {
            ComponentName = componentName;
        }


        public ComponentLoadException(String componentName, String message, Exception innerException)
            : base(message, innerException)
        {
            ComponentName = componentName;
        }
    }
}
