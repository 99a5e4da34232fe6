/*
 * Request for metadata, addressed either by an exchange id with a metadata type and CSpec type, or
 * by an instrument ticker plant type with the exchange left undefined. It also carries whether a
 * chained response is wanted and which ReturnMetadataFor set to return. Serialize writes every
 * field in a fixed order, with byte alignment after the bool and after the plant type. Deserialize
 * mirrors that order but treats the chained flag, the plant type and the return set as optional
 * tail fields. It also drops the plant type when a non-negative exchange id is present.
 */
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class MetadataRequest : ISerializable
    {
        /// <summary>
        /// Negative marker for a request that names no exchange, since Deserialize only regards ids
        /// of 0 and above as set.
        /// </summary>
        private const int UNDEFINED_EXCHANGEID = -1;

        private int _exchangeId;
        
        private MetadataType _metadataType;
        private CSpecType _cSpecType;
        
        private bool _sendChainedResponse;

        private InstrumentTickerPlantType _instrumentTickerPlantType;
        
        /// <summary>
        /// The shorter constructors default to no CSpec type, a chained response and
        /// ReturnMetadataFor.Default.
        /// </summary>
        public MetadataRequest(int exchangeId, MetadataType metadataType)
            : this(exchangeId, metadataType, CSpecType.None, true, ReturnMetadataFor.Default)
        {
        }

        public MetadataRequest(int exchangeId, MetadataType metadataType, CSpecType cspecType)
            : this(exchangeId, metadataType, cspecType, true, ReturnMetadataFor.Default)
        {
        }

        public MetadataRequest(int exchangeId, MetadataType metadataType, CSpecType cspecType, bool sendChainedResponse)
            : this(exchangeId, metadataType, cspecType, sendChainedResponse, ReturnMetadataFor.Default)
        {
        }

        private ReturnMetadataFor _returnMetadata = ReturnMetadataFor.Default;

        /// <summary>
        /// The plant type is not set here and keeps its enum default value.
        /// </summary>
        public MetadataRequest(int exchangeId, MetadataType metadataType, CSpecType cspecType, 
                bool sendChainedResponse, ReturnMetadataFor returnMetadata)
        {
            _exchangeId = exchangeId;
            _metadataType = metadataType;
            _cSpecType = cspecType;
            _sendChainedResponse = sendChainedResponse;
            _returnMetadata = returnMetadata;
        }

        /// <summary>
        /// Passing the undefined exchange id keeps Deserialize from discarding the plant type,
        /// which it does whenever the exchange id is 0 or more.
        /// </summary>
        public MetadataRequest(InstrumentTickerPlantType instrumentTickerPlantType, bool sendChainedResponse, 
            ReturnMetadataFor returnMetadataFor) : this(UNDEFINED_EXCHANGEID, MetadataType.Unknown, CSpecType.None, sendChainedResponse, returnMetadataFor)
        {
            _instrumentTickerPlantType = instrumentTickerPlantType; 
        }

        /// <summary>
        /// Field initializers run before Deserialize, so a stream without the return set leaves
        /// ReturnMetadataFor.Default in place.
        /// </summary>
        public MetadataRequest(byte version, IBitReader protocolObjectReader)
        {
            Deserialize(version, protocolObjectReader);
        }
        

        public int ExchangeId
        {
            get { return _exchangeId; }
        }

        public MetadataType MetadataType
        {
            get { return _metadataType; }
        }

        public CSpecType CSpecType
        {
            get { return _cSpecType; }
        }

        public bool SendChainedResponse
        {
            get { return _sendChainedResponse; }
        }

        public InstrumentTickerPlantType InstrumentTickerPlantType
        {
            get { return _instrumentTickerPlantType; }
        }

        public ReturnMetadataFor ReturnMetadata
        {
            get { return _returnMetadata; }
        }

        public void Deserialize(byte version, IBitReader protocolObjectReader)
        {
            _exchangeId = (int) protocolObjectReader.ReadVarByteLong();
            _metadataType = (MetadataType)protocolObjectReader.ReadByte();
            _cSpecType = (CSpecType) protocolObjectReader.ReadVarByteLong();

            // The chained flag is optional; when absent it keeps its current value, which is false
            // on a freshly read request.
            if (protocolObjectReader.AvailableBits > 0)
            {
                _sendChainedResponse = protocolObjectReader.ReadBool();
            }

            // Align moves to the next byte boundary, so the plant type is read where Serialize
            // placed it after its own Align.
            protocolObjectReader.Align();

            if (protocolObjectReader.AvailableBits > 0)
            {
                _instrumentTickerPlantType = (InstrumentTickerPlantType)protocolObjectReader.ReadByte();
            }

            // An exchange id takes precedence. With exchange 5 and a plant type other than
            // Unknown, the error is logged and the plant type is reset to Unknown.
            if (_exchangeId >= 0 && _instrumentTickerPlantType != InstrumentTickerPlantType.Unknown)
            {
                Log.Error("Both ExchangeId={0} and InstrumentTickerPlantType={1} are specified for MetadataRequest, InstrumentTickerPlantType will be ignored!",
                          _exchangeId, _instrumentTickerPlantType);
                _instrumentTickerPlantType = InstrumentTickerPlantType.Unknown; 
            }
            
            protocolObjectReader.Align();

            // The return set is read as an unsigned var-byte value, matching the uint cast in
            // Serialize.
            if (protocolObjectReader.AvailableBits > 0)
            {
                _returnMetadata = (ReturnMetadataFor)protocolObjectReader.ReadVarByteULong();
            }
        }

        public IBitWriter Serialize(byte version)
        {
            BitWriter bitWriter = new BitWriter();
            bitWriter.WriteVarByteLong(_exchangeId);
            bitWriter.WriteByte((byte) _metadataType);
            bitWriter.WriteVarByteLong((int) _cSpecType);
            // The bool is followed by Align, so the next byte field starts on a byte boundary as
            // Deserialize expects.
            bitWriter.WriteBool(_sendChainedResponse);

            bitWriter.Align();
            
            bitWriter.WriteByte((byte) _instrumentTickerPlantType);

            bitWriter.Align();

            bitWriter.WriteVarByteULong((uint)_returnMetadata);

            return bitWriter;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof (MetadataRequest))
                .AppendBase(base.ToString())
                .Append("ExchangeId", _exchangeId)
                .Append("MetadataType", _metadataType)
                .Append("CSpecType", _cSpecType)
                .Append("SendChainedResponse", _sendChainedResponse)
                .Append("InstrumentTickerPlantType", _instrumentTickerPlantType)
                .Append("ReturnMetadata", _returnMetadata)
                .ToString();
        }


        public override bool Equals(object obj)
        {
            if (this == obj) return true; 

            MetadataRequest other = obj as MetadataRequest;
            if (other == null)
            {
                return false; 
            }
            if (_exchangeId != other._exchangeId)
            {
                return false; 
            }
            if (_metadataType != other._metadataType)
            {
                return false; 
            }
            if (_cSpecType != other._cSpecType)
            {
                return false; 
            }
            if (_sendChainedResponse != other._sendChainedResponse)
            {
                return false; 
            }
            if (_instrumentTickerPlantType != other._instrumentTickerPlantType)
            {
                return false; 
            }
            if (_returnMetadata != other._returnMetadata)
            {
                return false; 
            }
            
            
            return true; 
        }
    }
}
