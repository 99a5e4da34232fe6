using System;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.DoM;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	// The factories of the data server answers (DataServerParser): each reads the body of its answer, after the
	// ClientResponseData head. The layouts are ours: a stand-in data server writes them.

	public sealed partial class LineTimeUpdateResponse
	{
		/// <summary>
		/// Body: the milliseconds since 1970-01-01 UTC (eight bytes).
		/// </summary>
		public sealed class LineTimeUpdateResponseFactory : IDataServerDataFactory
		{
			private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

			public IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader)
			{
				// For example, 1000 gives one second after the epoch. Values outside the DateTime
				// range make AddMilliseconds throw ArgumentOutOfRangeException.
				return new IDataServerData[] { new LineTimeUpdateResponse(token, UNIX_EPOCH.AddMilliseconds(reader.ReadInt64())) };
			}
		}
	}

	public sealed partial class RealTimeDataFilteringResponse
	{
		/// <summary>
		/// No body.
		/// </summary>
		public sealed class RealTimeDataFilteringResponseFactory : IDataServerDataFactory
		{
			public IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader)
			{
				return new IDataServerData[] { new RealTimeDataFilteringResponse(token) };
			}
		}
	}

	public sealed partial class ServerFilterListRequest
	{
		/// <summary>
		/// No body.
		/// </summary>
		public sealed class ServerFilterListRequestFactory : IDataServerDataFactory
		{
			public IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader)
			{
				return new IDataServerData[] { new ServerFilterListRequest(token) };
			}
		}
	}

	public sealed partial class DoMBookInfoResponse
	{
		/// <summary>
		/// Body: one byte, 1 when the book follows, then the length of the book (two bytes) and the book.
		/// </summary>
		public sealed class DoMBookInfoFactory : IDataServerDataFactory
		{
			public IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader)
			{
				// The length and the book are read whatever this byte says, so an answer without a
				// book still carries the two-byte length.
				bool valid = reader.ReadByte() != 0;
				// The two-byte length caps the book at 65535 bytes.
				byte[] rawData = reader.ReadBytes(reader.ReadUInt16());
				return new IDataServerData[] { new DoMBookInfoResponse(token, new DoMBookRawData(valid, rawData)) };
			}
		}
	}
}
