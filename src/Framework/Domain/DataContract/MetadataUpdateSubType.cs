namespace QUAREVIA.Framework.Domain.DataContract
{
	/// <summary>
	/// Starts at 1, so default(MetadataUpdateSubType) is 0, which names no member; an unset value
	/// matches no case.
	/// </summary>
	public enum MetadataUpdateSubType
	{
		/// <summary>
		/// Full instrument metadata
		/// </summary>
		InstrumentMetadata = 1,
		/// <summary>
		/// Session metadata
		/// </summary>
		SessionMetadata = 2,
		/// <summary>
		/// Sessions metadata for each commodity model only (these are useful only at intraday charts, where source instrument session used)
		/// </summary>
		CommoditySessionMetadata = 3,
		/// <summary>
		/// Partial metadata update, list only supported
		/// </summary>
		InstrumentListItemUpdate = 4,
		/// <summary>
		/// Option list with strikes.
		/// </summary>
		OptionListMetadataUpdate = 5
	}
}
