using System;
using System.Diagnostics;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    /// <summary>
    /// What a data server sent, with the request it answers (none for data the server sends on its own), or the
    /// exception that ended the request (e.g. no answer in time).
    /// </summary>
    public sealed class ClientResponseEventArgs<T> : QUAREVIAEventArgs<T>
    {
        /// <summary>
        /// Null for data the server sends on its own.
        /// </summary>
        private readonly IDataServerRequestData _requestData;

        public ClientResponseEventArgs(IDataServerRequestData requestData, T data)
            : base(data)
        {
            _requestData = requestData;
        }

        /// <summary>
        /// Use this for a request that ended with an exception, such as no answer in time;
        /// RequestData still names that request.
        /// </summary>
        public ClientResponseEventArgs(IDataServerRequestData requestData, Exception exception)
            : base(exception)
        {
            _requestData = requestData;
        }

        public IDataServerRequestData RequestData
        {
            [DebuggerStepThrough]
            get { return _requestData; }
        }
    }
}
