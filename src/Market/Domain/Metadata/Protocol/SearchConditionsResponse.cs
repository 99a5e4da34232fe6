/*
 * Response describing search conditions: a categories-up-to-date flag, the modification time, a
 * minimum search length, two character sets, category metadata and filter metadata. The whole
 * payload is built in an inner writer and stored as one compressed byte array, and deserialize
 * decompresses it before reading the fields in the same order. Categories travel only when the
 * flag is false. On reading they are rebuilt into a list and a map by id, and parent and child
 * links are restored from each ParentCategoryId. Serialized output is cached per protocol version,
 * so the first Serialize for a version fixes the bytes returned for it afterwards.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.SymbolSearch;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class SearchConditionsResponse : XmlSerializableResponseBase, ISerializable
    {
        public SearchConditionsResponse(
            bool categoriesAreUpToDate,
            DateTime categoriesModificationTime,
            byte minSearchStringLength,
            string unsearchableChars,
            string searchableSpecialChars,
            IList<CategoryMetadata> categories,
            IList<FilterMetadata> filters)
        {
            // Categories are required only when the flag is false; when it is true they may be
            // null, because serialize skips them.
            if (!categoriesAreUpToDate)
            {
                QUAREVIAUtils.VerifyArgumentNotNull(categories, "categories");
            }

            // Filters are always written, so they are required whatever the flag.
            QUAREVIAUtils.VerifyArgumentNotNull(filters, "filters");

            _categoriesAreUpToDate = categoriesAreUpToDate;
            _categoriesModificationTime = categoriesModificationTime;
            _minSearchStringLength = minSearchStringLength;
            _unsearchableChars = unsearchableChars;
            _searchableSpecialChars = searchableSpecialChars;
            _categories = categories;
            _filters = filters;
        }
        public SearchConditionsResponse(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        #region Properties

        public DateTime CategoriesModificationTime
        {
            get { return _categoriesModificationTime; }
        }

        public bool CategoriesAreUpToDate
        {
            get { return _categoriesAreUpToDate; }
        }
        public byte MinSearchStringLength
        {
            get { return _minSearchStringLength; }
        }
        public string UnsearchableChars
        {
            get { return _unsearchableChars; }
        }
        public string SearchableSpecialChars
        {
            get { return _searchableSpecialChars; }
        }
        public IList<CategoryMetadata> Categories
        {
            get { return _categories; }
        }
        public IList<FilterMetadata> Filters
        {
            get { return _filters; }
        }
        #endregion
        #region Serialization
        public virtual IBitWriter Serialize(byte version)
        {
            // The lock on the cache dictionary makes concurrent callers for the same version build
            // the bytes only once. Later callers get the same writer instance, so changes to the
            // category or filter lists after that first call are not reflected.
            lock (_serializedData)
            {
                IBitWriter writer;
                if (!_serializedData.TryGetValue(version, out writer))
                {
                    writer = new BitWriter();
                    serialize(version, writer);
                    _serializedData.Add(version, writer);
                }
                return writer;
            }
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }
        #endregion

        #region Private methods
        private void serialize(byte version, IBitWriter writer)
        {
            // Fields go into a separate writer so the complete payload can be compressed in one
            // piece at the end.
            IBitWriter lWriter = new BitWriter();
            lWriter.WriteBool(_categoriesAreUpToDate);
            lWriter.WriteQUAREVIADateTime(_categoriesModificationTime);
            lWriter.WriteByte(_minSearchStringLength);
            lWriter.WriteString(_unsearchableChars);
            lWriter.WriteString(_searchableSpecialChars);
            // Categories are split into plain ones and ExchangeCategoryMetadata ones so each group
            // can be read back with its own constructor; a list of [exchange A, plain B] is
            // written as plain count 1 with B, then exchange count 1 with A.
            if (!CategoriesAreUpToDate)
            {
                IList<CategoryMetadata> categories = new List<CategoryMetadata>(_categories.Count);
                IList<ExchangeCategoryMetadata> exs = new List<ExchangeCategoryMetadata>();
                foreach (CategoryMetadata categoryMetadata in _categories)
                {
                    if (categoryMetadata is ExchangeCategoryMetadata)
                    {
                        exs.Add((ExchangeCategoryMetadata)categoryMetadata);
                        continue;
                    }
                    categories.Add(categoryMetadata);
                }

                lWriter.WriteVarByteULong((ulong)categories.Count);
                foreach (CategoryMetadata category in categories)
                {
                    lWriter.WriteCountedByteArray(category.Serialize(version).Bytes);
                }

                lWriter.WriteVarByteULong((ulong)exs.Count);
                foreach(ExchangeCategoryMetadata exchangeCategoryMetadata in exs)
                {
                    lWriter.WriteCountedByteArray(exchangeCategoryMetadata.Serialize(version).Bytes);
                }
            }
            // Filters follow the optional category groups unconditionally, each as its own counted
            // byte array.
            lWriter.WriteVarByteULong((ulong) _filters.Count);
            foreach (FilterMetadata filterMetadata in _filters)
            {
                lWriter.WriteCountedByteArray(filterMetadata.Serialize(version).Bytes);
            }

            writer.WriteByteArrayCompressed(lWriter.Bytes);
        }
        private void deserialize(byte version, IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            // The outer reader holds only the compressed array; every later read goes through
            // lReader over the decompressed bytes.
            IBitReader lReader = new BitReader(reader.ReadCompressedByteArray());
            _categoriesAreUpToDate = lReader.ReadBool();
            _categoriesModificationTime = lReader.ReadQUAREVIADateTime();
            _minSearchStringLength = lReader.ReadByte();
            _unsearchableChars = lReader.ReadString();
            _searchableSpecialChars = lReader.ReadString();
            if (CategoriesAreUpToDate)
            {
                // Up-to-date responses carry no categories, so Categories is null rather than
                // empty after reading.
                _categories = null;
            }
            else
            {
                // The map indexes every category by CategoryId so parents can be found once both
                // groups are read; Dictionary.Add throws ArgumentException if two categories share
                // an id.
                IDictionary<int, CategoryMetadata> map = new Dictionary<int, CategoryMetadata>();
                _categories = new List<CategoryMetadata>();
                int count = (int)lReader.ReadVarByteULong();
                for (int i = 0; i < count; ++i)
                {
                    CategoryMetadata category = new CategoryMetadata(version, lReader.GetCountedReader());
                    _categories.Add(category);
                    map.Add(category.CategoryId, category);
                }
                // Exchange categories are added after the plain ones, so the rebuilt order may
                // differ from the list given to the constructor; [exchange A, plain B] reads back
                // as [B, A].
                count = (int)lReader.ReadVarByteULong();
                for (int i = 0; i < count; ++i)
                {
                    CategoryMetadata category = new ExchangeCategoryMetadata(version, lReader.GetCountedReader());
                    _categories.Add(category);
                    map.Add(category.CategoryId, category);
                }

                // Linking runs only after all categories exist, because a child can come before
                // its parent in either group.
                foreach(CategoryMetadata category in _categories)
                {
                    if (category.ParentCategoryId != null)
                    {
                        // A category naming itself as parent is not linked, and neither is one
                        // whose parent id is not in the map.
                        if (category.CategoryId != category.ParentCategoryId.Value)
                        {
                            CategoryMetadata parent;
                            if (map.TryGetValue(category.ParentCategoryId.Value, out parent))
                            {
                                category.SetParentCategory(parent);
                                parent.AddChildCategory(category);
                                continue;
                            }
                        }
                        
                        // Reached for a self-parented category or a parent id missing from the
                        // map; the category stays in the list without a parent and reading
                        // continues. Categories with no parent id are roots and skip this.
                        Log.Warn("Couldn't set parent for category {0}. Parent category {1} wasn't found.", category.CategoryId, category.ParentCategoryId);
                    }
                }
            }

            // Filters are read after the category section whether or not categories were present,
            // matching the write order.
            int filterscount = (int)lReader.ReadVarByteULong();
            _filters = new List<FilterMetadata>();
            for (int i = 0; i < filterscount; ++i )
            {
                _filters.Add(new FilterMetadata(version, lReader.GetCountedReader()));
            }
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            return new ToStringUtility(typeof(SearchConditionsResponse))
                .Append("CategoriesAreUpToDate", CategoriesAreUpToDate)
                .Append("CategoriesModificationTime", _categoriesModificationTime)
                .Append("MinSearchStringLength", _minSearchStringLength)
                .Append("UnsearchableChars", _unsearchableChars)
                .Append("SearchableSpecialChars", _searchableSpecialChars)
                .Append("Categories", _categories)
                .Append("Filters", _filters)
                .ToString();
        }
        #endregion

        #region Equals

        /// <summary>
        /// Lists are compared through ArrayUtil.ListEquals; the serialization cache plays no part
        /// in equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            SearchConditionsResponse other = obj as SearchConditionsResponse;
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (_categoriesAreUpToDate != other._categoriesAreUpToDate)
            {
                return false;
            }
            if (_categoriesModificationTime != other._categoriesModificationTime)
            {
                return false;
            }
            if (_minSearchStringLength != other._minSearchStringLength)
            {
                return false;
            }
            if (_unsearchableChars != other._unsearchableChars)
            {
                return false;
            }
            if (_searchableSpecialChars != other._searchableSpecialChars)
            {
                return false;
            }
            if (!ArrayUtil.ListEquals(_categories, other._categories))
            {
                return false;
            }
            if (!ArrayUtil.ListEquals(_filters, other._filters))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Private members

        private bool _categoriesAreUpToDate;
        private DateTime _categoriesModificationTime;
        private byte _minSearchStringLength;
        private string _unsearchableChars;
        private string _searchableSpecialChars;
        private IList<CategoryMetadata> _categories;
        private IList<FilterMetadata> _filters;
        /// <summary>
        /// Cache of serialized output keyed by protocol version, filled lazily by Serialize and
        /// also used as its lock object.
        /// </summary>
        private readonly IDictionary<byte, IBitWriter> _serializedData = new Dictionary<byte, IBitWriter>();

        #endregion
    }
}
