using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.SCWebService;

namespace QUAREVIA.Trader.DataAccess.SessionManager
{
    /// <summary>
    /// Event arguments for callback while login or logoff
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    public sealed class SessionManagerResponseArgs : QUAREVIAEventArgs
    {
        /// <summary>
        /// Value for successfull logon or logoff
        /// </summary>
        private readonly bool _success;

        /// <summary>
        /// Constructor for successful logon
        /// </summary>
        /// <param name="traderLoginInfo">Login information received from the service</param>
        internal SessionManagerResponseArgs(TraderLoginInfo2 traderLoginInfo)
        {
            // traderLoginInfo is not checked for null.
            _success = true;
            TraderLoginInfo = traderLoginInfo;
        }

        /// <summary>
        /// Constructor with exception
        /// </summary>
        /// <param name="exception">Exception that caused the failure</param>
        internal SessionManagerResponseArgs(Exception exception) 
            : base(exception)
        {
            // The base constructor has already run with the argument when this check throws.
            if (exception == null) throw new ArgumentNullException("exception");

            // TraderLoginInfo is never set here, so it stays null for a failure.
            _success = false;
        }

        /// <summary>
        /// Value for successfull logon or logoff
        /// </summary>
        public bool Success
        {
            get
            {
                CheckValid();

                return _success;
            }
        }

        /// <summary>
        /// Login information received from the service
        /// </summary>
        public TraderLoginInfo2 TraderLoginInfo { get; private set; }
    }
}
