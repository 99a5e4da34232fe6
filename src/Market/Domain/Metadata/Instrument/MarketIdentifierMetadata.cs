/*
 * Holds the id, name and description of one market identifier and lets it be copied, compared and
 * carried through a bit stream. The id is set by the constructor or by deserialization; Assign
 * copies only name and description and requires matching ids. RemoveCommodity changes no state of
 * its own: it only raises CommodityRemoved so that subscribers can react. Serialize, Deserialize,
 * Assign and Clone share one lock object, while the getters read fields directly.
 */
using System;

using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    public class MarketIdentifierMetadata : IMarketIdentifierMetadata, ISerializable, IAssignable, ICloneable
    {
        /// <summary>
        /// Raised synchronously on the caller's thread by RemoveCommodity; handlers receive only
        /// the commodity id.
        /// </summary>
        public event System.EventHandler<CommodityMetadataChangedEventArgs> CommodityRemoved;

        #region Variables
        private short _marketIdentifierId;
        private string _name;
        private string _description;
        #endregion

        public MarketIdentifierMetadata(short marketIdentifierId, string name, string description)
        {
            _marketIdentifierId = marketIdentifierId;
            _name = name;
            _description = description;
        }

        /// <summary>
        /// The id is set before assign because assign rejects a source whose id differs; obj must
        /// not be null, since its id is read directly.
        /// </summary>
        public MarketIdentifierMetadata(MarketIdentifierMetadata obj)
        {
            _marketIdentifierId = obj._marketIdentifierId;
            assign(obj);
        }

        /// <summary>
        /// version is unused; the id, name and description all come from the reader, which must not
        /// be null.
        /// </summary>
        public MarketIdentifierMetadata(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        #region Properties
        protected object SyncRoot
        {
            get
            {
                return _syncRoot;
            }
        }

        /// <inheritdoc />
        public short MarketIdentifierId
        {
            get
            {
                return _marketIdentifierId;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }
        #endregion

        /// <summary>
        /// commodity must not be null, because its id is read to build the event arguments; with no
        /// subscribers the call does nothing.
        /// </summary>
        public void RemoveCommodity(ICommodityMetadata commodity)
        {
            CommodityRemoved?.Invoke(this, new CommodityMetadataChangedEventArgs(commodity.CommodityId));
        }

        #region ISerializable Members
        /// <summary>
        /// version is ignored; each call returns a new writer holding the three fields.
        /// </summary>
        public IBitWriter Serialize(byte version)
        {
            lock (SyncRoot)
            {
                IBitWriter writer = new BitWriter();
                serialize(writer);
                return writer;
            }
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            lock (SyncRoot)
            {
                deserialize(reader);
            }
        }

        /// <summary>
        /// Order must match deserialize: the id as a signed var-byte value, then name, then
        /// description.
        /// </summary>
        private void serialize(IBitWriter writer)
        {
            writer.WriteVarByteLong(_marketIdentifierId);
            writer.WriteString(_name);
            writer.WriteString(_description);
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            // The var-byte value is cast back to short, which restores the id that serialize
            // wrote.
            _marketIdentifierId = (short)reader.ReadVarByteLong();
            _name = reader.ReadString();
            _description = reader.ReadString();
        }
        #endregion

        #region IAssignable Members
        /// <summary>
        /// Objects of another type become null through the as cast and are ignored.
        /// </summary>
        public void Assign(object obj)
        {
            lock (SyncRoot)
            {
                assign(obj as MarketIdentifierMetadata);
            }
        }

        /// <summary>
        /// Copies only name and description; a differing id fails VerifyArgument, with the source
        /// id reported first.
        /// </summary>
        private void assign(MarketIdentifierMetadata obj)
        {
            if (obj != null)
            {
                QUAREVIAUtils.VerifyArgument(
                    _marketIdentifierId == obj._marketIdentifierId
                    , "Assigned market Identifier has different MarketIdentifierId ({0}) than assignable ({1})."
                    , obj._marketIdentifierId
                    , _marketIdentifierId);

                _name = obj._name;
                _description = obj._description;
            }
        }
        #endregion

        #region ICloneable Members
        public object Clone()
        {
            lock (SyncRoot)
            {
                return new MarketIdentifierMetadata(this);
            }
        }
        #endregion

        #region ToString()
        public override string ToString()
        {
            return new ToStringUtility(typeof(MarketIdentifierMetadata))
                .Append("MarketIdentifierId", _marketIdentifierId)
                .Append("Name", _name)
                .Append("Description", _description)
                .ToString();
        }
        #endregion

        #region EqualsAndHashCode
        /// <summary>
        /// Equality covers all three fields by value, so matching ids alone are not enough.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as MarketIdentifierMetadata;
            if (o == null)
                return false;

            if (_marketIdentifierId != o._marketIdentifierId)
                return false;
            if (_name != o._name)
                return false;
            if (_description != o._description)
                return false;

            return true;
        }
        #endregion

        #region Private Fields
        private readonly object _syncRoot = new object();
        #endregion
    }
}
