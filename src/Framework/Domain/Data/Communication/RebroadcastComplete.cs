using System;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    /// <summary>
    /// Signals end of rebroadcast to the client(s) which are waiting for it.
    /// </summary>
    public class RebroadcastComplete : ISerializable
    {
        private int _dataFeedGroupId;
        private ITimeRange _range;
        /// <summary>
        /// MulticastGroupId is not serialized and not compared in Equals, so it is lost in a round
        /// trip.
        /// </summary>
        private int _multicastGroupId;
        public int DataFeedGroupId
        {
            get { return _dataFeedGroupId; }
        }
        public ITimeRange Range
        {
            get { return _range; }
            set { _range = value; }
        }
        public int MulticastGroupId
        {
            get { return _multicastGroupId; }
            set { _multicastGroupId = value; }
        }

        /// <summary>
        /// Initializes a new instance with the specified feed group id and time range.
        /// </summary>
        public RebroadcastComplete(int dataFeedGroupId, ITimeRange range)
        {
            _dataFeedGroupId = dataFeedGroupId;
            _range = range;
        }
        /// <summary>
        /// Deserializes a message from a version X message in the serialized form held in the reader. The messages must
        /// contain only the data public to the version X message specification; that is, any proprietary data
        /// on the wire is not intended to be serialized as part of this data type. 
        /// </summary>
        public RebroadcastComplete(byte serializationVersion, IBitReader reader)
        {
            Deserialize(serializationVersion, reader);
        }
        /// <summary>
        /// Gets a stream of bits that represents serialized interpretation of the message that uses the requested
        /// serialization version. This message must contain public API data only (i.e. all data that
        /// is non-proprietary). Outside of QUAREVIA, this method is of limited utility.
        /// </summary>
        public IBitWriter Serialize(byte serializationVersion)
        {
            IBitWriter writer = new BitWriter();
           
            // The group id takes the EXCHANGE_ID width (32 bits), and Deserialize casts it back to
            // int.
            writer.WriteULong((ulong)_dataFeedGroupId, CommunicationWidths.EXCHANGE_ID);
            // Range must be non-null here. Start is written before End, the order Deserialize
            // reads them in.
            writer.WriteQUAREVIADateTime(_range.Start);
            writer.WriteQUAREVIADateTime(_range.End);
            
            return writer;
        }
        /// <summary>
        /// Initializes this message from the serialized form held in the reader using the version specified.
        /// </summary>
        public void Deserialize(byte serializationVersion, IBitReader reader)
        {
            _dataFeedGroupId = (int) reader.ReadULong(CommunicationWidths.EXCHANGE_ID);
            DateTime startDate = reader.ReadQUAREVIADateTime();
            DateTime endDate = reader.ReadQUAREVIADateTime();
            // A new TimeRange replaces whatever range was held before.
            _range = new TimeRange(startDate, endDate);
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(RebroadcastComplete))
                .Append("DataFeedGroupID", _dataFeedGroupId)
                .Append("TimeSeriesRange", _range.ToString())
                .ToString();
        }
        public override bool Equals(object obj)
        {
            var message = obj as RebroadcastComplete;
            if (message == null) { return false; }

            if (DataFeedGroupId != message.DataFeedGroupId)
            {
                return false;
            }

            // Only the group id and range are compared. Range must be non-null on this side.
            if (!Range.Equals(message.Range))
            {
                return false;
            }

            return true;
        }
    }
}
