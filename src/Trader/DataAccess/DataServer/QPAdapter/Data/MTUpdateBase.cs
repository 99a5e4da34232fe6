/*
 * Base of the master table updates for one instrument. A derived update keeps each field at the
 * not-set value below until the update carries it, and ExplicitUpdateFlags tells a deliberate
 * clear apart from an absent field. The copy constructor carries over the four base fields.
 */
using System;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
	/// <summary>
	/// A master table update of one instrument: the fields it carries are set, the others hold the "not set" values.
	/// <see cref="ExplicitUpdateFlags"/> marks fields that are set to "not set" on purpose (cleared).
	/// </summary>
	public abstract class MTUpdateBase
	{
		/// <summary>
		/// A price of double.MinValue, a volume of 0 or a time of -1 marks a field as not set. BATe
		/// and tick counts use uint.MaxValue, which is above any one-byte BATe.
		/// </summary>
		public static readonly double PriceNotSet = double.MinValue;
		public const uint VolumeNotSet = 0;
		public const int TimeNotSet = -1;
		public static readonly uint BateNotSet = uint.MaxValue;
		public static readonly uint TicksCountNotSet = uint.MaxValue;

		protected MTUpdateBase(int instrumentId, DateTime utcDateTime)
			: this(instrumentId, utcDateTime, DayOffsetType.Today)
		{
		}

		protected MTUpdateBase(int instrumentId, DateTime utcDateTime, DayOffsetType dot)
		{
			InstrumentId = instrumentId;
			UtcDateTime = utcDateTime;
			DayOffset = dot;
		}

		protected MTUpdateBase(MTUpdateBase copy)
		{
			InstrumentId = copy.InstrumentId;
			UtcDateTime = copy.UtcDateTime;
			DayOffset = copy.DayOffset;
			ExplicitUpdateFlags = copy.ExplicitUpdateFlags;
		}

		public int InstrumentId { get; private set; }

		public DateTime UtcDateTime { get; private set; }

		public DayOffsetType DayOffset { get; set; }

		public MtClearField ExplicitUpdateFlags { get; set; }

		/// <summary>
		/// The exact-type check keeps two different subclasses with equal base fields from
		/// comparing equal. Only the base fields are compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			var update = obj as MTUpdateBase;
			return update != null && update.GetType() == GetType() && update.InstrumentId == InstrumentId
				&& update.UtcDateTime == UtcDateTime && update.DayOffset == DayOffset && update.ExplicitUpdateFlags == ExplicitUpdateFlags;
		}

		/// <summary>
		/// Hashes only the instrument and the time, both of which Equals compares, so equal updates
		/// always hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return InstrumentId ^ UtcDateTime.GetHashCode();
		}

		public override string ToString()
		{
			return new ToStringUtility(typeof(MTUpdateBase))
				.Append("InstrumentId", InstrumentId)
				.Append("UtcDateTime", UtcDateTime)
				.Append("DayOffset", DayOffset)
				.Append("ExplicitUpdateFlags", ExplicitUpdateFlags)
				.ToString();
		}
	}
}
