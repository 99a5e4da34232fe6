namespace QUAREVIA.Framework.Domain.DataContract
{
	/// <summary>
	/// Backed by byte, so every value must stay within 0..255; numbers are not contiguous, and
	/// values marked reserved or legacy keep their numbers taken.
	/// </summary>
	public enum MessageType : byte
	{
		/// <summary>
		/// This is default(MessageType), so a field never assigned reads as Undefined.
		/// </summary>
		Undefined = 0,

		/// <summary>
		/// reserved, old chart bar
		/// </summary>
		Trade = 2,
		/// <summary>
		/// reserved, on service side - SPXPAttributeRecord
		/// </summary>
		RawExchangeData = 8,

		/// <summary>
		/// legacy, reserved, Metric Server response type ID
		/// </summary>
		MetricValue = 10,

		/// <summary>
		/// Client-side metric value for aggregate collection
		/// </summary>
		ClientMetricValue = 11,

		/// <summary>
		/// Used to force a "touch" an IID definition and send it to MPS/M1S
		/// </summary>
		ForceTouchInstrumentDefinition = 22,

		ForceCspecSend = 23,

		ForceSelectionFileSend = 24,

		ForcePrefixFileSend = 25,

		/// <summary>
		/// Used to force "touch" of all IIDs that are sent with their instrument metadata on Tuesdays
		/// </summary>
		ForceTouchSend = 26,

		ForceGatewayExport = 27,

		ForceMTFileExport = 28,

		ForceFastSlowDiff = 29,

		ForceClearDOM = 30,

		ForceSessionLabelsSend = 31,

		/// <summary>
		/// Used to send metadata update to MPS/M1S
		/// </summary>
		MetadataUpdate = 32,

		/// <summary>
		/// Used to force regeneration of UDS IDs
		/// </summary>
		RecalculateUdsIds = 33,

		/// <summary>
		/// Market data, not used in the QuoteClient
		/// </summary>
		MarketObject = 40,

		/// <summary>
		/// Used to send metric information to MS
		/// </summary>
		MetricMessage = 41,

		/// <summary>
		/// FrameworkMessage will be used to create Rom-for-rom for system to system connections
		/// </summary>
		FrameworkMessage = 42,

		/// <summary>
		/// News services, launch QUAREVIANews application to process this object
		/// </summary>
		NewsObject = 45,

		TestObject = 51,

		MobileServer = 52,
		ProcessBrowserMessage = 53,

		ForceFlushNewsServersCache = 54,
		ForceFlushImsSymbolResolutionCache = 55,

		/// <summary>
		/// Instrument metadata dialogue with the IMS (subtypes: MessageTypeProtocol, EntityMetadataType)
		/// </summary>
		EntityMetadata = 56,

		/// <summary>
		/// Metadata updates that the IMS pushes (subtypes: EntityMetadataUpdateType)
		/// </summary>
		EntityMetadataUpdate = 57,

		/// <summary>
		/// Login session messages (subtypes: ConnectivityMessageTypeProtocol)
		/// </summary>
		Session = 58,
	}
}
