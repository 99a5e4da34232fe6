using System;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    /// <summary>
    /// Raised when a SmartClient web service command ends: Result tells whether it succeeded.
    /// </summary>
    internal sealed class CommandCompletedEventArg : EventArgs
    {
        public CommandCompletedEventArg(bool result)
        {
            Result = result;
        }

        /// <summary>
        /// Set once in the constructor; true means the command succeeded.
        /// </summary>
        public bool Result { get; private set; }
    }
}
