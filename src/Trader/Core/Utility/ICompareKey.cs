namespace QUAREVIA.Trader.Core.Utility
{
	
	/// <summary>
	/// Common contract for object which can be compared by specified key value
	/// </summary>
	/// <typeparam name="T">type of key value which argees to exact comparsion</typeparam>
	public interface ICompareKey<T>
	{
		/// <summary>
		/// Key of current object that maight be compared with other keys
		/// </summary>
		T Key { get; }
	}
}
