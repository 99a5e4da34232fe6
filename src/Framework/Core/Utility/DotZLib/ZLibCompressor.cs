using System.IO;
using System.IO.Compression;

namespace QUAREVIA.Framework.Core.Utility.DotZLib
{
	/// <summary>
	/// Deflates data into the zlib format that <see cref="ZLibDecompressor"/> inflates, in managed code.
	/// </summary>
	public static class ZLibCompressor
	{
		// CMF: deflate with a 32K window; FLG: default level, no preset dictionary, (CMF * 256 + FLG) % 31 == 0.
		private const byte HEADER_CMF = 0x78;
		private const byte HEADER_FLG = 0x9C;

		public static byte[] Compress(byte[] data, int offset, int count)
		{
			using (MemoryStream output = new MemoryStream())
			{
				output.WriteByte(HEADER_CMF);
				output.WriteByte(HEADER_FLG);
				// leaveOpen is true, so disposing the deflater flushes its final block but leaves
				// output open for the trailer.
				using (DeflateStream deflater = new DeflateStream(output, CompressionMode.Compress, true))
				{
					deflater.Write(data, offset, count);
				}
				// The Adler-32 covers the uncompressed input, starts from seed 1, and is written
				// big-endian as zlib requires.
				uint adler = ZLibDecompressor.Adler32(1, data, offset, count);
				output.WriteByte((byte)(adler >> 24));
				output.WriteByte((byte)(adler >> 16));
				output.WriteByte((byte)(adler >> 8));
				output.WriteByte((byte)adler);
				return output.ToArray();
			}
		}
	}
}
