using System;
using System.Xml;
using System.Xml.Serialization;

namespace QUAREVIA.Framework.Domain.DataContract
{
	/// <summary>
	/// A <see cref="TimeSpan"/> that XML serialization keeps (as an xs:duration text, e.g. PT30S).
	/// </summary>
	[Serializable]
	public struct SerializableTimeSpan
	{
		private TimeSpan _value;

		[XmlText]
		public string Value
		{
			// xs:duration text, e.g. 90 seconds gives "PT1M30S"; the default struct gives "PT0S".
			get { return XmlConvert.ToString(_value); }
			// Text that is not a valid xs:duration throws FormatException.
			set { _value = XmlConvert.ToTimeSpan(value); }
		}

		public static explicit operator SerializableTimeSpan(TimeSpan value)
		{
			return new SerializableTimeSpan { _value = value };
		}

		public static explicit operator TimeSpan(SerializableTimeSpan value)
		{
			return value._value;
		}
	}
}
