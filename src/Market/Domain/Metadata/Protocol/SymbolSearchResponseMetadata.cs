/*
 * Holds the ordered list of symbol property descriptions that define the columns of a search
 * response, and converts it to and from a bit stream. Serialize writes a count followed by each
 * property as a length-prefixed block, and deserialize reads that layout back into an array.
 * Serialized output is cached per protocol version in a dictionary that is locked on each call, so
 * repeated or concurrent calls for one version share a single writer.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class SymbolSearchResponseMetadata : ISerializable
    {
        #region "Constructors"

        /// <summary>
        /// The given list is stored without copying, so later changes to it by the caller show up
        /// in SymbolProperties.
        /// </summary>
        public SymbolSearchResponseMetadata(IList<SymbolPropertyMetadata> symbolProperties)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(symbolProperties, "symbolProperties");
            _symbolProperties = symbolProperties;
        }

        /// <summary>
        /// Initialize SymbolSearchResponseMetadata from bit array according to version
        /// </summary>
        /// <param name="version"></param>
        /// <param name="reader"></param>
        public SymbolSearchResponseMetadata(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        #endregion

        #region "Method and interface Implementation"

        #region	Properties

        public IList<SymbolPropertyMetadata> SymbolProperties
        {
            get
            {
                return _symbolProperties;
            }
        }

        #endregion

        #region ISerializable interface methods

        /// <summary>
        /// Serializes the object via bit array
        /// </summary>
        /// <param name="version"></param>
        public virtual IBitWriter Serialize(byte version)
        {
            // The first call for a version builds and stores the writer. Later calls with the same
            // version return that same writer object, built from the list as it stood at the first
            // call.
            IBitWriter result;
            // The dictionary object serves as the lock, so the check and the insert happen as one
            // step for concurrent callers.
            lock (_serializedData)
            {
                if (!_serializedData.TryGetValue(version, out result))
                {
                    result = new BitWriter();
                    serialize(version, result);
                    _serializedData.Add(version, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Deserializes the object from bit array
        /// </summary>
        /// <param name="version"></param>
        /// <param name="reader"></param>
        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        #endregion

        #region Object overrides
        
        public override string ToString()
        {
            return new ToStringUtility(typeof(SymbolSearchResponseMetadata))
                .Append("SymbolProperties", _symbolProperties)
                .ToString();
        }

        public override bool Equals(Object obj)
        {
            if (this == obj) return true;
            SymbolSearchResponseMetadata rhs = obj as SymbolSearchResponseMetadata;
            if (rhs == null) return false;
            if (!ArrayUtil.ListEquals(_symbolProperties, rhs._symbolProperties)) return false;
            return true;
        }

        #endregion

        /// <summary>
        /// Each property is written with a length prefix, which lets deserialize give each one its
        /// own counted reader.
        /// </summary>
        private void serialize(byte version, IBitWriter writer)
        {
            writer.WriteVarByteULong((ulong) _symbolProperties.Count);
            foreach (var symbolProperty in _symbolProperties)
            {
                writer.WriteCountedByteArray(symbolProperty.Serialize(version).Bytes);
            }
        }

        private void deserialize(byte version, IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            // Rejects a count above int.MaxValue or above the remaining bits before allocating.
            // For example, a count of 1000 with only 24 bits left fails, so a corrupt count cannot
            // trigger a huge array allocation.
            var rawCount = reader.ReadVarByteULong();
            QUAREVIAUtils.Verify(rawCount <= int.MaxValue && rawCount <= (ulong)reader.AvailableBits,
                            "Element count {0} exceeds remaining data size.", rawCount);
            var count = (int) rawCount;
            _symbolProperties = new SymbolPropertyMetadata[count];
            for (var i = 0; i < count; i++)
            {
                // Each counted reader covers only that property's bytes, so a property that reads
                // less than its block still leaves the outer reader at the next property.
                _symbolProperties[i] = new SymbolPropertyMetadata(version, reader.GetCountedReader());
            }
        }

        #endregion

        #region "Vars and casting overloads"

        private IList<SymbolPropertyMetadata> _symbolProperties;
        private readonly IDictionary<byte, IBitWriter> _serializedData = new Dictionary<byte, IBitWriter>();

        #endregion
    }
}
