/*
 * Keeps one commodity's holidays in two sorted indexes, one keyed by CommodityHolidayId and one
 * keyed by holiday date, and guards both with a recursive reader/writer lock. Single holidays
 * enter through addCommodityHoliday, which fills both indexes. Apply merges a batch of updates by
 * id, then rebuilds the date index and lowers the minimum effective date. The query methods return
 * new CommodityHolidayMetadata objects holding the matching holidays, and the range query
 * binary-searches the date keys. Serialize writes the id, a count and each holiday in date order,
 * and Deserialize reads them back in that order.
 */
using System;
using System.Collections.Generic;
using ReaderWriterLockSlim = System.Threading.ReaderWriterLockSlim;
using LockRecursionPolicy = System.Threading.LockRecursionPolicy;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Core.Utility.Threading;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Sessions
{
    public class CommodityHolidayMetadata : ICommodityHolidayMetadata, ISerializable, IAssignable, ICloneable
    {
        private int _commodityId;
        /// <summary>
        /// Keyed by CommodityHolidayId; Values are in ascending id order, which decides who wins
        /// date clashes when the date index is rebuilt.
        /// </summary>
        private SortedList<int, CommodityHoliday> _commodityHolidays;
        /// <summary>
        /// Keyed by HolidayDate, so it holds at most one holiday per date; Values[0] is the
        /// earliest holiday.
        /// </summary>
        private SortedList<DateTime, CommodityHoliday> _commodityHolidaysByDateTime;

        /// <summary>
        /// Starts at LATEST_TIME so the first SetMinimumEffectiveHolidayDate call can only lower
        /// it; no code path raises it afterwards.
        /// </summary>
        private DateTime _requestedMinimumEffectiveHolidayDate = QUAREVIAEpoch.LATEST_TIME;
        /// <summary>
        /// Recursion is required because Apply holds the write lock while calling
        /// SetMinimumEffectiveHolidayDate, which enters the write lock again.
        /// </summary>
        private readonly ReaderWriterLockSlim _syncRoot = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public CommodityHolidayMetadata(int commodityId)
        {
            _commodityId = commodityId;
            _commodityHolidays = new SortedList<int, CommodityHoliday>();
            _commodityHolidaysByDateTime = new SortedList<DateTime, CommodityHoliday>();
        }

        /// <summary>
        /// Deserialize creates both lists; the lock is already set by its field initializer.
        /// </summary>
        public CommodityHolidayMetadata(byte version, IBitReader reader)
        {
            Deserialize(version, reader);
        }

        public int CommodityId => _commodityId;

        /// <summary>
        /// A view over the id-keyed list in id order, read without taking the lock.
        /// </summary>
        public IList<CommodityHoliday> CommodityHolidays => _commodityHolidays.Values;

        public DateTime MinimumEffectiveHolidayDate
        {
            get
            {
                _syncRoot.EnterReadLock();
                try
                {
                    return _requestedMinimumEffectiveHolidayDate;
                }
                finally
                {
                    _syncRoot.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Takes the smaller of the stored date, minDateTime and the earliest holiday date.
        /// Example: stored day 10, argument day 12, earliest holiday day 5, so the stored date ends
        /// at day 5.
        /// </summary>
        public void SetMinimumEffectiveHolidayDate(DateTime minDateTime)
        {
            _syncRoot.EnterWriteLock();
            try
            {
                if (minDateTime < _requestedMinimumEffectiveHolidayDate)
                {
                    _requestedMinimumEffectiveHolidayDate = minDateTime;
                }
                if (_commodityHolidaysByDateTime.Count > 0 &&
                    _commodityHolidaysByDateTime.Values[0].Holiday.HolidayDate < _requestedMinimumEffectiveHolidayDate)
                {
                    _requestedMinimumEffectiveHolidayDate = _commodityHolidaysByDateTime.Values[0].Holiday.HolidayDate;
                }
            }
            finally
            {
                _syncRoot.ExitWriteLock();
            }
        }

        /// <summary>
        /// Null and CommodityId checks run before the lock is taken, so a rejected holiday never
        /// blocks readers.
        /// </summary>
        public void AddCommodityHoliday(CommodityHoliday commodityHoliday)
        {
            QUAREVIAUtils.VerifyNotNull(commodityHoliday, "commodityHoliday cannot be null");
            QUAREVIAUtils.Verify(commodityHoliday.CommodityId == _commodityId,
                "Invalid CommodityId {0}", commodityHoliday.CommodityId);
            _syncRoot.EnterWriteLock();
            try
            {
                addCommodityHoliday(commodityHoliday);
            }
            finally
            {
                _syncRoot.ExitWriteLock();
            }
        }

        /// <summary>
        /// Merges updates by CommodityHolidayId: an INVALID_TIME date deletes, a known id updates
        /// in place, and an unknown id is added.
        /// </summary>
        public void Apply(ICommodityHolidayMetadata commodityHolidayMetadata)
        {
            QUAREVIAUtils.VerifyArgument(commodityHolidayMetadata != null, "Specified object is not a CommodityHolidayMetadata");
            _syncRoot.EnterWriteLock();
            try
            {
                foreach (var holidayMetadata in commodityHolidayMetadata.CommodityHolidays)
                {
                    // Only the id index is changed here; the date index is rebuilt from it after
                    // the loop.
                    if (holidayMetadata.Holiday.HolidayDate == QUAREVIAEpoch.INVALID_TIME)
                    {
                        _commodityHolidays.Remove(holidayMetadata.CommodityHolidayId);
                    }
                    else
                    {
                        CommodityHoliday oldCommodityHoliday;
                        if (_commodityHolidays.TryGetValue(holidayMetadata.CommodityHolidayId, out oldCommodityHoliday))
                        {
                            // Updating the existing object in place keeps any references already
                            // handed out pointing at current data.
                            oldCommodityHoliday.Assign(holidayMetadata);
                        }
                        else
                        {
                            CommodityHoliday commodityHoliday;
                            // A new id whose date is already held by a different id replaces that
                            // entry, so the id index keeps one holiday for that date.
                            if (_commodityHolidaysByDateTime.TryGetValue(holidayMetadata.Holiday.HolidayDate, out commodityHoliday)
                                && commodityHoliday != null &&
                                commodityHoliday.CommodityHolidayId != holidayMetadata.CommodityHolidayId
                                && commodityHoliday.Holiday.HolidayDate == holidayMetadata.Holiday.HolidayDate)
                            {
                                _commodityHolidays.Remove(commodityHoliday.CommodityHolidayId);
                                Log.Warn("There are commodity holidays with keys existing:{0}, updated:{1} with the same holiday date:{2}",
                                    commodityHoliday.CommodityHolidayId, holidayMetadata.CommodityHolidayId, holidayMetadata.Holiday.HolidayDate);
                            }
                            // The incoming object itself is stored, not a clone.
                            _commodityHolidays.Add(holidayMetadata.CommodityHolidayId, holidayMetadata);
                        }
                    }
                }
                // Rebuilt with the indexer so clashing dates do not throw; iterating in id order
                // means the highest id wins a clashing date.
                _commodityHolidaysByDateTime.Clear();
                foreach (var holidayMetadata in _commodityHolidays.Values)
                {
                    CommodityHoliday commodityHoliday;
                    if (_commodityHolidaysByDateTime.TryGetValue(holidayMetadata.Holiday.HolidayDate, out commodityHoliday))
                    {
                        Log.Warn("There are commodity holidays with keys {0}, {1} with the same holiday date:{2}",
                            commodityHoliday.CommodityHolidayId, holidayMetadata.CommodityHolidayId, holidayMetadata.Holiday.HolidayDate);
                    }
                    _commodityHolidaysByDateTime[holidayMetadata.Holiday.HolidayDate] = holidayMetadata;
                }
                // Passing LATEST_TIME leaves the requested date unchanged and only pulls it down
                // to the earliest remaining holiday.
                SetMinimumEffectiveHolidayDate(QUAREVIAEpoch.LATEST_TIME);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occured during applying commodity holidays");
                // The exception is rethrown after logging, and the finally block still releases
                // the write lock.
                throw;
            }
            finally
            {
                _syncRoot.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns null when there are no holidays at all. Otherwise it returns a possibly empty
        /// set of clones whose dates fall within Start to End inclusive.
        /// </summary>
        public ICommodityHolidayMetadata GetCommodityHolidaysForTimeRange(ITimeRange timeRange)
        {
            _syncRoot.EnterReadLock();
            try
            {
                CommodityHolidayMetadata commodityMetadata = null;
                if (_commodityHolidaysByDateTime.Count != 0)
                {
                    commodityMetadata = new CommodityHolidayMetadata(_commodityId);

                    var holidayIndex = SessionUtils.BinarySearch(_commodityHolidaysByDateTime.Keys, timeRange.Start);
                    if (holidayIndex < 0)
                    {
                        // A negative result is taken as the complement of the insertion point.
                        // Example: with keys on days 3, 7 and 9 and Start on day 5, the search
                        // gives -2, and ~(-2) is 1, which selects day 7.
                        holidayIndex = ~holidayIndex;
                    }
                    for (int i = holidayIndex; i < _commodityHolidaysByDateTime.Values.Count; i++)
                    {
                        CommodityHoliday holiday = _commodityHolidaysByDateTime.Values[i];
                        // The comparison is strict, so a holiday dated exactly at End is still
                        // included.
                        if (timeRange.End < holiday.Holiday.HolidayDate)
                        {
                            break;
                        }
                        // The added object is the result of CommodityHoliday.Clone, not the stored
                        // holiday; AddCommodityHoliday re-checks the commodity id.
                        commodityMetadata.AddCommodityHoliday(holiday.Clone() as CommodityHoliday);
                    }
                }
                return commodityMetadata;
            }
            finally
            {
                _syncRoot.ExitReadLock();
            }
        }

        /// <summary>
        /// Matches on HolidayId, not CommodityHolidayId. Takes the first match in id order and adds
        /// the stored object; the result is never null and holds at most one holiday.
        /// </summary>
        public ICommodityHolidayMetadata GetCommodityHolidaysByHolidayId(int holidayId)
        {
            _syncRoot.EnterReadLock();
            try
            {
                ICommodityHolidayMetadata commodityMetadata = new CommodityHolidayMetadata(_commodityId);

                foreach (CommodityHoliday commodityHoliday in _commodityHolidays.Values)
                {
                    if (commodityHoliday.HolidayId == holidayId)
                    {
                        commodityMetadata.AddCommodityHoliday(commodityHoliday);
                        break;
                    }
                }
                return commodityMetadata;
            }
            finally
            {
                _syncRoot.ExitReadLock();
            }
        }

        /// <summary>
        /// No lock is taken, and the method returns null when the id is absent.
        /// </summary>
        public CommodityHoliday GetCommodityHolidayById(int commodityHolidayId)
        {
            CommodityHoliday commoditySession;
            _commodityHolidays.TryGetValue(commodityHolidayId, out commoditySession);
            return commoditySession;
        }

        #region ISerializable interface

        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();

            _syncRoot.EnterReadLock();
            try
            {
                writer.WriteVarByteULong((ulong)_commodityId);

                // The count comes from the date index, and the holidays are written in date order.
                writer.WriteVarByteULong((ulong)_commodityHolidaysByDateTime.Count);
                foreach (var holiday in _commodityHolidaysByDateTime.Values)
                {
                    // Each holiday is written as a length-prefixed byte array, so Deserialize can
                    // hand it to its own counted reader.
                    writer.WriteCountedByteArray(holiday.Serialize(version).Bytes);
                }
            }
            finally
            {
                _syncRoot.ExitReadLock();
            }

            return writer;
        }

        /// <summary>
        /// No lock is taken; the method replaces both indexes outright and leaves the minimum
        /// effective date unchanged.
        /// </summary>
        public void Deserialize(byte version, IBitReader reader)
        {
            _commodityId = (int) reader.ReadVarByteULong();

            int commodityHolidaysCount = (int) reader.ReadVarByteULong();
            // Capacity is preset from the stored count; holidays later skipped by
            // addCommodityHoliday leave the lists shorter than that count.
            _commodityHolidays = new SortedList<int, CommodityHoliday>(commodityHolidaysCount);
            _commodityHolidaysByDateTime = new SortedList<DateTime, CommodityHoliday>(commodityHolidaysCount);
            for (int i = 0; i < commodityHolidaysCount; i++)
            {
                var holiday = new CommodityHoliday(version, reader.GetCountedReader());
                holiday.CommodityId = _commodityId;
                // After a round trip, each holiday's CommodityHolidayId equals its HolidayId, and
                // its CommodityId is forced to this object's id.
                holiday.CommodityHolidayId = holiday.HolidayId;
                addCommodityHoliday(holiday);                
            }
        }
        #endregion

        #region IAssignable interface

        /// <summary>
        /// Replaces this object's holidays with those of obj, removing entries that obj lacks.
        /// </summary>
        public void Assign(object obj)
        {
            var commodityMetadata = obj as CommodityHolidayMetadata;
            QUAREVIAUtils.VerifyArgument(commodityMetadata != null, "Specified object is not a CommodityHolidayMetadata");
            assign(commodityMetadata, true);
        }
        #endregion

        #region ICloneable interface

        /// <summary>
        /// The copy has the same id and cloned lists, but its minimum effective date stays at
        /// LATEST_TIME. Only the source is locked.
        /// </summary>
        public object Clone()
        {
            var holiday = new CommodityHolidayMetadata(_commodityId);
            _syncRoot.EnterReadLock();
            try
            {
                SessionDescriptorUtility.CloneList(_commodityHolidays, holiday._commodityHolidays);
                SessionDescriptorUtility.CloneList(_commodityHolidaysByDateTime, holiday._commodityHolidaysByDateTime);
            }
            finally
            {
                _syncRoot.ExitReadLock();
            }
            return holiday;
        }
        #endregion

        public override string ToString()
        {
            var str = new ToStringUtility(typeof(CommodityHolidayMetadata));

            str.Append("CommodityId", _commodityId);
            _syncRoot.EnterReadLock();
            try
            {
                // Full holiday details are printed only when verbose logging is on; otherwise just
                // the count.
                if (Log.IsVerboseEnabled)
                {
                    str.Append("CommodityHolidays", _commodityHolidaysByDateTime.Values.EnumerableToString());
                }
                else
                {
                    str.Append("CommodityHolidays", _commodityHolidaysByDateTime.Count);
                }
            }
            finally
            {
                _syncRoot.ExitReadLock();
            }

            return str.ToString();
        }

        /// <summary>
        /// Compares the id and both indexes element by element in order; the minimum effective date
        /// is ignored, and no lock is taken.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var holiday = obj as CommodityHolidayMetadata;
            return holiday != null && _commodityId == holiday._commodityId
                   && _commodityHolidays.Values.ListEquals(holiday._commodityHolidays.Values)
                   && _commodityHolidaysByDateTime.Values.ListEquals(holiday._commodityHolidaysByDateTime.Values);
        }

        private void assign(CommodityHolidayMetadata obj, bool removeExtraObjects)
        {
            QUAREVIAUtils.VerifyArgument(obj != null, "Specified object is not a CommodityHolidayMetadata");
            QUAREVIAUtils.VerifyArgument(_commodityId == obj._commodityId, 
                "Assigned CommodityHolidayMetadata has different CommodityId ({0}) than assignable ({1}).",
                obj._commodityId, _commodityId);

            _syncRoot.EnterWriteLock();
            try
            {
                // removeExtraObjects is passed through to AssignList, which updates the id index
                // from obj.
                SessionDescriptorUtility.AssignList(obj._commodityHolidays, _commodityHolidays, removeExtraObjects);

                // The date index is rebuilt from the id index with the indexer, so duplicate dates
                // keep the highest id rather than throwing.
                _commodityHolidaysByDateTime.Clear();
                foreach (CommodityHoliday holiday in _commodityHolidays.Values)
                {
                    _commodityHolidaysByDateTime[holiday.Holiday.HolidayDate] = holiday;
                }
            }
            finally
            {
                _syncRoot.ExitWriteLock();
            }
        }
        
        /// <summary>
        /// Holidays with no Holiday or an INVALID_TIME date are silently ignored.
        /// </summary>
        private void addCommodityHoliday(CommodityHoliday commodityHoliday)
        {
            if (commodityHoliday.Holiday != null
                && commodityHoliday.Holiday.HolidayDate != QUAREVIAEpoch.INVALID_TIME)
            {
                // Adding to the date index first means a duplicate date throws from SortedList.Add
                // before the id index is touched.
                _commodityHolidaysByDateTime.Add(commodityHoliday.Holiday.HolidayDate, commodityHoliday);
                _commodityHolidays[commodityHoliday.CommodityHolidayId] = commodityHoliday;
            }
        }
    }
}
