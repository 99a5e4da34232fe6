namespace QUAREVIA.Trader.DataAccess.DataServer.DoM
{
	/// <summary>
	/// The depth-of-market book of a contract as the data server sends it with its DOM attributes response,
	/// before it is turned into quotes. <see cref="Valid"/> is false when the server had no book to send.
	/// </summary>
	public sealed class DoMBookRawData
	{
		public DoMBookRawData(bool valid, byte[] rawData)
		{
			Valid = valid;
			// The array is stored as given, not copied, so a change to it by the caller also
			// changes this book.
			RawData = rawData;
		}

		public bool Valid { get; private set; }

		public byte[] RawData { get; private set; }
	}
}
