namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	using System.Diagnostics.CodeAnalysis;
	using QUAREVIA.Framework.Core.Utility;

	/// <summary>
	/// In this mode a value of a time series item is calculated at the beginning of the bar time interval and repeatedly recalculated every <see cref="Seconds"/> until the end of bar is currcently reached.
	/// <para/>That means a total number of updates for the currently forming bar is equal to (bar time interval * 60)/<see cref="Seconds"/> + 1, where bar time interval is expressed in minutes.
	/// </summary>
	public sealed class EndOfBarAndPeriodRecalculationMode : RecalculationMode
	{
		/// <summary>
		/// Period between recalculations within a bar. For a 5-minute bar and 10 seconds the bar
		/// gets 300 / 10 + 1 = 31 updates.
		/// </summary>
		private readonly uint _seconds;

		/// <summary>
		/// The seconds value is embedded in the mode text, for example "EndOfBarAndPeriod 10", so
		/// base equality and hashing already separate different periods.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2303:DoNotHardcodeLocaleSpecificStrings", Justification = "The parameters must be not localizable.")]
		internal EndOfBarAndPeriodRecalculationMode(uint seconds) : base(string.Format("EndOfBarAndPeriod {0}", seconds), RecalculationModeCode.EndOfBarAndPeriod)
		{
			_seconds = seconds;
		}

		public uint Seconds
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _seconds; }
		}

		public override bool Equals(object obj)
		{
			if (!base.Equals(obj))
			{
				return false;
			}

			// Base equality matched the text only, so this makes sure the other object is also a
			// periodic mode.
			EndOfBarAndPeriodRecalculationMode recalculationMode = obj as EndOfBarAndPeriodRecalculationMode;
			if (recalculationMode == null)
			{
				return false;
			}

			return _seconds == recalculationMode._seconds;
		}

		public override int GetHashCode()
		{
			return HashCodeUtility.hash(
				base.GetHashCode(),
				_seconds);
		}
	}
}
