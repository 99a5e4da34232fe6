using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// Metadata for batch instruments resolution request
    /// </summary>
    public sealed class BatchInstrumentResolutionResponse : XmlSerializableResponseBase, ISerializable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BatchInstrumentResolutionResponse"/> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="responseItems">The batch instruments.</param>
        public BatchInstrumentResolutionResponse(MetadataContainer metadata, IList<ResolutionResponseItem> responseItems)
        {
            // Both arguments are required here, yet Deserialize can still leave the metadata null
            // when the stream carries no container, so readers of Metadata must allow for null.
            QUAREVIAUtils.VerifyArgumentNotNull(responseItems, "responseItems");
            QUAREVIAUtils.VerifyArgumentNotNull(metadata, "metadata");
            
            _metadata = metadata;
            // The caller's list is stored, not copied, and a later Deserialize clears and refills
            // this same list.
            _responseItems = responseItems;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BatchInstrumentResolutionResponse"/> class.
        /// </summary>
        /// <param name="version">Protocol version.</param>
        /// <param name="bitReader">The bit-reader.</param>
        public BatchInstrumentResolutionResponse(byte version, IBitReader bitReader)
        {
            Deserialize(version, bitReader);
        }

        /// <summary>
        /// Gets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
        public MetadataContainer Metadata
        {
            get
            {
                return _metadata;
            }
        }

        /// <summary>
        /// Gets the response items.
        /// </summary>
        /// <value>The response items.</value>
        public IList<ResolutionResponseItem> ResponseItems
        {
            get
            {
                return _responseItems;
            }
        }

        /// <summary>
        /// Gets an instrument that is associated with the specified id; or null if not found
        /// </summary>
        /// <param name="instrumentId">The instrument id</param>
        /// <returns>instrument</returns>
        public IInstrumentMetadata GetInstrument(int instrumentId)
        {
            IInstrumentMetadata instrument = null;

            // Metadata is null when the stream carried no container, and then every lookup returns
            // null.
            if (_metadata != null)
            {
                _metadata.Instruments.TryGetValue(instrumentId, out instrument);
            }

            return instrument;
        }

        /// <summary>
        /// Deserializes this object using specified protocol version from given bit reader.
        /// </summary>
        /// <param name="version">Protocol version.</param>
        /// <param name="protocolObjectReader">The bit reader to be used.</param>
        public void Deserialize(byte version, IBitReader protocolObjectReader)
        {
            // Reusing the existing list means a list handed to the first constructor is emptied in
            // place.
            if (_responseItems != null)
            {
                _responseItems.Clear();
            }
            else
            {
                _responseItems = new List<ResolutionResponseItem>();
            }
            
            // The item count comes first, then that many length-prefixed items, matching the
            // layout Serialize writes.
            int responseItemsCount = (int)protocolObjectReader.ReadVarByteULong();
            for (int i = 0; i < responseItemsCount; i++)
            {
                // Each item is read through a counted reader, pairing with WriteCountedByteArray
                // in Serialize.
                _responseItems.Add(new ResolutionResponseItem(
                    version, protocolObjectReader.GetCountedReader()));
            }

            // deserialize conditionally
            _metadata = null;
            // One flag says whether a length-prefixed metadata container follows. Without it the
            // metadata stays null.
            if (protocolObjectReader.ReadBool())
            {
                 _metadata = new MetadataContainer(version, protocolObjectReader.GetCountedReader());
            }
        }

        /// <summary>
        /// Serializes this object using specified protocol version until it reaches max allowable size.
        /// </summary>
        /// <param name="version">Protocol version.</param>
        /// <returns></returns>
        public IBitWriter Serialize(byte version)
        {
            IBitWriter nW = new BitWriter();
            // Items go to a separate buffer first, so the count written ahead of them includes
            // only the items that serialized without error.
            IBitWriter innerResponseItemsWriter = new BitWriter();
            ulong sizeOfInnerWriter = 0;
            foreach (ResolutionResponseItem item in _responseItems)
            {
                try
                {
                    innerResponseItemsWriter.WriteCountedByteArray(item.Serialize(version).Bytes);
                    sizeOfInnerWriter++;
                }
                catch (Exception exception)
                {
                    // A failing item is logged and dropped, and the response still goes out with
                    // the remaining items.
                    Log.Error(exception,
                        "Error occurred during serialization of {0} \n It is not added to BatchInstrumentResolutionResponse.", item);
                }
            }

            nW.WriteVarByteULong(sizeOfInnerWriter);
            // Each item already carries its own length prefix, so the buffer is appended without
            // another one.
            nW.WriteByteArray(innerResponseItemsWriter.Bytes);

            // serialize conditionally container and do not send "null"
            if (_metadata != null)
            {
                nW.WriteBool(true);
                nW.WriteCountedByteArray(_metadata.Serialize(version).Bytes);
            }
            else
            {
                nW.WriteBool(false);
            }

            return nW;
        }

        /// <summary>
        /// Gets the description of objects state.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return new ToStringUtility(typeof(BatchInstrumentResolutionResponse))
                .Append("InstrumentMetaData", _metadata)
                .Append("ResponseItems", _responseItems)
                .ToString();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            
            BatchInstrumentResolutionResponse rhs = obj as BatchInstrumentResolutionResponse;
            if (rhs == null)
            {
                return false;
            }

            // The static Equals treats two null containers as equal.
            if (!Equals(_metadata, rhs._metadata))
            {
                return false;
            }

            if (!ArrayUtil.ListEquals(_responseItems, rhs._responseItems))
            {
                return false;
            }

            return true;
        }

        private MetadataContainer _metadata;
        private IList<ResolutionResponseItem> _responseItems;
    }
}
