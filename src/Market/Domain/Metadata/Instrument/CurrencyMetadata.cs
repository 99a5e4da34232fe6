using System;

using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    /// <summary>ICurrencyMetadata domain object realization</summary>
    public class CurrencyMetadata : ICurrencyMetadata
    {
        /// <summary>
        /// Only deserialization changes the id after construction; assign rejects a source whose id
        /// differs.
        /// </summary>
        private int _currencyId;
        private string _currencyName;

        /// <summary>Constructs CurrencyMetadata domain object.</summary>
        /// <param name="currencyId">Currency id</param>
        /// <param name="currencyName">Currency name</param>
        public CurrencyMetadata(int currencyId, string currencyName)
        {
            _currencyId = currencyId;
            _currencyName = currencyName;
        }
        /// <summary>Copy-constructor.</summary>
        /// <param name="obj">CurrencyMetadata object to copy</param>
        public CurrencyMetadata(CurrencyMetadata obj)
        {
            // The id must be set before assign, which checks that both ids match. Left at 0, it
            // would reject any source whose id is not 0.
            _currencyId = obj._currencyId;
            assign(obj);
        }
        /// <summary>Constructs CurrencyMetadata domain object.</summary>
        /// <param name="version">Protocol version of deserialized data</param>
        /// <param name="reader">Bit reader</param>
        public CurrencyMetadata(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        #region ICurrencyMetadata Members

        /// <summary>Gets Currency id.</summary>
        public int CurrencyId
        {
            get { return _currencyId; }
        }
        /// <summary>Gets Currency name.</summary>
        public string CurrencyName
        {
            get { return _currencyName; }
        }

        #endregion

        #region ISerializable Members

        /// <summary>Serializes data contract to <see cref="IBitWriter"/>.</summary>
        /// <param name="version">Protocol version to use during serialization</param>
        /// <returns><see cref="IBitWriter"/> with specified bits written</returns>
        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            serialize(version, writer);
            return writer;
        }
        /// <summary>Deserializes data contract.</summary>
        /// <param name="version">Protocol version of deserialized data</param>
        /// <param name="reader">Bit reader</param>
        public void Deserialize(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        private void serialize(byte version, IBitWriter writer)
        {
            // The int is widened through UInt64, so an id of -1 is written as
            // 18446744073709551615. The (int) cast on read turns it back into -1 in an unchecked
            // context.
            writer.WriteVarByteULong((UInt64)CurrencyId);
            writer.WriteString(CurrencyName);
            // This trailing value is always 0. Deserialize reads and discards one value at this
            // position, so both sides must keep the same field order.
            writer.WriteVarByteULong(0);
        }

        private void deserialize(byte version, IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            // Deserializing overwrites the id as well, unlike Assign, which keeps the current id.
            _currencyId = (int)reader.ReadVarByteULong();
            _currencyName = reader.ReadString();
            reader.ReadVarByteULong();
        }

        #endregion

        #region IAssignable Members

        /// <summary>Assigns content of specified object of <see langword="this"/> type to the current object.</summary>
        /// <param name="obj">Assigned object</param>
        public void Assign(object obj)
        {
            // An argument of another type throws InvalidCastException from this cast.
            assign((CurrencyMetadata)obj);
        }

        private void assign(CurrencyMetadata obj)
        {
            QUAREVIAUtils.VerifyArgument(_currencyId == obj._currencyId, "Assigned currency has different CurrencyId ({0}) than assignable ({1}).", obj._currencyId, _currencyId);
            _currencyName = obj._currencyName;
        }

        #endregion

        #region ICloneable Members

        /// <summary>Clones the object.</summary>
        /// <returns><see cref="ICloneable.Clone"/> method implementation; always returns new instance of <see cref="CurrencyMetadata"/></returns>
        public virtual object Clone()
        {
            return new CurrencyMetadata(this);
        }

        #endregion

        #region Object Members

        ///<summary>Returns a <see langword="string"/> that represents the current object.</summary>
        public override string ToString()
        {
            return new ToStringUtility(typeof(CurrencyMetadata))
                .Append("CurrencyId", CurrencyId)
                .Append("CurrencyName", CurrencyName)
                .ToString();
        }
        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        public override bool Equals(object obj)
        {
            CurrencyMetadata other = obj as CurrencyMetadata;
            if (other == null)
                return false;

            if (_currencyId != other._currencyId)
                return false;
            // The string operator compares by value, and two null names count as equal.
            if (_currencyName != other._currencyName)
                return false;

            return true;
        }
        #endregion
    }
}
