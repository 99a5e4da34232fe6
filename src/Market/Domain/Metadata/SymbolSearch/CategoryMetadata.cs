/*
 * A node in a category tree for symbol search: id, name, description, a searchable flag and an
 * optional parent id. Parent and child links are kept as object references. Children are stored in
 * a dictionary keyed by category id. A name-sorted list of them is built on demand and cached
 * until the children change, Assign runs or a deserialization occurs. Serialization and equality
 * cover only the scalar fields, never the parent object or the children.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.SymbolSearch
{
    /// <summary>
    /// Represents Category
    /// </summary>
    public class CategoryMetadata : ISerializable, IAssignable
    {
        private int _categoryId;
		private string _name;
		private string _description;
        private int? _parentCategoryId;
        private bool _isSearchable;
        private CategoryMetadata _parentCategory;
        /// <summary>
        /// Keyed by CategoryId, so adding a child with an existing id replaces it. The dictionary
        /// is also the lock object for the child collection and its cached list.
        /// </summary>
        private readonly IDictionary<int, CategoryMetadata> _childCategories = new Dictionary<int, CategoryMetadata>();
        /// <summary>
        /// Cached name-sorted view of the children. Null means it must be rebuilt on the next read
        /// of ChildCategories.
        /// </summary>
        private IList<CategoryMetadata> _childCategoriesList;

        public CategoryMetadata(int categoryId, string name, string description, bool isSearchable, int? parentCategoryId)
        {
            _categoryId = categoryId;
            _name = name;
            _description = description;
            _isSearchable = isSearchable;
            _parentCategoryId = parentCategoryId;
        }

        /// <summary>
        /// The version is ignored. The layout read is always the one serialize writes.
        /// </summary>
        public CategoryMetadata(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        /// <summary>
        /// Gets the identifier of category.
        /// </summary>
        public int CategoryId { get { return _categoryId; } }

        /// <summary>
        /// Gets the name of the category.
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// Gets the description
        /// </summary>
        public string Description { get { return _description; } }

        /// <summary>
        /// Gets the value indicated whether the category can be used for searching
        /// </summary>
        public bool IsSearchable { get { return _isSearchable; } }

        /// <summary>
        /// Gets the value of parent category 
        /// </summary>
        public int? ParentCategoryId { get { return _parentCategoryId; } }

        /// <summary>
        /// Gets the parent category
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public CategoryMetadata ParentCategory { get { return _parentCategory; } }

        /// <summary>
        /// Keeps ParentCategoryId in step with the parent object, and null clears both. It does not
        /// add this node to the parent's children; that needs a separate AddChildCategory call on
        /// the parent.
        /// </summary>
        public void SetParentCategory(CategoryMetadata parentCategory)
        {
            _parentCategory = parentCategory;
            _parentCategoryId = parentCategory == null ? (int?)null : parentCategory.CategoryId;
        }

        /// <summary>
        /// Gets the list of child categories
        /// </summary>
        public IList<CategoryMetadata> ChildCategories
        {
            get
            {
                lock (_childCategories)
                {
                    if (_childCategoriesList == null)
                    {
                        // The list is keyed by Name with the default string comparer. Two children
                        // with the same name make Add throw ArgumentException, and a child with a
                        // null name throws ArgumentNullException.
                        SortedList<string, CategoryMetadata> list = new SortedList<string, CategoryMetadata>(_childCategories.Count);

                        foreach (var childCategory in _childCategories.Values)
                            list.Add(childCategory.Name, childCategory);

                        // Callers receive this same instance until the next change resets the
                        // cache, so repeated reads do not re-sort.
                        _childCategoriesList = list.Values;

                    }
                    return _childCategoriesList;
                }
            }
        }

        /// <summary>
        /// Updates or adds child category
        /// </summary>
        /// <param name="childCategory"></param>
        public void AddChildCategory(CategoryMetadata childCategory)
        {
            lock (_childCategories)
            {
                _childCategories[childCategory.CategoryId] = childCategory;
                // Clearing the cache under the same lock guarantees that the next reader rebuilds
                // the list with the new child.
                _childCategoriesList = null;
            }
        }
        /// <summary>
        /// Deletes child category
        /// </summary>
        /// <param name="childCategory"></param>
        public void RemoveChildCategory(CategoryMetadata childCategory)
        {
            lock (_childCategories)
            {
                // Removal is by id, so any instance with the same CategoryId removes the stored
                // child.
                _childCategories.Remove(childCategory.CategoryId);
                _childCategoriesList = null;
            }
        }

        /// <summary>
        /// Serializes(packs) the object
        /// </summary>
        /// <param name="version">Version to use.</param>
        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter res = new BitWriter();

            serialize(res);

            return res;
        }

        private void serialize(IBitWriter writer)
        {
            // The id is cast to ulong for the variable-length encoding. A negative id such as -1
            // becomes 18446744073709551615, and deserialize's cast back to int restores -1.
            writer.WriteVarByteULong((ulong)_categoryId);
            writer.WriteString(_name);
            writer.WriteString(_description);
            writer.WriteBool(_isSearchable);
            // A presence flag precedes the optional parent id, so a null parent costs only one bit
            // or flag on the wire.
            writer.WriteBool(_parentCategoryId.HasValue);
            if (_parentCategoryId.HasValue) writer.WriteVarByteULong((ulong)_parentCategoryId.Value);
        }

        /// <summary>
        /// Deserializes(unpacks) the object from the reader.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="reader"></param>
        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            _categoryId = (int)reader.ReadVarByteULong();
            _name = reader.ReadString();
            _description = reader.ReadString();
            _isSearchable = reader.ReadBool();
            _parentCategoryId = reader.ReadBool() ? (int?)(int)reader.ReadVarByteULong() : null;
            // Resets the cached child list, but the child dictionary itself is left as it was.
            _childCategoriesList = null;
        }

        /// <summary>
        /// Assigns all data from the specified object.
        /// </summary>
        /// <param name="obj"></param>
        public virtual void Assign(object obj)
        {
            // The direct cast throws InvalidCastException for an object of another type.
            assign((CategoryMetadata)obj);
        }

        private void assign(CategoryMetadata obj)
        {
            // Assignment requires matching ids. Only the scalar fields are copied; the
            // ParentCategory reference and the child dictionary are left unchanged.
            QUAREVIAUtils.VerifyArgument(_categoryId == obj._categoryId, "Assigned category has different CategoryId ({0}) than assignable ({1}).", obj._categoryId, _categoryId);

            _name = obj._name;
            _description = obj._description;
            _isSearchable = obj._isSearchable;
            _parentCategoryId = obj._parentCategoryId;
            _childCategoriesList = null;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(CategoryMetadata))
                .Append("CategoryId", _categoryId)
                .Append("Name", _name)
                .Append("Description", _description)
                .Append("IsSearchable", _isSearchable)
                .Append("ParentCategoryId", _parentCategoryId)
                .ToString();
        }

        /// <summary>
        /// Compares only the five scalar fields. Parent objects and children are ignored, and
        /// strings are compared by value.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            CategoryMetadata that = obj as CategoryMetadata;
            if (that == null)
            {
                return false;
            }
            if (_categoryId != that._categoryId)
            {
                return false;
            }
            if (_name != that._name)
            {
                return false;
            }
            if (_description != that._description)
            {
                return false;
            }
            if (_isSearchable != that._isSearchable)
            {
                return false;
            }
            if (_parentCategoryId != that._parentCategoryId)
            {
                return false;
            }

            return true;
        }
    }
}
