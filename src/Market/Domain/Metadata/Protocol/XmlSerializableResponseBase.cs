using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// The base class for responses that can be serialized as XML.
    /// If you serialize a request object use XmlSerializer.Serialize(xmlSerializableObject) otherwise WriteXml is ignored
    ///      XmlSerializer serializer = new XmlSerializer(response.GetType());
    ///      serializer.Serialize()object;
    /// </summary>
    public class XmlSerializableResponseBase : IXmlSerializable
    {
        #region IXmlSerializable

        /// <summary>
        /// XmlSchema returned from method GetSchema() will be placed into resulting xml document,
        /// right under document ROOT element, as in the example:
        /// 
        /// <![CDATA[
        /// <?xml version="1.0" encoding="utf-16"?>
        /// <RequestName xmlns="urn:quarevia"
        ///              xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance"
        ///              xmlns:xsd="http://www.w3.org/2001/XMLSchema">
        ///     <schema targetNamespace="urn:quarevia">
        ///        <!-- Schema definition -->
        ///     </schema>
        ///     <!-- rest of the document -->
        /// ]]>
        /// </summary>
        /// <returns></returns>
        public virtual XmlSchema GetSchema()
        {
            // Returning null keeps XmlSerializer from writing any schema into the output.
            return null;
        }

        /// <summary>
        /// Reading from XML is not supported
        /// </summary>
        /// <param name="reader"></param>
        public virtual void ReadXml(XmlReader reader)
        {
            // Derived types must override this before XmlSerializer.Deserialize can be used on
            // them.
            throw new NotSupportedException("ReadXml() method is not implemented for XmlSerializableResponseBase class.");
        }

        /// <summary>
        /// Convert object into its XML representation
        /// <param name="writer"/>
        /// XmlWriter in which the object state or to be serialized. 
        /// Should be setup before object can be serialized into XML
        /// </param>
        public virtual void WriteXml(XmlWriter writer)
        {
            // XmlSerializer writes the root element before calling WriteXml, so this adds an inner
            // element named after the runtime type. For example, a subclass Foo with the default
            // root gives <Foo><Foo>...</Foo></Foo>.
            writer.WriteStartElement(GetType().Name);
            writePropertyToXml(this, writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Recursively serializes object to XML (call itself for complex types) 
        /// </summary>
        /// <param name="objectValue"/>
        ///     object to be serialized
        /// <param name="writer"/>
        ///     XmlWriter object. Xml writer must be properly initialized
        ///     before calling this method for writing process
        private void writePropertyToXml(object objectValue, XmlWriter writer)
        {
            // Attributes must come first, because XmlWriter accepts attributes only right after a
            // start element and throws once child content has been written.
            writeXmlAttributes(objectValue, writer);    // writing xml attributes 
            writeXmlElements(objectValue, writer);      // writing xml elements    
        }

        /// <summary>
        /// Recursively serializes xml elements to xml
        /// </summary>
        /// <param name="objectValue"></param>
        /// <param name="writer"></param>
        /// <exception cref="Exception"> 
        /// Exception caused by implemented property's "Get" method 
        /// if property that is being serialized
        /// isn't supposed to be serialized, mark that property 
        /// with XmlIgnore attribute to avoid troubles
        /// </exception>
        private void writeXmlElements(object objectValue, XmlWriter writer)
        {
            foreach (PropertyInfo xmlElementProperty in getTypesElementProperties(objectValue.GetType()))
            {
                try
                {
                    // An indexed property needs arguments, so GetValue throws for it and the error
                    // is reported through the wrapper below.
                    object xmlElementValue = xmlElementProperty.GetValue(objectValue, new object[] { });
                    // The element is written even for a null value, so null and an empty string
                    // both give an empty element.
                    writer.WriteStartElement(xmlElementProperty.Name);
                    writeObjectToXml(xmlElementValue, writer);
                    writer.WriteEndElement();
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Cannot serialize {0} types {1} property", xmlElementProperty.Name, objectValue.GetType().Name), ex);
                }
            }
        }

        /// <summary>
        /// Recursively writes any kind objects as elements to xml 
        /// </summary>
        /// <param name="objectValue"></param>
        /// <param name="writer"></param>
        private void writeObjectToXml(object objectValue, XmlWriter writer)
        {
            if (objectValue == null)
                return;

            Type objectType = objectValue.GetType();

            // This check must come before isList, because string is IEnumerable. ToString uses the
            // current culture, so numbers and dates vary by machine; for example, 1.5 may be
            // written as 1,5.
            if (isBasicType(objectType))
            {
                writer.WriteValue(objectValue.ToString());
                return;
            }

            if (isList(objectType))
            {
                // Arrays are not generic types, so an int[] takes the non-basic path and each
                // value gets its own Item element.
                if (isBasicTypeList(objectType))
                {
                    writeBasicTypeListXml((IEnumerable)objectValue, writer);
                    return;
                }
                writeNonBasicTypeListXml((IEnumerable)objectValue, writer);
                return;
            }

            if (isDictionary(objectType))
            {
                if (isBasicTypeDictionary(objectType))
                {
                    writeBasicTypeDictionaryXml((IDictionary)objectValue, writer);
                    return;
                }
                writeNonBasicTypeDictionaryXml((IDictionary)objectValue, writer);
                return;
            }

            // Any other object is written through its public properties. Nothing tracks visited
            // objects, so the graph must be free of reference cycles or this recursion does not
            // end.
            writePropertyToXml(objectValue, writer);
        }

        /// <summary>
        /// Recursively serializes xml attributes to xml
        /// </summary>
        /// <param name="objectValue"></param>
        /// <param name="writer"></param>
        private void writeXmlAttributes(object objectValue, XmlWriter writer)
        {
            foreach (PropertyInfo xmlAttributeProperty in getTypesXmlAttributeProperties(objectValue.GetType(), typeof(XmlAttributeAttribute)))
            {
                // Attribute properties must be basic types, otherwise this throws. A null value
                // below omits the attribute entirely.
                if (!isBasicType(xmlAttributeProperty.PropertyType))
                    throw new NotSupportedException(
                        string.Format(
                        "Only built in types can be declared as XmlAttributes. {0} is not a built in type",
                        xmlAttributeProperty.PropertyType.Name));

                object xmlAttributeValue = xmlAttributeProperty.GetValue(objectValue, null);
                if (xmlAttributeValue != null)
                    writer.WriteAttributeString(xmlAttributeProperty.Name, xmlAttributeValue.ToString());
            }
        }

        /// <summary>
        /// Writes basic types list as a simple string list separated with comma
        /// <para>The list itself isb element</para>
        /// <para>Items are not special marked (ex. with item b element)</para>
        /// </summary>
        /// <param name="collection"/>
        /// <param name="writer"/>
        private void writeBasicTypeListXml(IEnumerable collection, XmlWriter writer)
        {
            // Values are joined with ", " and a null item leaves an empty slot, so [1, null, 2]
            // gives "1, , 2". TrimEnd strips every trailing comma and space, so [1, null] gives
            // "1" and an empty list gives an empty string.
            string values = "";
            foreach (object item in collection)
            {
                if (item != null)
                    values += item;
                values += ", ";
            }
            if (values != "")
                values = values.TrimEnd(',', ' ');

            writer.WriteValue(values);
        }

        /// <summary>
        /// Writes non-basic types list as a list of elements within list item element
        /// <para>Each list item is marker as an element within list item element</para>
        /// </summary>
        /// <param name="collection"/>
        /// <param name="writer"/>
        private void writeNonBasicTypeListXml(IEnumerable collection, XmlWriter writer)
        {
            foreach (object item in collection)
            {
                // Every item gets an Item element and a null one stays empty, so item positions
                // are kept.
                writer.WriteStartElement("Item");
                if (item != null)
                    writeObjectToXml(item, writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Creates list item element for each dictionary item 
        /// and wites [item key, item value] as item attributes
        /// </summary>
        /// <param name="dictionary"/>
        /// <param name="writer"/>
        private void writeBasicTypeDictionaryXml(IDictionary dictionary, XmlWriter writer)
        {
            foreach (object key in dictionary.Keys)
            {
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("ItemKey", key.ToString());
                // Keys are written with ToString. A null value omits the Value attribute but keeps
                // the Item element.
                if (dictionary[key] != null)
                    writer.WriteAttributeString("Value", dictionary[key].ToString());
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Creates list item element for each dictionary item, 
        /// marks [item key] as list item attribute and [item value] as list item element
        /// </summary>
        /// <param name="dictionary"/>
        /// <param name="writer"/>
        private void writeNonBasicTypeDictionaryXml(IDictionary dictionary, XmlWriter writer)
        {
            foreach (object key in dictionary.Keys)
            {
                writer.WriteStartElement("Item"); // item start
                writer.WriteAttributeString("ItemKey", key.ToString());
                if (dictionary[key] != null)
                    writeObjectToXml(dictionary[key], writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Retrieves all properties that has xml attribute attribute assigned
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private List<PropertyInfo> getTypesXmlAttributeProperties(Type type, Type xmlAttributeType)
        {
            // Properties marked on an implemented interface count even when the class's own
            // property is unmarked. Interfaces and types whose namespace contains "System"
            // anywhere, or that have no namespace, contribute nothing.
            List<PropertyInfo> xmlAttributeProperties = new List<PropertyInfo>();
            // getting xml attribute properties from implemented interfaces
            foreach (Type interfaceType in type.GetInterfaces())
                if (interfaceType.Namespace != null && !interfaceType.Namespace.Contains("System"))
                    foreach (PropertyInfo property in interfaceType.GetProperties())
                        if (Attribute.IsDefined(property, xmlAttributeType))
                            xmlAttributeProperties.Add(property);
            // getting xml attribute properties from inherited type
            foreach (PropertyInfo property in type.GetProperties())
                if (type.Namespace != null && !type.Namespace.Contains("System"))
                    if (Attribute.IsDefined(property, xmlAttributeType))
                        if (!xmlAttributeProperties.Contains(property))
                            xmlAttributeProperties.Add(property);

            return xmlAttributeProperties;
        }

        /// <summary>
        /// Retrieves only those properties of type that will be marked as Xml element when serialized
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private List<PropertyInfo> getTypesElementProperties(Type type)
        {
            // Exclusion matches by name, so a class property is skipped when an interface property
            // with the same name is marked. A type whose namespace contains "System" or is null
            // yields no elements at all.
            List<PropertyInfo> xmlElementProperties = new List<PropertyInfo>();
            List<PropertyInfo> allProperties = new List<PropertyInfo>();
            List<string> notXmlElementPropertiesNames = new List<string>();

            // getting all defined properties
            foreach (PropertyInfo property in type.GetProperties())
                if (type.Namespace != null && !type.Namespace.Contains("System"))
                    allProperties.Add(property);

            // getting xml attribute properties (any of those wont be xml elements)
            foreach (PropertyInfo xmlAttributeProperty in getTypesXmlAttributeProperties(type, typeof(XmlAttributeAttribute)))
                notXmlElementPropertiesNames.Add(xmlAttributeProperty.Name);

            // getting xml ignore attribute properties (any of those wont be xml elements)
            foreach (PropertyInfo xmlIgnoreProperty in getTypesXmlAttributeProperties(type, typeof(XmlIgnoreAttribute)))
                notXmlElementPropertiesNames.Add(xmlIgnoreProperty.Name);

            // if we have no properties that should not be xml elements we have to return all properties
            if (notXmlElementPropertiesNames.Count == 0)
                return allProperties;

            // the rest of the properties not marked with xml attribute attribute & xml ignore attribute are xml elements
            foreach (PropertyInfo property in allProperties)
                if (!notXmlElementPropertiesNames.Contains(property.Name))
                    xmlElementProperties.Add(property);

            return xmlElementProperties;
        }

        /// <summary>
        /// Checks if the type is built in type or string or enum
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool isBasicType(Type type)
        {
            // Basic means string, an enum, or a value type declared in namespace System, such as
            // int, DateTime, Guid or Nullable<T>. A struct declared elsewhere is walked like an
            // object.
            if (type == typeof(String) || (type.IsValueType && type.Namespace == "System") || type.IsEnum)
                return true;
            return false;
        }

        /// <summary>
        /// Checks if the type is list
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool isList(Type type)
        {
            if (type.GetInterface("IEnumerable") != null && type.GetInterface("IDictionary") == null)
                return true;
            return false;
        }

        /// <summary>
        /// Checks if the type is a list of basic types 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool isBasicTypeList(Type type)
        {
            if (type.IsGenericType && type.GetGenericArguments().Length == 1 && isBasicType(type.GetGenericArguments()[0]))
                return true;
            return false;
        }

        /// <summary>
        /// Checks if the type is dictionary
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool isDictionary(Type type)
        {
            return type.GetInterface("IDictionary") != null ? true : false;
        }

        /// <summary>
        /// Checks if the type is a dictionary of basic types 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool isBasicTypeDictionary(Type type)
        {
            var dictionaryGenericTypeArguments = type.GetGenericArguments();

            // Keys must be basic types even when the values are. A non-generic dictionary such as
            // Hashtable has no generic arguments and goes to the non-basic path.
            if (dictionaryGenericTypeArguments.Length > 0 && !isBasicType(dictionaryGenericTypeArguments[0]))
                throw new NotSupportedException(
                    string.Format(
                    "Dictionary {0} with non basic type keys {1} is not supported.",
                    type.Name,
                    dictionaryGenericTypeArguments[0].Name));

            if (type.IsGenericType && type.GetGenericArguments().Length == 2 && isBasicType(dictionaryGenericTypeArguments[1]))
                return true;
            return false;
        }

        #endregion  //IXmlSerializable
    }
}
