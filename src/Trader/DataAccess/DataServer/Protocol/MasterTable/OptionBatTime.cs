namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	/// <summary>
	/// The three bytes of an option's bid/ask/trade times as the data server sends them.
	/// </summary>
	public struct BatTime
	{
		public byte Part0;
		public byte Part1;
		public byte Part2;
	}

	/// <summary>
	/// Line-time minutes of an option's last trade and last bid/ask. <see cref="BatTime"/> packs, from its lowest
	/// bit, the trade time (11 bits), the bid/ask time (11 bits) and which side the bid/ask time is for (2 bits,
	/// <see cref="BidAskType"/>). The earlier bid/ask time and the flag telling whether the ask is the recent one
	/// come beside it. See "Time value representation": 0 and 2047 are no time.
	/// </summary>
	public sealed class OptionBatTime
	{
		public enum BidAskType
		{
			None = 0,
			Bid = 1,
			Ask = 2,
			Both = 3,
		}

		private const int TIME_BITS = 11;
		/// <summary>
		/// 0x7FF, 2047, the largest 11-bit value.
		/// </summary>
		private const int TIME_MASK = (1 << TIME_BITS) - 1;
		private const int FLAG_MASK = 0x03;

		private readonly int _packed;
		private readonly int _earlyBidAskTime;
		private readonly bool _recentAsk;

		public OptionBatTime(BatTime batTime, int earlyBidAskTime, int recentAskFlag)
		{
			// Little-endian: Part0 is the lowest byte. Example: parts 0x05, 0x08, 0x00 give
			// 0x000805, so trade time 5, bid/ask time 1 (0x800 >> 11), flag None.
			_packed = batTime.Part0 | (batTime.Part1 << 8) | (batTime.Part2 << 16);
			_earlyBidAskTime = earlyBidAskTime;
			_recentAsk = recentAskFlag != 0;
		}

		public int ReplyTradeTime()
		{
			return _packed & TIME_MASK;
		}

		public int ReplyBidAskTime()
		{
			return (_packed >> TIME_BITS) & TIME_MASK;
		}

		public BidAskType ReplyBidAskFlag()
		{
			// Bits 22 and 23, the top two bits of Part2; nothing is packed above them.
			return (BidAskType)((_packed >> (2 * TIME_BITS)) & FLAG_MASK);
		}

		public int ReplyEarlyBidAskTime()
		{
			return _earlyBidAskTime;
		}

		public bool ReplyRecentAskFlag()
		{
			return _recentAsk;
		}
	}
}
