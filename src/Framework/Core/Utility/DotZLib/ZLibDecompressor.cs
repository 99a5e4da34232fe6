using System;
using System.IO;
using System.IO.Compression;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Core.Utility.DotZLib
{
	/// <summary>
	/// Inflates zlib data (RFC 1950: a 2-byte header, the deflate data, the big-endian Adler-32 of the inflated data)
	/// chunk by chunk, in managed code.
	/// </summary>
	public sealed class ZLibDecompressor : IDisposable
	{
		private const int HEADER_SIZE = 2;
		private const int TRAILER_SIZE = 4;
		private const int MAX_CHUNK_SIZE = 65536;
		private const int DEFLATE_METHOD = 8;
		private const int PRESET_DICTIONARY_FLAG = 0x20;

		private DeflateStream _inflater;
		private byte[] _data;
		private uint _adler;
		private uint _expectedAdler;
		private bool _finished;

		/// <summary>
		/// Gets the buffer that holds the data inflated by the last <see cref="Process"/>.
		/// </summary>
		public byte[] Data
		{
			get { return _data; }
		}

		/// <summary>
		/// Gets a value indicating whether the end of the compressed data has been reached and its checksum matched.
		/// </summary>
		public bool Finished
		{
			get { return _finished; }
		}

		/// <summary>
		/// Starts inflating <paramref name="count"/> bytes of zlib data at <paramref name="offset"/> of <paramref name="source"/>;
		/// <paramref name="expectedSize"/> (the size of the inflated data) sizes the <see cref="Data"/> buffer.
		/// </summary>
		public void InitProcess(byte[] source, int offset, int count, int expectedSize)
		{
			// Fewer than 6 bytes cannot hold a header and trailer; this also keeps the trailer
			// index below inside the data.
			if (count < HEADER_SIZE + TRAILER_SIZE)
			{
				throw new UnrecognizedDataException(String.Format("{0} bytes are too few for zlib data.", count));
			}
			int method = source[offset];
			int flags = source[offset + 1];
			// Accept only deflate with at most a 32K window (CINFO up to 7), a valid header check
			// and no preset dictionary, which this class cannot supply. For example, 78 9C gives
			// 0x78 * 256 + 0x9C = 30876 = 31 * 996.
			if ((method & 0x0F) != DEFLATE_METHOD || (method >> 4) > 7 || (method * 256 + flags) % 31 != 0 || (flags & PRESET_DICTIONARY_FLAG) != 0)
			{
				throw new UnrecognizedDataException(String.Format("Wrong zlib header {0:X2}{1:X2}.", method, flags));
			}

			int trailer = offset + count - TRAILER_SIZE;
			// The trailer is the last four bytes, most significant first.
			_expectedAdler = (uint)(source[trailer] << 24 | source[trailer + 1] << 16 | source[trailer + 2] << 8 | source[trailer + 3]);
			_adler = 1;
			_finished = false;
			// Capped at 64 KiB and kept at least 1, so an expectedSize of 0 still lets Process
			// enter its loop and detect the end.
			_data = new byte[Math.Max(1, Math.Min(expectedSize, MAX_CHUNK_SIZE))];
			// Releases any inflater left from an earlier InitProcess before it is replaced.
			Dispose();
			// The stream spans only the deflate data, without the header or trailer.
			_inflater = new DeflateStream(new MemoryStream(source, offset + HEADER_SIZE, count - HEADER_SIZE - TRAILER_SIZE, false), CompressionMode.Decompress);
		}

		/// <summary>
		/// Inflates the next chunk into <see cref="Data"/>.
		/// </summary>
		/// <returns>The number of bytes inflated; 0 once <see cref="Finished"/>.</returns>
		public uint Process()
		{
			int total = 0;
			try
			{
				// Fills the whole buffer unless the stream ends first; a Read that returns 0 marks
				// the end.
				while (!_finished && total < _data.Length)
				{
					int count = _inflater.Read(_data, total, _data.Length - total);
					_finished = count == 0;
					total += count;
				}
			}
			catch (Exception e) when (e is IOException || e is InvalidDataException)
			{
				throw new UnrecognizedDataException("Corrupt deflate data.", e);
			}

			// The checksum runs across calls and is compared only once the end has been reached.
			_adler = Adler32(_adler, _data, 0, total);
			if (_finished && _adler != _expectedAdler)
			{
				throw new UnrecognizedDataException(String.Format("Adler-32 {0:X8} of the inflated data does not match {1:X8}.", _adler, _expectedAdler));
			}
			return (uint)total;
		}

		public void Dispose()
		{
			if (_inflater != null)
			{
				_inflater.Dispose();
				_inflater = null;
			}
		}

		/// <summary>
		/// Seed 1 starts a new checksum. Both a and b stay below 65521, so each sum fits in a uint.
		/// </summary>
		internal static uint Adler32(uint adler, byte[] data, int offset, int count)
		{
			uint a = adler & 0xFFFF;
			uint b = adler >> 16;
			for (int i = offset; i < offset + count; i++)
			{
				a = (a + data[i]) % 65521;
				b = (b + a) % 65521;
			}
			return b << 16 | a;
		}
	}
}
