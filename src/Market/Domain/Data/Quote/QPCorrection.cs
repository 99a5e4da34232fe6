/*
 * Holds a correction to an earlier market quote: the time of the quote being corrected, its
 * exchange sequence number, the kind of correction, and an optional replacement payload that is
 * either a Trade or a BestBidAsk. Serialize writes the fields to a bit stream in a fixed order,
 * and Deserialize reads them back in that same order, so the two methods must always change
 * together. A quote-type byte in the stream tells the reader which payload class to build.
 * CompareTo orders records by the shared time-series comparison first and uses the sequence number
 * only to break ties.
 */
#region

using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

#endregion

namespace QUAREVIA.Market.Domain.Data.Quote
{
    public class QPCorrection : ITimeSeriesData
    {
        #region Constants

        private const ushort USHORT_BITS = 16;
        /// <summary>
        /// Bit width of the operation-type field in the stream, so operation values must fit in
        /// three bits (0 to 7).
        /// </summary>
        private const ushort CORRECTIONOPERATIONTYPE_BITS = 3;
        /// <summary>
        /// Written in place of the quote-type byte when there is no payload, so the reader skips
        /// the payload.
        /// </summary>
        private const byte NO_CORRECTION_DATA = byte.MaxValue;

        #endregion

        private DateTime _correctedQuoteTime;
        private TradeBase _correctionData;
        private DateTime _utcDateTime;
        private CorrectionOperationType _correctionOperationType;
        private CorrectionQuoteType _correctionQuoteType;
        private ushort _exchangeSequenceNumber;

        public QPCorrection(DateTime utcDateTime)
        {
            _utcDateTime = utcDateTime.Truncate();
        }

        public QPCorrection(byte serializationVersion, IBitReader reader)
        {
            Deserialize(serializationVersion, reader);
        }

        public QPCorrection(QPCorrection copy)
        {
            _correctedQuoteTime = copy._correctedQuoteTime;
            _correctionOperationType = copy._correctionOperationType;
            _correctionQuoteType = copy._correctionQuoteType;
            _exchangeSequenceNumber = copy._exchangeSequenceNumber;
            // Any quote type other than Trade is cast to BestBidAsk, so copy's payload must be the
            // concrete type its quote type names.
            if (_correctionQuoteType == CorrectionQuoteType.Trade)
            {
                _correctionData = new Trade((Trade) copy._correctionData);
            }
            else
            {
                _correctionData = new BestBidAsk((BestBidAsk) copy._correctionData);
            }
            _utcDateTime = copy._utcDateTime;
        }

        public DateTime CorrectedQuoteTime
        {
            get { return _correctedQuoteTime; }
            set { _correctedQuoteTime = value; }
        }

        public TradeBase CorrectionData
        {
            get { return _correctionData; }
            set { _correctionData = value; }
        }

        public CorrectionOperationType CorrectionOperationType
        {
            get { return _correctionOperationType; }
            set { _correctionOperationType = value; }
        }

        public CorrectionQuoteType CorrectionQuoteType
        {
            get { return _correctionQuoteType; }
            set { _correctionQuoteType = value; }
        }

        public ushort ExchangeSequenceNumber
        {
            get { return _exchangeSequenceNumber; }
            set { _exchangeSequenceNumber = value; }
        }

        public DateTime UtcDateTime
        {
            get { return _utcDateTime; }
            set { _utcDateTime = value; }
        }

        public IBitWriter Serialize(byte version)
        {
            IBitWriter targetWriter = new BitWriter();
            targetWriter.WriteQUAREVIADateTime(_utcDateTime);
            // The sequence number is written at the full 16 bits, so the whole ushort range
            // survives the round trip.
            targetWriter.WriteUInt(_exchangeSequenceNumber, USHORT_BITS);
            targetWriter.WriteQUAREVIADateTime(_correctedQuoteTime);
            if (_correctionData != null)
            {
                // The type byte comes before the counted payload bytes so that Deserialize can
                // choose the class and then read exactly that payload's length.
                targetWriter.WriteByte((byte) _correctionQuoteType);
                targetWriter.WriteCountedByteArray(_correctionData.Serialize(version).Bytes);
            }
            else
            {
                targetWriter.WriteByte(NO_CORRECTION_DATA);
            }
            // The operation type comes after the variable-length payload and is read back last as
            // well.
            targetWriter.WriteUInt((uint) _correctionOperationType, CORRECTIONOPERATIONTYPE_BITS);
            return targetWriter;
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            _utcDateTime = reader.ReadQUAREVIADateTime();
            _exchangeSequenceNumber = (ushort) reader.ReadUInt(USHORT_BITS);
            _correctedQuoteTime = reader.ReadQUAREVIADateTime();
            // When this byte is the sentinel 255, or any other value that is neither Trade nor
            // BestBidAsk, no payload is read and _correctionData is left as it was.
            _correctionQuoteType = (CorrectionQuoteType) reader.ReadByte();
            if (_correctionQuoteType == CorrectionQuoteType.Trade)
            {
                _correctionData = new Trade(version, reader.GetCountedReader());
            }
            else if (_correctionQuoteType == CorrectionQuoteType.BestBidAsk)
            {
                _correctionData = new BestBidAsk(version, reader.GetCountedReader());
            }
            _correctionOperationType = (CorrectionOperationType) reader.ReadUInt(CORRECTIONOPERATIONTYPE_BITS);
        }

        public int CompareTo(object obj)
        {
            // Example: if the comparer returns 0 and this record has sequence 5 while obj has 7,
            // the result is -1, so this record sorts first.
            int r = TimeSeriesDataComparer.Compare(this, obj);
            if (r != 0)
            {
                return r;
            }
            // If obj is not a QPCorrection and the comparer returns 0, the method returns 0.
            var q = obj as QPCorrection;
            if (q != null)
            {
                if (q._exchangeSequenceNumber > _exchangeSequenceNumber)
                {
                    return -1;
                }
                if (q._exchangeSequenceNumber < _exchangeSequenceNumber)
                {
                    return 1;
                }
            }

            return 0;
        }
    }
}
