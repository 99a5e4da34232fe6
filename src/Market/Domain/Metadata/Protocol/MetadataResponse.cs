/*
 * Response to a metadata request that can be split into chunks: an optional MetadataContainer with
 * its chunk number and count, plus a processing result that reports success or an error. On the
 * wire a bool tells whether metadata follows. If it does, the container comes next as a
 * length-prefixed block, followed by the two chunk values. The processing result follows as
 * another length-prefixed block. Subclasses such as InstrumentListResponse wrap these bytes and
 * append their own fields.
 */
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using System.Xml.Serialization;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class MetadataResponse : XmlSerializableResponseBase, ISerializable, IChainedResponse
    {
        private MetadataContainer _metadata;
        private int _chunkNumber;
        private int _chunkCount;
        private MetadataRequestProcessingResult _requestProcessingResult;

        public MetadataResponse(MetadataContainer metadata, int chunkNumber, int chunkCount)
        {
            _metadata = metadata;
            _chunkNumber = chunkNumber;
            _chunkCount = chunkCount;
            // Responses built here start as successful, and SetError later changes this same
            // result object.
            _requestProcessingResult = new MetadataRequestProcessingResult(); 
        }

        public MetadataResponse(byte version, IBitReader bitReader)
        {
            // The private deserialize is called rather than the virtual Deserialize. This keeps a
            // subclass override, which expects an outer reader, from running inside this
            // constructor.
            deserialize(version, bitReader);
        }

        public MetadataContainer Metadata
        {
            get { return _metadata; }
        }

        public MetadataRequestProcessingResult ProcessingResult
        {
            get { return _requestProcessingResult; }
        }

        /// <summary>
        /// Changes the existing result object, so a reference obtained earlier from
        /// ProcessingResult sees the new code and text.
        /// </summary>
        public void SetError(MetadataRequestProcessingResultCode processingErrorCode, string errorText)
        {
            _requestProcessingResult.ProcessingCode = processingErrorCode;
            _requestProcessingResult.ErrorText = errorText; 
        }

        public virtual void Deserialize(byte version, IBitReader protocolObjectReader)
        {
            deserialize(version, protocolObjectReader);
        }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter(); 
            serialize(version, writer); 
            return writer;
        }

        private void serialize(byte version, IBitWriter writer)
        {
            if (_metadata != null)
            {
                writer.WriteBool(true);
                writer.WriteCountedByteArray(_metadata.Serialize(version).Bytes);
                writer.WriteVarByteLong(_chunkNumber);
                writer.WriteVarByteLong(_chunkCount);
            }
            else
            {
                // Without metadata the chunk values are not written, so a reader keeps its own
                // chunk number and count.
                writer.WriteBool(false);
            }

            writer.WriteCountedByteArray(_requestProcessingResult.Serialize(version).Bytes);
        }

        private void deserialize(byte version, IBitReader reader)
        {
            // Cleared first so a reused instance does not keep metadata when the stream reports
            // none.
            _metadata = null; 

            if (reader.ReadBool())
            {
                _metadata = new MetadataContainer(version, reader.GetCountedReader());

                // The chunk values are optional after the container and are read only when bits
                // remain.
                if (reader.AvailableBits > 0)
                {
                    _chunkNumber = (int)reader.ReadVarByteLong();
                    _chunkCount = (int)reader.ReadVarByteLong();
                }
            }

            // Align puts the reader on a byte boundary before the processing result block.
            reader.Align();

            // A stream with no processing result yields the default successful result instead of
            // null.
            if (reader.AvailableBits > 0)
            {
                _requestProcessingResult = new MetadataRequestProcessingResult(version, new BitReader(reader.ReadCountedByteArray()));
            }
            else
            {
                _requestProcessingResult = new MetadataRequestProcessingResult();
            }
        }

        public int ChunkCount
        {
            get { return _chunkCount; }
        }

        [XmlAttribute]
        public int ChunkNumber
        {
            get { return _chunkNumber; }
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(MetadataResponse))
                .AppendBase(base.ToString())
                .Append("MetadataContainer", _metadata)
                .Append("ChunkNumber", _chunkNumber)
                .Append("ChunkCount", _chunkCount)
                .Append("ProcessingResult", _requestProcessingResult)
                .ToString();
        }

        public override bool Equals(object obj)
        {
            if (this == obj) return true;

            MetadataResponse other = obj as MetadataResponse;
            if (other == null)
            {
                return false; 
            }
            if (!Equals(_metadata, other._metadata))
            {
                return false; 
            }
            if (_chunkCount != other._chunkCount)
            {
                return false; 
            }
            if (_chunkNumber != other._chunkNumber)
            {
                return false; 
            }
            if (!Equals(_requestProcessingResult, other._requestProcessingResult))
            {
                return false; 
            }
            return true; 
        }
    }
}
