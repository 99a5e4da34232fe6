/*
 * Byte-backed job states; Idle is zero and therefore the default.
 */
namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
	public enum JobStatus : byte
	{
		Idle,
		InProgress,
		Stopping,
	}	
}
