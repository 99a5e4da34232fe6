/*
 * Represents an int that may be absent as a struct holding the int and a presence flag, where the
 * default instance is the absent one. It converts that pair to and from plain ints, Nullable<int>,
 * database values that use DBNull, text that uses a "null" token, and an XML form with value and
 * hasValue child elements. Value throws when the flag is false, so callers check HasValue or
 * IsNull first.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace QUAREVIA.Framework.Core.Utility
{
    public struct NullableInt32 : IXmlSerializable
    {
        /// <summary>
        /// Token shared by ToString and Parse; the comparison in Parse is case-sensitive, so "NULL"
        /// reaches int.Parse and throws FormatException.
        /// </summary>
        const string NullValueString = "null";
        private int _value;
        /// <summary>
        /// False in default(NullableInt32), so any uninitialized field or array element of this
        /// type reads as Null with _value 0.
        /// </summary>
        private bool _hasValue;        
        public static readonly NullableInt32 Null = new NullableInt32();
        public NullableInt32(int val)
        {
            _value = val;
            _hasValue = true;
            
        }
        //For internal assignments only!
        public static implicit operator NullableInt32(int val)
        {            
            return new NullableInt32(val);
        }
        /// <summary>
        /// Gives a boxed int for a present value and DBNull.Value otherwise; FromSqlValue reverses
        /// it.
        /// </summary>
        public Object ToSqlValue()
        {
            if (_hasValue)
            {
                return _value;
            } else { 
                return System.DBNull.Value;
            }
        }
        /// <summary>
        /// An absent value maps to a null int?, which lets Compare take NullableInt32 arguments
        /// directly.
        /// </summary>
        public static implicit operator Nullable<int>(NullableInt32 val)
        {
            if (val._hasValue)
            {

                return ( new Nullable<int>(val._value));
            } else {
                return default(Nullable<int>);
            }
        }
        /// <summary>
        /// Null and DBNull both give Null; any other object is unboxed as int, so a boxed long or
        /// decimal throws InvalidCastException.
        /// </summary>
        public static NullableInt32 FromSqlValue(Object val)
        {
            if (val == null || val == DBNull.Value)
            {
                return Null;
            } else {
                return new NullableInt32((int)val);
            }
        }
        /// <summary>
        /// Unlike FromSqlValue, DBNull.Value is not treated as absent and fails the int cast.
        /// </summary>
        public static NullableInt32 FromObjectReference(Object val)
        {
            if (val == null)
            {
                return Null;
            } else {
                return new NullableInt32((int)val);
            }
        }
        /// <summary>
        /// Absent sorts before any number: Compare(null, 5) is -1, Compare(5, null) is 1,
        /// Compare(null, null) is 0.
        /// </summary>
        public static int Compare(Nullable<Int32> a, Nullable<Int32> b)
        {
            if (!a.HasValue && !b.HasValue)
            {
                return 0;
            } else if (!b.HasValue) {
                // Non-Null objects compare greater.                
                return 1;
            } else if (!a.HasValue) {
                // Null objects compare lesser.
                
                return -1;
            } else {
                // Both objects are non-null.                
                return a.Value.CompareTo(b.Value);
            }
        }
        public int Value
        {
            get
            {
                if (_hasValue == false)
                {
                    throw new NullReferenceException("Value not set to NullableInt32 object.");
                }
                return _value;
            }
        }
        public bool IsNull
        {
            get
            {
                return (!_hasValue);
            }
        }
        public bool HasValue
        {
            get
            {
                return (this._hasValue);
            }
        }
        /// <summary>
        /// For example 42 gives "42" and Null gives "null", which Parse turns back into the same
        /// values.
        /// </summary>
        public override string ToString()
        {
            return (_hasValue ? _value.ToString() : NullValueString);
        }
        public static NullableInt32 Parse(string stringValue)
        {
            //No intialization means default ctor, value = 0, hasValue = false
            NullableInt32 retVal = new NullableInt32();
            if (String.Compare(stringValue, NullValueString) == 0)
            {
                retVal._hasValue = false;
            } else {
                retVal._hasValue = true;
                retVal._value = int.Parse(stringValue);
            }
            return retVal;
        }
        #region IXmlSerializable Members
        
        /// <summary>
        /// Describes one nullableInt32 element whose sequence is value (xsd:int) then hasValue
        /// (xsd:boolean), matching the order WriteXml emits.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            string targetNamespace = "http://vendor.example/webservices/NullableInt32/";
            XmlSchema nullableInt32Schema = new XmlSchema();
            nullableInt32Schema.Namespaces.Add("xsd", "http://www.w3.org/2001/XMLSchema");
            nullableInt32Schema.Namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            nullableInt32Schema.Namespaces.Add("tns", targetNamespace);           
            
            nullableInt32Schema.Id = "nullableInt32Schema";
            nullableInt32Schema.TargetNamespace = targetNamespace;
            
            
        
            XmlSchemaElement nullableInt32TypeElement = new XmlSchemaElement();
            nullableInt32TypeElement.Name = "nullableInt32";
            XmlSchemaComplexType complexType1 = new XmlSchemaComplexType();
            XmlSchemaSequence sequence1 = new XmlSchemaSequence();
            XmlSchemaElement valueSubElement = new XmlSchemaElement();
            valueSubElement.Name = "value";
            valueSubElement.SchemaTypeName = new XmlQualifiedName("int", "http://www.w3.org/2001/XMLSchema");                            
            sequence1.Items.Add(valueSubElement);
            XmlSchemaElement hasValueSubElement = new XmlSchemaElement();
            hasValueSubElement.Name = "hasValue";
            hasValueSubElement.SchemaTypeName = new XmlQualifiedName("boolean", "http://www.w3.org/2001/XMLSchema");
            sequence1.Items.Add(hasValueSubElement);
            complexType1.Particle = sequence1;
            nullableInt32TypeElement.SchemaType = complexType1;
            nullableInt32Schema.Items.Add(nullableInt32TypeElement);
            
            return nullableInt32Schema;
        }
        /// <summary>
        /// Reads the enclosing element, then nullableInt32, value and hasValue in exactly that
        /// order; other order or names throw XmlException, and value must parse as an int even when
        /// hasValue is false.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ReadStartElement();
            reader.ReadStartElement("nullableInt32");
            reader.ReadStartElement("value");
            _value = int.Parse(reader.ReadString());
            reader.ReadEndElement();
            reader.ReadStartElement("hasValue");
            _hasValue = Boolean.Parse(reader.ReadString());
            reader.ReadEndElement();
            reader.ReadEndElement();
            reader.ReadEndElement();
        }
        /// <summary>
        /// Writes nullableInt32 inside the element already opened by the caller, which is why
        /// ReadXml starts one level up; an absent value still writes 0, and bool text
        /// "True"/"False" is accepted by Boolean.Parse.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {        
            writer.WriteStartElement("nullableInt32");
            writer.WriteStartElement("value");
            writer.WriteString(_value.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement("hasValue");
            writer.WriteString(_hasValue.ToString());
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        
        #endregion
    }
}
