using System;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
    /// <summary>
    /// Parameters/Fields marked by this attribute can be null
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class OptionalDependencyAttribute : Attribute
    {}
}
