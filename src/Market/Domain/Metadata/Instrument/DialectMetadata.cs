/*
 * Holds a dialect code with its display name and instrument description, and turns them into and
 * out of the bit protocol. The reader constructor reads the byte and the two strings in exactly
 * the order Serialize writes them, so the two must change together. Both accept a version argument
 * but do not consult it.
 */
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    public class DialectMetadata
    {
        public readonly string DisplayName = string.Empty;
        public readonly string InstrumentDescription = string.Empty;
        public readonly byte DialectCode;
        #region Ctors

            /// <summary>
            /// Null names or descriptions become empty strings, so fields built through this
            /// constructor are never null.
            /// </summary>
            public DialectMetadata(byte dialectCode, string displayName, string instrumentDescription)
            {
                DisplayName = displayName ?? "";
                InstrumentDescription = instrumentDescription ?? "";
                DialectCode = dialectCode;
            }

            public DialectMetadata(byte version, IBitReader reader)
            {
                DialectCode = reader.ReadByte();
                DisplayName = reader.ReadString();
                InstrumentDescription = reader.ReadString();
            }
        #endregion
        #region Serialization
            public IBitWriter Serialize(byte version)
            {
                // Each call builds a fresh writer and fills it with the code, then the display
                // name, then the description.
                var writer = new BitWriter();
                ((IBitWriter) writer).WriteByte(DialectCode);
                ((IBitWriter) writer).WriteString(DisplayName);
                ((IBitWriter) writer).WriteString(InstrumentDescription);
                return writer;
            }
        #endregion

            #region ToString
            public override string ToString()
            {
                return new ToStringUtility(typeof(DialectMetadata)).Append("DialectCode", DialectCode)
                    .Append("DisplayName", DisplayName)
                    .Append("InstrumentDescription", InstrumentDescription).ToString();
            }
            #endregion
            #region Equals

            /// <summary>
            /// Equal only to another DialectMetadata with the same code and the same two strings
            /// compared by value; a null or differently typed argument gives false.
            /// </summary>
            public override bool Equals(object obj)
            {
                var dMeta = obj as DialectMetadata;
                if (dMeta == null)
                {
                    return false;
                }
                if (DialectCode != dMeta.DialectCode)
                {
                    return false;
                }
                if (DisplayName != dMeta.DisplayName)
                {
                    return false;
                }
                if (InstrumentDescription != dMeta.InstrumentDescription)
                {
                    return false;
                }
                return true;
            }
            #endregion
    }
}
