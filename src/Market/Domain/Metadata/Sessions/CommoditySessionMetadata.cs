/*
 * Keeps one commodity's session groups in two sorted indexes, one keyed by group id and one keyed
 * by effective start time, and guards them with a recursive reader-writer lock. Groups whose start
 * is the invalid time stay in the id index but are left out of the time index. Adding, merging,
 * assigning, cloning and deserializing all extend or rebuild both indexes and then fold the
 * earliest group start into the minimum effective start date. Range queries walk the time index to
 * build a new instance holding clones of the overlapping groups, and serialization writes the id
 * index in id order.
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
    public sealed class CommoditySessionMetadata : ICommoditySessionMetadata, ISerializable, IAssignable, ICloneable
    {
        private int _commodityId;
        /// <summary>
        /// Keyed by SessionGroupId; SortedList.Add throws on a duplicate key, so each id appears
        /// once.
        /// </summary>
        private SortedList<int, SessionGroup> _sessionGroups;
        /// <summary>
        /// Keyed by effective start, so two dated groups sharing a start time cannot both be
        /// indexed; used for range lookups and for finding the earliest start.
        /// </summary>
        private SortedList<DateTime, SessionGroup> _sessionGroupsByDateTime;

        /// <summary>
        /// Starts at the latest time so the first smaller request or group start replaces it; later
        /// updates only ever move it earlier.
        /// </summary>
        private DateTime _requestedMinimumEffectiveStartDate = QUAREVIAEpoch.LATEST_TIME;
        /// <summary>
        /// Recursion is allowed because Apply and assign call SetMinimumEffectiveStartDate, which
        /// enters the write lock again while they already hold it; without it those calls would
        /// throw.
        /// </summary>
        private readonly ReaderWriterLockSlim _syncRoot = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public CommoditySessionMetadata(int commodityId)
        {
            _commodityId = commodityId;
            _sessionGroups = new SortedList<int, SessionGroup>();
            _sessionGroupsByDateTime = new SortedList<DateTime, SessionGroup>();
        }

        /// <summary>
        /// Field initializers run before this body, so the lock and the minimum date already exist
        /// when Deserialize fills the indexes.
        /// </summary>
        public CommoditySessionMetadata(byte version, IBitReader reader)
        {
            Deserialize(version, reader);
        }

        public int CommodityId => _commodityId;

        public IList<SessionGroup> SessionGroups => _sessionGroups.Values;

        public IList<SessionGroup> SortedSessionGroups
        {
            get
            {
                _syncRoot.EnterReadLock();
                IList<SessionGroup> result = _sessionGroupsByDateTime.Values;
                _syncRoot.ExitReadLock();

                return result;
            }
        }

        public DateTime MinimumEffectiveStartDate
        {
            get
            {
                _syncRoot.EnterReadLock();
                try
                {
                    return _requestedMinimumEffectiveStartDate;
                }  
                finally
                {
                    _syncRoot.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Lowers the stored minimum to the smaller of minDateTime and the earliest indexed group
        /// start; it never raises it, so passing the latest time just folds in the earliest group.
        /// Example: stored Mar 1, groups starting Feb 1 and Apr 1, argument Mar 15 gives Feb 1.
        /// </summary>
        public void SetMinimumEffectiveStartDate(DateTime minDateTime)
        {
            _syncRoot.EnterWriteLock();
            try
            {
                if (minDateTime < _requestedMinimumEffectiveStartDate)
                {
                    _requestedMinimumEffectiveStartDate = minDateTime;
                }
                if (_sessionGroupsByDateTime.Count > 0
                    && _sessionGroupsByDateTime.Values[0].EffectiveTimeRange.Start < _requestedMinimumEffectiveStartDate)
                {
                    _requestedMinimumEffectiveStartDate = _sessionGroupsByDateTime.Values[0].EffectiveTimeRange.Start;
                }
            }
            finally
            {
                 _syncRoot.ExitWriteLock();
            }
        }

        /// <summary>
        /// Validates before locking, so a null group or one for another commodity throws without
        /// touching either index.
        /// </summary>
        public void AddSessionGroup(SessionGroup sessionGroup)
        {
            QUAREVIAUtils.VerifyNotNull(sessionGroup, "SessionGroup cannot be null");
            QUAREVIAUtils.Verify(sessionGroup.CommodityId == _commodityId, 
                "Invalid CommodityId {0}", sessionGroup.CommodityId);
            _syncRoot.EnterWriteLock();
            try
            {
                addSessionGroup(sessionGroup);
            }
            finally
            {
                _syncRoot.ExitWriteLock();
            }
        }

        /// <summary>
        /// Merges another metadata's groups by id: a group whose start is the invalid time removes
        /// the matching id, an existing id is updated in place via Assign, and a new id is added by
        /// reference.
        /// </summary>
        public void Apply(ICommoditySessionMetadata sessionMetadata)
        {
            QUAREVIAUtils.VerifyArgument(sessionMetadata != null, "Specified object is not a CommoditySessionMetadata");
            _syncRoot.EnterWriteLock();
            try
            {
                foreach (var sessionGroupMetadata in sessionMetadata.SessionGroups)
                {
                    if (sessionGroupMetadata.EffectiveTimeRange.Start == QUAREVIAEpoch.INVALID_TIME)
                    {
                        _sessionGroups.Remove(sessionGroupMetadata.SessionGroupId);
                    }
                    else
                    {
                        SessionGroup oldSessionGroup;
                        if (_sessionGroups.TryGetValue(sessionGroupMetadata.SessionGroupId, out oldSessionGroup))
                        {
                            oldSessionGroup.Assign(sessionGroupMetadata);
                        }
                        else
                        {
                            _sessionGroups.Add(sessionGroupMetadata.SessionGroupId, sessionGroupMetadata);
                        }
                    }
                }
                // The time index is rebuilt from scratch because updated groups may have moved
                // their start time; only valid starts are indexed.
                _sessionGroupsByDateTime.Clear();
                foreach (var sessionGroupMetadata in _sessionGroups.Values)
                {
                    if (sessionGroupMetadata.EffectiveTimeRange.Start != QUAREVIAEpoch.INVALID_TIME)
                    {
                        _sessionGroupsByDateTime.Add(sessionGroupMetadata.EffectiveTimeRange.Start, sessionGroupMetadata);
                    }
                }
                // Re-enters the write lock, as the recursion policy permits, to fold the new
                // earliest start into the minimum.
                SetMinimumEffectiveStartDate(QUAREVIAEpoch.LATEST_TIME);
            }
            finally
            {
                _syncRoot.ExitWriteLock();
            }            
        }

        /// <summary>
        /// Returns null when no group has a valid start; otherwise a new instance holding clones of
        /// each group whose effective range reaches into timeRange.
        /// </summary>
        public ICommoditySessionMetadata GetSessionGroupsForTimeRange(ITimeRange timeRange)
        {
            _syncRoot.EnterReadLock();
            try
            {
                CommoditySessionMetadata commodityMetadata = null;
                if (_sessionGroupsByDateTime.Count != 0)
                {
                    commodityMetadata = new CommoditySessionMetadata(_commodityId);

                    int sessionGroupIndex = SessionUtils.BinarySearch(_sessionGroupsByDateTime.Keys, timeRange.Start);
                    // A miss yields the complement of the insertion point. Example: starts Jan 1,
                    // Feb 1, Mar 1 and a range Feb 15 to Mar 10 give index 2.
                    if (sessionGroupIndex < 0)
                    {
                        sessionGroupIndex = ~sessionGroupIndex;
                    }
                    // The group just before the index started earlier and is included only if it
                    // is still in effect at timeRange.Start; in the example the Feb 1 group is
                    // kept if it ends on or after Feb 15.
                    if (sessionGroupIndex > 0)
                    {
                        if (timeRange.Start <= _sessionGroupsByDateTime.Values[sessionGroupIndex - 1].EffectiveTimeRange.End)
                        {
                            commodityMetadata.AddSessionGroup(
                                _sessionGroupsByDateTime.Values[sessionGroupIndex - 1].Clone() as SessionGroup);
                        }
                    }
                    // Groups from the index on start at or after timeRange.Start; the scan stops
                    // at the first one starting after timeRange.End, so the Mar 1 group in the
                    // example is included.
                    for (int i = sessionGroupIndex; i < _sessionGroupsByDateTime.Values.Count; i++)
                    {
                        SessionGroup sg = _sessionGroupsByDateTime.Values[i];
                        if (timeRange.End < sg.EffectiveTimeRange.Start)
                        {
                            break;
                        }
                        commodityMetadata.AddSessionGroup(sg.Clone() as SessionGroup);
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
        /// Returns null when the id is unknown; reads the id index without taking the lock.
        /// </summary>
        public SessionGroup GetSessionGroupById(int sessionGroupId)
        {
            SessionGroup sessionGroup;
            _sessionGroups.TryGetValue(sessionGroupId, out sessionGroup);
            return sessionGroup;
        }

        #region ISerializable interface

        /// <summary>
        /// Layout: commodity id, group count, then each group as a length-prefixed block in id
        /// order; Deserialize reads the same order back.
        /// </summary>
        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();

            _syncRoot.EnterReadLock();
            try
            {
                writer.WriteVarByteULong((ulong)_commodityId);

                writer.WriteVarByteULong((ulong)_sessionGroups.Count);
                foreach (var sessionGroup in _sessionGroups.Values)
                {
                    writer.WriteCountedByteArray(sessionGroup.Serialize(version).Bytes);
                }
            }
            finally
            {
                _syncRoot.ExitReadLock();
            }

            return writer;
        }

        /// <summary>
        /// Replaces both indexes with lists sized to the stored count and stamps each group with
        /// this commodity id before indexing it; a duplicate id or dated start in the stream makes
        /// the add throw.
        /// </summary>
        public void Deserialize(byte version, IBitReader reader)
        {
            _commodityId = (int) reader.ReadVarByteULong();

            int commoditySessionsCount = (int) reader.ReadVarByteULong();
            _sessionGroups = new SortedList<int, SessionGroup>(commoditySessionsCount);
            _sessionGroupsByDateTime = new SortedList<DateTime, SessionGroup>(commoditySessionsCount);
            for (int i = 0; i < commoditySessionsCount; i++)
            {
                var session = new SessionGroup(version, reader.GetCountedReader());
                session.CommodityId = _commodityId;
                addSessionGroup(session);
            }
            SetMinimumEffectiveStartDate(QUAREVIAEpoch.LATEST_TIME);
        }
        #endregion

        #region IAssignable interface

        /// <summary>
        /// Accepts only a CommoditySessionMetadata and passes true for removeExtraObjects.
        /// </summary>
        public void Assign(object obj)
        {
            var commodityMetadata = obj as CommoditySessionMetadata;
            QUAREVIAUtils.VerifyArgument(commodityMetadata != null, "Specified object is not a CommoditySessionMetadata");
            assign(commodityMetadata, true);
        }
        #endregion

        #region ICloneable interface

        public object Clone()
        {
            var session = new CommoditySessionMetadata(_commodityId);
            _syncRoot.EnterReadLock();
            try
            {
                // Both indexes are filled separately from the source's two lists while the
                // source's read lock is held.
                SessionDescriptorUtility.CloneList(_sessionGroups, session._sessionGroups);
                SessionDescriptorUtility.CloneList(_sessionGroupsByDateTime, session._sessionGroupsByDateTime);
            }
            finally
            {
                _syncRoot.ExitReadLock();
            }
            // The clone's minimum is recomputed from its own groups, so an earlier requested
            // minimum on the source is not carried over.
            session.SetMinimumEffectiveStartDate(QUAREVIAEpoch.LATEST_TIME);
            return session;
        }
        #endregion

        public override string ToString()
        {
            var str = new ToStringUtility(typeof(CommoditySessionMetadata));

            str.Append("CommodityId", _commodityId);
            _syncRoot.EnterReadLock();
            try
            {
                // Verbose logging lists every group; otherwise only the group count is printed.
                if (Log.IsVerboseEnabled)
                {
                    str.Append("SessionGroups", _sessionGroups.Values.EnumerableToString());
                }
                else
                {
                    str.Append("SessionGroups", _sessionGroups.Count);
                }
            }
            finally
            {
                _syncRoot.ExitReadLock();
            }

            return str.ToString();
        }

        /// <summary>
        /// Equal when the commodity id matches and the groups compare equal in id order; the
        /// minimum date is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var session = obj as CommoditySessionMetadata;
            return session != null && _commodityId == session._commodityId
                && _sessionGroups.Values.ListEquals(session._sessionGroups.Values);
        }
        
        /// <summary>
        /// Checks that the commodity ids match before locking, copies the source's id index into
        /// this one, then rebuilds the time index and minimum the same way Apply does.
        /// </summary>
        private void assign(CommoditySessionMetadata obj, bool removeExtraObjects)
        {
            QUAREVIAUtils.VerifyArgument(obj != null, "Specified object is not a CommoditySessionMetadata");
            QUAREVIAUtils.VerifyArgument(_commodityId == obj._commodityId, 
                "Assigned CommoditySessionMetadata has different CommodityId ({0}) than assignable ({1}).",
                obj._commodityId, _commodityId);
            _syncRoot.EnterWriteLock();
            try
            {
                SessionDescriptorUtility.AssignList(obj._sessionGroups, _sessionGroups, removeExtraObjects);

                _sessionGroupsByDateTime.Clear();                
                foreach (var sessionGroup in _sessionGroups.Values)
                {
                    if (sessionGroup.EffectiveTimeRange.Start != QUAREVIAEpoch.INVALID_TIME)
                    {
                        _sessionGroupsByDateTime.Add(sessionGroup.EffectiveTimeRange.Start, sessionGroup);
                    }
                }
                SetMinimumEffectiveStartDate(QUAREVIAEpoch.LATEST_TIME);
            }
            finally
            {
                _syncRoot.ExitWriteLock();
            }
        }        

        /// <summary>
        /// The caller must hold the write lock or own the instance exclusively, as Deserialize
        /// does. The id add runs first, so a duplicate id throws before the time index changes.
        /// </summary>
        private void addSessionGroup(SessionGroup sessionGroup)
        {
            _sessionGroups.Add(sessionGroup.SessionGroupId, sessionGroup);
            if (sessionGroup.EffectiveTimeRange.Start != QUAREVIAEpoch.INVALID_TIME)
            {
                _sessionGroupsByDateTime.Add(sessionGroup.EffectiveTimeRange.Start, sessionGroup);
            }
        }
    }
}
