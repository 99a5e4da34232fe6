/*
 * Declares the Windows LogonUserW entry point and two logon constants used with it to get a user
 * token from credentials.
 */
namespace QUAREVIA.Framework.Core.Utility
{
    using System;
    using System.Security;
    using System.Runtime.InteropServices;
    [ComVisible(false), SuppressUnmanagedCodeSecurity()]
    internal static class UnsafeNativeMethods
    {
        public static int LOGON32_LOGON_NEW_CREDENTIALS=9;
        public static int LOGON32_PROVIDER_WINNT50=3;
        /// <summary>
        /// A zero return means failure, with the reason available from Marshal.GetLastWin32Error;
        /// the token comes back through phToken.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
        public static extern int LogonUserW(string lpszUsername,
                            string lpszDomain,
                            string lpszPassword,
                            int dwLogonType,
                            int dwLogonProvider,
                            ref IntPtr phToken);     
    }
}
