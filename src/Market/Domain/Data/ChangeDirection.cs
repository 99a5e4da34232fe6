namespace QUAREVIA.Market.Domain.Data
{
	/// <summary>
	/// Unknown is 2, not 0, so default(ChangeDirection) is Up.
	/// </summary>
	public enum ChangeDirection
	{
		// value order must match the order used in the ChangeDirection enum in MarketLib.h 
		Up = 0,
		Down = 1,
		Unknown = 2
	}
}
