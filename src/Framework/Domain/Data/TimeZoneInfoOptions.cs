/*
 * Internal flags enum; None is 1, so the default value 0 matches no member.
 */
using System;

namespace QUAREVIA.Framework.Domain.Data
{
	[Flags]
	internal enum TimeZoneInfoOptions
	{
		None = 1,
		NoThrowOnInvalidTime = 2,
	}
}
