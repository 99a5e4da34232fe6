namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers
{
	/// <summary>
	/// The correction messages of the QUAREVIA 2005 line (their <see cref="QUAREVIA2005MsgType"/> values).
	/// </summary>
	public enum QUAREVIA2005MessageType : byte
	{
		/// <summary>
		/// Each member takes its byte value from QUAREVIA2005MsgType, so a correction keeps its
		/// message type's code.
		/// </summary>
		SinglePriceCorrection = QUAREVIA2005MsgType.CustCorrect,
		BidAskCustomizedCorrection = QUAREVIA2005MsgType.CustBACorrect,
		FullVolumeCorrection = QUAREVIA2005MsgType.FullCorrect2005,
		FullBidAskCorrection = QUAREVIA2005MsgType.FullBACorrect2005
	}
}
