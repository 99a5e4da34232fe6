using System;
using System.Collections.Generic;

using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    /// <summary>Exchange metadata domain object implementation</summary>
    public class ExchangeMetadata : IExchangeMetadata
    {
        private int _exchangeId;
        private string _abbreviation;
        private string _name;
        private SupportedCSpecType _supportedCSpecTypes;
        private string _countryAbbreviation;
        private byte _delayedMinutes;
        /// <summary>
        /// Commodities are keyed by CommodityId, so there is at most one per id. This dictionary
        /// also serves as the lock object for SyncRoot.
        /// </summary>
        private readonly IDictionary<int, ICommodityMetadata> _commodities;

        /// <summary>Object used for access synchronization to metadata object from multiple threads.</summary>
        protected object SyncRoot { get { return _commodities; } }

        /// <summary>Constructs ExchangeMetadata domain object.</summary>
        /// <param name="exchangeId">Exchange id</param>
        /// <param name="abbreviation">Exchange abbreviation</param>
        /// <param name="name">Exchange name</param>
        /// <param name="countryAbbreviation">Exchange country</param>
        /// <param name="supportedCSpecTypes">Supported continuous contract prices type</param>
        /// <param name="delayedMinutes">Delay time in minutes</param>
        public ExchangeMetadata(int exchangeId, string abbreviation, string name, string countryAbbreviation, int supportedCSpecTypes, byte delayedMinutes)
        {
            _commodities = new Dictionary<int, ICommodityMetadata>();
            _exchangeId = exchangeId;
            _abbreviation = abbreviation;
            _name = name;
            _countryAbbreviation = countryAbbreviation;
            _supportedCSpecTypes = (SupportedCSpecType)supportedCSpecTypes;
            _delayedMinutes = delayedMinutes;
        }
        /// <summary>Copy-constructor.</summary>
        /// <param name="obj">Object to copy</param>
        public ExchangeMetadata(ExchangeMetadata obj)
        {
            // The copy shares the source's dictionary rather than copying it. Both objects then
            // see the same commodities and lock on the same SyncRoot. The id is set before assign
            // because assign rejects a source with a different id.
            _commodities = obj._commodities;
            _exchangeId = obj._exchangeId;
            assign(obj);
        }
        /// <summary>Constructs ExchangeMetadata domain object.</summary>
        /// <param name="version">Protocol version of deserialized data</param>
        /// <param name="reader">Bit reader</param>
        public ExchangeMetadata(byte version, IBitReader reader)
        {
            _commodities = new Dictionary<int, ICommodityMetadata>();
            deserialize(reader);
        }

        #region IExchangeMetadata Members

        /// <summary>Gets the exchange id.</summary>
        public int ExchangeId
        {
            get { return _exchangeId; }
        }
        /// <summary>Gets the exchange abbreviation.</summary>
        public string Abbreviation
        {
            get { return _abbreviation; }
        }
        /// <summary>Gets the exchange name.</summary>
        public string Name
        {
            get { return _name; }
        }
        /// <summary>Gets the exchange country.</summary>
        public string CountryAbbreviation
        {
            get { return _countryAbbreviation; }
        }
        /// <summary>Gets supported continuous contract prices.</summary>
        public SupportedCSpecType SupportedCSpecTypes
        {
            get { return _supportedCSpecTypes; }
        }
        /// <summary>Gets delay in minutes.</summary>
        public byte DelayedMinutes
        {
            get { return _delayedMinutes; }
        }

        /// <summary>Gets a list of all commodities for the exchange.</summary>
        public IList<ICommodityMetadata> Commodities
        {
            get
            {
                lock (SyncRoot)
                {
                    // This returns a snapshot array, so later adds or removes do not show in it,
                    // and writing to it does not change the exchange. Its order follows dictionary
                    // enumeration.
                    ICommodityMetadata[] commodities = new ICommodityMetadata[_commodities.Count];
                    _commodities.Values.CopyTo(commodities, 0);

                    return commodities;
                }
            }
        }
        /// <summary>Adds commodity to exchange.</summary>
        /// <param name="commodity">Added commodity</param>
        /// <returns>True if commodity was added successfully</returns>
        public bool AddCommodity(ICommodityMetadata commodity)
        {
            lock (SyncRoot)
            {
                // A duplicate CommodityId leaves the existing entry in place and returns false.
                bool commodityAdded = !_commodities.ContainsKey(commodity.CommodityId);
                if (commodityAdded)
                    _commodities.Add(commodity.CommodityId, commodity);

                return commodityAdded;
            }
        }
        /// <summary>Removes commodity from exchange.</summary>
        /// <param name="commodity">Commodity</param>
        /// <returns>True if exchange contained commodity</returns>
        public bool RemoveCommodity(ICommodityMetadata commodity)
        {
            // This matches by CommodityId only, so it removes whatever commodity is stored under
            // that id, even a different instance.
            lock (SyncRoot)
                return _commodities.Remove(commodity.CommodityId);
        }

        #endregion

        #region ISerializable Members
        /// <summary>Serializes data contract to <see cref="IBitWriter"/>.</summary>
        /// <param name="version">Protocol version to use during serialization</param>
        /// <returns><see cref="IBitWriter"/> with specified bits written</returns>
        public IBitWriter Serialize(byte version)
        {
            // Holding the lock keeps Assign and Deserialize on other threads from changing fields
            // while they are being written.
            lock (SyncRoot)
            {
                IBitWriter writer = new BitWriter();
                serialize(writer);

                return writer;
            }
        }
        /// <summary>Deserializes data contract.</summary>
        /// <param name="version">Protocol version of deserialized data</param>
        /// <param name="reader">Bit reader</param>
        public void Deserialize(byte version, IBitReader reader)
        {
            lock (SyncRoot)
                deserialize(reader);
        }
        /// <summary>
        /// The version argument is not used here. Deserialize must read fields back in exactly this
        /// order. Commodities are not written.
        /// </summary>
        private void serialize(IBitWriter writer)
        {
            writer.WriteVarByteULong((UInt64)_exchangeId);
            writer.WriteString(_abbreviation);
            writer.WriteString(_name);
            // This empty string fills the slot that deserialize reads and discards.
            writer.WriteString("");
            // This is the symbol entry count; writing 0 means deserialize reads no entries.
            writer.WriteVarByteULong(0);
            // From here on, the reader treats each field as optional and reads it only while bits
            // remain.
            writer.WriteVarByteULong((UInt64)_supportedCSpecTypes);
            writer.WriteString(_countryAbbreviation);
            // The reader also aligns before reading this byte, so the two Align calls must stay
            // paired.
            writer.Align();
            writer.WriteByte(_delayedMinutes);
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            // As with the writer's UInt64 cast, a negative id comes back unchanged in an unchecked
            // context.
            _exchangeId = (int)reader.ReadVarByteULong();
            _abbreviation = reader.ReadString();
            _name = reader.ReadString();
            reader.ReadString();
            int symbolsCount = (int)reader.ReadVarByteULong();
            for (int i = 0; i < symbolsCount; ++i)
            {
                IBitReader symbolReader = reader.GetCountedReader();
            }

            // Input may end before any of these fields. A missing field keeps its current value,
            // which for an object built from a reader is the type default.
            if (reader.AvailableBits > 0)
                _supportedCSpecTypes = (SupportedCSpecType)reader.ReadVarByteULong();
            if (reader.AvailableBits > 0)
                _countryAbbreviation = reader.ReadString();
            // Align runs even when the fields before it were missing, mirroring writer.Align
            // before the byte.
            reader.Align();
            if (reader.AvailableBits > 0)
                _delayedMinutes = reader.ReadByte();
        }

        #endregion

        #region IAssignable Members

        /// <summary>Assigns content of specified object of <see langword="this"/> type to the current object.</summary>
        /// <param name="obj">Assigned object</param>
        public void Assign(object obj)
        {
            // An argument of another type throws InvalidCastException. Only this object's SyncRoot
            // is locked.
            lock (SyncRoot)
                this.assign((ExchangeMetadata)obj);
        }

        private void assign(ExchangeMetadata obj)
        {
            // The id is fixed. Everything else is copied except the id and the commodities.
            QUAREVIAUtils.VerifyArgument(_exchangeId == obj._exchangeId, "Assigned exchange has different ExchangeId ({0}) than assignable ({1}).", obj._exchangeId, _exchangeId);
            _countryAbbreviation = obj._countryAbbreviation;
            _abbreviation = obj._abbreviation;
            _name = obj._name;
            _supportedCSpecTypes = obj._supportedCSpecTypes;
            _delayedMinutes = obj._delayedMinutes;
        }

        #endregion

        #region ICloneable Members

        /// <summary>Clones the object.</summary>
        /// <returns><see cref="ICloneable.Clone"/> method implementation</returns>
        public object Clone()
        {
            // The clone shares the commodity dictionary through the copy constructor, so commodity
            // changes made through either object show in both.
            lock (SyncRoot)
                return new ExchangeMetadata(this);
        }

        #endregion

        #region Object Members

        ///<summary>Returns a <see langword="string"/> that represents the current object.</summary>
        public override string ToString()
        {
            return new ToStringUtility(typeof(ExchangeMetadata))
                .Append("ExchangeId", _exchangeId)
                .Append("Abbreviation", _abbreviation)
                .Append("CountryAbbreviation", _countryAbbreviation)
                .Append("Name", _name)
                .Append("SupportedCSpecTypes", _supportedCSpecTypes)
                .Append("DelayedMinutes", _delayedMinutes)
                .ToString();
        }
        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        public override bool Equals(object obj)
        {
            ExchangeMetadata other = obj as ExchangeMetadata;
            if (other == null)
                return false;

            // Only the scalar fields are compared; commodities take no part in equality.
            if (_exchangeId != other._exchangeId)
                return false;
            if (_abbreviation != other._abbreviation)
                return false;
            if (_countryAbbreviation != other._countryAbbreviation)
                return false;
            if (_name != other._name)
                return false;
            if (_supportedCSpecTypes != other._supportedCSpecTypes)
                return false;
            if (_delayedMinutes != other._delayedMinutes)
                return false;

            return true;
        }
        #endregion
    }
}
