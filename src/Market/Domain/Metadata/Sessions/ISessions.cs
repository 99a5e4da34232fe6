/*
 * Models trading-session metadata as a tree: a SessionGroup holds Sessions and SessionGroupDow
 * entries for a commodity over an effective time range, and each Session holds its weekly
 * SessionDOW windows and Holidays. Every level keeps its children in a SortedList keyed by child
 * id, so listing, equality and the serialized output all follow ascending id order. Serialize
 * writes a node's own fields and then each child as a counted byte array, and Deserialize reads
 * them back in the same order. Parent ids are not written: each parent stamps its own id onto
 * children as it reads them. Assign copies state from another node with the same id, and Clone
 * builds a new node with the same contents.
 */
namespace QUAREVIA.Market.Domain.Metadata.Sessions
{
	using QUAREVIA.Framework.Domain.DataContract;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A session inside a session group, holding its weekly windows and holidays; SessionGroupId is
	/// kept in memory but is not part of the serialized form.
	/// </summary>
	public class Session : ISerializable, IAssignable, ICloneable
	{
		private int _sessionId;
		private int _sessionGroupId;
		private bool _isPrimary;
		private string _sessionLabelName;
		/// <summary>
		/// Keyed by SessionDOWId; adding a second window with an id already present throws from
		/// SortedList.Add.
		/// </summary>
		private System.Collections.Generic.SortedList<int, SessionDOW> _sessionDOWs = new System.Collections.Generic.SortedList<int, SessionDOW>();
		private System.Collections.Generic.SortedList<int, Holiday> _sessionHolidays = new System.Collections.Generic.SortedList<int, Holiday>();

		public Session(int sessionId, int sessionGroupId, bool isPrimary, string sessionLabelName)
		{
			this._sessionId = sessionId;
			this._sessionGroupId = sessionGroupId;
			this._isPrimary = isPrimary;
			this._sessionLabelName = sessionLabelName;
			this._sessionDOWs = new System.Collections.Generic.SortedList<int, SessionDOW>();
			this._sessionHolidays = new System.Collections.Generic.SortedList<int, Holiday>();
		}

		/// <summary>
		/// Builds the object entirely from the stream. SessionGroupId is not in the stream, so it
		/// stays 0 unless the owning SessionGroup sets it after reading.
		/// </summary>
		public Session(byte version, IBitReader reader)
		{
			this.Deserialize(version, reader);
		}

		public int SessionGroupId
		{
			get
			{
				return this._sessionGroupId;
			}
			set
			{
				this._sessionGroupId = value;
			}
		}

		public int SessionId
		{
			get
			{
				return this._sessionId;
			}
		}

		public bool IsPrimary
		{
			get
			{
				return this._isPrimary;
			}
		}

		public string SessionLabel
		{
			get
			{
				return this._sessionLabelName;
			}
		}

		/// <summary>
		/// SortedList.Values is a live, read-only view: it reflects later additions, and changes
		/// must go through AddSessionDOW.
		/// </summary>
		public System.Collections.Generic.IList<SessionDOW> SessionDOWs
		{
			get
			{
				return this._sessionDOWs.Values;
			}
		}

		public System.Collections.Generic.IList<Holiday> SessionHolidays
		{
			get
			{
				return this._sessionHolidays.Values;
			}
		}

		/// <summary>
		/// Rejects a window whose SessionId differs from this session's id, so every stored window
		/// refers back to this session.
		/// </summary>
		public void AddSessionDOW(SessionDOW sessionDOW)
		{
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyNotNull(sessionDOW, "SessionDOW cannot be null");
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.Verify(sessionDOW.SessionId == this._sessionId, "Invalid SessionId {0}", new object[] { sessionDOW.SessionId });
			this._sessionDOWs.Add(sessionDOW.SessionDOWId, sessionDOW);
		}

		/// <summary>
		/// Unlike windows, holidays get no session id check; a repeated HolidayId throws from
		/// SortedList.Add.
		/// </summary>
		public void AddSessionHoliday(Holiday holiday)
		{
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyNotNull(holiday, "Holiday cannot be null");
			this._sessionHolidays.Add(holiday.HolidayId, holiday);
		}

		/// <summary>
		/// The field order here is the wire format Deserialize expects: id, primary flag, label,
		/// window count and windows, then holiday count and holidays. Changing one side without the
		/// other breaks reading.
		/// </summary>
		public IBitWriter Serialize(byte version)
		{
			IBitWriter bitWriter = new QUAREVIA.Framework.Domain.Data.BitWriter();
			bitWriter.WriteVarByteULong((ulong) this._sessionId);
			bitWriter.WriteBool(this._isPrimary);
			bitWriter.WriteString(this._sessionLabelName);
			bitWriter.WriteVarByteULong((ulong) this._sessionDOWs.Count);
			foreach (SessionDOW sdow in this._sessionDOWs.Values)
			{
				bitWriter.WriteCountedByteArray(sdow.Serialize(version).Bytes);
			}
			bitWriter.WriteVarByteULong((ulong) this._sessionHolidays.Count);
			foreach (Holiday holiday in this._sessionHolidays.Values)
			{
				bitWriter.WriteCountedByteArray(holiday.Serialize(version).Bytes);
			}
			return bitWriter;
		}

		public void Deserialize(byte version, IBitReader reader)
		{
			this._sessionId = (int) reader.ReadVarByteULong();
			this._isPrimary = reader.ReadBool();
			this._sessionLabelName = reader.ReadString();
			int count = (int) reader.ReadVarByteULong();
			// A fresh list replaces the existing one, so calling Deserialize on a populated object
			// discards its previous windows.
			this._sessionDOWs = new SortedList<int, SessionDOW>(count);
			for (int i = 0; i < count; i++)
			{
				// Each window is read from its own counted block, matching WriteCountedByteArray
				// in Serialize.
				SessionDOW sessionDOW = new SessionDOW(version, reader.GetCountedReader());
				// SessionDOW.Serialize does not write the session id, so it is restored from the
				// parent here. Without this step each window's SessionId would stay 0, and Equals
				// against the original would fail.
				sessionDOW.SessionId = this._sessionId;
				this._sessionDOWs.Add(sessionDOW.SessionDOWId, sessionDOW);
			}
			count = (int) reader.ReadVarByteULong();
			this._sessionHolidays = new SortedList<int, Holiday>(count);
			for (int i = 0; i < count; i++)
			{
				Holiday holiday = new Holiday(version, reader.GetCountedReader());
				this._sessionHolidays.Add(holiday.HolidayId, holiday);
			}
		}

		/// <summary>
		/// Copies state from another Session with the same id. The type check and the id check both
		/// come before any field is changed.
		/// </summary>
		public virtual void Assign(object obj)
		{
			Session sess = obj as Session;
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgument(sess != null, "Specified object is not a Session");
			this.assign(sess);
		}

		private void assign(Session obj)
		{
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgument(this._sessionId == obj.SessionId, "Assigned Session has different SessionId ({0}) than assignable ({1}).", new object[] { obj.SessionId, this._sessionId });
			this._sessionGroupId = obj._sessionGroupId;
			this._isPrimary = obj._isPrimary;
			this._sessionLabelName = obj._sessionLabelName;
			// Child lists are reconciled through SessionDescriptorUtility.AssignList. This object
			// keeps its own SortedList instances, so views taken earlier from SessionDOWs stay
			// attached.
			SessionDescriptorUtility.AssignList<int, SessionDOW>(obj._sessionDOWs, this._sessionDOWs, true);
			SessionDescriptorUtility.AssignList<int, Holiday>(obj._sessionHolidays, this._sessionHolidays, true);
		}

		/// <summary>
		/// The new Session's constructor creates empty lists, and CloneList fills them from this
		/// one's.
		/// </summary>
		public object Clone()
		{
			Session obj = new Session(this._sessionId, this._sessionGroupId, this._isPrimary, this._sessionLabelName);
			SessionDescriptorUtility.CloneList<int, SessionDOW>(this._sessionDOWs, obj._sessionDOWs);
			SessionDescriptorUtility.CloneList<int, Holiday>(this._sessionHolidays, obj._sessionHolidays);
			return obj;
		}

		/// <summary>
		/// With verbose logging on, every window and holiday is printed; otherwise only their
		/// counts appear.
		/// </summary>
		public override string ToString()
		{
			var stringUtil = new QUAREVIA.Framework.Domain.Data.ToStringUtility(typeof(Session));
			stringUtil.Append("sessionID", this._sessionId);
			stringUtil.Append("SessionGroupId", this._sessionGroupId);
			stringUtil.Append("IsPrimary", this._isPrimary);
			stringUtil.Append("SessionLabelName", this._sessionLabelName);
			if (QUAREVIA.Framework.Core.Utility.Log.IsVerboseEnabled)
			{
				stringUtil.Append("SessionDOWs", QUAREVIA.Framework.Core.Utility.ArrayUtil.EnumerableToString<SessionDOW>(this._sessionDOWs.Values));
				stringUtil.Append("SessionHolidays", QUAREVIA.Framework.Core.Utility.ArrayUtil.EnumerableToString<Holiday>(this._sessionHolidays.Values));
			}
			else
			{
				stringUtil.Append("SessionDOWs", this._sessionDOWs.Count);
				stringUtil.Append("SessionHolidays", this._sessionHolidays.Count);
			}
			return stringUtil.ToString();
		}

		/// <summary>
		/// The first test is reference identity, because Session does not overload ==. Both child
		/// lists are then compared element by element in key order.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			Session s = obj as Session;
			return (((((s != null) && (this._sessionId == s._sessionId)) && ((this._sessionGroupId == s._sessionGroupId) && (this._isPrimary == s._isPrimary))) && ((this._sessionLabelName == s._sessionLabelName) && QUAREVIA.Framework.Core.Utility.ArrayUtil.ListEquals<SessionDOW>(this._sessionDOWs.Values, s._sessionDOWs.Values))) && QUAREVIA.Framework.Core.Utility.ArrayUtil.ListEquals<Holiday>(this._sessionHolidays.Values, s._sessionHolidays.Values));
		}

		/// <summary>
		/// Hashes only SessionId. Equals requires equal ids, so sessions that are equal always hash
		/// alike.
		/// </summary>
		public override int GetHashCode()
		{
			return QUAREVIA.Framework.Core.Utility.HashCodeUtility.hash(QUAREVIA.Framework.Core.Utility.HashCodeUtility.SEED, (object) this.SessionId);
		}
	}


	/// <summary>
	/// One weekly trading window of a session, stored as four TimeSpan offsets. checkValid requires
	/// each offset to be under 7 days and requires valid open &lt;= nominal open &lt; nominal close
	/// &lt;= valid close, and every constructor runs it.
	/// </summary>
	public sealed class SessionDOW : ISerializable, IAssignable, ICloneable
	{
		private int _sessionDOWId;
		private int _sessionId;

		/// <summary>
		/// Converts day-plus-time inputs into offsets. The nominal open day comes from
		/// CalcOpenDayOffsetFromTradingDay, and the nominal close adds its day distance from the
		/// open day. Valid open is measured from the nominal open day and valid close from the
		/// nominal close day. Seconds in the times are dropped.
		/// </summary>
		public SessionDOW(int sessionDOWId, int sessionId, DayOfWeek tradingDOW, DayOfWeek nominalOpenDOW, TimeSpan nominalOpenTime, DayOfWeek nominalCloseDOW, TimeSpan nominalCloseTime, DayOfWeek validOpenDOW, TimeSpan validOpenTime, DayOfWeek validCloseDOW, TimeSpan validCloseTime)
		{
			this._sessionDOWId = sessionDOWId;
			this._sessionId = sessionId;
			this.TradingDOW = tradingDOW;
			// DayOfWeek runs from Sunday (0) to Saturday (6), and inputs above Saturday are
			// rejected before they feed the offset arithmetic.
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.Verify(((((tradingDOW <= DayOfWeek.Saturday) && (nominalOpenDOW <= DayOfWeek.Saturday)) && (nominalCloseDOW <= DayOfWeek.Saturday)) && ((validOpenDOW <= DayOfWeek.Saturday) && (validCloseDOW <= DayOfWeek.Saturday))), "One of DOWs more than Saturday: tradingDOW {0}, nominalOpenDOW {1} nominalCloseDOW {2} validOpenDOW {3} validCloseDOW {4}", new object[] { tradingDOW, nominalOpenDOW, nominalCloseDOW, validOpenDOW, validCloseDOW });
			int numDays = SessionDescriptorUtility.CalcOpenDayOffsetFromTradingDay(nominalOpenDOW, tradingDOW);
			// This is TimeSpan(days, hours, minutes, seconds) with truncated TotalMinutes. For
			// numDays 1 and 09:30:45, 570.75 minutes becomes 570, so the result is 1.09:30:00.
			this.NominalOpenTimeSpan = new TimeSpan(numDays, 0, (int) nominalOpenTime.TotalMinutes, 0);
			int nominalCloseDayOffset = SessionDescriptorUtility.OffsetFromDay(nominalOpenDOW, nominalCloseDOW, true) + numDays;
			this.NominalCloseTimeSpan = new TimeSpan(nominalCloseDayOffset, 0, (int) nominalCloseTime.TotalMinutes, 0);
			this.ValidOpenTimeSpan = new TimeSpan(SessionDescriptorUtility.OffsetFromDay(nominalOpenDOW, validOpenDOW, false) + numDays, 0, (int) validOpenTime.TotalMinutes, 0);
			this.ValidCloseTimeSpan = new TimeSpan(SessionDescriptorUtility.OffsetFromDay(nominalCloseDOW, validCloseDOW, true) + nominalCloseDayOffset, 0, (int) validCloseTime.TotalMinutes, 0);
			this.checkValid();
		}

		/// <summary>
		/// Takes ready-made offsets, as Clone does, and validates them under the same checkValid
		/// rules.
		/// </summary>
		public SessionDOW(int sessionDOWId, int sessionId, DayOfWeek tradingDOW, TimeSpan nominalOpenTimeSpan, TimeSpan nominalCloseTimeSpan, TimeSpan validOpenTimeSpan, TimeSpan validCloseTimeSpan)
		{
			this._sessionDOWId = sessionDOWId;
			this._sessionId = sessionId;
			this.TradingDOW = tradingDOW;
			this.NominalOpenTimeSpan = nominalOpenTimeSpan;
			this.NominalCloseTimeSpan = nominalCloseTimeSpan;
			this.ValidOpenTimeSpan = validOpenTimeSpan;
			this.ValidCloseTimeSpan = validCloseTimeSpan;
			this.checkValid();
		}

		/// <summary>
		/// Validation runs after reading, so a stream with out-of-range or out-of-order offsets is
		/// rejected on load. SessionId is not in the stream; the owning Session sets it.
		/// </summary>
		public SessionDOW(byte version, IBitReader reader)
		{
			this.Deserialize(version, reader);
			this.checkValid();
		}
		public DayOfWeek TradingDOW { get; private set; }

		public TimeSpan NominalOpenTimeSpan { get; private set; }

		public TimeSpan NominalCloseTimeSpan { get; private set; }

		public TimeSpan ValidOpenTimeSpan { get; private set; }

		public TimeSpan ValidCloseTimeSpan { get; private set; }

		/// <summary>
		/// Session.Deserialize writes this setter after reading each window, because the stream
		/// does not carry the value.
		/// </summary>
		public int SessionId
		{
			get
			{
				return this._sessionId;
			}
			set
			{
				this._sessionId = value;
			}
		}

		public int SessionDOWId
		{
			get
			{
				return this._sessionDOWId;
			}
		}

		/// <summary>
		/// Offsets are written as signed var-byte whole seconds, dropping any fraction. For
		/// example, 1.09:30:00 is written as 86400 + 34200 = 120600. Deserialize reads them back in
		/// the same order through TimeSpan.FromSeconds.
		/// </summary>
		public IBitWriter Serialize(byte version)
		{
			IBitWriter writer = new QUAREVIA.Framework.Domain.Data.BitWriter();
			writer.WriteVarByteULong((ulong) this._sessionDOWId);
			// DayOfWeek values run from 0 to 6, so a single byte holds them.
			writer.WriteByte((byte) this.TradingDOW);
			writer.WriteVarByteLong((long) this.NominalOpenTimeSpan.TotalSeconds);
			writer.WriteVarByteLong((long) this.NominalCloseTimeSpan.TotalSeconds);
			writer.WriteVarByteLong((long) this.ValidOpenTimeSpan.TotalSeconds);
			writer.WriteVarByteLong((long) this.ValidCloseTimeSpan.TotalSeconds);
			return writer;
		}

		public void Deserialize(byte version, IBitReader reader)
		{
			this._sessionDOWId =	(int) reader.ReadVarByteULong();
			this.TradingDOW =		(DayOfWeek) reader.ReadByte();
			this.NominalOpenTimeSpan =	TimeSpan.FromSeconds(reader.ReadVarByteLong());
			this.NominalCloseTimeSpan =	TimeSpan.FromSeconds(reader.ReadVarByteLong());
			this.ValidOpenTimeSpan =	TimeSpan.FromSeconds(reader.ReadVarByteLong());
			this.ValidCloseTimeSpan =	TimeSpan.FromSeconds(reader.ReadVarByteLong());
		}

		public void Assign(object obj)
		{
			SessionDOW dow = obj as SessionDOW;
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgument(dow != null, "Specified object is not a SessionDOW");
			this.assign(dow);
		}

		/// <summary>
		/// Requires a matching SessionDOWId and then copies every other field, SessionId included.
		/// The offsets are copied as they are, without another checkValid pass.
		/// </summary>
		private void assign(SessionDOW obj)
		{
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgument(this._sessionDOWId == obj._sessionDOWId, "Assigned SessionDOW has different _sessionDOWId ({0}) than assignable ({1}).", new object[] { obj._sessionDOWId, this._sessionDOWId });
			this._sessionId = obj._sessionId;
			this.TradingDOW = obj.TradingDOW;
			this.NominalOpenTimeSpan = obj.NominalOpenTimeSpan;
			this.NominalCloseTimeSpan = obj.NominalCloseTimeSpan;
			this.ValidOpenTimeSpan = obj.ValidOpenTimeSpan;
			this.ValidCloseTimeSpan = obj.ValidCloseTimeSpan;
		}

		public object Clone()
		{
			return new SessionDOW(this._sessionDOWId, this._sessionId, this.TradingDOW, this.NominalOpenTimeSpan, this.NominalCloseTimeSpan, this.ValidOpenTimeSpan, this.ValidCloseTimeSpan);
		}

		public override string ToString()
		{
			var stringUtil = new QUAREVIA.Framework.Domain.Data.ToStringUtility(typeof(SessionDOW));
			stringUtil.Append("sessionDOWId", this._sessionDOWId);
			stringUtil.Append("sessionId", this._sessionId);
			stringUtil.Append("tradingDOW", this.TradingDOW);
			stringUtil.Append("nominalOpenTimeSpan", this.NominalOpenTimeSpan);
			stringUtil.Append("nominalCloseTimeSpan", this.NominalCloseTimeSpan);
			stringUtil.Append("validOpenTimeSpan", this.ValidOpenTimeSpan);
			stringUtil.Append("validCloseTimeSpan", this.ValidCloseTimeSpan);
			return stringUtil.ToString();
		}

		/// <summary>
		/// Equal only when the id, the session id, the trading day and all four offsets match
		/// exactly.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			SessionDOW o = obj as SessionDOW;
			return ((((((o != null) && (this._sessionDOWId == o._sessionDOWId)) && ((this._sessionId == o._sessionId) && (this.TradingDOW == o.TradingDOW))) && this.NominalOpenTimeSpan.Equals(o.NominalOpenTimeSpan)) && this.NominalCloseTimeSpan.Equals(o.NominalCloseTimeSpan)) && this.ValidOpenTimeSpan.Equals(o.ValidOpenTimeSpan)) && this.ValidCloseTimeSpan.Equals(o.ValidCloseTimeSpan);
		}

		/// <summary>
		/// Throws on every call, so SessionDOW cannot serve as a key in a Dictionary or HashSet.
		/// </summary>
		public override int GetHashCode()
		{
			throw new NotImplementedException("Why are you storing these in a hash table?");
		}

		/// <summary>
		/// Example that passes: valid open 0.09:00, nominal open 0.09:30, nominal close 0.16:00,
		/// valid close 0.16:15. Making nominal open equal nominal close fails, and so does any
		/// offset of 7.00:00 or more.
		/// </summary>
		private void checkValid()
		{
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.Verify(this.ValidOpenTimeSpan < TimeSpan.FromDays(7.0), "ValidOpenTimeSpan should be less than 7 days, was {0}.", new object[] { this.ValidOpenTimeSpan });
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.Verify(this.NominalOpenTimeSpan < TimeSpan.FromDays(7.0), "NominalOpenTimeSpan should be less than 7 days, was {0}.", new object[] { this.NominalOpenTimeSpan });
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.Verify(this.ValidCloseTimeSpan < TimeSpan.FromDays(7.0), "ValidCloseTimeSpan should be less than 7 days, was {0}.", new object[] { this.ValidCloseTimeSpan });
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.Verify(this.NominalCloseTimeSpan < TimeSpan.FromDays(7.0), "NominalCloseTimeSpan should be less than 7 days, was {0}.", new object[] { this.NominalCloseTimeSpan });
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.Verify(this.ValidOpenTimeSpan <= this.NominalOpenTimeSpan, "Valid open must be before nominal open. Descriptor: {0}.", new object[] { this });
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.Verify(this.NominalOpenTimeSpan < this.NominalCloseTimeSpan, "Nominal open must be before nominal close. Descriptor: {0}.", new object[] { this });
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.Verify(this.NominalCloseTimeSpan <= this.ValidCloseTimeSpan, "Nominal close must be before valid close. Descriptor: {0}.", new object[] { this });
		}
	}

	/// <summary>
	/// Top-level container for a commodity's sessions and per-day SessionGroupDow entries over an
	/// effective time range. CommodityId is held in memory only and is not serialized.
	/// </summary>
	public sealed class SessionGroup : ISerializable, IAssignable, ICloneable
	{
		private int _sessionGroupId;
		private int _commodityId;
		private QUAREVIA.Framework.Domain.Data.TimeRange _effectiveTimeRange;
		private System.Collections.Generic.SortedList<int, Session> _sessions;
		/// <summary>
		/// The field initializer matters for the stream constructor: if the stream ends before any
		/// group-day entries, this empty list is what remains.
		/// </summary>
		private System.Collections.Generic.SortedList<int, SessionGroupDow> _sessionGroupDows = new System.Collections.Generic.SortedList<int, SessionGroupDow>();

		public SessionGroup(int sessionGroupId, int commodityId, DateTime effectiveStartDate, DateTime effectiveEndDate)
		{
			this._sessionGroupId = sessionGroupId;
			this._commodityId = commodityId;
			this._effectiveTimeRange = new QUAREVIA.Framework.Domain.Data.TimeRange(effectiveStartDate, effectiveEndDate);
			this._sessions = new SortedList<int, Session>();
			this._sessionGroupDows = new SortedList<int, SessionGroupDow>();
		}
		
		/// <summary>
		/// Both bounds of the effective range are set to QUAREVIAEpoch.INVALID_TIME, for groups
		/// created without known dates.
		/// </summary>
		public SessionGroup(int sessionGroupId, int commodityId) : this(sessionGroupId, commodityId, QUAREVIA.Framework.Domain.DataContract.QUAREVIAEpoch.INVALID_TIME, QUAREVIA.Framework.Domain.DataContract.QUAREVIAEpoch.INVALID_TIME)
		{
		}

		/// <summary>
		/// After loading, CommodityId stays 0 because the stream does not hold it; set it through
		/// the property.
		/// </summary>
		public SessionGroup(byte version, IBitReader reader)
		{
			this.Deserialize(version, reader);
		}

		public int SessionGroupId
		{
			get
			{
				return this._sessionGroupId;
			}
		}

		public int CommodityId
		{
			get
			{
				return this._commodityId;
			}
			set
			{
				this._commodityId = value;
			}
		}

		public QUAREVIA.Framework.Domain.Data.TimeRange EffectiveTimeRange
		{
			get
			{
				return this._effectiveTimeRange;
			}
		}

		/// <summary>
		/// A live, read-only view over the sorted sessions, in ascending SessionId order.
		/// </summary>
		public System.Collections.Generic.IList<Session> Sessions
		{
			get
			{
				return this._sessions.Values;
			}
		}

		public System.Collections.Generic.IList<SessionGroupDow> SessionGroupDows
		{
			get
			{
				return this._sessionGroupDows.Values;
			}
		}

		/// <summary>
		/// Accepts only sessions already tagged with this group's id. A repeated SessionId throws
		/// from SortedList.Add.
		/// </summary>
		public void AddSession(Session session)
		{
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyNotNull(session, "Session cannot be null");
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.Verify(session.SessionGroupId == this._sessionGroupId, "Invalid SessionGroupId {0}", new object[] { session.SessionGroupId });
			this._sessions.Add(session.SessionId, session);
		}

		/// <summary>
		/// Group-day entries must carry this group's id and are keyed by SessionGroupDowId.
		/// </summary>
		public void AddSessionGroupDow(SessionGroupDow sessionGroupDow)
		{
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyNotNull(sessionGroupDow, "Session group dow cannot be null");
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.Verify(sessionGroupDow.SessionGroupId == this._sessionGroupId, "Invalid SessionGroupId {0}", new object[] { sessionGroupDow.SessionGroupId });
			this._sessionGroupDows.Add(sessionGroupDow.SessionGroupDowId, sessionGroupDow);
		}

		/// <summary>
		/// Writes the id, the range start and end, and the sessions, then aligns before the
		/// group-day entries. Deserialize aligns at the same point and uses the remaining bits to
		/// decide whether group-day entries follow.
		/// </summary>
		public IBitWriter Serialize(byte version)
		{
			IBitWriter bitWriter = new QUAREVIA.Framework.Domain.Data.BitWriter();
			bitWriter.WriteVarByteULong((ulong) this._sessionGroupId);
			bitWriter.WriteQUAREVIADateTime(this._effectiveTimeRange.Start);
			bitWriter.WriteQUAREVIADateTime(this._effectiveTimeRange.End);
			bitWriter.WriteVarByteULong((ulong) this._sessions.Count);
			foreach (Session session in this._sessions.Values)
			{
				bitWriter.WriteCountedByteArray(session.Serialize(version).Bytes);
			}
			bitWriter.Align();
			bitWriter.WriteVarByteULong((ulong) this._sessionGroupDows.Count);
			foreach (SessionGroupDow dow in this._sessionGroupDows.Values)
			{
				bitWriter.WriteCountedByteArray(dow.Serialize(version).Bytes);
			}
			return bitWriter;
		}

		public void Deserialize(byte version, IBitReader reader)
		{
			this._sessionGroupId = (int) reader.ReadVarByteULong();
			DateTime start = reader.ReadQUAREVIADateTime();
			DateTime end = reader.ReadQUAREVIADateTime();
			this._effectiveTimeRange = new QUAREVIA.Framework.Domain.Data.TimeRange(start, end);
			int count = (int) reader.ReadVarByteULong();
			this._sessions = new SortedList<int, Session>(count);
			for (int i = 0; i < count; i++)
			{
				Session sess = new Session(version, reader.GetCountedReader());
				// Sessions do not serialize their group id, so each one gets it from the group
				// here. Without this, every loaded session would carry group id 0.
				sess.SessionGroupId = this._sessionGroupId;
				this._sessions.Add(sess.SessionId, sess);
			}
			// If no bits are left after aligning, the stream ends after the sessions. The list
			// then keeps its empty initial value.
			reader.Align();
			if (reader.AvailableBits > 0)
			{
				count = (int) reader.ReadVarByteULong();
				this._sessionGroupDows = new SortedList<int, SessionGroupDow>(count);
				for (int i = 0; i < count; i++)
				{
					SessionGroupDow sessionGroupDow = new SessionGroupDow(version, reader.GetCountedReader());
					sessionGroupDow.SessionGroupId = this._sessionGroupId;
					this._sessionGroupDows.Add(sessionGroupDow.SessionGroupDowId, sessionGroupDow);
				}
			}
		}

		public void Assign(object obj)
		{
			SessionGroup sessGroup = obj as SessionGroup;
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgument(sessGroup != null, "Specified object is not a SessionGroup");
			this.assign(sessGroup);
		}

		/// <summary>
		/// Requires equal SessionGroupId. It copies CommodityId, writes the range bounds into the
		/// existing _effectiveTimeRange, and reconciles both child lists through AssignList.
		/// </summary>
		private void assign(SessionGroup obj)
		{
			QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgument(this._sessionGroupId == obj._sessionGroupId, "Assigned SessionGroup has different SessionGroupId ({0}) than assignable ({1}).", new object[] { obj.SessionGroupId, this._sessionGroupId });
			this._commodityId = obj._commodityId;
			this._effectiveTimeRange.Start = obj._effectiveTimeRange.Start;
			this._effectiveTimeRange.End = obj._effectiveTimeRange.End;
			SessionDescriptorUtility.AssignList<int, Session>(obj._sessions, this._sessions, true);
			SessionDescriptorUtility.AssignList<int, SessionGroupDow>(obj._sessionGroupDows, this._sessionGroupDows, true);
		}

		public object Clone()
		{
			// The four-argument constructor gives the copy its own TimeRange built from this
			// range's bounds, plus empty lists for CloneList to fill.
			SessionGroup obj = new SessionGroup(this._sessionGroupId, this._commodityId, this._effectiveTimeRange.Start, this._effectiveTimeRange.End);
			SessionDescriptorUtility.CloneList<int, Session>(this._sessions, obj._sessions);
			SessionDescriptorUtility.CloneList<int, SessionGroupDow>(this._sessionGroupDows, obj._sessionGroupDows);
			return obj;
		}

		/// <summary>
		/// Verbose logging lists every session and group-day entry; otherwise only their counts
		/// appear.
		/// </summary>
		public override string ToString()
		{
			QUAREVIA.Framework.Domain.Data.ToStringUtility util = new QUAREVIA.Framework.Domain.Data.ToStringUtility(typeof(SessionGroup));
			util.Append("SessionGroupId", this._sessionGroupId);
			util.Append("CommodityId", this._commodityId);
			util.Append("EffectiveTimeRange", this._effectiveTimeRange);
			if (QUAREVIA.Framework.Core.Utility.Log.IsVerboseEnabled)
			{
				util.Append("Sessions", QUAREVIA.Framework.Core.Utility.ArrayUtil.EnumerableToString<Session>(this._sessions.Values));
				util.Append("SessionGroupDows", QUAREVIA.Framework.Core.Utility.ArrayUtil.EnumerableToString<SessionGroupDow>(this._sessionGroupDows.Values));
			}
			else
			{
				util.Append("Sessions", this._sessions.Count);
				util.Append("SessionGroupDows", this._sessionGroupDows.Count);
			}
			return util.ToString();
		}

		/// <summary>
		/// Compares the id, CommodityId and the effective range, then both child lists element by
		/// element in key order.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			SessionGroup group = obj as SessionGroup;
			return (((((group != null) && (this._sessionGroupId == group._sessionGroupId)) && ((this._commodityId == group._commodityId) && this._effectiveTimeRange.Equals(group._effectiveTimeRange))) && QUAREVIA.Framework.Core.Utility.ArrayUtil.ListEquals<Session>(this._sessions.Values, group._sessions.Values)) && QUAREVIA.Framework.Core.Utility.ArrayUtil.ListEquals<SessionGroupDow>(this._sessionGroupDows.Values, group._sessionGroupDows.Values));
		}

		/// <summary>
		/// Throws on every call, so SessionGroup cannot be used as a key in a hashed collection.
		/// </summary>
		public override int GetHashCode()
		{
			throw new NotImplementedException();
		}
	}
}
