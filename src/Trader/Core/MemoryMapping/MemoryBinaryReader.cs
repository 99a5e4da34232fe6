namespace QUAREVIA.Trader.Core.MemoryMapping
{
	using System.IO;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Reads little-endian fields and whole structures (their bytes as they lie in memory, packed as declared)
	/// from a byte array. Reading past the end throws <see cref="EndOfStreamException"/>.
	/// </summary>
	public sealed class MemoryBinaryReader : BinaryReader
	{
		public MemoryBinaryReader(byte[] data)
			: base(new MemoryStream(data, false))
		{
		}

		public T MapStructure<T>() where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));
			byte[] bytes = ReadBytes(size);
			// ReadBytes returns a short array at the end of the data instead of throwing, and the
			// position has already moved past whatever bytes it did return.
			if (bytes.Length < size)
			{
				throw new EndOfStreamException(string.Format("{0} needs {1} bytes, {2} left.", typeof(T).Name, size, bytes.Length));
			}
			// Pinned so the garbage collector cannot move the array while PtrToStructure copies
			// from its address.
			GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			try
			{
				return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
			}
			finally
			{
				handle.Free();
			}
		}

		public void MoveForward(int count)
		{
			// Checked first because MemoryStream accepts a Position beyond Length without
			// throwing.
			if (BaseStream.Position + count > BaseStream.Length)
			{
				throw new EndOfStreamException();
			}
			BaseStream.Position += count;
		}
	}
}
