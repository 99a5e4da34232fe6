using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.Core.Events
{
    /// <summary>
    /// Arguments of an event that reports one piece of data, or the exception that prevented it.
    /// </summary>
    public class QUAREVIAEventArgs<T> : QUAREVIAEventArgs
    {
        private readonly T _data;

        public QUAREVIAEventArgs(T data)
        {
            _data = data;
        }

        /// <summary>
        /// Data stays default(T) here, and reading it throws, so check HasException first.
        /// </summary>
        public QUAREVIAEventArgs(Exception exception)
            : base(exception)
        {
        }

        public T Data
        {
            [DebuggerStepThrough]
            get
            {
                CheckValid();
                return _data;
            }
        }
    }
}
