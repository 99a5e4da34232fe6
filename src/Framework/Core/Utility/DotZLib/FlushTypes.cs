namespace QUAREVIA.Framework.Core.Utility.DotZLib
{
	/// <summary>
	/// Implicit values 0 to 5 must stay in this order to match the zlib flush constants named on
	/// each member.
	/// </summary>
	public enum FlushTypes:int
	{
		/// <summary>
		/// 0: Z_NO_FLUSH
		/// </summary>
		None, 
		/// <summary>
		/// 1: Z_PARTIAL_FLUSH
		/// </summary>
		Partial, 
		/// <summary>
		/// 2: Z_SYNC_FLUSH
		/// </summary>
		Sync, 
		/// <summary>
		/// 3: Z_FULL_FLUSH
		/// </summary>
		Full, 
		/// <summary>
		/// 4: Z_FINISH
		/// </summary>
		Finish, 
		/// <summary>
		/// 5: Z_BLOCK
		/// </summary>
		Block
	}
}
