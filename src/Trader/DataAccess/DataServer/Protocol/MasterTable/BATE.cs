using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	/// <summary>
	/// The BATe byte of a contract: which price came last (bid, ask, trade or settlement, the two high bits,
	/// <see cref="LastPriceType"/>) and the direction of the last trade (the two low bits, <see cref="PriceDirection"/>).
	/// </summary>
	public struct BATE
	{
		private const byte LAST_PRICE_TYPE_MASK = 0xC0;
		private const byte DIRECTION_MASK = 0x03;

		private byte _rawBate;

		public BATE(byte rawBate)
		{
			_rawBate = rawBate;
		}

		public byte RawBate
		{
			get { return _rawBate; }
		}

		public LastPriceType LastPriceType
		{
			// Masked but not shifted: the value cast to LastPriceType keeps the bits in place,
			// 0x00 to 0xC0 in steps of 0x40.
			get { return (LastPriceType)(_rawBate & LAST_PRICE_TYPE_MASK); }
		}

		public PriceDirection PriceDirection
		{
			get { return (PriceDirection)(_rawBate & DIRECTION_MASK); }
		}

		public bool IsSettlement
		{
			get { return LastPriceType == LastPriceType.Settlement; }
		}

		public void SetLast(LastPriceType lastPriceType)
		{
			// Clears the two high bits and puts in the new type; the direction bits stay.
			// lastPriceType must only use the mask bits.
			_rawBate = (byte)((_rawBate & ~LAST_PRICE_TYPE_MASK) | (byte)lastPriceType);
		}

		public void SetUpTick()
		{
			setDirection(PriceDirection.Up);
		}

		public void SetDownTick()
		{
			setDirection(PriceDirection.Down);
		}

		public void SetFlatTick()
		{
			setDirection(PriceDirection.Flat);
		}

		public override string ToString()
		{
			return LastPriceType + "/" + PriceDirection;
		}

		private void setDirection(PriceDirection direction)
		{
			// Keeps the high type bits; direction must only use the two low bits.
			_rawBate = (byte)((_rawBate & ~DIRECTION_MASK) | (byte)direction);
		}
	}
}
