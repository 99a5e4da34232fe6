/*
 * Boolean flag stored as an int so Interlocked can read and change it atomically; the default
 * value is false. As a mutable struct it must live in a field and be used in place, since a copy
 * would change separately.
 */
using System.Threading;

namespace QUAREVIA.Trader.Core.Utility
{
    public struct ThreadSafeBoolean
    {
        private const int TRUE = 1;
        private const int FALSE = 0;

        private int _value;

        public bool GetValue()
        {
            // Comparing and writing the same value leaves it unchanged, making this an atomic
            // read.
            return Interlocked.CompareExchange(ref _value, TRUE, TRUE) == TRUE;
        }

        /// <summary>
        /// Returns true only when this call changed the value, e.g. SetValue(true) on false returns
        /// true and a second SetValue(true) returns false, so exactly one caller wins a transition.
        /// </summary>
        public bool SetValue(bool value)
        {
            if (value)
            {
                return Interlocked.CompareExchange(ref _value, TRUE, FALSE) == FALSE;
            }
            return Interlocked.CompareExchange(ref _value, FALSE, TRUE) == TRUE;
        }
    }
}
