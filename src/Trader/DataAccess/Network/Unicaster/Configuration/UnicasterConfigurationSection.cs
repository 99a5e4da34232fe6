/*
 * Defines the XML shape of the Unicaster configuration section. It holds an optional "parameters"
 * name/value collection and a default collection of "channel" elements, each with a primary host
 * and its own default collection of "failover" elements. Elements are keyed by a hidden
 * "collection_key" property that each element seeds with a new Guid string, so entries with no
 * natural key never share a key. Channel elements replace that key with their name once
 * deserialized. NetsConfiguration turns this structure into channel targets and parameters.
 */
using System;
using System.Configuration;
using System.Xml;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration
{
    /// <summary>
    /// Generic element collection whose key for every element is the value of its collection_key
    /// property; element types must add that property themselves.
    /// </summary>
    public sealed class ItemCollection<TConfigurationElement> : ConfigurationElementCollection 
        where TConfigurationElement : ConfigurationElement, new()
    {
        public const string COLLECTION_KEY_PROPERTY_NAME = "collection_key";

        protected override ConfigurationElement CreateNewElement()
        {
            return new TConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Reads the key through ElementInformation.Properties, which includes the property
            // each element adds in its constructor.
            return element.ElementInformation.Properties[COLLECTION_KEY_PROPERTY_NAME].Value;
        }

        public TConfigurationElement this[int index]
        {
            get { return (TConfigurationElement)BaseGet(index); }
            // Replaces the element at index in place: the old one is removed first, then the new
            // one is inserted at the same position.
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }
    }

    public sealed class ChannelConfigElement : ConfigurationElement
    {
        public ChannelConfigElement()
        {
            // The default value is evaluated once per instance, so two elements with identical
            // attributes still get distinct keys.
            Properties.Add(new ConfigurationProperty(ItemCollection<ChannelConfigElement>.COLLECTION_KEY_PROPERTY_NAME, 
                typeof (string), Guid.NewGuid().ToString()));
        }

        protected override void DeserializeElement(XmlReader reader, bool serializeCollectionKey)
        {
            base.DeserializeElement(reader, serializeCollectionKey);
            // Runs after the attributes are read so Name is set; channels then share a key within
            // the collection exactly when their names are equal.
            base[ItemCollection<ChannelConfigElement>.COLLECTION_KEY_PROPERTY_NAME] = Name;
        }

        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("remotehost", IsRequired = true)]
        public string RemoteHost
        {
            get { return (string)this["remotehost"]; }
            set { this["remotehost"] = value; }
        }

        /// <summary>
        /// Inclusive range 0 to 65000, so a port of 65001 to 65535 fails validation when the
        /// section is read.
        /// </summary>
        [ConfigurationProperty("port", DefaultValue = 0, IsRequired = true)]
        [IntegerValidator(MinValue = 0, MaxValue = 65000, ExcludeRange = false)]
        public int Port
        {
            get { return (int)this["port"]; }
            set { this["port"] = value; }
        }

        /// <summary>
        /// When the attribute is absent the default subsystem is 1, while the source side of
        /// section channels uses 2.
        /// </summary>
        [ConfigurationProperty("targetsubsystem", DefaultValue = 1, IsRequired = true)]
        public int TargetSubsystem
        {
            get { return (int)this["targetsubsystem"]; }
            set { this["targetsubsystem"] = value; }
        }

        [ConfigurationProperty("compressed", DefaultValue = false, IsRequired = false)]
        public bool Compressed
        {
            get { return (bool)this["compressed"]; }
            set { this["compressed"] = value; }
        }

        [ConfigurationProperty("secure", DefaultValue = false, IsRequired = false)]
        public bool Secure
        {
            get { return (bool)this["secure"]; }
            set { this["secure"] = value; }
        }

        /// <summary>
        /// Empty name with IsDefaultCollection lets failover elements sit directly inside the
        /// channel element, with no wrapper element.
        /// </summary>
        [ConfigurationProperty("", IsRequired = false, IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(ItemCollection<RemoteHostConfigElement>), AddItemName = "failover")]
        public ItemCollection<RemoteHostConfigElement> FailoverChannels
        {
            get { return (ItemCollection<RemoteHostConfigElement>)this[""]; }
        }
    }

    public sealed class RemoteHostConfigElement : ConfigurationElement
    {
        public RemoteHostConfigElement()
        {
            // Reuses the same key property name; unlike channel elements, failover elements keep
            // their Guid key after deserialization.
            Properties.Add(new ConfigurationProperty(ItemCollection<ChannelConfigElement>.COLLECTION_KEY_PROPERTY_NAME,
                typeof(string), Guid.NewGuid().ToString()));
        }

        [ConfigurationProperty("remotehost", IsRequired = true)]
        public string RemoteHost
        {
            get { return (string)this["remotehost"]; }
            set { this["remotehost"] = value; }
        }

        [ConfigurationProperty("port", DefaultValue = 0, IsRequired = true)]
        [IntegerValidator(MinValue = 0, MaxValue = 65000, ExcludeRange = false)]
        public int Port
        {
            get { return (int)this["port"]; }
            set { this["port"] = value; }
        }

        [ConfigurationProperty("targetsubsystem", DefaultValue = 1, IsRequired = true)]
        public int TargetSubsystem
        {
            get { return (int)this["targetsubsystem"]; }
            set { this["targetsubsystem"] = value; }
        }

        [ConfigurationProperty("compressed", DefaultValue = false, IsRequired = false)]
        public bool Compressed
        {
            get { return (bool)this["compressed"]; }
            set { this["compressed"] = value; }
        }

        [ConfigurationProperty("secure", DefaultValue = false, IsRequired = false)]
        public bool Secure
        {
            get { return (bool)this["secure"]; }
            set { this["secure"] = value; }
        }
    }

    public sealed class UnicasterConfigurationSection : ConfigurationSection, ICustomConfigurationElement
    {
        [ConfigurationProperty("parameters", IsDefaultCollection = false, IsRequired = false)]
        [ConfigurationCollection(typeof(NameValueConfigurationCollection), AddItemName = "parameter")]
        public NameValueConfigurationCollection Parameters
        {
            get { return (NameValueConfigurationCollection)this["parameters"]; }
        }

        /// <summary>
        /// Channel elements sit directly inside the section element, since this is its default
        /// collection.
        /// </summary>
        [ConfigurationProperty("", IsRequired = false, IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(ItemCollection<ChannelConfigElement>), AddItemName = "channel")]
        public ItemCollection<ChannelConfigElement> Channels
        {
            get { return (ItemCollection<ChannelConfigElement>)this[""]; }
        }

        #region ICustomConfigurationElement members

        /// <summary>
        /// Exposes the protected base deserialization through the interface, with
        /// serializeCollectionKey false, so code holding only the interface can fill the section
        /// from an XmlReader.
        /// </summary>
        public void DeserializeElement(XmlReader reader)
        {
            base.DeserializeElement(reader, false);
        }

        #endregion
    }
}
