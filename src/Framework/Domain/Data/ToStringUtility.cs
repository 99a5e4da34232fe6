/*
 * Builds a one-line text of an object. Each Append or AppendBase adds an entry to one shared
 * builder, in call order, and ToString wraps the entries in the type name and braces; for example,
 * Append("A", 1).Append("B", 2) on type X gives "X{A=1, B=2}".
 */
using System;
using System.Collections;
using System.Text;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Builds the text of an object as "TypeName{name=value, ...}".
    /// </summary>
    public sealed class ToStringUtility
    {
        private readonly StringBuilder _builder = new StringBuilder();
        private readonly string _typeName;
        private bool _hasItems;

        public ToStringUtility(Type type)
        {
            _typeName = type.Name;
        }

        public ToStringUtility Append(string name, object value)
        {
            separate();
            _builder.Append(name).Append('=').Append(format(value));
            return this;
        }

        public ToStringUtility AppendBase(string baseText)
        {
            separate();
            _builder.Append("base=").Append(baseText);
            return this;
        }

        public override string ToString()
        {
            return _typeName + "{" + _builder + "}";
        }

        private void separate()
        {
            // The first entry gets no separator, and every later entry gets ", " before it.
            if (_hasItems)
            {
                _builder.Append(", ");
            }
            _hasItems = true;
        }

        private static string format(object value)
        {
            if (value == null)
            {
                return "null";
            }
            // A string is an IEnumerable of chars but is written whole. Any other enumerable
            // becomes "[a, b]", with its items formatted recursively and a null item written as
            // "null".
            if (value is string || !(value is IEnumerable))
            {
                return value.ToString();
            }
            StringBuilder items = new StringBuilder("[");
            foreach (object item in (IEnumerable)value)
            {
                // A length above 1 means at least one item already follows the opening bracket.
                if (items.Length > 1)
                {
                    items.Append(", ");
                }
                items.Append(format(item));
            }
            return items.Append(']').ToString();
        }
    }
}
