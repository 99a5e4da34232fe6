namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	public static class MessageConstants
	{
		public const byte SECMSGTYPE = 0xEC;
		/// <summary>
		/// These magic values tell client messages apart from packet server requests.
		/// </summary>
		public const uint ClientMessageMagic = 0xFFCBA5F5;
		public const uint PacketServerRequestMagic = 0xF1FC5AA5;
		public const int SUB_TYPE_OFFSET = 3;
		public const int INSERT_MSG = 127;	// offset of field to insert data msgs (always 127 as of this writing)
		public const int STS_DL_N_DATA = 85;	//	Secbuf holds DL num and data
	}
}
