using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// Response metadata for instrument resolution request
    /// </summary>
    public sealed class InstrumentResolutionResponse : XmlSerializableResponseBase, ISerializable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentResolutionResponse"/> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="resolvedInstrumentId">Resolved instrument Id.</param>
        /// <param name="errorLevel">Instrument resolution error level.</param>
        /// <param name="request">The instrument resolution request.</param>
        /// <param name="dialectCode">The dialect code.</param>
        /// <param name="instrumentList">The list of an instrument versions</param>
        public InstrumentResolutionResponse(MetadataContainer metadata, int resolvedInstrumentId, InstrumentResolutionErrorLevel errorLevel, InstrumentResolutionRequest request, byte dialectCode, IList<int> instrumentList)
            : this(metadata, resolvedInstrumentId, errorLevel, request, SubscriptionErrorLevel.None, ResolutionResponseFlags.None, dialectCode, instrumentList)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentResolutionResponse"/> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="resolvedInstrumentId">Resolved instrument Id.</param>
        /// <param name="errorLevel">Instrument resolution error level.</param>
        /// <param name="request">The instrument resolution request.</param>
        /// <param name="subscriptionErrorLevel">Subscription error level.</param>
        /// <param name="responseFlags">The response flags.</param>
        /// <param name="dialectCode">The dialect code.</param>
        /// <param name="instrumentList">The list of an instrument versions</param>
        public InstrumentResolutionResponse(MetadataContainer metadata, int resolvedInstrumentId, InstrumentResolutionErrorLevel errorLevel, InstrumentResolutionRequest request, SubscriptionErrorLevel subscriptionErrorLevel, ResolutionResponseFlags responseFlags, byte dialectCode, IList<int> instrumentList)
        {
            // Metadata may be null only when resolution reports an error. Serialize writes the
            // instrument id, flags, dialect code and list only when metadata is present, so a
            // successful response without metadata would lose them.
            if (errorLevel == InstrumentResolutionErrorLevel.None && metadata == null)
            {
                throw new ArgumentNullException("metadata", "Metadata cannot be null if there is no resolution error.");
            }

            _metadata = metadata;
            _instrumentId = resolvedInstrumentId;
            _errorLevel = errorLevel;
            // Only the symbol is kept from the request. The request is dereferenced here, so
            // passing null throws before any later field is set.
            _proposedSymbol = request.InstrumentSymbol;
            _subscriptionErrorLevel = subscriptionErrorLevel;
            _responseFlags = responseFlags;
            _dialectCode = dialectCode;
            // An empty list is stored as null, matching what Deserialize produces for a zero
            // count. A round trip therefore yields the same field value either way.
            _instrumentList = instrumentList == null || instrumentList.Count == 0 ? null : instrumentList;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentResolutionResponse"/> class.
        /// </summary>
        /// <param name="version">Protocol version.</param>
        /// <param name="bitReader">The bit-reader.</param>
        public InstrumentResolutionResponse(byte version, IBitReader bitReader)
        {
            // Fields behind the presence flag are not read when the flag is false, so they keep
            // their defaults.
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
        /// Gets id of associated instrument; zero means no instrument found for resolved symbol.
        /// </summary>
        [XmlAttribute]
        public int InstrumentId
        {
            get
            {
                return _instrumentId;
            }
        }

        /// <summary>
        /// Gets instrument that is associated with the InstrumentId property; or null if not found
        /// </summary>
        /// <value>The instrument.</value>
        public IInstrumentMetadata Instrument
        {
            get
            {
                IInstrumentMetadata instrument = null;
                if (_metadata != null)
                {
                    // TryGetValue leaves the result null when the id is absent, for example when
                    // InstrumentId is zero.
                    _metadata.Instruments.TryGetValue(_instrumentId, out instrument);
                }
                return instrument;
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

            if (_metadata != null)
            {
                _metadata.Instruments.TryGetValue(instrumentId, out instrument);
            }

            return instrument;
        }

        /// <summary>
        /// Gets instrument resolution error level.
        /// </summary>
        public InstrumentResolutionErrorLevel ErrorLevel
        {
            get
            {
                return _errorLevel;
            }
        }

        /// <summary>
        /// Gets proposed instrument symbol.
        /// </summary>
        [XmlAttribute]
        public string ProposedSymbol
        {
            get
            {
                return _proposedSymbol;
            }
        }

        /// <summary>
        /// Gets subscription error level.
        /// </summary>
        public SubscriptionErrorLevel SubscriptionErrorLevel
        {
            get
            {
                return _subscriptionErrorLevel;
            }
        }

        /// <summary>
        /// Gets the response flags.
        /// </summary>
        public ResolutionResponseFlags ResponseFlags
        {
            get
            {
                return _responseFlags;
            }
        }

        /// <summary>
        /// Gets the dialect code.
        /// </summary>
        public byte DialectCode
        {
            get
            {
                return _dialectCode;
            }
        }

        /// <summary>
        /// Gets the list of instrument versions.
        /// </summary>
        /// <returns></returns>
        public IList<int> InstrumentList
        {
            get
            {
                return _instrumentList;
            }
        }

        /// <summary>
        /// Deserializes this object using specified protocol version from given bit reader.
        /// </summary>
        /// <param name="version">Protocol version.</param>
        /// <param name="protocolObjectReader">The bit reader to be used.</param>
        public void Deserialize(byte version, IBitReader protocolObjectReader)
        {
            // The read order must match Serialize exactly: error level, subscription error level,
            // symbol, then the presence flag.
            _errorLevel = (InstrumentResolutionErrorLevel)protocolObjectReader.ReadByte();
            _subscriptionErrorLevel = (SubscriptionErrorLevel)protocolObjectReader.ReadByte();
            _proposedSymbol = protocolObjectReader.ReadString();

            // deserialize conditionally
            _metadata = null;
            // The flag is true only when the writer had metadata. Only then do the instrument id,
            // container, flags, dialect code and list follow.
            if (protocolObjectReader.ReadBool())
            {
                // The id travels as an unsigned varint. This cast reverses the (ulong) cast in
                // Serialize.
                _instrumentId = (int)protocolObjectReader.ReadVarByteULong();
                // The container is read from the counted block that Serialize writes with
                // WriteCountedByteArray.
                _metadata = new MetadataContainer(version, protocolObjectReader.GetCountedReader());
                // Each trailing field is read only while bits remain. A shorter message leaves the
                // flags None, the dialect code 0 and the list count 0.
                _responseFlags = (protocolObjectReader.AvailableBits > 0) ? (ResolutionResponseFlags)protocolObjectReader.ReadVarByteULong() : 0;
                _dialectCode = (protocolObjectReader.AvailableBits > 0) ? protocolObjectReader.ReadByte() : (byte)0;
                // The count is read as a signed varint, mirroring WriteVarByteLong in Serialize. A
                // zero or negative count creates no list.
                int instrumentListCount = (protocolObjectReader.AvailableBits > 0) ? (int)protocolObjectReader.ReadVarByteLong() : 0;
                if (instrumentListCount > 0)
                {
                    _instrumentList = new List<int>();
                    for (int index = 0; index < instrumentListCount; index++)
                    {
                        _instrumentList.Add((int)protocolObjectReader.ReadVarByteLong());
                    }
                }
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

            // Both error levels are narrowed to one byte each. The field order here is the order
            // Deserialize reads.
            nW.WriteByte((byte)_errorLevel);
            nW.WriteByte((byte)_subscriptionErrorLevel);
            nW.WriteString(_proposedSymbol);

            // serialize conditionally container and do not send "null"
            if (_metadata != null)
            {
                // The presence flag tells the reader whether the metadata-dependent fields follow.
                nW.WriteBool(true);
                nW.WriteVarByteULong((ulong)_instrumentId);
                nW.WriteCountedByteArray(_metadata.Serialize(version).Bytes);
                nW.WriteVarByteULong((ulong)_responseFlags);
                // All trailing fields are always written after metadata, even when they hold
                // defaults. The reader's AvailableBits checks only matter for shorter messages.
                nW.WriteByte(_dialectCode);
                if (_instrumentList != null)
                {
                    // Each entry is written as a signed varint after its count. For example, [7,
                    // 9] becomes 2, 7, 9.
                    nW.WriteVarByteLong(_instrumentList.Count);
                    foreach (int instrumentVersion in _instrumentList)
                    {
                        nW.WriteVarByteLong(instrumentVersion);
                    }
                }
                else
                {
                    // A null list is sent as count zero, which Deserialize reads back as no list.
                    nW.WriteVarByteLong(0);
                }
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
            return new ToStringUtility(typeof(InstrumentResolutionResponse))
                .AppendBase(base.ToString())
                .Append("InstrumentMetaData", _metadata)
                .Append("InstrumentId", _instrumentId)
                .Append("ErrorLevel", _errorLevel)
                .Append("SubscriptionErrorLevel", _subscriptionErrorLevel)
                .Append("ResolutionResponseFlags", _responseFlags)
                .Append("DialectCode", _dialectCode)
                .Append("InstrumentList", _instrumentList)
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

            InstrumentResolutionResponse rhs = obj as InstrumentResolutionResponse;
            if (rhs == null)
            {
                return false;
            }

            // The static Equals handles a null on either side before it calls
            // MetadataContainer.Equals.
            if (!Equals(_metadata, rhs._metadata))
            {
                return false;
            }

            // Comparing boxed ints through Equals gives the same result as ==.
            if (!Equals(_instrumentId, rhs._instrumentId))
            {
                return false;
            }

            if (_errorLevel != rhs._errorLevel)
            {
                return false;
            }

            if (_proposedSymbol != rhs._proposedSymbol)
            {
                return false;
            }

            if (_subscriptionErrorLevel != rhs._subscriptionErrorLevel)
            {
                return false;
            }

            if (_responseFlags != rhs._responseFlags)
            {
                return false;
            }

            if (_dialectCode != rhs._dialectCode)
            {
                return false;
            }

            // Lists are compared through ArrayUtil.ListEquals, not by reference.
            if (!ArrayUtil.ListEquals(_instrumentList, rhs._instrumentList))
            {
                return false;
            }

            return true;
        }

        private MetadataContainer _metadata;
        private int _instrumentId;
        private InstrumentResolutionErrorLevel _errorLevel;
        private SubscriptionErrorLevel _subscriptionErrorLevel;
        private ResolutionResponseFlags _responseFlags;
        private byte _dialectCode;
        private string _proposedSymbol;
        private IList<int> _instrumentList;
    }
}
