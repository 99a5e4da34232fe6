/*
 * Byte-backed; Success is zero and therefore the default value.
 */
namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
	public enum JobResult : byte
	{
		Success,
		Failure,
	}
}
