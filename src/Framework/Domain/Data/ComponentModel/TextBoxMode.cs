/*
 * Implicit values from zero; SingleLine is the default value.
 */
namespace QUAREVIA.Framework.Domain.Data.ComponentModel
{
	public enum TextBoxMode
	{
		SingleLine,
		MultiLine,
		Password
	}
}
