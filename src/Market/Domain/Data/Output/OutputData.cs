/*
 * Wraps one output value with its display text so results can be sorted by value and tested for
 * equality on both; the private setters fix both at construction.
 */
using System;

namespace QUAREVIA.Market.Domain.Data.Output
{
    /// <summary>
    /// Represents a single output value.
    /// </summary>
    /// <typeparam name="T">Type of output value.</typeparam>
    [System.Diagnostics.DebuggerStepThrough]
    public sealed class OutputData<T> : IComparable<OutputData<T>>, IEquatable<OutputData<T>> where T : IComparable<T>, IEquatable<T>
    {
        public OutputData(T value, string formattedValue)
        {
            Value = value;
            FormattedValue = formattedValue;
        }

        public T Value
        {
            get; private set;
        }

        /// <summary>
        /// The formatted Value.
        /// </summary>
        public string FormattedValue
        {
            get; private set;
        }

        /// <summary>
        /// Orders by Value alone and ignores FormattedValue: a null other counts as smaller than
        /// this, and a null Value sorts before any non-null Value.
        /// </summary>
        public int CompareTo(OutputData<T> other)
        {
            if (other == null)
            {
                return 1;
            }
            if (Value == null)
            {
                if (other.Value != null)
                    return -1;
                return 0;
            }
            return Value.CompareTo(other.Value);
        }

        public bool Equals(OutputData<T> other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Both Value and FormattedValue must match, so two instances that CompareTo ranks as 0
            // can still be unequal when their text differs.
            return 
                (
                    (Value == null && other.Value == null) ||
                    (Value != null && Value.Equals(other.Value))
                ) &&
                String.Equals(FormattedValue, other.FormattedValue);
        }
    }
}
