namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using QUAREVIA.Framework.Core.Utility;
	using QUAREVIA.Framework.Domain.DataContract;

	/// <summary>
	/// Describes continuation of time series.
	/// <see cref="ContinuationCode"/>.
	/// </summary>
	public class Continuation
	{
		/// <summary>
		/// The formatting terms come from one of the static tables shared by every instance, chosen
		/// by mode.
		/// </summary>
		private readonly ContinuationCode _continuationCode;
		private readonly ContinuationMode _continuationMode;
		private readonly bool _equalizeCloses;
		private readonly IDictionary<TimeIntervalCode, string> _continuationTerms;

		private const int SERIALIZATION_VERSION = 0;

		/// <summary>
		/// The three term tables are built here, before any instance can be created.
		/// </summary>
		static Continuation()
		{
			_noContinuationTerms = initializeNoContinuationTerms();
			_commodityContinuationTerms = initializeCommodityContinuationTerms();
			_contractContinuationTerms = initializeContractContinuationTerms();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Continuation"/> class.
		/// </summary>
		/// <param name="continuationCode">The continuation code.</param>
		/// <param name="continuationMode">The continuation mode.</param>
		/// <param name="equalizeCloses">if set to <see langword="true"/> closes will be equalized.</param>
		protected Continuation(ContinuationCode continuationCode, ContinuationMode continuationMode, bool equalizeCloses)
		{
			_continuationCode = continuationCode;
			_continuationMode = continuationMode;
			_equalizeCloses = equalizeCloses;
			// The shared dictionary is referenced, not copied. An unknown mode fails the Verify
			// check.
			_continuationTerms = chooseContinuationTerms(_continuationMode);
		}

		/// <summary>
		/// No matter a <see cref="Continuation"/> should be specified yet. Delivers an uninitialized <see cref="Continuation"/>.
		/// </summary>
		/// <returns>Uninitialized <see cref="Continuation"/>.</returns>
		public static Continuation NoContinuation()
		{
			// This is the only factory that permits Mode None. Standard, Active and Adjusted all
			// reject it.
			return new Continuation(ContinuationCode.NoContinuation, ContinuationMode.None, false);
		}

		/// <summary>
		/// Provides a continuation that doesn't take into consideration whether closes should be equalized or not.
		/// </summary>
		/// <param name="continuationMode">The continuation mode.</param>
		/// <returns>The standard continuation.</returns>
		public static Continuation Standard(ContinuationMode continuationMode)
		{
			QUAREVIAUtils.VerifyArgument(continuationMode != ContinuationMode.None, "A Specified 'continuationMode' conflicts with Standard Continuation.");

			// Standard always stores equalizeCloses as false, whatever was serialized.
			return new Continuation(ContinuationCode.Standard, continuationMode, false);
		}

		/// <summary>
		/// Updates a continuation of time series every time a new bar has come.
		/// </summary>
		/// <param name="continuationMode">The continuation mode.</param>
		/// <param name="equalizeCloses">If this parameter is set to <see langword="true"/>, the close value of the current bar is set to the open value of the next bar, while preserving the bar range. This will often mean that the open, high, low on the current bar have changed as well. If this parameter is set to <see langword="false"/>, the close value is left unchanged, and no other values are changed for the bar.</param>
		/// <returns>The active continuation.</returns>
		public static Continuation Active(ContinuationMode continuationMode, bool equalizeCloses)
		{
			QUAREVIAUtils.VerifyArgument(continuationMode != ContinuationMode.None, "A Specified 'continuationMode' conflicts with Active Continuation.");

			return new ActiveContinuation(continuationMode, equalizeCloses);
		}

		/// <summary>
		/// Provides a continuation based on adjusted closes of exhaustive contracts; returns also a calendar-day offset value for each bar in the time series.
		/// </summary>
		/// <param name="continuationMode">The continuation mode.</param>
		/// <param name="equalizeCloses">If this parameter is set to <see langword="true"/>, the close value of the current bar is set to the open value of the next bar, while preserving the bar range. This will often mean that the open, high, low on the current bar have changed as well. If this parameter is set to <see langword="false"/>, the close value is left unchanged, and no other values are changed for the bar.</param>
		/// <param name="rollOverDays">An exhausted contract rolls over to the next available contract this many calendar days before its last trade date.</param>
		/// <returns>The adjusted continuation.</returns>
		public static AdjustedContinuation Adjusted(ContinuationMode continuationMode, bool equalizeCloses, uint rollOverDays)
		{
			QUAREVIAUtils.VerifyArgument(continuationMode != ContinuationMode.None, "A Specified 'continuationMode' conflicts with Adjusted Continuation.");

			return new AdjustedContinuation(continuationMode, equalizeCloses, rollOverDays);
		}

		internal static void Serialize(Continuation continuation, IBitWriter bitWriter)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(continuation, "continuation");
			QUAREVIAUtils.VerifyArgumentNotNull(bitWriter, "bitWriter");

			// Wire layout: version byte, code byte, mode byte, bool, and then a 32-bit
			// RollOverDays for Adjusted only. Any change to this layout needs a new version
			// number, so that Deserialize keeps reading old data.
			bitWriter.WriteByte(SERIALIZATION_VERSION);
			serializeRecentVersion(continuation, bitWriter);
		}

		internal static Continuation Deserialize(IBitReader bitReader)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(bitReader, "bitReader");

			byte serializationVersion = bitReader.ReadByte();
			switch (serializationVersion)
			{
				case SERIALIZATION_VERSION:
					return deserializeVersion0(bitReader);
				default:
					QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of the type {1}.", serializationVersion, typeof(Continuation));
					return null;
			}
		}

		/// <summary>
		/// Gets <see cref="ContinuationCode"/>.
		/// </summary>
		public ContinuationCode Code
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _continuationCode; }
		}

		/// <summary>
		/// Gets one of the option which shows what contract are included within a time series continuation: <see cref="ContinuationMode"/>.
		/// </summary>
		public ContinuationMode Mode
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _continuationMode; }
		}

		/// <summary>
		/// Gets a value indicating whether closes were equalized.
		/// </summary>
		public bool EqualizeCloses
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _equalizeCloses; }
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="Continuation"/>.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with the current <see cref="Continuation"/>.</param>
		/// <returns>
		///   <see langword="true"/> if the specified <see cref="object"/> is equal to the current <see cref="Continuation"/>; otherwise, <see langword="false"/>.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Code takes part in the comparison, so continuations of different kinds never compare
			// equal.
			Continuation continuation = obj as Continuation;
			if (continuation == null)
			{
				return false;
			}

			return (
				_continuationMode == continuation._continuationMode &&
				_continuationCode == continuation._continuationCode &&
				_equalizeCloses == continuation._equalizeCloses
					);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="Object"/>.
		/// </returns>
		[SuppressMessage("Microsoft.Usage", "CA2303:DoNotHardcodeLocaleSpecificStrings", Justification = "The parameters must be not localizable.")]
		public override int GetHashCode()
		{
			return HashCodeUtility.
				hash(
					HashCodeUtility.hash(
						HashCodeUtility.hash(
							HashCodeUtility.SEED
							, _continuationMode
						)
					, _continuationCode
				   )
				, _equalizeCloses
				);
		}

		internal string FormatNotMinutelyInterval(TimeInterval timeInterval)
		{
			// A time interval code that is missing from the table makes the dictionary indexer
			// throw KeyNotFoundException.
			string timeIntervalItemDesc = _continuationTerms[timeInterval.Code];

			return PostprocessFormatedInterval(timeIntervalItemDesc);
		}

		internal string FormatMinutelyInterval(TimeInterval minutelyInterval)
		{
			// Five minutes formats as "5C" in Commodity mode, "5CC" in Contract mode, and "5" in
			// None mode.
			string timeIntervalItemDesc = string.Format("{0}{1}", minutelyInterval.NumberOfIntervals, _continuationTerms[minutelyInterval.Code]);

			return PostprocessFormatedInterval(timeIntervalItemDesc);
		}

		/// <summary>
		/// A hook for subclasses; neither ActiveContinuation nor AdjustedContinuation overrides it.
		/// </summary>
		protected virtual string PostprocessFormatedInterval(string formatedInterval)
		{
			return formatedInterval;
		}

		private static void serializeRecentVersion(Continuation continuation, IBitWriter bitWriter)
		{
			bitWriter.WriteByte((byte)continuation.Code);
			bitWriter.WriteByte((byte)continuation.Mode);
			bitWriter.WriteBool(continuation.EqualizeCloses);
			if (continuation.Code == ContinuationCode.Adjusted)
			{
				// The cast assumes that Code Adjusted always comes with an AdjustedContinuation,
				// as Adjusted() produces.
				bitWriter.WriteUInt(((AdjustedContinuation)continuation).RollOverDays, 32);
			}
		}

		private static Continuation deserializeVersion0(IBitReader bitReader)
		{
			ContinuationCode continuationCode = (ContinuationCode)bitReader.ReadByte();
			ContinuationMode continuationMode = (ContinuationMode)bitReader.ReadByte();
			bool equalizeCloses = bitReader.ReadBool();
			// Values are rebuilt through the factories, so a stored Mode None fails their argument
			// checks. NoContinuation ignores the stored mode and flag.
			switch (continuationCode)
			{
				case ContinuationCode.NoContinuation:
					return Continuation.NoContinuation();
				case ContinuationCode.Standard:
					return Continuation.Standard(continuationMode);
				case ContinuationCode.Active:
					return Continuation.Active(continuationMode, equalizeCloses);
				case ContinuationCode.Adjusted:
					// RollOverDays is read only for Adjusted, in the same position
					// serializeRecentVersion wrote it.
					uint rollOverDays = bitReader.ReadUInt(32);
					return Continuation.Adjusted(continuationMode, equalizeCloses, rollOverDays);
				default:
					QUAREVIAUtils.Verify(false, "An unknown ContinuationCode '{0}' came.", continuationCode);
					return null;
			}
		}

		private static IDictionary<TimeIntervalCode, string> initializeNoContinuationTerms()
		{
			// 'DD', 'WW', 'MM', 'QQ', 'SS', 'YY'
			var result = new Dictionary<TimeIntervalCode, string>(7);
			// Minutely maps to an empty string so that FormatMinutelyInterval outputs just the
			// count.
			result.Add(TimeIntervalCode.Minutely, string.Empty);
			result.Add(TimeIntervalCode.Daily, "DD");
			result.Add(TimeIntervalCode.Weekly, "WW");
			result.Add(TimeIntervalCode.Monthly, "MM");
			result.Add(TimeIntervalCode.Quarterly, "QQ");
			result.Add(TimeIntervalCode.Semiannual, "SS");
			result.Add(TimeIntervalCode.Yearly, "YY");
			return result;
		}

		private static IDictionary<TimeIntervalCode, string> initializeCommodityContinuationTerms()
		{
			// 'C', 'DC', 'W', 'M', 'Q', 'S', 'Y'
			var result = new Dictionary<TimeIntervalCode, string>(7);
			result.Add(TimeIntervalCode.Minutely, "C");
			result.Add(TimeIntervalCode.Daily, "DC");
			result.Add(TimeIntervalCode.Weekly, "W");
			result.Add(TimeIntervalCode.Monthly, "M");
			result.Add(TimeIntervalCode.Quarterly, "Q");
			result.Add(TimeIntervalCode.Semiannual, "S");
			result.Add(TimeIntervalCode.Yearly, "Y");
			return result;
		}

		private static IDictionary<TimeIntervalCode, string> initializeContractContinuationTerms()
		{
			// 'CC', 'DDC', 'WWC', 'MMC', 'QQC', 'SSC', 'YYC'
			var result = new Dictionary<TimeIntervalCode, string>(7);
			result.Add(TimeIntervalCode.Minutely, "CC");
			result.Add(TimeIntervalCode.Daily, "DDC");
			result.Add(TimeIntervalCode.Weekly, "WWC");
			result.Add(TimeIntervalCode.Monthly, "MMC");
			result.Add(TimeIntervalCode.Quarterly, "QQC");
			result.Add(TimeIntervalCode.Semiannual, "SSC");
			result.Add(TimeIntervalCode.Yearly, "YYC");
			return result;
		}

		private static IDictionary<TimeIntervalCode, string> chooseContinuationTerms(ContinuationMode continuationMode)
		{
			switch (continuationMode)
			{
				case ContinuationMode.None:
					return _noContinuationTerms;
				case ContinuationMode.Commodity:
					return _commodityContinuationTerms;
				case ContinuationMode.Contract:
					return _contractContinuationTerms;
				default:
					QUAREVIAUtils.Verify(false, "An unknown ContinuationMode '{0}' came.", continuationMode);
					return null;
			}
		}

		private static readonly IDictionary<TimeIntervalCode, string> _noContinuationTerms;
		private static readonly IDictionary<TimeIntervalCode, string> _commodityContinuationTerms;
		private static readonly IDictionary<TimeIntervalCode, string> _contractContinuationTerms;
	}
}
