// Stand-in for Microsoft.Practices.Unity.Configuration (not served by any registry):
// reads the <unity> configuration section onto a Unity 5 container.
using System;
using System.Collections.Generic;
using System.Xml;
using Unity;
using Unity.Injection;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>
    /// Base class for the types named by &lt;sectionExtension type="..."/&gt;.
    /// </summary>
    public abstract class SectionExtension
    {
        public abstract void AddExtensions(SectionExtensionContext context);
    }

    /// <summary>
    /// Lets a section extension register additional parameter value elements.
    /// </summary>
    public abstract class SectionExtensionContext
    {
        public abstract void AddElement<TElement>(string tag) where TElement : ParameterValueElement;
    }

    /// <summary>
    /// A custom element usable inside &lt;param&gt; or &lt;property&gt;.
    /// </summary>
    public abstract class ParameterValueElement
    {
        public abstract ParameterValue GetInjectionParameterValue(IUnityContainer container, Type parameterType);

        /// <summary>
        /// Reads the element. The reader is positioned on the element itself.
        /// </summary>
        public virtual void Deserialize(XmlReader reader)
        {
        }
    }

    internal sealed class ExtensionContext : SectionExtensionContext
    {
        private readonly Dictionary<string, Type> _elements;

        public ExtensionContext(Dictionary<string, Type> elements)
        {
            _elements = elements;
        }

        public override void AddElement<TElement>(string tag)
        {
            if (string.IsNullOrEmpty(tag))
                throw new ArgumentNullException(nameof(tag));
            _elements[tag] = typeof(TElement);
        }
    }
}
