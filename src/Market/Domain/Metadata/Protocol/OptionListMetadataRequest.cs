/*
 * Holds an option list request as three fields, set by the first constructor or read from a bit
 * reader. The fields go to the stream in a fixed order: the list id as a variable-length long,
 * then the list type and the action type as one byte each. Deserialize and Serialize must keep
 * that same order, because the stream carries no field markers. Neither of them reads the version
 * argument.
 */
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// Asks the IMS for an option list: the option series of an underlying instrument or the options of a series
    /// (<see cref="OptionSeriesListType"/>), and whether to follow its changes.
    /// </summary>
    public class OptionListMetadataRequest : ISerializable
    {
        private int _listId;
        private OptionSeriesListType _listType;
        private RequestActionType _actionType;

        public OptionListMetadataRequest(int listId, OptionSeriesListType listType, RequestActionType actionType)
        {
            _listId = listId;
            _listType = listType;
            _actionType = actionType;
        }

        public OptionListMetadataRequest(byte version, IBitReader reader)
        {
            Deserialize(version, reader);
        }

        public int ListId { get { return _listId; } }

        public OptionSeriesListType ListType { get { return _listType; } }

        public RequestActionType ActionType { get { return _actionType; } }

        public void Deserialize(byte version, IBitReader reader)
        {
            // The id is read as a long and narrowed to int by the cast.
            _listId = (int) reader.ReadVarByteLong();
            _listType = (OptionSeriesListType) reader.ReadByte();
            _actionType = (RequestActionType) reader.ReadByte();
        }

        public IBitWriter Serialize(byte version)
        {
            BitWriter writer = new BitWriter();
            writer.WriteVarByteLong(_listId);
            writer.WriteByte((byte) _listType);
            writer.WriteByte((byte) _actionType);
            return writer;
        }

        public override string ToString()
        {
            // The text form comes out as, for example, "OptionListMetadataRequest{ListId=5,
            // ListType=..., ActionType=...}", with the two enums written through their ToString.
            return new ToStringUtility(typeof(OptionListMetadataRequest))
                .Append("ListId", _listId).Append("ListType", _listType).Append("ActionType", _actionType).ToString();
        }
    }
}
