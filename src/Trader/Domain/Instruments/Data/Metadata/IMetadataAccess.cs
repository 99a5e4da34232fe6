using System;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    /// <summary>
    /// Defines an contract for a class that performs access to metadata for a proposed symbol
    /// <para />
    /// All resolutions are being sent through the parent container Instrument Manager
    /// </summary>
    [ComponentName("MetadataAccess")]
    public interface IMetadataAccess
    {
        /// <summary>
        /// Metadata changed event for an proposed symbol
        /// </summary>
        event Action<InstrumentMetadata> MetadataChanged;

        /// <summary>
        /// Gets the metadata details for a proposed instrument symbol ID  
        /// </summary>  
        /// <param name="instrumentId"></param>  
        /// <returns>Instrument metadata details</returns>
        InstrumentMetadata GetInstrumentMetadataByInstrumentId(int instrumentId);


        /// <summary>
        /// Gets the metadata details for a proposed instrument symbol on a QUAREVIA's gateway
        /// </summary>
        /// <param name="fullGatewayName">Metadata full gateway name</param>
        /// <returns>Instrument metadata details</returns>
        InstrumentMetadata GetInstrumentMetadataByFullGatewayName(string fullGatewayName);

        /// <summary>
        /// Gets the metadata instrument id for a FullGatewayName
        /// </summary>
        /// <param name="fullGatewayName">Metadata full gateway name</param>
        /// <returns>Instrument metadata details</returns>
        int GetInstrumentIdByFullGatewayName(string fullGatewayName);

        /// <summary>
        /// Gets the metadata instrument id for a proposed symbol.
        /// </summary>
        /// <param name="proposedSymbol">
        /// Metadata requested name
        /// </param>
        /// <returns>Instrument metadata details</returns>
        int GetInstrumentIdByProposedSymbol(string proposedSymbol);

        
        /// <summary>
        /// Hanldes a new XML resolution snaphot for an proposed symbol
        /// </summary>
        /// <param name="proposedSymbol">
        /// Resolution request name
        /// </param>
        /// <param name="instrumentMetadata">New metadata</param>
        void ApplyResolutionResponse(string proposedSymbol, InstrumentMetadata instrumentMetadata);

        /// <summary>
        /// Hanldes a new XML resolution snaphot for an proposed symbol.
        /// <para />
        /// Update existing Metadata with new available metadata
        /// </summary>
        /// <param name="instrumentMetadata">New metadata</param>
        void ApplyMetadataUpdate(InstrumentMetadata instrumentMetadata);

        /// <summary>
        /// Hanldes a new XML commodity response snaphot for an proposed symbol.
        /// </summary>
        /// <param name="commodityMetadata">commodity metadata</param>
        void ApplyMetadataUpdate(ICommodityMetadata commodityMetadata);

        /// <summary>
        /// Resets metadata cache
        /// </summary>
        void ClearMetadataCache();

        /// <summary>
        /// Gets metadata by proposed name
        /// </summary>
        /// <param name="gatewayFamilyName">
        ///  List of gateway family names supported by QUAREVIA gateway.
        /// <para>EXNAME - for example: CME@GC</para>
        /// </param>
        /// <returns>Instrument metadata details</returns>
        /// <remarks>Method returns metadata only for resolved instruments.</remarks>
        InstrumentMetadata GetInstrumentMetadataByGatewayFamilyName(string gatewayFamilyName);
    }
}
