namespace QUAREVIA.Framework.Domain.DataContract
{
	/// <summary>
	/// Describes rebroadcast source
	/// </summary>
	public enum RebroadcastSourceType
	{
		/// <summary>
		/// Not a rebroadcast message
		/// </summary>
		None,

		/// <summary>
		/// Message transmitted from QUAREVIA network server
		/// </summary>
		QUAREVIARebroadcasted,

		/// <summary>
		/// Message transmitted from QUAREVIADataFeed server
		/// </summary>
		DataFeedRebroadcasted
	}
}
