/*
 * Extends a metadata response with a list of instrument ids, a client info value, a symbol prefix
 * key and a request action type. On the wire the base response comes first as a length-prefixed
 * block. It is followed by the list count, each id as a var-byte integer, the two integers and the
 * action byte. Both the reader constructor and Deserialize hand the base a counted reader over its
 * block and then read their own fields with the private deserialize. The field order in serialize
 * and deserialize must therefore stay in step.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class InstrumentListResponse : MetadataResponse
    {
        private IList<int> _instrumentList;
        private int _symbolPrefixKey;
        private int _clientInfo;
        private RequestActionType _actionType;

        public InstrumentListResponse(MetadataContainer metadata, int chunkNumber, int chunkCount, IList<int> instrumentList, int clientInfo, int symbolPrefixKey, RequestActionType actionType)
            : base(metadata, chunkNumber, chunkCount)
        {
            // The id list may be null only when there is no metadata or the metadata holds no
            // instruments.
            if (metadata != null && metadata.Instruments.Count > 0) QUAREVIAUtils.VerifyArgumentNotNull(instrumentList, "instrumentList"); 

            _instrumentList = instrumentList;
            _clientInfo = clientInfo; 
            _symbolPrefixKey = symbolPrefixKey;
            _actionType = actionType;
        }

        /// <summary>
        /// The base is given only its length-prefixed block, and the fields of this class follow
        /// that block in the stream.
        /// </summary>
        public InstrumentListResponse(byte version, IBitReader bitReader)
            : base(version, bitReader.GetCountedReader())
        { 
            deserialize(bitReader);
        }


        public IList<int> InstrumentList { get { return _instrumentList; } }
        public int ClientInfo { get { return _clientInfo; } }
        public int SymbolPrefixKey { get { return _symbolPrefixKey; } }
        public RequestActionType ActionType { get { return _actionType; } }
        
        public override IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteCountedByteArray(base.Serialize(version).Bytes);
            serialize(writer); 
            return writer;
        }

        public override void Deserialize(byte version, IBitReader reader)
        { 
            base.Deserialize(version, reader.GetCountedReader());
            deserialize(reader); 
        }

        private void serialize(IBitWriter writer)
        {
            // A null list and an empty list both write a count of 0, so the two cannot be told
            // apart on the wire.
            if (_instrumentList != null)
            {
                writer.WriteVarByteLong(_instrumentList.Count);
                foreach (int id in _instrumentList)
                {
                    writer.WriteVarByteLong(id);
                }
            }
            else
            {
                writer.WriteVarByteLong(0);
            }


            writer.WriteVarByteLong(_clientInfo);
            writer.WriteVarByteLong(_symbolPrefixKey);
            writer.WriteByte((byte) _actionType);
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            int listCount = (int) reader.ReadVarByteLong();
            // With a count of 0 the list is left unchanged, which is null on a freshly read
            // object.
            if (listCount > 0)
            {
                // Each id takes at least one byte, so the initial capacity is capped by the
                // remaining bytes. A count of 1000 with 40 bytes left reserves room for 40, so a
                // large count does not allocate up front.
                _instrumentList = new List<int>((int) Math.Min(listCount, reader.AvailableBits / 8));
                for (int i = 0; i < listCount; ++i)
                {
                    _instrumentList.Add((int) reader.ReadVarByteLong());
                }
            }

            _clientInfo = (int) reader.ReadVarByteLong();
            _symbolPrefixKey = (int) reader.ReadVarByteLong();
            _actionType = (RequestActionType) reader.ReadByte();
        }


        public override string ToString()
        {
            return new ToStringUtility(typeof(InstrumentListResponse))
                .AppendBase(base.ToString())
                .Append("InstrumentList", _instrumentList)
                .Append("ClientInfo", _clientInfo)
                .Append("SymbolPrefixKey", _symbolPrefixKey)
                .Append("ActionType", _actionType)
                .ToString();
        }


        public override bool Equals(object obj)
        {
            // The base comparison covers metadata, chunk values and processing result, and the id
            // list is then compared through ArrayUtil.ListEquals.
            if (!base.Equals(obj))
            {
                return false; 
            }
            InstrumentListResponse other = obj as InstrumentListResponse;
            if (other == null)
            {
                return false; 
            }
            if (_clientInfo != other._clientInfo || 
                _symbolPrefixKey != other._symbolPrefixKey || 
                _actionType != other._actionType)
            {
                return false; 
            }
            if (!ArrayUtil.ListEquals(_instrumentList, other._instrumentList))
            {
                return false; 
            }
            return true; 
        }
    }
}
