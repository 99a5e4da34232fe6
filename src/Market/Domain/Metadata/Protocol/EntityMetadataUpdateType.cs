/*
 * Gives the pushed update subtypes the byte codes of MetadataUpdateSubType members, so the two
 * enums convert by a byte cast.
 */
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// Subtypes of the updates the IMS pushes (<see cref="MessageType.EntityMetadataUpdate"/>).
    /// </summary>
    public enum EntityMetadataUpdateType : byte
    {
        /// <summary>
        /// The names differ from their sources: EntityMetadataUpdate takes the InstrumentMetadata
        /// code, and InstrumentListUpdate takes InstrumentListItemUpdate.
        /// </summary>
        EntityMetadataUpdate = (byte)MetadataUpdateSubType.InstrumentMetadata,
        SessionUpdate = (byte)MetadataUpdateSubType.CommoditySessionMetadata,
        InstrumentListUpdate = (byte)MetadataUpdateSubType.InstrumentListItemUpdate,
        OptionListMetadataUpdate = (byte)MetadataUpdateSubType.OptionListMetadataUpdate,
    }
}
