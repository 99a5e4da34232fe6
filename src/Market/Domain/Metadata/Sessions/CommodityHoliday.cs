/*
 * Link between a commodity and a holiday: a holiday id, a flag for whether the daily bar continues
 * through it, and the Holiday object itself. It can be built from ids or read from a bit stream.
 * It supports copying another instance's state (Assign) and deep cloning of the Holiday (Clone).
 * Only the flag and the Holiday travel on the wire. After deserialization the holiday id is taken
 * from the Holiday, while the commodity and link ids keep their default of zero until set through
 * their properties.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Sessions
{
    public sealed class CommodityHoliday : ISerializable, IAssignable, ICloneable
    {
        private int _commodityHolidayId;
        private int _commodityId;
        private int _holidayId;
        private Holiday _holiday;
        private bool _isDailyBarContinuing;

        #region Constructors

        /// <summary>
        /// The Holiday is not set here. It must be assigned through the Holiday property before
        /// Serialize or Clone, which both dereference it.
        /// </summary>
        public CommodityHoliday(int commodityHolidayId, int commodityId, int holidayId, bool isDailyBarContinuing)
        {
            _commodityHolidayId = commodityHolidayId;
            _commodityId = commodityId;
            _holidayId = holidayId;
            _isDailyBarContinuing = isDailyBarContinuing;
        }

        /// <summary>
        /// Reads the same layout Serialize writes: the flag, then the Holiday as a length-prefixed
        /// block.
        /// </summary>
        public CommodityHoliday(byte version, IBitReader reader)
        {
            Deserialize(version, reader);
        }

        #endregion Constructors

        public int CommodityHolidayId
        {
            get { return _commodityHolidayId; }
            set { _commodityHolidayId = value; }
        }

        public int CommodityId
        {
            get { return _commodityId; }
            set { _commodityId = value; }
        }

        public int HolidayId
        {
            get { return _holidayId; }
        }

        public bool IsDailyBarContinuing
        {
            get { return _isDailyBarContinuing; }
        }

        public Holiday Holiday
        {
            get { return _holiday; }
            set { _holiday = value; }
        }

        #region ISerializable Members

        public IBitWriter Serialize(byte version)
        {
            IBitWriter buffer = new BitWriter();

            buffer.WriteBool(_isDailyBarContinuing);

            // The Holiday is written as a counted byte array, so the reader can hand Holiday a
            // sub-reader bounded to exactly those bytes. The order must match Deserialize: flag
            // first, then this block.
            buffer.WriteCountedByteArray(_holiday.Serialize(version).Bytes);

            return buffer;
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            _isDailyBarContinuing = reader.ReadBool();

            // GetCountedReader consumes the length-prefixed block written by Serialize. The
            // holiday id is then taken from the Holiday, because the id itself is not on the wire.
            _holiday = new Holiday(version, reader.GetCountedReader());
            _holidayId = _holiday.HolidayId;
        }

        #endregion ISerializable Members

        #region IAssignable Members
        public void Assign(object obj)
        {
            CommodityHoliday assignable = obj as CommodityHoliday;

            // Objects of any other type, and null, are rejected before any field is touched.
            QUAREVIAUtils.VerifyArgument(
                (assignable != null),
                "Specified object is not a CommodityHoliday");

            assign(assignable);
        }

        private void assign(CommodityHoliday obj)
        {
            // Assignment is allowed only between records with the same CommodityHolidayId. Every
            // other field, including the commodity id, is overwritten.
            QUAREVIAUtils.VerifyArgument(_commodityHolidayId == obj._commodityHolidayId,
                "Assigned Holiday has different CommodityHolidayId ({0}) than assignable ({1}).", obj._commodityHolidayId, _commodityHolidayId);

            _holidayId = obj.HolidayId;
            _commodityId = obj._commodityId;
            _isDailyBarContinuing = obj._isDailyBarContinuing;
            // The Holiday reference is shared with the source, not cloned, unlike in Clone.
            _holiday = obj._holiday;
        }
        #endregion IAssignable Members

        #region ICloneable Members

        public object Clone()
        {
            // The Holiday is cloned, so the copy can be changed without affecting this instance.
            return new CommodityHoliday(_commodityHolidayId, _commodityId, _holidayId,
                                         IsDailyBarContinuing)
                       {
                           Holiday = _holiday.Clone() as Holiday
                       };
        }

        #endregion ICloneable Members

        #region Object overrides

        public override string ToString()
        {
            // CommodityHolidayId is not included in the text output.
            ToStringUtility str = new ToStringUtility(typeof(CommodityHoliday));
            str.Append("CommodityId", _commodityId);
            str.Append("HolidayId", _holidayId);
            str.Append("IsDailyBarContinuing", _isDailyBarContinuing);
            str.Append("Holiday", _holiday);
            return str.ToString();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"></see> is equal
        /// to the current <see cref="T:System.Object"></see>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"></see> to compare with
        /// the current <see cref="T:System.Object"></see>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"></see> is equal to the current
        /// <see cref="T:System.Object"></see>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            CommodityHoliday other = obj as CommodityHoliday;
            if (other == null)
                return false;

            // CommodityHolidayId takes no part in equality: two links with different ids but the
            // same holiday, commodity, flag and Holiday compare equal.
            return _holidayId == other._holidayId &&
                   _commodityId == other._commodityId &&
                   _isDailyBarContinuing == other._isDailyBarContinuing &&
                   _holiday.Equals(other._holiday);
        }

        #endregion Object overrides
    }
}
