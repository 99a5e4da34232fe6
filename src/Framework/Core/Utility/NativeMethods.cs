using System;
using System.Runtime.InteropServices;
using System.Security;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Win32 calls of <see cref="EnvironmentUtil"/>.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        /// <summary>
        /// Error modes of <see cref="SetErrorMode"/>.
        /// </summary>
        [Flags]
        public enum SetErrorModes : uint
        {
            /// <summary>
            /// These flags may be combined with a bitwise OR.
            /// </summary>
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }

        /// <summary>
        /// Sets the error mode of the process and returns the previous one.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern SetErrorModes SetErrorMode(SetErrorModes uMode);

        /// <summary>
        /// On success this returns a handle that must be released with CloseEventLog; it returns
        /// IntPtr.Zero on failure.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenEventLog(string lpUNCServerName, string lpSourceName);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a false return failed.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool BackupEventLog(IntPtr hEventLog, string lpBackupFileName);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CloseEventLog(IntPtr hEventLog);
    }
}
