/*
 * P/Invoke declaration of the Win32 CloseHandle function from kernel32.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace QUAREVIA.Framework.Core.Utility
{
	/// <summary>
	/// Skips the runtime's unmanaged-code permission stack walk on each call.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[HostProtection(SecurityAction.LinkDemand, MayLeakOnAbort = true)]
	internal static class SafeNativeMethods
	{
		/// <summary>
		/// SetLastError lets a caller read Marshal.GetLastWin32Error after a false result.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "CloseHandle", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		public static extern bool CloseHandle(nint handle);
	}
}
