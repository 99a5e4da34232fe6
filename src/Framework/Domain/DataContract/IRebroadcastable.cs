namespace QUAREVIA.Framework.Domain.DataContract
{
	/// <summary>
	/// Provides contract for processing rebroadcast message
	/// </summary>
	public interface IRebroadcastable
	{
		RebroadcastSourceType RebroadcastSource
		{
			get;
			set;
		}

		/// <summary>
		/// Read-only. A RebroadcastSource of None marks a message that is not a rebroadcast.
		/// </summary>
		bool IsRebroadcast { get; }
	}
}
