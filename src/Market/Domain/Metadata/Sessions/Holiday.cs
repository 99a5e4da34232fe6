/*
 * Holds one holiday's id, name and date, writes and reads them in that fixed order, and supports
 * copying values between instances with the same id, cloning, and value equality.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Sessions
{
    public sealed class Holiday : ISerializable, IAssignable, ICloneable
    {
        private int _holidayId;
        private string _holidayName;
        private DateTime _holidayDate;

        public Holiday(int holidayId, string holidayName, DateTime holidayDate)
        {
            _holidayId = holidayId;
            _holidayName = holidayName;
            _holidayDate = holidayDate;
        }

        /// <summary>
        /// Deserialize supplies every field, so the reader must be positioned at a block written by
        /// Serialize.
        /// </summary>
        public Holiday(byte version, IBitReader reader)
        {
            Deserialize(version, reader);
        }

        public int HolidayId  => _holidayId;

        public string HolidayName => _holidayName;

        public DateTime HolidayDate => _holidayDate;

        #region ISerializable interface

        /// <summary>
        /// Writes the id as a variable-length number, then the name, then the date; Deserialize
        /// must read them in the same order.
        /// </summary>
        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();

            writer.WriteVarByteULong((ulong)_holidayId);
            writer.WriteString(_holidayName);
            writer.WriteQUAREVIADate(_holidayDate);
            return writer;
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            _holidayId = (int) reader.ReadVarByteULong();
            _holidayName = reader.ReadString();
            _holidayDate = reader.ReadQUAREVIADate();
        }
        #endregion

        #region IAssignable interface

        public void Assign(object obj)
        {
            var holiday = obj as Holiday;
            QUAREVIAUtils.VerifyArgument(holiday != null, "Specified object is not a Holiday");
            assign(holiday);
        }

        /// <summary>
        /// The id acts as identity and is never changed here; only name and date are copied, and a
        /// mismatched id throws before anything changes.
        /// </summary>
        private void assign(Holiday obj)
        {
            QUAREVIAUtils.VerifyArgument(_holidayId == obj._holidayId, 
                "Assigned Holiday has different HolidayId ({0}) than assignable ({1}).",
                obj._holidayId, _holidayId);
            _holidayName = obj._holidayName;
            _holidayDate = obj._holidayDate;
        }
        #endregion

        #region ICloneable interface

        /// <summary>
        /// Strings are immutable and DateTime is a value type, so sharing them gives an independent
        /// copy.
        /// </summary>
        public object Clone()
        {
            return new Holiday(_holidayId, _holidayName, _holidayDate);
        }
        #endregion

        public override string ToString()
        {
            var str = new ToStringUtility(typeof(Holiday));

            str.Append("HolidayId", _holidayId);
            str.Append("HolidayName", _holidayName);
            str.Append("HolidayDate", _holidayDate);

            return str.ToString();
        }

        /// <summary>
        /// Equal only when id, name and date all match; the name is compared by value, not by
        /// reference.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var holiday = obj as Holiday;
            return holiday != null && _holidayId == holiday._holidayId 
                && _holidayName == holiday._holidayName && _holidayDate == holiday._holidayDate;
        }
    }
}
