namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages
{
	/// <summary>
	/// Values are explicit and sparse: 2 and 4 to 13 are unused.
	/// </summary>
	public enum LineType // corresponds to what cmdwatch expects on the command line	
	{
		Buffalo = 0   	   , 
		QUAREVIA2005 =	1,			//!< QUAREVIA 2005
		QUAREVIA2013 =	3,			//!< QUAREVIA 2013
		PacketServer   =	14	   , //!< a currently defunct line type
		SBInjected = 15			//!< secbuf
	}
}
