// Stand-in for Microsoft.Practices.Unity.Configuration (not served by any registry):
// reads the <unity> configuration section onto a Unity 5 container.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Xml;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>
    /// Interprets the XML of a &lt;unity&gt; section and registers its contents in a container.
    /// </summary>
    internal sealed class SectionConfigurator
    {
        /// <summary>
        /// Only "singleton" is built in here, whereas the library's section also knows lifetime
        /// aliases such as external and perthread.
        /// </summary>
        private static readonly Dictionary<string, Type> BuiltInAliases = new Dictionary<string, Type>
        {
            { "singleton", typeof(ContainerControlledLifetimeManager) },
        };

        private readonly XmlElement _root;
        private readonly List<string> _namespaces = new List<string>();
        private readonly List<string> _assemblies = new List<string>();
        private readonly Dictionary<string, Type> _elements = new Dictionary<string, Type>();
        private IUnityContainer _container;

        public SectionConfigurator(XmlElement root)
        {
            _root = root;
        }

        public void Configure(IUnityContainer container)
        {
            _container = container;
            var extensions = new List<XmlElement>();
            var containers = new List<XmlElement>();
            foreach (var element in Children(_root))
            {
                switch (element.LocalName)
                {
                    case "namespace": _namespaces.Add(Required(element, "name")); break;
                    case "assembly": _assemblies.Add(Required(element, "name")); break;
                    case "sectionExtension": extensions.Add(element); break;
                    case "container": containers.Add(element); break;
                    // An <alias> element throws here, although the library's section accepts
                    // <alias> entries that name types.
                    default: throw Unsupported(element);
                }
            }

            foreach (var element in extensions)
            {
                var type = ResolveType(Required(element, "type"));
                if (!typeof(SectionExtension).IsAssignableFrom(type))
                    throw new ConfigurationErrorsException("The section extension type '" + type.AssemblyQualifiedName + "' does not derive from SectionExtension.");
                var extension = (SectionExtension)Activator.CreateInstance(type, nonPublic: true);
                extension.AddExtensions(new ExtensionContext(_elements));
            }

            // The first <container> element is used whatever its name, whereas the library's
            // Configure(container) applies the container element that has no name.
            var target = containers.FirstOrDefault();
            if (target == null)
                throw new ConfigurationErrorsException("The '" + UnityConfigurationSection.SectionName + "' section has no <container> element.");

            foreach (var element in Children(target))
            {
                switch (element.LocalName)
                {
                    case "register": Register(element); break;
                    // Only <register> is read, whereas the library also accepts <instance> and
                    // <extension> inside a container.
                    default: throw Unsupported(element);
                }
            }
        }

        private void Register(XmlElement element)
        {
            var from = ResolveType(Required(element, "type"));
            var mapTo = Attribute(element, "mapTo");
            var to = mapTo == null ? from : ResolveType(mapTo);
            var name = NullIfEmpty(Attribute(element, "name"));

            ITypeLifetimeManager lifetime = null;
            var members = new List<InjectionMember>();
            foreach (var child in Children(element))
            {
                switch (child.LocalName)
                {
                    case "lifetime": lifetime = CreateLifetime(Required(child, "type")); break;
                    case "constructor": members.Add(CreateConstructor(child, to)); break;
                    // Only <lifetime> and <constructor> are read here, whereas the library also
                    // takes <property> and <method> injection elements.
                    default: throw Unsupported(child);
                }
            }

            _container.RegisterType(from, to, name, lifetime, members.ToArray());
        }

        private ITypeLifetimeManager CreateLifetime(string typeName)
        {
            var type = FindType(typeName);
            if (type == null || !typeof(ITypeLifetimeManager).IsAssignableFrom(type) || type.IsAbstract)
                throw new ConfigurationErrorsException("The lifetime manager type '" + typeName + "' could not be resolved to a Unity type lifetime manager.");
            return (ITypeLifetimeManager)Activator.CreateInstance(type, nonPublic: true);
        }

        private InjectionMember CreateConstructor(XmlElement element, Type type)
        {
            var parameters = Children(element).ToList();
            var unexpected = parameters.FirstOrDefault(p => p.LocalName != "param");
            if (unexpected != null)
                throw Unsupported(unexpected);

            var byName = new Dictionary<string, XmlElement>();
            foreach (var p in parameters)
                byName[Required(p, "name")] = p;

            var candidates = type.GetConstructors()
                .Where(c => c.GetParameters().Length == parameters.Count &&
                            c.GetParameters().All(pi => byName.ContainsKey(pi.Name)))
                .ToList();
            if (candidates.Count != 1)
                throw new ConfigurationErrorsException(
                    (candidates.Count == 0 ? "No" : "More than one") + " public constructor of '" + type.FullName +
                    "' takes exactly the parameters (" + string.Join(", ", byName.Keys) + ").");

            var ctor = candidates[0];
            var values = ctor.GetParameters()
                .Select(pi => (object)CreateParameterValue(byName[pi.Name], pi.ParameterType))
                .ToArray();
            return new InjectionConstructor(ctor, values);
        }

        /// <summary>
        /// Reads the value of a &lt;param&gt; element: a value attribute, a dependencyName attribute,
        /// or one child element (an array or an extension element).
        /// </summary>
        private ParameterValue CreateParameterValue(XmlElement element, Type targetType)
        {
            var value = Attribute(element, "value");
            var dependencyName = Attribute(element, "dependencyName");
            var children = Children(element).ToList();
            var forms = (value != null ? 1 : 0) + (dependencyName != null ? 1 : 0) + children.Count;
            if (forms > 1)
                throw new ConfigurationErrorsException("The element '" + element.LocalName + "' named '" + Attribute(element, "name") + "' specifies more than one value.");

            if (value != null)
                return new InjectionParameter(targetType, ConvertValue(value, targetType));
            if (children.Count == 0)
                return new ResolvedParameter(targetType, NullIfEmpty(dependencyName));

            var child = children[0];
            switch (child.LocalName)
            {
                case "array":
                    return new InjectionParameter(targetType, CreateArray(child, targetType));
            }

            // Parameter children such as <dependency>, <optional> or <value>, which the library
            // reads itself, land here and throw unless a section extension has registered an
            // element of that name.
            if (!_elements.TryGetValue(child.LocalName, out var elementType))
                throw Unsupported(child);
            var custom = (ParameterValueElement)Activator.CreateInstance(elementType, nonPublic: true);
            using (var reader = new XmlNodeReader(child))
            {
                reader.MoveToContent();
                custom.Deserialize(reader);
            }
            return custom.GetInjectionParameterValue(_container, targetType);
        }

        /// <summary>
        /// Reads an &lt;array&gt; element: one &lt;value value="..."/&gt; child an item.
        /// </summary>
        private static Array CreateArray(XmlElement element, Type arrayType)
        {
            if (!arrayType.IsArray)
                throw new ConfigurationErrorsException("The <array> element gives an array, but the parameter '" + Attribute((XmlElement)element.ParentNode, "name") +
                                                       "' is of type '" + arrayType.FullName + "'.");
            var items = Children(element).ToList();
            var unexpected = items.FirstOrDefault(i => i.LocalName != "value");
            if (unexpected != null)
                throw Unsupported(unexpected);

            var elementType = arrayType.GetElementType();
            var array = Array.CreateInstance(elementType, items.Count);
            for (var i = 0; i < items.Count; i++)
                array.SetValue(ConvertValue(Required(items[i], "value"), elementType), i);
            return array;
        }

        private static object ConvertValue(string value, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
                return value;
            try
            {
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
            }
            catch (Exception ex)
            {
                throw new ConfigurationErrorsException("The value '" + value + "' cannot be converted to '" + type.FullName + "'.", ex);
            }
        }

        private Type ResolveType(string name)
        {
            var type = FindType(name);
            if (type == null)
                throw new ConfigurationErrorsException("The type name or alias '" + name + "' could not be resolved. " +
                                                       "Check the <alias>, <namespace> and <assembly> elements of the '" +
                                                       UnityConfigurationSection.SectionName + "' section.");
            return type;
        }

        private Type FindType(string name)
        {
            if (BuiltInAliases.TryGetValue(name, out var builtIn))
                return builtIn;

            var type = GetType(name);
            foreach (var ns in _namespaces)
                foreach (var assembly in _assemblies)
                    type = type ?? GetType(ns + "." + name + ", " + assembly);
            foreach (var assembly in _assemblies)
                type = type ?? GetType(name + ", " + assembly);
            return type;
        }

        private static Type GetType(string name)
        {
            return SafeGet(() => Type.GetType(name, false));
        }

        private static Type SafeGet(Func<Type> lookup)
        {
            // Malformed names or unloadable assemblies just mean "not found here".
            try { return lookup(); }
            catch (Exception) { return null; }
        }

        private static IEnumerable<XmlElement> Children(XmlElement element)
        {
            return element.ChildNodes.OfType<XmlElement>();
        }

        private static string Attribute(XmlElement element, string name)
        {
            var attribute = element.GetAttributeNode(name);
            return attribute?.Value;
        }

        private static string Required(XmlElement element, string name)
        {
            var value = Attribute(element, name);
            if (string.IsNullOrEmpty(value))
                throw new ConfigurationErrorsException("The <" + element.LocalName + "> element requires a '" + name + "' attribute.");
            return value;
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static ConfigurationErrorsException Unsupported(XmlElement element)
        {
            return new ConfigurationErrorsException("The element <" + element.LocalName + "> is not supported inside <" +
                                                    ((XmlElement)element.ParentNode).LocalName + "> by this stand-in of Microsoft.Practices.Unity.Configuration.");
        }
    }
}
