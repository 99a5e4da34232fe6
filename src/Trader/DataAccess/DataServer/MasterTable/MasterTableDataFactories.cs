using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Factories;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;

namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable
{
	// The factories of the master table answers (DataServerParser): each reads the body of its answer, after the
	// ClientResponseData head. The layouts are ours: a stand-in data server writes them.

	public sealed partial class MasterTableDataResponse
	{
		/// <summary>
		/// Body: the number of entries (two bytes), then the entries. An entry: its <see cref="MTDataType"/> (one byte;
		/// contracts only), the contract number, the invariant id, the commodity index (four bytes each), the symbol
		/// suffix (its length, one byte, and ASCII), the BATe byte, the last bid, ask and trade and their volumes (four
		/// bytes each, 32-bit prices), today's, yesterday's and the day before's sessions (each a valid byte, then when
		/// valid the open, high, low, close and settlement, the volume (four bytes each) and the trading date in
		/// milliseconds since 1970-01-01 UTC (eight bytes)), the indicative open price and volume and its valid byte.
		/// </summary>
		public sealed class MasterTableDataFactory : IDataServerDataFactory
		{
			public IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader)
			{
				// The count is unsigned 16-bit, so one answer holds at most 65535 entries. A count
				// of zero gives an empty response.
				int count = reader.ReadUInt16();
				var entries = new List<IMasterTableData>(count);
				for (int i = 0; i < count; i++)
				{
					// The type byte is read before each entry. Only contracts have a layout here,
					// so any other type throws for the whole answer, because the reader could not
					// tell where the next entry starts.
					var header = new InfoEntityHeader { DataType = (MTDataType)reader.ReadByte() };
					if (header.DataType != MTDataType.Contract)
					{
						throw new NotSupportedException("Master table entries of type " + header.DataType + " are not read.");
					}
					entries.Add(ContractDataFactory.Instance.CreateElement(header, reader));
				}
				return new IDataServerData[] { new MasterTableDataResponse(token, entries) };
			}
		}

		/// <summary>Reads a contract entry of the master table (see <see cref="MasterTableDataFactory"/>).</summary>
		private sealed class ContractDataFactory : IMasterTableElementFactory
		{
			public static readonly ContractDataFactory Instance = new ContractDataFactory();
			/// <summary>
			/// The session trade dates, and the default date of an invalid session, both count from
			/// this UTC epoch.
			/// </summary>
			private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

			public IMasterTableData CreateElement(InfoEntityHeader header, MemoryBinaryReader reader)
			{
				var info = new CommonContractInfo { ContractNumber = reader.ReadUInt32(), InvariantId = reader.ReadUInt32(), CommodityIndex = reader.ReadInt32() };
				// The length is one byte, so a suffix has at most 255 ASCII characters. A length
				// of zero gives an empty string.
				info.SymbolSuffix = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadByte()));
				// Object initializer members are assigned top to bottom, so these lines follow the
				// wire order. Reordering them changes the layout that is read.
				return new ContractData
				{
					CommonContractInfo = info,
					Bate = new BATE(reader.ReadByte()),
					LastBid = reader.ReadInt32(),
					LastAsk = reader.ReadInt32(),
					LastTrade = reader.ReadInt32(),
					LastBidVolume = reader.ReadInt32(),
					LastAskVolume = reader.ReadInt32(),
					LastTradeOrSettlementVolume = reader.ReadInt32(),
					MaxSessions = 3,
					TodaySession = readSession(reader),
					YesterdaySession = readSession(reader),
					DayBeforeYesterdaySession = readSession(reader),
					IndicativeOpenPrice = reader.ReadInt32(),
					IndicativeOpenVolume = reader.ReadInt32(),
					IndicativeOpenIsValid = reader.ReadByte() != 0,
					Is32BitPrices = true
				};
			}

			private static SessionData readSession(MemoryBinaryReader reader)
			{
				// An invalid session has no body on the wire. It keeps the epoch as its trade
				// date, and the next field is read at once.
				var session = new SessionData { IsValid = reader.ReadByte() != 0, TradeDateUtc = UNIX_EPOCH };
				if (session.IsValid)
				{
					session.SessionOpenPrice = reader.ReadInt32();
					session.SessionHiPrice = reader.ReadInt32();
					session.SessionLowPrice = reader.ReadInt32();
					session.SessionClosePrice = reader.ReadInt32();
					session.Settlement = reader.ReadInt32();
					session.Volume = reader.ReadUInt32();
					// For example, 86400000 milliseconds is one day after the epoch.
					session.TradeDateUtc = UNIX_EPOCH.AddMilliseconds(reader.ReadInt64());
				}
				return session;
			}
		}
	}

	public sealed partial class MasterTableDataCompleteResponse
	{
		/// <summary>
		/// No body.
		/// </summary>
		public sealed class MasterTableDataCompleteFactory : IDataServerDataFactory
		{
			public IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader)
			{
				return new IDataServerData[] { new MasterTableDataCompleteResponse(token) };
			}
		}
	}

	public sealed partial class MasterTableNotAvailableResponse
	{
		/// <summary>
		/// No body.
		/// </summary>
		public sealed class MasterTableNotAvailableFactory : IDataServerDataFactory
		{
			public IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader)
			{
				return new IDataServerData[] { new MasterTableNotAvailableResponse(token) };
			}
		}
	}
}
