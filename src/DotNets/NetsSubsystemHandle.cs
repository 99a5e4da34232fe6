using System;
using Microsoft.Win32.SafeHandles;
using QUAREVIA.DotNets.Native;

namespace QUAREVIA.DotNets
{
    /// <summary>
    /// Handle of a started NETS subsystem; releasing it stops the subsystem.
    /// </summary>
    public sealed class NetsSubsystemHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        internal NetsSubsystemHandle(IntPtr handle)
            : base(true)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            // False tells the runtime that the release failed.
            return UnsafeNativeMethods.NETSCS_StopSubsystem(handle);
        }
    }
}
