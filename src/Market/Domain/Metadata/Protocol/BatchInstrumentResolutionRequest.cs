using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// DataContract holding a collection of requests to resolve instrument against Symbol Database
    /// </summary>
    public sealed class BatchInstrumentResolutionRequest : ISerializable
    {
        #region Fields
        
        private IList<ResolutionRequestItem> _resolutionItems;
        private ReturnMetadataFor _returnMetadata = ReturnMetadataFor.Default;

        #endregion

        #region Constructors
        
        /// <summary>
        /// BatchInstrumentResolutionRequest constructor with default metastorage mode.
        /// </summary>
        /// <param name="resolutionItems">Collection of ResolutionRequestItems to resolve</param>
        public BatchInstrumentResolutionRequest(IList<ResolutionRequestItem> resolutionItems)
            : this(resolutionItems, ReturnMetadataFor.Default)
        { }

        /// <summary>
        /// BatchInstrumentResolutionRequest constructor with metastorage mode explicitly set.
        /// </summary>
        /// <param name="resolutionItems">Collection of ResolutionRequestItems to resolve</param>
        /// <param name="returnMetadata">Metastorage mode of the request</param>
        public BatchInstrumentResolutionRequest(IList<ResolutionRequestItem> resolutionItems, ReturnMetadataFor returnMetadata)
        {
            // The list is stored by reference, not copied, so later changes by the caller show up
            // in this request and in what it serializes.
            QUAREVIAUtils.VerifyArgumentNotNull(resolutionItems, "resolutionItems");
            _resolutionItems = resolutionItems;
            _returnMetadata = returnMetadata;
        }

        /// <summary>
        /// Initialize BatchInstrumentResolutionRequest from bit array according to version
        /// </summary>
        /// <param name="version"></param>
        /// <param name="protocolObjectReader"></param>
        public BatchInstrumentResolutionRequest(byte version, IBitReader protocolObjectReader)
        {
            Deserialize(version, protocolObjectReader);
        }

        /// <summary>
        /// Deserializes the object from bit array
        /// </summary>
        /// <param name="version"></param>
        /// <param name="protocolObjectReader"></param>
        public void Deserialize(byte version, IBitReader protocolObjectReader)
        {
            // Reading into an existing object empties the list it already holds, which may be the
            // caller's list from the constructor. The reader constructor starts from null and gets
            // a new List.
            if (_resolutionItems != null)
            {
                _resolutionItems.Clear();
            }
            else
            {
                _resolutionItems = new List<ResolutionRequestItem>();
            }

            ulong rawCount = protocolObjectReader.ReadVarByteULong();
            // Rejects counts that do not fit in int, so the cast below cannot wrap, and counts
            // larger than the bits left, before any item is read.
            QUAREVIAUtils.Verify(rawCount <= int.MaxValue && rawCount <= (ulong)protocolObjectReader.AvailableBits,
                            "Element count {0} exceeds remaining data size.", rawCount);
            int count = (int)rawCount;
            for (int i = 0; i < count; i++)
            {
                // Each item gets its own counted reader, matching the length-prefixed byte arrays
                // written by Serialize.
                _resolutionItems.Add(new ResolutionRequestItem(version, protocolObjectReader.GetCountedReader()));
            }

            // This Align must match the Align in Serialize so the trailing field starts on the
            // same boundary. If no data follows, the field keeps its current value, which is
            // Default for an object built by the reader constructor.
            protocolObjectReader.Align();
            // For backward compatibility, avoid non-existing ReturnMetadataFor optional for outdated servers.
            if (protocolObjectReader.AvailableBits > 0)
            {
                _returnMetadata = (ReturnMetadataFor) protocolObjectReader.ReadVarByteULong();
            }
        }

        /// <summary>
        /// Serializes the object via bit array
        /// </summary>
        /// <param name="version"></param>
        public IBitWriter Serialize(byte version)
        {
            IBitWriter protocolObjectWriter = new BitWriter();
            
            protocolObjectWriter.WriteVarByteULong((ulong)_resolutionItems.Count);
            foreach (ResolutionRequestItem requestItem in _resolutionItems)
            {
                // Items are length-prefixed so the reader can bound each one; the item layout
                // itself depends on version.
                protocolObjectWriter.WriteCountedByteArray(requestItem.Serialize(version).Bytes);
            }

            protocolObjectWriter.Align();
            // Must stay last and after Align, because readers treat it as optional and read it
            // only when bits remain.
            protocolObjectWriter.WriteVarByteULong((uint) _returnMetadata);

            return protocolObjectWriter;
        }
        
        /// <summary>
        /// Collection of the resolution requests
        /// </summary>
        public IList<ResolutionRequestItem> ResolutionItems
        {
            get { return _resolutionItems; }
        }

        /// <summary>
        /// Instruct server what message to return
        /// </summary>
        public ReturnMetadataFor ReturnMetadata
        {
            get { return _returnMetadata; }
        }

        #endregion

        #region Object overrides
        
        public override string ToString()
        {
            return new ToStringUtility(typeof(BatchInstrumentResolutionRequest))
                .Append("ResolutionItems", _resolutionItems)
                .Append("ReturnMetadata", _returnMetadata)
                .ToString();
        }

        public override bool Equals(Object obj)
        {
            if (this == obj) return true;
            BatchInstrumentResolutionRequest rhs = obj as BatchInstrumentResolutionRequest;
            return rhs != null && 
                ArrayUtil.ListEquals(_resolutionItems, rhs._resolutionItems) &&
                _returnMetadata == rhs._returnMetadata;
        }

        #endregion
    }
}
