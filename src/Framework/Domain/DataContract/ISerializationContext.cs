/*
 * String parameter lookup with presence test and a bool read falling back to a default.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
	public interface ISerializationContext
	{
		bool Contains(string parameter);
		string this[string parameter] { get; }
		bool GetOptionalBoolArgument(string parameter, bool defaultValue);
	}
}
