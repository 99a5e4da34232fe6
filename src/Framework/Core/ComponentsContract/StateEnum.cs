namespace QUAREVIA.Framework.Core.ComponentsContract
{
	/// <summary>
	/// Component states
	/// </summary>
	public enum StateEnum
	{
		/// <summary>
		/// Values are explicit and have gaps, so stored or compared numbers stay fixed when members
		/// are added.
		/// </summary>
		Uninitialized = 1,
		Loaded = 3,
		Started = 5,
		Online = 6,
		Offline = 7,
		Stopped = 9,
		Unloaded = 11,

		// abnormal state
		Invalid = 12,

		// transition states
		Loading = 13,
		Starting = 14,
		Stopping = 15,
		Unloading = 16
	}
}
