using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using System.Security;
using System.Threading;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Wrapper for Win32 API kernel32! GetThreadTimes
    ///   Gets timing information for the specified thread...
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public class ThreadTimes
    {
        /// <summary>
        /// Win32 call to get the handle pseudo handle  for the current thread
        /// </summary>
        /// <returns>Handle of the current thread</returns>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentThread();

        /// <summary>
        /// Win32 call to retrieve timing information for a thread.
        /// </summary>
        /// <param name="hThread">Thread handle of interest</param>
        /// <param name="ftCreation">Time thread was created</param>
        /// <param name="ftExit">Time thread was exited (0 for running threads)</param>
        /// <param name="ftKernel">Amount of time in kernel mode</param>
        /// <param name="ftUser">Amount of time in user mode</param>
        /// <returns>True if the times have been written to the function arguments. False Otherwise</returns>
        [DllImport("kernel32.dll")]
        private static extern bool GetThreadTimes(
            IntPtr hThread,
            ref FILETIME ftCreation,
            ref FILETIME ftExit,
            ref FILETIME ftKernel,
            ref FILETIME ftUser);

        /// <summary>
        /// Constructor
        /// </summary>
        public ThreadTimes()
        {
            // Retrieve the thread handle of this current thread so it can be
            // measured at a later time.  Note that the current thread is
            // returned as a pseudo-handle! Which is ok because it also identifies
            // the current thread as this is the constructor.
            this._hCurrentThread = GetCurrentThread();
            // This records which managed thread built the object, since the pseudo-handle carries
            // no thread identity of its own.
            this._threadId = Thread.CurrentThread.ManagedThreadId;

            // Prefetch the timings
            Refresh();
        }

        /// <summary>
        /// Identifies the thread being measured is the current thread
        /// </summary>
        public bool IsCurrentThreadMeasured { get { return this._threadId == Thread.CurrentThread.ManagedThreadId; } }

        /// <summary>
        /// Refresh the timings on demand.
        /// </summary>
        public void Refresh()
        {
            // From any other thread, Refresh silently returns and leaves the values last read on
            // the constructing thread.
            if (!IsCurrentThreadMeasured)
                return;     // the pseudo-handle would measure the calling thread
            // FILETIME values are in 100-nanosecond units. Kernel and user times are durations,
            // while creation and exit are absolute times counted from 1601 UTC. Exit stays zero
            // while the thread runs.
            GetThreadTimes(this._hCurrentThread,
                ref this._ftCreation,
                ref this._ftExit,
                ref this._ftKernel,
                ref this._ftUser);
        }

        /// <summary>
        /// Combine the high and low words to create a meaningful tick value.
        /// </summary>
        public long CreationTicks { get { return ((long)this._ftCreation.dwHighDateTime << 32) | (uint)this._ftCreation.dwLowDateTime; } }

        /// <summary>
        /// Combine the high and low words to create a meaningful tick value.
        /// </summary>
        public long ExitTicks { get { return ((long)this._ftExit.dwHighDateTime << 32) | (uint)this._ftExit.dwLowDateTime; } }

        /// <summary>
        /// Combine the high and low words to create a meaningful tick value.
        /// </summary>
        public long KernelTicks { get { return ((long)this._ftKernel.dwHighDateTime << 32) | (uint)this._ftKernel.dwLowDateTime; } }

        /// <summary>
        /// Combine the high and low words to create a meaningful tick value.
        /// </summary>
        public long UserTicks { get { return ((long)this._ftUser.dwHighDateTime << 32) | (uint)this._ftUser.dwLowDateTime; } }

        /// <summary>
        /// Convenience for the total of user and kernel tics.
        /// </summary>
        public long ProcessorTicks { get { return this.KernelTicks + this.UserTicks; } }

        /// <summary>
        /// GetCurrentThread returns a pseudo-handle that always means the calling thread, and it is
        /// never closed.
        /// </summary>
        private readonly IntPtr _hCurrentThread;     // internal storage fo the current thread handle
        private readonly int _threadId;              // internal storage for the managed id of the measured thread
        /// <summary>
        /// Each FILETIME holds one 64-bit count split into two 32-bit words, and the tick
        /// properties rebuild it as high &lt;&lt; 32 | (uint)low. The uint cast stops sign
        /// extension: a low word of 0x80000000 read as int would otherwise set all 32 upper bits.
        /// </summary>
        private FILETIME _ftCreation;                // internal storage for the CreationTicks property
        private FILETIME _ftExit;                    // internal storage for the ExitTicks property
        private FILETIME _ftKernel;                  // internal stoage for the KernelTicks property
        private FILETIME _ftUser;                    // internal storage for the UserTicks property
    }
}
