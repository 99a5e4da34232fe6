/*
 * Converts between string and SecureString. ToSecure copies characters into a new SecureString and
 * makes it read-only, so null gives an empty read-only instance. ToUnsecure copies the secure
 * contents into an unmanaged Unicode buffer, builds a managed string from it and always zeroes and
 * frees that buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace QUAREVIA.Trader.Core.Utility
{
	public static class StringExtensions
	{
        public static SecureString ToSecure(this string s)
        {
            var result = new SecureString();
            if (s != null)
            {
                foreach (var c in s)
                {
                    result.AppendChar(c);
                }
            }
            result.MakeReadOnly();

            return result;
        }

        public static string ToUnsecure(this SecureString securePassword)
        {
            if (securePassword == null)
                throw new ArgumentNullException("securePassword");

            IntPtr unmanagedString = IntPtr.Zero;

            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // The unmanaged copy is zeroed before it is freed; the returned managed string is
                // an ordinary string.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }
	}
}
