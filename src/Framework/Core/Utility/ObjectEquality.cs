/*
 * Its single member, ByPublicProperties, is zero and so the default.
 */
namespace QUAREVIA.Framework.Core.Utility
{
	public enum ObjectEqualityMode
	{
		ByPublicProperties
	}
}
