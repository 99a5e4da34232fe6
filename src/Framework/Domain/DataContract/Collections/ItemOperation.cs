namespace QUAREVIA.Framework.Domain.DataContract.Collections
{
	/// <summary>
	/// Operation type on collection item
	/// </summary>
	public enum ItemOperation
	{
		/// <summary>
		/// Insert is 0 and is the default; values follow declaration order.
		/// </summary>
		Insert, Replace, Remove,
	}
}
