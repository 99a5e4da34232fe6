/*
 * Represents a custom choice of sessions as a byte mask limited to 1..31. The mask's decimal text
 * is passed to the base as its filter string, so equality and hashing start from that text and
 * then add the mask.
 */
namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	using QUAREVIA.Framework.Core.Utility;

	public sealed class CustomSessionFilter : SessionFilter
	{
		private readonly byte _sessionBitMask;

		internal CustomSessionFilter(byte sessionBitMask)
			:base(sessionBitMask.ToString(), SessionFilterCode.Custom)
		{
			// Rejects 0 and any value above 31; for example, 5 (binary 101) sets the first and
			// third bits.
			QUAREVIAUtils.VerifyArgument(sessionBitMask >= 1 && sessionBitMask <= 31, "The session bit mask should be within the range [1, 31].");
			_sessionBitMask = sessionBitMask;
		}

		public byte SessionBitMask
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _sessionBitMask; }
		}

		public override bool Equals(object obj)
		{
			if (!base.Equals(obj))
			{
				return false;
			}

			CustomSessionFilter sessionFilter = obj as CustomSessionFilter;
			if (sessionFilter == null)
			{
				return false;
			}

			return _sessionBitMask == sessionFilter._sessionBitMask;
		}

		public override int GetHashCode()
		{
			return HashCodeUtility.hash(
				base.GetHashCode(),
				_sessionBitMask);
		}
	}
}
