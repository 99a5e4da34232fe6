/*
 * Describes a symbol prefix: its key, text, PrefixType, country ids and a list of prefix keys it
 * takes double quotes from, with copy, compare and bit-stream support. The constructor stores at
 * most one such key, but the stream format carries a counted list, and the public getter exposes
 * only the first entry. Deserialization reads the country code and the key list only when bits
 * remain after alignment, so a shorter stream leaves those fields as they were. Only Assign, Clone
 * and the key getter take the lock; Serialize and Deserialize do not.
 */
using System;
using System.Collections.Generic;

using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    public class PrefixMetadata : ISerializable, IAssignable, ICloneable
    {

        #region Variables

        private int _symbolPrefixKey;
        private string _symbolPrefix;
        private PrefixType _prefixType;
        private short _countryCodeId;
        private string _quareviaCountryCode;
        /// <summary>
        /// Created once and never replaced; assign and deserialize clear and refill it in place,
        /// which lets the field stay readonly.
        /// </summary>
        private readonly List<int> _doubleQuotesFromSymbolPrefixKeys = new List<int>(1);
        private readonly object _synchRoot = new object();

        #endregion

        public PrefixMetadata(int symbolPrefixKey
        , string symbolPrefix
        , PrefixType prefixType
        , short countryCodeId
        , string quareviaCountryCode
        , int? doubleQuotesFromSymbolPrefixKey)
        {
            _symbolPrefixKey = symbolPrefixKey;
            _symbolPrefix = symbolPrefix;
            _prefixType = prefixType;
            _countryCodeId = countryCodeId;
            // A null country code is stored as an empty string, while the prefix text is kept
            // exactly as passed.
            _quareviaCountryCode = quareviaCountryCode ?? "";
            if (doubleQuotesFromSymbolPrefixKey != null)
            {
                _doubleQuotesFromSymbolPrefixKeys.Add(doubleQuotesFromSymbolPrefixKey.Value);
            }
        }

        /// <summary>
        /// Copies the key as well, with no matching-key check; obj must not be null.
        /// </summary>
        public PrefixMetadata(PrefixMetadata obj)
        {
            assign(obj);
        }

        /// <summary>
        /// version is unused. If the stream ends before the country code, _quareviaCountryCode
        /// stays null here, because this constructor gives it no initial value.
        /// </summary>
        public PrefixMetadata(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        #region IAssignable Members
        /// <summary>
        /// The hard cast throws InvalidCastException for another type, and a null source fails in
        /// assign when its fields are read.
        /// </summary>
        public void Assign(object obj)
        {
            lock (_synchRoot)
            {
                assign((PrefixMetadata)obj);
            }
        }

        private void assign(PrefixMetadata obj)
        {
            _symbolPrefixKey = obj._symbolPrefixKey;
            _symbolPrefix = obj._symbolPrefix;
            _prefixType = obj._prefixType;
            _countryCodeId = obj._countryCodeId;
            _quareviaCountryCode = obj._quareviaCountryCode;
            // Clearing first makes the list an exact copy of the source's list rather than a union
            // of both.
            _doubleQuotesFromSymbolPrefixKeys.Clear();
            foreach (int symbolPrefixKey in obj._doubleQuotesFromSymbolPrefixKeys)
            {
                _doubleQuotesFromSymbolPrefixKeys.Add(symbolPrefixKey);
            }
        }
        #endregion

        public int SymbolPrefixKey
        {
            get
            {
                return _symbolPrefixKey;
            }
        }

        public string SymbolPrefix
        {
            get
            {
                return _symbolPrefix;
            }
        }

        public PrefixType PrefixType
        {
            get
            {
                return _prefixType;
            }
        }

        public short CountryCodeId
        {
            get
            {
                return _countryCodeId;
            }
        }

        public string QUAREVIACountryCode
        {
            get
            {
                return _quareviaCountryCode;
            }
        }

        /// <summary>
        /// Returns only the first key, or 0 when the list is empty; any further keys from a
        /// deserialized stream show up only through ToString and Equals.
        /// </summary>
        public int DoubleQuotesFromSymbolPrefixKey
        {
            get
            {
                lock (_synchRoot)
                {
                    return _doubleQuotesFromSymbolPrefixKeys.Count > 0 ? _doubleQuotesFromSymbolPrefixKeys[0] : 0;
                }
            }
        }

        #region ICloneable Members
        public object Clone()
        {
            lock (_synchRoot)
            {
                return new PrefixMetadata(this);
            }
        }
        #endregion

        #region ToString()
        public override string ToString()
        {
            return new ToStringUtility(typeof(PrefixMetadata))
                .Append("SymbolPrefixKey", _symbolPrefixKey)
                .Append("SymbolPrefix", _symbolPrefix)
                .Append("PrefixType", _prefixType)
                .Append("CountryCode", _countryCodeId)
                .Append("QUAREVIACountryCode", _quareviaCountryCode)
                .Append("DoubleQuotesFromSymbolPrefixKeys", _doubleQuotesFromSymbolPrefixKeys.Count > 0 ? ArrayUtil.EnumerableToString(_doubleQuotesFromSymbolPrefixKeys, ", ") : "")
                .ToString();
        }
        #endregion

        #region EqualsAndHashCode
        public override bool Equals(object obj)
        {
            var o = obj as PrefixMetadata;
            if (o == null)
                return false;

            if (_symbolPrefixKey != o._symbolPrefixKey)
                return false;
            if (_symbolPrefix != o._symbolPrefix)
                return false;
            if (_prefixType != o._prefixType)
                return false;
            if (_countryCodeId != o._countryCodeId)
                return false;
            if (_quareviaCountryCode != o._quareviaCountryCode)
                return false;
            // The lists are compared with ArrayUtil.ListEquals, so every key counts, not only the
            // first one the getter exposes.
            if (!ArrayUtil.ListEquals(_doubleQuotesFromSymbolPrefixKeys, o._doubleQuotesFromSymbolPrefixKeys))
                return false;

            return true;
        }
        #endregion

        #region ISerializable Members
        /// <summary>
        /// Unlike Assign and Clone, this writes without the lock, and version is ignored.
        /// </summary>
        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            serialize(writer);
            return writer;
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void serialize(IBitWriter writer)
        {
            // Ints and shorts are written as unsigned var-byte values through a ulong cast, and
            // deserialize casts them back to their own widths.
            writer.WriteVarByteULong((ulong)_symbolPrefixKey);
            writer.WriteString(_symbolPrefix);
            writer.WriteByte((byte)_prefixType);
            writer.WriteVarByteULong((ulong)_countryCodeId);
            writer.WriteString(""); // previously called ISO3CountryCode. We leave it empty for backward compatibility.
            writer.WriteString(_quareviaCountryCode);
            // Aligning before the count puts the list on a byte boundary; deserialize aligns at
            // the matching point before it reads the list.
            writer.Align();
            // The count goes first so the reader knows how many keys follow; an empty list writes
            // just a zero count.
            writer.WriteVarByteULong((ulong)_doubleQuotesFromSymbolPrefixKeys.Count);
            foreach (int symbolPrefixKey in _doubleQuotesFromSymbolPrefixKeys)
            {
                writer.WriteVarByteULong((ulong)symbolPrefixKey);
            }
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            _symbolPrefixKey = (int)reader.ReadVarByteULong();
            _symbolPrefix = reader.ReadString();
            _prefixType = (PrefixType)reader.ReadByte();
            _countryCodeId = (short)reader.ReadVarByteULong();
            reader.ReadString(); // previously called ISO3CountryCode. Read empty string for backward compatibility.
            // After alignment, AvailableBits shows whether the stream holds anything past the
            // placeholder string; if it does not, the country code keeps its current value.
            reader.Align();
            if (reader.AvailableBits > 0) // It means that we on old version where QUAREVIACountryCode was sent as part of collection of method
            {
                _quareviaCountryCode = reader.ReadString();
            }
            reader.Align();
            if (reader.AvailableBits > 0) // It means that we on new Version where DoubleQuotesFromSymbolPrefixKeys was sent as part of collection or method
            {
                // The list is cleared only when the stream carries it, so a stream that stops
                // early leaves any keys already held untouched.
                _doubleQuotesFromSymbolPrefixKeys.Clear();
                // Each of the count keys is appended in stream order, so the first key written
                // becomes the one DoubleQuotesFromSymbolPrefixKey returns.
                var count = (int)reader.ReadVarByteULong();
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        var symbolPrefixKey = (int)reader.ReadVarByteULong();
                        _doubleQuotesFromSymbolPrefixKeys.Add(symbolPrefixKey);
                    }
                }
            }
        }
        #endregion

    }
}
