/*
 * Carries the answer to one resolution request: the original request item, the resolved instrument
 * id, resolution and subscription error levels, response flags, a dialect code and an optional
 * list of instrument ids. Serialize and Deserialize define the wire layout field by field. The
 * last three fields are read only while bits remain, so a shorter payload still yields an item
 * with flags and dialect at zero and no list. An empty list is kept as null at construction,
 * writing and reading alike, so there is one representation of "no instruments".
 */
using System;
using System.Collections.Generic;

using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class ResolutionResponseItem : ISerializable
    {
        /// <summary>
        /// Shorter form for callers with no subscription outcome: the subscription error level is
        /// cast from zero and the flags are set to None before delegating.
        /// </summary>
        public ResolutionResponseItem(ResolutionRequestItem requestItem,
            int instrumentId,
            InstrumentResolutionErrorLevel resolutionErrorLevel,
            byte dialectCode,
            IList<int> instrumentList)
            : this(requestItem, instrumentId, resolutionErrorLevel,
                   0, ResolutionResponseFlags.None, dialectCode, instrumentList)
        {}

        public ResolutionResponseItem(ResolutionRequestItem requestItem,
            int instrumentId,
            InstrumentResolutionErrorLevel resolutionErrorLevel,
            SubscriptionErrorLevel subscriptionErrorLevel,
            ResolutionResponseFlags responseFlags,
            byte dialectCode,
            IList<int> instrumentList)
        {
            // The request item is required because Serialize and Equals call into it without
            // checking for null.
            QUAREVIAUtils.VerifyArgumentNotNull(requestItem, "requestItem");
            _requestItem = requestItem;
            _instrumentId = instrumentId;
            _resolutionErrorLevel = resolutionErrorLevel;
            _subscriptionErrorLevel = subscriptionErrorLevel;
            _responseFlags = responseFlags;
            _dialectCode = dialectCode;
            // Both null and an empty list are stored as null; passing an empty List<int>, for
            // example, gives InstrumentList null, matching what Deserialize produces after reading
            // a zero count.
            _instrumentList = instrumentList == null || instrumentList.Count == 0 ? null : instrumentList;
        }

        /// <summary>
        /// Fills every field from the reader through Deserialize; the version is passed on to the
        /// nested request item.
        /// </summary>
        public ResolutionResponseItem(byte version, IBitReader protocolObjectReader)
        {
            Deserialize(version, protocolObjectReader);
        }

        #region Properties

        public ResolutionRequestItem RequestItem
        {
            get { return _requestItem; }
        }

        public int InstrumentId
        {
            get { return _instrumentId; }
        }

        public IList<int> InstrumentList
        {
            get { return _instrumentList; }
        }

        public InstrumentResolutionErrorLevel ResolutionErrorLevel
        {
            get { return _resolutionErrorLevel; }
        }

        public SubscriptionErrorLevel SubscriptionErrorLevel
        {
            get { return _subscriptionErrorLevel; }
        }

        public ResolutionResponseFlags ResponseFlags
        {
            get { return _responseFlags; }
        }

        public byte DialectCode
        {
            get { return _dialectCode; }
        }

        #endregion
        #region Serialization

        public void Deserialize(byte version, IBitReader protocolObjectReader)
        {
            // The request item was written as a counted byte array, so it is read through a
            // counted sub-reader that confines it to its own bytes before the fields after it are
            // read.
            _requestItem = new ResolutionRequestItem(version, protocolObjectReader.GetCountedReader());
            _instrumentId = (int)protocolObjectReader.ReadVarByteLong();
            _resolutionErrorLevel = (InstrumentResolutionErrorLevel)protocolObjectReader.ReadByte();
            _subscriptionErrorLevel = (SubscriptionErrorLevel)protocolObjectReader.ReadByte();
            // Flags, dialect code and list count are each read only if bits remain, so a payload
            // ending after the subscription error level gives flags 0, dialect 0 and a null list.
            _responseFlags = (ResolutionResponseFlags)(protocolObjectReader.AvailableBits > 0 ? (int)protocolObjectReader.ReadVarByteULong() : 0);
            _dialectCode = protocolObjectReader.AvailableBits > 0 ? protocolObjectReader.ReadByte() : (byte)0;

            // A count of 0 leaves the list unassigned, so a freshly constructed item keeps it
            // null; a count of 3 followed by 10, 20 and 30 yields the list [10, 20, 30].
            var instrLstCount = protocolObjectReader.AvailableBits > 0 ? protocolObjectReader.ReadVarByteLong() : 0;
            if (instrLstCount > 0)
            {
                _instrumentList = new List<int>();
                for (int i = 0; i < instrLstCount; ++i)
                {
                    _instrumentList.Add((Int32)protocolObjectReader.ReadVarByteLong());
                }
            }
        }
        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            // Nesting the request item's bytes behind a length prefix is what lets Deserialize
            // read it through GetCountedReader.
            writer.WriteCountedByteArray(_requestItem.Serialize(version).Bytes);
            writer.WriteVarByteLong(_instrumentId);
            writer.WriteByte((byte)_resolutionErrorLevel);
            writer.WriteByte((byte)_subscriptionErrorLevel);
            // Unlike Deserialize, this method writes every trailing field unconditionally, so its
            // output always carries flags, dialect and a list count.
            writer.WriteVarByteULong((ulong)_responseFlags);
            writer.WriteByte(_dialectCode);
            if (_instrumentList != null)
            {
                writer.WriteVarByteLong(_instrumentList.Count);
                foreach (int i in _instrumentList)
                {
                    writer.WriteVarByteLong(i);
                }
            }
            else
            {
                // A null list is written as count zero, which Deserialize turns back into null.
                writer.WriteVarByteLong(0);
            }
            return writer;
        }
        #endregion
        #region ToString
        public override string ToString()
        {
            return new ToStringUtility(typeof(ResolutionResponseItem))
                .Append("RequestItem", _requestItem)
                .Append("InstrumentId", _instrumentId)
                .Append("ResolutionErrorLevel", _resolutionErrorLevel)
                .Append("SubscriptionErrorLevel", _subscriptionErrorLevel)
                .Append("ResolutionResponseFlags", _responseFlags)
                .Append("DialectCode", _dialectCode)
                .Append("InstrumentList", _instrumentList)
                .ToString();
        }
        #endregion
        #region Equals

        /// <summary>
        /// Compares every field: the request item by its own Equals and the instrument lists
        /// through ArrayUtil.ListEquals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            ResolutionResponseItem other = obj as ResolutionResponseItem;
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (!_requestItem.Equals(other._requestItem))
            {
                return false;
            }
            if (_instrumentId != other._instrumentId)
            {
                return false;
            }
            if (_resolutionErrorLevel != other._resolutionErrorLevel)
            {
                return false;
            }
            if (_subscriptionErrorLevel != other._subscriptionErrorLevel)
            {
                return false;
            }
            if (_responseFlags != other._responseFlags)
            {
                return false;
            }
            if (_dialectCode != other._dialectCode)
            {
                return false;
            }
            if (!ArrayUtil.ListEquals(_instrumentList, other._instrumentList))
            {
                return false;
            }
            return true;
        }
        #endregion
        #region Private Members

        private ResolutionRequestItem _requestItem;
        private int _instrumentId;
        private InstrumentResolutionErrorLevel _resolutionErrorLevel;
        private SubscriptionErrorLevel _subscriptionErrorLevel;
        private ResolutionResponseFlags _responseFlags;
        private byte _dialectCode;
        private IList<int> _instrumentList;

        #endregion
    }
}
