using System.Collections.Generic;
using System.Xml;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
	/// <summary>
	/// Describes further legacy component configuration (not shared between components)
	/// </summary>
	public interface IInstanceConfiguration
	{
		/// <summary>Gets the component name.</summary>
		/// <value>The component name.</value>
		string Name { get; }

		/// <summary>
		/// The associated arguments from the configuration file.
		/// </summary>
		IDictionary<string, string> Arguments { get; }

		/// <summary> Gets the XML configuration data. </summary>
		/// <returns> An instance of <see cref="XmlElement"/> containing the component configuration. </returns>
		XmlElement Configuration { get; }

		/// <summary>Gets the optional argument value.</summary>
		/// <typeparam name="T">Argument type.</typeparam>
		/// <param name="name">Argument name.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <returns>Argument value or default value if sprecified argument is missing or cannot be converted.</returns>
		T GetOptionalArgument<T>(string name, T defaultValue);

		/// <summary>Gets the optional argument value.</summary>
		/// <param name="name">Argument name.</param>
		/// <param name="value">Argument value.</param>
		/// <returns>True or False</returns>
		/// <remarks>
		/// Throws InvalidDataFormatException if specified argument cannot be converted.
		/// </remarks>
		bool GetOptionalArgument<T>(string name, out T value);

		/// <summary>
		/// Non-generic string overload. A call such as GetOptionalArgument(name, "text") binds here
		/// rather than to GetOptionalArgument&lt;T&gt;, because C# prefers the non-generic
		/// candidate when both match equally. Keep its handling of a missing argument in line with
		/// the generic version.
		/// </summary>
		string GetOptionalArgument(string name, string defaultValue);
	}
}
