/*
 * Holds the header state that the parser carries from one depth-of-market message to the next,
 * including the part index and total of a continued sequence. ClearData resets it to a single,
 * non-continued CLEAR message.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages
{
	/// <summary>
	/// Structure of QUAREVIA_DOM header
	/// </summary>
    internal sealed class DomMessage
	{
		internal enum DomMessageTypes 
		{
			DOM_MSG_TYPE            = 0x60,
			DOM_IMPLIED_MSG_TYPE    = 0x62
		};

		internal enum DomMessageSubTypes
		{
			CLEAR       = 0x00, 
			BITMAP      = 0x01, 
			VARIABLE    = 0x02, 
			SINGLE      = 0x03, 
			DOUBLE      = 0x04
		};

		public DomMessageSubTypes SubType;
		public int Length;
		public int InvariantId;
        public bool Continuation;

        public bool FullReplacement;

        public int CurrentIndex;
        public int TotalMessages;
 
        public DomMessage()
        {
            ClearData();
        }

        /// <summary>
        /// Returns the fewest bytes that hold val unchanged. For example, 300 (0x12C) fails the
        /// one-byte mask but matches 0xFFFF, giving 2; any negative value has its high bits set and
        /// gives 4.
        /// </summary>
        public static int NumBytesNeeded(int val)
        {
            if (val == (val & 0x000000FF))
				return 1;
			else if (val == ((val & 0x0000FFFF)))
				return 2;
			else if (val == ((val & 0x00FFFFFF)))
				return 3;
			else 
				return 4;
        }

        public void ClearData()
        {
            Length              = 0;
            InvariantId         = 0;
            Continuation        = false;
            FullReplacement     = false;
            SubType             = DomMessageSubTypes.CLEAR;
            // Index and total both set to 1 make the next message count as a complete, single-part
            // book.
            CurrentIndex        = 1;
            TotalMessages       = 1;
        }
	}
}
