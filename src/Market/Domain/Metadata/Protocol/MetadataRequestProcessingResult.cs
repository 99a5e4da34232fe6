/*
 * Outcome of processing a metadata request: a result code and an error text. It defaults to
 * SuccessfullyDone with an empty text, and its setters let MetadataResponse.SetError change it in
 * place. It is written as one byte for the code, followed by the text through WriteString.
 */
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class MetadataRequestProcessingResult : ISerializable
    {
        private MetadataRequestProcessingResultCode _processingCode;
        /// <summary>
        /// Starts empty rather than null, though the full constructor can still store whatever text
        /// it is given.
        /// </summary>
        private string _errorText = string.Empty;

        public MetadataRequestProcessingResult()
            : this(MetadataRequestProcessingResultCode.SuccessfullyDone, string.Empty)
        {
        }

        public MetadataRequestProcessingResult(MetadataRequestProcessingResultCode processingErrorCode,
                                              string errorText)
        {
            _processingCode = processingErrorCode;
            _errorText = errorText;
        }

        public MetadataRequestProcessingResult(byte version, IBitReader reader)
        {
            Deserialize(version, reader);
        }

        public MetadataRequestProcessingResultCode ProcessingCode
        {
            get { return _processingCode; }
            set { _processingCode = value; }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set { _errorText = value; }
        }


        public override string ToString()
        {
            return new ToStringUtility(typeof(MetadataRequestProcessingResult))
                .Append("ProcessingCode", _processingCode)
                .Append("ErrorText", _errorText)
                .ToString();
        }

        public override bool Equals(object obj)
        {
            if (this == obj) return true;
            MetadataRequestProcessingResult other = obj as MetadataRequestProcessingResult;
            // Text is compared with string ==, which is ordinal and case-sensitive, so texts
            // differing only in case are unequal.
            return other != null && _processingCode == other._processingCode && _errorText == other._errorText;
        }
        
        public void Deserialize(byte version, IBitReader reader)
        {
            // The code is one byte, read before the text in the same order Serialize writes them.
            _processingCode = (MetadataRequestProcessingResultCode) reader.ReadByte();
            _errorText = reader.ReadString();
        }

        public IBitWriter Serialize(byte version)
        {
            BitWriter writer = new BitWriter();
            writer.WriteByte((byte) _processingCode);
            writer.WriteString(_errorText);
            return writer;
        }
    }
}
