namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	using Enums;

	/// <summary>
	/// The head of an entry of a master table answer: which kind of data the entry holds.
	/// </summary>
	internal struct InfoEntityHeader
	{
		/// <summary>
		/// The only field kept of the head: the kind of data the entry holds.
		/// </summary>
		public MTDataType DataType;
	}
}
