/*
 * Request carrying a single categories modification time, written and read with the QUAREVIA
 * date-time encoding. Both constructors and the public Serialize and Deserialize go through the
 * private serialize and deserialize pair, so the layout is defined in one place. The version
 * argument is accepted but never used.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class SearchConditionsRequest : ISerializable
    {
        public SearchConditionsRequest(DateTime categoriesModificationTime)
        {
            _categoriesModificationTime = categoriesModificationTime;
        }
        public SearchConditionsRequest(byte version, IBitReader reader)
        {
            // The version is dropped here, because deserialize reads only the timestamp.
            deserialize(reader);
        }

        #region Properties
        public DateTime CategoriesModificationTime
        {
            get { return _categoriesModificationTime; }
        }
        #endregion
        #region Serialization
        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            serialize(writer);
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }
        #endregion

        #region Private methods
        private void serialize(IBitWriter writer)
        {
            writer.WriteQUAREVIADateTime(_categoriesModificationTime);
        }
        /// <summary>
        /// Rejects a null reader before reading; the write side needs no matching check because it
        /// always creates its own writer.
        /// </summary>
        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            _categoriesModificationTime = reader.ReadQUAREVIADateTime();
        }
        #endregion


        #region ToString
        public override string ToString()
        {
            return new ToStringUtility(typeof(SearchConditionsRequest))
                .Append("CategoriesModificationTime", _categoriesModificationTime)
                .ToString();
        }
        #endregion

        #region Equals

        /// <summary>
        /// Two requests are equal when their modification times compare equal; DateTime's !=
        /// compares ticks and ignores Kind, so a Utc value and a Local value with the same ticks
        /// count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            SearchConditionsRequest other = obj as SearchConditionsRequest;
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (_categoriesModificationTime != other._categoriesModificationTime)
            {
                return false;
            }
            return true;
        }
        #endregion

        private DateTime _categoriesModificationTime;
    }
}
