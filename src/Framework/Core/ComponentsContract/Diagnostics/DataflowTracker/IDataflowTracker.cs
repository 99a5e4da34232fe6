namespace QUAREVIA.Framework.Core.ComponentsContract.Diagnostics.DataflowTracker
{
	/// <summary>
	/// Provides API for dataflow tracking
	/// </summary>
	public interface IDataflowTracker
	{
		/// <summary>
		/// Using when provided the flow ID as reported in the GUI.  If the ID is null, uses the
		/// session ID automatically from the thread context
		/// </summary>
		/// <param name="dataflowId">The ID is used by dataflow tracker to identify the set of messages 
		/// left on this checkpoint</param>
		/// <param name="checkpoint">The flow checkpoint</param>
		void ReportCheckpoint(object dataflowId, DataflowCheckpoint checkpoint);

		/// <summary>
		/// Using when provided the flow ID as reported in the GUI.  If the ID is null, uses the
		/// session ID automatically from the thread context
		/// </summary>
		/// <param name="dataflowId">The ID is used by dataflow tracker to identify the set of messages 
		/// left on this checkpoint</param>
		/// <param name="checkpoint">The flow checkpoint</param>
		/// <param name="timestamp">Checkpoint timestamp in UTC milliseconds units</param>
		void ReportCheckpoint(object dataflowId, DataflowCheckpoint checkpoint, long timestamp);
	}
}
