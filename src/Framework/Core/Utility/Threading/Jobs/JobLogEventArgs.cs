/*
 * Carries one formatted job message from JobBase's message helpers to subscribers such as
 * JobExecutor, which store it.
 */
using System;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    public class JobLogEventArgs : EventArgs
    {
        #region Instance Members

        private readonly string _message;

        public JobLogEventArgs(string message)
        {
            _message = message;
        }

        public string Message
        {
            get { return _message; }
        }

        #endregion
    }
}
