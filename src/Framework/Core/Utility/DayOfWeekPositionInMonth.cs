/*
 * Values run 1 to 5; no member is zero, the enum's default.
 */
namespace QUAREVIA.Framework.Core.Utility
{
	public enum DayOfWeekPositionInMonth
	{
		First = 1, 
		Second, 
		Third, 
		Fourth, 
		Last
	}
}
