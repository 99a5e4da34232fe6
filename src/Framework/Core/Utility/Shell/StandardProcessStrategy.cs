/*
 * Forwards each ProcessStrategyBase member to one System.Diagnostics.Process created with the
 * strategy. Derived strategies can then change only Start and keep the rest.
 */
using System.Diagnostics;
using System.IO;

namespace QUAREVIA.Framework.Core.Utility.Shell
{
    /// <summary>
    /// Runs the process as <see cref="Process"/> does, with the credentials of its start info if it has any.
    /// </summary>
    class StandardProcessStrategy : ProcessStrategyBase
    {
        /// <summary>
        /// Owned by this strategy for its whole life; the StartInfo getter returns this Process's
        /// own start info, so changes made through it before Start are the ones Start uses.
        /// </summary>
        private readonly Process _process = new Process();

        public override int Id
        {
            get { return _process.Id; }
        }

        public override bool HasExited
        {
            get { return _process.HasExited; }
        }

        public override int ExitCode
        {
            // Like Process.ExitCode, this is only readable once the process has exited; check
            // HasExited or WaitForExit first.
            get { return _process.ExitCode; }
        }

        public override StreamReader StandardOutput
        {
            get { return _process.StandardOutput; }
        }

        public override StreamReader StandardError
        {
            get { return _process.StandardError; }
        }

        public override ProcessStartInfo StartInfo
        {
            get { return _process.StartInfo; }
            set { _process.StartInfo = value; }
        }

        public override bool Start()
        {
            return _process.Start();
        }

        public override bool WaitForExit(int timeout)
        {
            return _process.WaitForExit(timeout);
        }
    }
}
