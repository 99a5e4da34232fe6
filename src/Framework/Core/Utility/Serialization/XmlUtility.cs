using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace QUAREVIA.Framework.Core.Utility.Serialization
{
	/// <summary>
	/// Serializes objects to XML text and back with <see cref="XmlSerializer"/>.
	/// </summary>
	public static class XmlUtility
	{
		public static string SerializeObject(object value)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(value, "value");

			using (var writer = new StringWriter())
			{
				new XmlSerializer(value.GetType()).Serialize(writer, value);
				return writer.ToString();
			}
		}

		/// <param name="type">The type of the object.</param>
		/// <param name="xml">The XML text.</param>
		/// <param name="strict">True to fail on elements and attributes the type does not know; false to skip them.</param>
		/// <exception cref="InvalidOperationException">Thrown if the text does not hold an object of the type.</exception>
		public static object DeserializeObject(Type type, string xml, bool strict)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(type, "type");
			QUAREVIAUtils.VerifyArgumentNotNull(xml, "xml");

			var serializer = new XmlSerializer(type);
			if (strict)
			{
				serializer.UnknownNode += (sender, e) =>
				{
					throw new XmlException(string.Format("Unknown node '{0}'.", e.Name), null, e.LineNumber, e.LinePosition);
				};
			}
			using (var reader = new StringReader(xml))
			{
				return serializer.Deserialize(reader);
			}
		}
	}
}
