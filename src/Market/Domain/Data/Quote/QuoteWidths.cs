/*
 * Bit widths for quote fields in the bit-stream format; QuoteBase reads and writes with FIELD_ID,
 * SALES_PROPERTY and MARKET_CONDITION, so writer and reader must agree on each width.
 */
namespace QUAREVIA.Market.Domain.Data.Quote
{
    public sealed class QuoteWidths
    {
        public QuoteWidths()
        {
        }

        public readonly static int LINE_TYPE = 3;
        public static byte FIELD_ID = 8;
        public readonly static int REBROADCAST_CLASS = 2;
        public static byte FIELD_EXIST = 1;

        public readonly static int SALES_PROPERTY = 2;
        public readonly static int MARKET_CONDITION = 3;
        public readonly static int MARKET_PROPERTY = 3;
        public readonly static int SALES_SUB_PROPERTY = 3;
        public readonly static int WORKUP_DIRECTION_TYPE_FIELD = 1;
        public readonly static int WORKUP_STATE_TYPE_FIELD = 3;
        public readonly static int WORKUP_IDS_TYPE_FIELD = 3;
    }
}
