// Stand-in for Microsoft.ApplicationBlocks.ConfigurationManagement (the Configuration Management Application Block,
// not served by any registry): keeps named configuration sections, each a Hashtable of values stored in the XML file
// that its <configProvider path="..."/> names. Compiled into the library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Microsoft.ApplicationBlocks.ConfigurationManagement
{
    /// <summary>
    /// The configuration sections given to <see cref="Initialize"/>: &lt;configSection name="..."&gt; elements,
    /// each with a &lt;configProvider path="..."/&gt; child that names the file of the section.
    /// </summary>
    public static class ConfigurationManager
    {
        private static readonly object _syncRoot = new object();
        private static Dictionary<string, Section> _sections = new Dictionary<string, Section>();

        public static void Initialize(XmlNode configuration)
        {
            var sections = new Dictionary<string, Section>();
            foreach (XmlElement element in configuration.SelectNodes("//configSection"))
            {
                var provider = element.SelectSingleNode("configProvider/@path");
                if (provider == null)
                {
                    throw new ConfigurationErrorsException("The configuration section '" + element.GetAttribute("name") + "' has no <configProvider path=\"...\"/>.");
                }
                sections[element.GetAttribute("name")] = new Section(provider.Value);
            }

            lock (_syncRoot)
            {
                _sections = sections;
            }
        }

        /// <summary>
        /// Throws when one of the sections is not configured.
        /// </summary>
        public static void CheckReadyToWork(string[] sectionNames)
        {
            foreach (var name in sectionNames)
            {
                getSection(name);
            }
        }

        /// <summary>
        /// Lets the section store values of <paramref name="type"/> (besides strings and the other primitive types).
        /// </summary>
        public static void SupportType(string sectionName, Type type)
        {
            lock (_syncRoot)
            {
                var section = getSection(sectionName);
                if (!section.Types.Contains(type))
                {
                    section.Types.Add(type);
                }
            }
        }

        public static string GetFullFileName(string sectionName)
        {
            return Path.GetFullPath(getSection(sectionName).Path);
        }

        /// <summary>
        /// Reads the values of the section (a Hashtable), from its file the first time; null when it has no file yet.
        /// </summary>
        public static object Read(string sectionName)
        {
            lock (_syncRoot)
            {
                var section = getSection(sectionName);
                if (section.Cache == null && File.Exists(section.Path))
                {
                    using (var stream = File.OpenRead(section.Path))
                    {
                        var entries = (Entry[])serializer(section).Deserialize(stream);
                        section.Cache = new Hashtable(entries.ToDictionary(entry => entry.Name, entry => entry.Value));
                    }
                }
                return section.Cache;
            }
        }

        /// <summary>
        /// Writes the values (a dictionary) to the file of the section; an error is thrown unless <paramref name="suppressException"/>.
        /// </summary>
        public static void Write(string sectionName, object configValue, bool suppressException)
        {
            try
            {
                lock (_syncRoot)
                {
                    var section = getSection(sectionName);
                    var values = (IDictionary)configValue;
                    var entries = values.Cast<DictionaryEntry>().Select(pair => new Entry { Name = (string)pair.Key, Value = pair.Value }).ToArray();
                    var buffer = new MemoryStream();
                    serializer(section).Serialize(buffer, entries);
                    Directory.CreateDirectory(Path.GetDirectoryName(GetFullFileName(sectionName)));
                    File.WriteAllBytes(section.Path, buffer.ToArray());
                    section.Cache = new Hashtable(values);
                }
            }
            catch (Exception)
            {
                if (!suppressException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Forgets the values read from the section: the next Read reads its file again.
        /// </summary>
        public static void ClearCache(string sectionName)
        {
            lock (_syncRoot)
            {
                getSection(sectionName).Cache = null;
            }
        }

        public static void Reset()
        {
            lock (_syncRoot)
            {
                foreach (var section in _sections.Values)
                {
                    section.Cache = null;
                }
            }
        }

        private static Section getSection(string sectionName)
        {
            Section section;
            if (!_sections.TryGetValue(sectionName, out section))
            {
                throw new ConfigurationErrorsException("The configuration section '" + sectionName + "' is not configured.");
            }
            return section;
        }

        private static XmlSerializer serializer(Section section)
        {
            return new XmlSerializer(typeof(Entry[]), null, section.Types.ToArray(), new XmlRootAttribute("configuration"), null);
        }

        private sealed class Section
        {
            public Section(string path)
            {
                Path = path;
                Types = new List<Type>();
            }

            public string Path { get; private set; }
            public List<Type> Types { get; private set; }
            public Hashtable Cache { get; set; }
        }

        /// <summary>
        /// One value of a section as it is stored in the file.
        /// </summary>
        [XmlType("value")]
        public sealed class Entry
        {
            [XmlAttribute("name")]
            public string Name { get; set; }

            public object Value { get; set; }
        }
    }
}
