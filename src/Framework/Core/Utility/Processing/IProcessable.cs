namespace QUAREVIA.Framework.Core.Utility.Processing
{
	/// <summary>
	/// Any component can implement this interface 
	/// if it wants to be scheduled for CPU processing
	/// </summary>
	public interface IProcessable
	{
		/// <summary>
		/// Scheduler will call Process() when that is necessary. All work
		/// should be done as quickly as possible (order of microseconds)
		/// </summary>
		void Process();

		/// <summary>
		/// No timing rule is stated for CleanUp, unlike the microsecond budget that Process must
		/// keep.
		/// </summary>
		void CleanUp();
	}
}
