/*
 * Managed mirror of zlib's z_stream struct; structs default to sequential layout, so reordering or
 * adding fields breaks native marshaling.
 */
using System;
using System.Runtime.InteropServices;

namespace QUAREVIA.Framework.Core.Utility.DotZLib
{
	public struct ZStream
	{
		public IntPtr next_in;
		public uint avail_in;
		public uint total_in;

		public IntPtr next_out;
		public uint avail_out;
		public uint total_out;

		[MarshalAs(UnmanagedType.LPStr)]private string msg;
		private IntPtr state;

		private IntPtr zalloc;
		private IntPtr zfree;
		private IntPtr opaque;

		private int data_type;

		public uint adler;
		private uint reserved;
	}
}
