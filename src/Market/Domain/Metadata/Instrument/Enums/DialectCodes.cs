namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
    /// <summary>
    /// Dialects provide CodeLabelPairs in specific languages.  The iterator for determining the number
    /// of CodeLabelPairs is equal to the dialect code(s) for generating
    /// the label fields.
    /// </summary>
    public class DialectCodes
    {
        //@X; coded long; 4; 0-255; Code for specific dialect
        public const byte QUAREVIA_DIALECT = 0;
        //DTN=1
        //InQuote reserved 2
        public const byte DTN_DIALECT = 1;
        /// <summary>
        /// Code 2 is skipped because it is reserved. New dialects must stay within 0-255 since the
        /// codes are bytes.
        /// </summary>
        public const byte FUTURESOURCE_DIALECT = 3;
        public const byte QTMC_DIALECT = 4;
        public const byte JAPANESE_DIALECT = 5;
        public const byte CME_DIALECT = 6;
        public const byte REUTERS_DIALECT = 7;
        public const byte CHINA_DIALECT = 8;

    }
}
