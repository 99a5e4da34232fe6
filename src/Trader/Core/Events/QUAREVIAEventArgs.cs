using System;
using System.Diagnostics;
using System.Reflection;

namespace QUAREVIA.Trader.Core.Events
{
    /// <summary>
    /// Arguments of an event that reports either a result or the exception that prevented it: the result
    /// properties of derived classes call CheckValid, which throws when there is an exception.
    /// </summary>
    public class QUAREVIAEventArgs : EventArgs
    {
        private readonly Exception _exception;

        public QUAREVIAEventArgs()
        {
        }

        /// <summary>
        /// A null exception counts as none: HasException is false and CheckValid does not throw.
        /// </summary>
        public QUAREVIAEventArgs(Exception exception)
        {
            _exception = exception;
        }

        public Exception Exception
        {
            [DebuggerStepThrough]
            get { return _exception; }
        }

        public bool HasException
        {
            [DebuggerStepThrough]
            get { return _exception != null; }
        }

        /// <summary>
        /// Throws a TargetInvocationException with the exception of the event as its inner exception, if there is one.
        /// </summary>
        protected void CheckValid()
        {
            if (_exception != null)
            {
                // Wrapping gives callers one type to catch. The original, with its stack trace, is
                // the InnerException, and it can also be read through Exception without throwing.
                throw new TargetInvocationException(_exception);
            }
        }
    }
}
