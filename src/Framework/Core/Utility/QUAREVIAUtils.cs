/*
 * Verification helpers that mostly forward to the methods of the same name in
 * Trader.Core.Utility.QUAREVIAUtils, made available as extension methods where the first parameter
 * has this. VerifyArgumentInRange does its own inclusive range check. The Ensure methods run a
 * check and return the checked value, so a check and an assignment fit in one expression.
 * RethrowIfFatal lets a catch-all block pass on the exceptions listed in it and handle everything
 * else.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Verification helpers of the framework; the plain checks are those of <see cref="Trader.Core.Utility.QUAREVIAUtils"/>.
    /// </summary>
    public static class QUAREVIAUtils
    {
        /// <summary>
        /// DebuggerStepThrough on these checks makes the debugger step over them, so stepping stays
        /// in the calling code instead of entering the helper.
        /// </summary>
        [DebuggerStepThrough]
        public static void Verify(this bool condition, string message)
        {
            Trader.Core.Utility.QUAREVIAUtils.Verify(condition, message);
        }

        [DebuggerStepThrough]
        public static void Verify(this bool condition, string messageWithInsertables, params object[] args)
        {
            Trader.Core.Utility.QUAREVIAUtils.Verify(condition, messageWithInsertables, args);
        }

        [DebuggerStepThrough]
        public static void VerifyArgument(bool argumentCondition, string message)
        {
            Trader.Core.Utility.QUAREVIAUtils.VerifyArgument(argumentCondition, message);
        }

        [DebuggerStepThrough]
        public static void VerifyArgument(bool argumentCondition, string messageWithInsertables, params object[] args)
        {
            Trader.Core.Utility.QUAREVIAUtils.VerifyArgument(argumentCondition, messageWithInsertables, args);
        }

        [DebuggerStepThrough]
        public static void VerifyArgumentNotNull(this object argument, string argumentName)
        {
            Trader.Core.Utility.QUAREVIAUtils.VerifyArgumentNotNull(argument, argumentName);
        }

        [DebuggerStepThrough]
        public static void VerifyArgumentNotNullOrEmpty(this string argument, string argumentName)
        {
            Trader.Core.Utility.QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(argument, argumentName);
        }

        [DebuggerStepThrough]
        public static void VerifyArgumentInRange(this int argument, int minimum, int maximum, string argumentName)
        {
            // Both bounds are inclusive: with minimum 1 and maximum 10, the values 1 and 10 pass,
            // while 0 and 11 throw an exception that carries the value and both bounds.
            if (argument < minimum || argument > maximum)
            {
                throw new ArgumentOutOfRangeException(argumentName, argument,
                    string.Format("The value must be between {0} and {1}.", minimum, maximum));
            }
        }

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/> when the value is null.
        /// </summary>
        [DebuggerStepThrough]
        public static void VerifyNotNull(object value, string messageWithInsertables, params object[] args)
        {
            Verify(value != null, messageWithInsertables, args);
        }

        /// <summary>
        /// Returns the argument, or throws <see cref="ArgumentNullException"/> when it is null.
        /// </summary>
        [DebuggerStepThrough]
        public static T EnsureArgumentNotNull<T>(this T argument, string argumentName = null) where T : class
        {
            // A null name becomes "argument", so the exception still names a parameter.
            VerifyArgumentNotNull(argument, argumentName ?? "argument");
            // Returning the argument allows a check and an assignment in one step, as in _x =
            // x.EnsureArgumentNotNull("x").
            return argument;
        }

        /// <summary>
        /// Returns the value, or throws <see cref="InvalidOperationException"/> when it is null.
        /// </summary>
        [DebuggerStepThrough]
        public static T EnsureValueNotNull<T>(this T value, string message) where T : class
        {
            Verify(value != null, message);
            return value;
        }

        /// <summary>
        /// Rethrows the exceptions after which the process can not go on.
        /// </summary>
        public static void RethrowIfFatal(Exception exception)
        {
            // Only these four types are rethrown; for any other exception the method returns
            // normally, and the caller goes on handling it.
            if (exception is OutOfMemoryException || exception is StackOverflowException ||
                exception is ThreadAbortException || exception is AccessViolationException)
            {
                throw exception;
            }
        }
    }
}
