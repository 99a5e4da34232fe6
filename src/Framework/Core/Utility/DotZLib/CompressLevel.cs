namespace QUAREVIA.Framework.Core.Utility.DotZLib
{
	/// <summary>
	/// Values match zlib's level argument: -1 picks the library default, 0 stores without
	/// compressing, and 1 to 9 trade speed for size.
	/// </summary>
	public enum CompressLevel:int
	{
		/// <summary>
		/// -1
		/// </summary>
		Default=-1, 

		/// <summary>
		/// 0
		/// </summary>
		None=0, 

		/// <summary>
		/// 9
		/// </summary>
		Best=9, 

		/// <summary>
		/// 1
		/// </summary>
		Fastest=1, 

		/// <summary>
		/// 2
		/// </summary>
		Level_2=2, 

		/// <summary>
		/// 3
		/// </summary>
		Level_3=3, 

		/// <summary>
		/// 4
		/// </summary>
		Level_4=4, 

		/// <summary>
		/// 5
		/// </summary>
		Level_5=5, 

		/// <summary>
		/// 6
		/// </summary>
		Level_6=6, 

		/// <summary>
		/// 7
		/// </summary>
		Level_7=7, 

		/// <summary>
		/// 8
		/// </summary>
		Level_8=8
	}
}
