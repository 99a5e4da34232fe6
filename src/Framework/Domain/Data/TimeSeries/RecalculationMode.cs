namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	using QUAREVIA.Framework.Core.Utility;
	using QUAREVIA.Framework.Domain.DataContract;

	/// <summary>
	///  Recalculation Modes for Time Series and Time Series Custom Studies.
	/// </summary>
	public class RecalculationMode
	{
		/// <summary>
		/// The fixed modes are shared single instances, so every call to their factory methods
		/// returns the same object.
		/// </summary>
		private static readonly RecalculationMode _everyTick = new RecalculationMode("EveryTick", RecalculationModeCode.EveryTick);
		private static readonly RecalculationMode _endOfBar = new RecalculationMode("EndOfBar", RecalculationModeCode.EndOfBar);
		private static readonly RecalculationMode _noUpdates = new RecalculationMode("NoUpdates", RecalculationModeCode.NoUpdates);

		private readonly string _mode;
		public readonly RecalculationModeCode Code;

		/// <summary>
		/// Written as the first byte of every archive. A new layout needs a new value here and a
		/// matching case in Deserialize.
		/// </summary>
		private const int SERIALIZATION_VERSION = 0;

		protected RecalculationMode(string mode, RecalculationModeCode code)
		{
			_mode = mode;
			this.Code = code;
		}

		/// <summary>
		/// Gets the recalculation mode that corresponds to the given code.
		/// </summary>
		/// <param name="code">The recalculation mode code.</param>
		/// <param name="seconds">The period in seconds (only for <see cref="RecalculationModeCode.EndOfBarAndPeriod"/> mode).</param>
		/// <returns>The corresponding recalculation mode.</returns>
		public static RecalculationMode GetRecalculationMode(RecalculationModeCode code, uint seconds)
		{
			// The seconds argument is used only for the periodic mode and ignored for the other
			// codes.
			switch (code)
			{
				case RecalculationModeCode.NoUpdates:
					return NoUpdates();
				case RecalculationModeCode.EveryTick:
					return EveryTick();
				case RecalculationModeCode.EndOfBar:
					return EndOfBar();
				case RecalculationModeCode.EndOfBarAndPeriod:
					return EndOfBarAndPeriod(seconds);
				default:
					// The null return is reached only if Verify does not stop execution on a false
					// condition.
					QUAREVIAUtils.Verify(false, "Not expected code {0} of enumeration {1}.", code, code.GetType());
					return null;
			}
		}

		/// <summary>
		/// Instruction to wait for recalculate on each tick (considered quite consume consuming and in some cases unnecessary).
		/// </summary>
		/// <returns><see cref="RecalculationModeCode.EveryTick"/></returns>
		public static RecalculationMode EveryTick()
		{
			return _everyTick;
		}

		/// <summary>
		/// Instruction to wait for recalculate on each bar (supersedes the other recalculation modes).
		/// <see cref="RecalculationModeCode.EndOfBar"/>
		/// </summary>
		public static RecalculationMode EndOfBar()
		{
			return _endOfBar;
		}

		/// <summary>
		/// Instruction to wait for recalculate on each bar end only without any mind-periodic updates or even partial calculation.
		/// </summary>
		/// <returns><see cref="RecalculationModeCode.NoUpdates"/></returns>
		public static RecalculationMode NoUpdates()
		{
			return _noUpdates;
		}

		/// <summary>
		/// Feature for viewing the formation of bar closing values.
		/// </summary>
		/// <param name="seconds">
		/// The user can specify the update frequency. For example, if a 1-minute bar is desired and the <paramref name="seconds"/> is set to 1 there will be 61 snapshots (60 updates plus the last update at the bar closing time).
		/// <para/>However, if the <paramref name="seconds"/> is set to 60 there will be 2 updates for a specified bar. In contrast, if 10 (recommended value) is specified there will be 7 updates.
		/// <para/>The recommended value for <paramref name="seconds"/> argument in most cases is 10.
		/// </param>
		/// <returns><see cref="EndOfBarAndPeriodRecalculationMode"/></returns>
		public static EndOfBarAndPeriodRecalculationMode EndOfBarAndPeriod(uint seconds)
		{
			// A new instance is created on each call. Two calls with the same seconds are equal by
			// value but are not the same reference.
			return new EndOfBarAndPeriodRecalculationMode(seconds);
		}

		internal void Serialize(IBitWriter archive)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

			archive.WriteByte(SERIALIZATION_VERSION);
			serializeRecentVersion(archive);
		}

		internal static RecalculationMode Deserialize(IBitReader archive)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

			byte serializationVersion = archive.ReadByte();
			switch (serializationVersion)
			{
				case SERIALIZATION_VERSION:
					return deserializeVersion0(archive);
				default:
					QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of the type {1}.", serializationVersion, typeof(RecalculationMode));
					return null;
			}
		}

		/// <summary>
		/// Returns a <see cref="string"/> that represents the current <see cref="object"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="string"/> that represents the current <see cref="object"/>.
		/// </returns>
		public override string ToString()
		{
			return _mode;
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="RecalculationMode"/>.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with the current <see cref="RecalculationMode"/>.</param>
		/// <returns>
		///   <see langword="true"/> if the specified <see cref="object"/> is equal to the current <see cref="RecalculationMode"/>; otherwise, <see langword="false"/>.
		/// </returns>
		public override bool Equals(object obj)
		{
			RecalculationMode recalculationMode = obj as RecalculationMode;
			if (recalculationMode == null)
			{
				return false;
			}

			// Equality goes by mode text, not by reference or Code. Shared instances and repeated
			// periodic instances therefore compare as expected.
			return string.Equals(_mode, recalculationMode._mode);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			return _mode.GetHashCode();
		}

		private void serializeRecentVersion(IBitWriter archive)
		{
			// The code is stored in one byte, so every code value must fit in a byte.
			archive.WriteByte((byte)Code);
			if (Code == RecalculationModeCode.EndOfBarAndPeriod)
			{
				// The only constructor call that passes this code is in
				// EndOfBarAndPeriodRecalculationMode, so the cast holds. The period follows the
				// code as four bytes.
				ArchiveUtils.WriteUInt32(archive, ((EndOfBarAndPeriodRecalculationMode)this).Seconds);
			}
		}

		private static RecalculationMode deserializeVersion0(IBitReader archive)
		{
			byte code = archive.ReadByte();
			// Stays zero for the non-periodic codes, because GetRecalculationMode ignores it
			// there.
			uint seconds = 0;
			// The read order must mirror serializeRecentVersion: a code byte, then the seconds
			// only for the periodic mode.
			if (code == (byte)RecalculationModeCode.EndOfBarAndPeriod)
			{
				seconds = ArchiveUtils.ReadUInt32(archive);
			}
			// Casting a byte to the enum does no validation. Unknown values fall into the default
			// branch of GetRecalculationMode.
			return GetRecalculationMode((RecalculationModeCode)code, seconds);
		}
	}
}
