namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Factories
{
	using Core.MemoryMapping;
	using Protocol.MasterTable;

	/// <summary>
	/// Internal factory. The element it returns accepts a master table visitor that handles
	/// contract or commodity data.
	/// </summary>
	internal interface IMasterTableElementFactory
	{
		/// <summary>
		/// Reads data from binary stream into specific data object. 
		/// </summary>
		/// <param name="header">Synchronizes data objects with contents</param>
		/// <param name="reader">Stream to read data from.</param>
		IMasterTableData CreateElement(InfoEntityHeader header, MemoryBinaryReader reader);
	}
}
