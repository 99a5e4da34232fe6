/*
 * Serializable int codes for each kind of system, read through IApplicationParameters.SystemType
 * and IConfiguration.GetSystemType. Every member has an explicit value and the numbering has gaps,
 * so a member's number, not its position, is its identity; renumbering one changes the meaning of
 * any stored or transmitted code.
 */
using System;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
	/// <summary>
	/// A list of components names.
	/// </summary>
    [Serializable]
	public enum SystemTypeCode : int
	{
		/// <summary>
		/// Zero is default(SystemTypeCode), so an unset field reads as UnitTestsOnly rather than as
		/// UnknownSystem.
		/// </summary>
		UnitTestsOnly = 0,  // For unit tests

		/// <summary>
		/// A program available on the QUAREVIA Communication Server machines
		/// </summary>
		MetadataServiceTickerPlant = 1,

		/// <summary>
		/// Begin 3.x System Types
		/// </summary>
		ClientMetadataManager = 2,
		/// <summary>
		/// Members with a 64 suffix carry codes separate from their unsuffixed partners, as 2 and 3
		/// here.
		/// </summary>
		ClientMetadataManager64 = 3,
		MetadataServiceMarketData = 4,
		MetadataExportXymbology = 5,
		MarketServerMobile = 6,
		MessagingWebApplicationCSP = 7,
		MessagingServiceBroadcast = 8,
		MetadataServiceSecurityDefinition = 9,
		TickerPlantQuoteProcessor = 10,
		TickerPlantDaemonConfiguration = 11,
		QuotesDirectServerSecurityDefinition = 12,
		// End 3.x
		// Begin 4.0 System Types
		ClientQUAREVIAIntegratedClient = 13,
		ClientQUAREVIATrader = 14,
		MetadataExportRCGPuller = 15,
		MetadataTestClientRunner = 16,
		// End 4.0 System Types
		NewsParserDJTopStories = 17,

		NewsParserDJQuickLinks = 18,
		NewsParserDJCalendarEvents = 19,
		MetadataExportQuotesDirectSymbols = 20,
		IMSoapboxDatabase = 21,
		TickerPlantDaemonAutoadd = 22,
		MetadataRICIExport = 23,
		MetadataWebAPIExport = 24,
		MetadataIDCImport = 25,
		/// <summary>
		/// Value 26 is skipped, so a received 26 has no named member and Enum.IsDefined reports
		/// false for it.
		/// </summary>
		MarketGeneratorLegacyData = 27,
		MetadataServiceExpressReplica = 30,
		DialectManagementMetadataService = 31,
		IMSServiceLogPuller = 33,
		NewsParserTDTN = 34,
		UserManagementWebServiceProvisioning = 35,
		GatewayDatabaseDeployer = 36,
		ModelDatabase = 37,
		GatewayDatabase = 38,
		IMSDatabaseLog = 39,
		MetadataExportIDC = 40,
		MetadataWebServiceProvisioning = 41,

		MetadataDatabaseMaster = 43,
		MetadataDatabaseServerSymbolSearch = 44,
		MetadataDatabaseServerReporting = 45,
		MetadataServiceAutoAdd = 47,
		// End DLJ Legacy

		NewsParserCEReplay = 48,
		NewsParserDowJones = 50,
		NewsParserMNS = 52,
		NewsParserHightower = 53,
		NewsParserGeneric = 54,
		NewsParserDJJLS = 55,
		NewsParserInforma = 56,
		NewsServerKeeper64 = 59,
		NewsServerKeeper = 60,
		/// <summary>
		/// Codes jump from 60 to 85 here; C# lets two members share a value, and a reused value
		/// would make ToString return either name.
		/// </summary>
		NewsServerData64 = 85,
		NewsServerData = 86,
		ClientNewsCQGFW = 87,
		WebAPIServer = 90,
		WebAPIClient = 91,
		UsageStatsWebService = 92,
		MetadataDatabaseServer = 93,
		MetadataDatabaseUser = 94,
		MetricConverter = 96,
		MarketServerMetadata64 = 99,
		MarketServerMetadata = 100,
		WebHonestyWebSite = 102,
		NewsDatabase = 103,
		UsageStatsDatabase = 104,
		MetadataDatabaseIntegrationTest = 106,
		MetadataDatabaseUnitTest = 107,
		MetadataDatabaseMMTest = 108,
		NewsDatabaseIntegrationTest = 109,
		NewsDatabaseUnitTest = 110,
		UsageStatsDatabaseIntegrationTest = 111,
		UsageStatsDatabaseUnitTest = 112,
		MetadataDatabaseReporting = 113,
		MetadataServiceSecurityDefinition64 = 114,
		IMSProbeTool = 115,
		/// <summary>
		/// 9999 lies well above every other code, so taking the numeric maximum of the members
		/// yields UnknownSystem.
		/// </summary>
		UnknownSystem = 9999
	}
}
