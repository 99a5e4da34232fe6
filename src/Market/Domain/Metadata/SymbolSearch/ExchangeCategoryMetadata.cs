/*
 * A category bound to an exchange: the base category fields plus an exchange id and a display
 * type. On the wire the base fields form a length-prefixed block, followed by the exchange id as a
 * variable-length integer and the display type as one byte. The reading constructor, Deserialize,
 * Assign and Equals each handle the base part first and then the two extra fields.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.SymbolSearch
{
    /// <summary>
    /// Represents Exchange Category
    /// </summary>
    public class ExchangeCategoryMetadata : CategoryMetadata
    {
        private int _exchangeId;
        private ExchangeDisplayType _exchangeDisplayType;

        public ExchangeCategoryMetadata(int categoryId, string name, string description, bool isSearchable, int? parentCategoryId, int exchangeId, ExchangeDisplayType exchangeDisplayType)
            : base(categoryId, name,description, isSearchable, parentCategoryId)
        {
            _exchangeId = exchangeId;
            _exchangeDisplayType = exchangeDisplayType;
        }

        /// <summary>
        /// The base constructor reads only from the counted sub-reader. After that block has been
        /// consumed, deserialize reads the exchange fields from the outer reader.
        /// </summary>
        public ExchangeCategoryMetadata(byte version, IBitReader reader)
            : base(version, reader.GetCountedReader())
        {
            deserialize(reader);
        }

        public int ExchangeId { get { return _exchangeId; } }

        public ExchangeDisplayType ExchangeDisplayType { get { return _exchangeDisplayType; } }

        public override IBitWriter Serialize(byte version)
        {
            IBitWriter res = new BitWriter();
            // The base bytes are length-prefixed so the reader can bound the base part exactly.
            // This must stay in step with the two-step read in the constructor and in Deserialize.
            res.WriteCountedByteArray(base.Serialize(version).Bytes);
            serialize(res);
            return res;
        }

        private void serialize(IBitWriter writer)
        {
            writer.WriteVarByteULong((ulong)_exchangeId);
            // The display type is stored in a single byte, so its enum values must fit in 0–255 to
            // survive a round trip.
            writer.WriteByte((byte)_exchangeDisplayType);
        }

        public override void Deserialize(byte version, IBitReader reader)
        {
            base.Deserialize(version, reader.GetCountedReader());
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            _exchangeId = (int)reader.ReadVarByteULong();
            _exchangeDisplayType = (ExchangeDisplayType)reader.ReadByte();
        }

        public override void Assign(object obj)
        {
            // Base fields are copied first. If obj is a plain CategoryMetadata, the base copy
            // succeeds and the following cast throws, which leaves this object half updated.
            base.Assign(obj);
            assign((ExchangeCategoryMetadata)obj);
        }

        private void assign(ExchangeCategoryMetadata obj)
        {
            _exchangeId = obj._exchangeId;
            _exchangeDisplayType = obj._exchangeDisplayType;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof (ExchangeCategoryMetadata))
                .AppendBase(base.ToString())
                .Append("ExchangeId", _exchangeId)
                .Append("ExchangeDisplayType", _exchangeDisplayType)
                .ToString();
        }

        public override bool Equals(object obj)
        {
            // The base check handles reference identity, null and the scalar category fields. The
            // type check that follows is still needed because the base accepts any
            // CategoryMetadata.
            if (!base.Equals(obj))
            {
                return false;
            }
            ExchangeCategoryMetadata that = obj as ExchangeCategoryMetadata;
            if (that == null)
            {
                return false;
            }
            if (_exchangeId != that._exchangeId)
            {
                return false;
            }
            if (_exchangeDisplayType != that._exchangeDisplayType)
            {
                return false;
            }
            return true;
        }
    }
}
