namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	using QUAREVIA.Framework.Core.Utility;
	using QUAREVIA.Framework.Domain.DataContract;

	/// <summary>
	/// The session filter that can be used to restrict the session(s) for which data is returned.
	/// </summary>
	public class SessionFilter
	{
		/// <summary>
		/// All and PrimaryOnly are shared single instances that are returned on every call.
		/// </summary>
		private static readonly SessionFilter _all = new SessionFilter("All", SessionFilterCode.All);
		private static readonly SessionFilter _primaryOnly = new SessionFilter("PrimaryOnly", SessionFilterCode.PrimaryOnly);

		private readonly string _filter;
		public readonly SessionFilterCode Code;

		/// <summary>
		/// Written as the first byte of every archive. A new layout needs a new value here and a
		/// matching case in Deserialize.
		/// </summary>
		private const int SERIALIZATION_VERSION = 0;

		protected SessionFilter(string filter, SessionFilterCode code)
		{
			_filter = filter;
			this.Code = code;
		}

		/// <summary>
		/// Includes all existing sessions of a given trading venue.
		/// </summary>
		/// <returns><see cref="SessionFilterCode.All"/></returns>
		public static SessionFilter All()
		{
			return _all;
		}

		/// <summary>
		/// Includes only primary sessions which are suitable for the vast majority of users.
		/// </summary>
		/// <returns><see cref="SessionFilterCode.PrimaryOnly"/></returns>
		public static SessionFilter PrimaryOnly()
		{
			return _primaryOnly;
		}

		/// <summary>
		/// Allows you to define the sessions to be combined and included in a resulting time series item.
		/// </summary>
		/// <param name="sessionBitMask">Each <b>bit</b> in the variable stands for a particular trading session. And each <b>byte</b> within the range [1, 31] means a combination of sessions.</param>
		/// <returns><see cref="SessionFilterCode.Custom"/></returns>
		public static CustomSessionFilter Custom(byte sessionBitMask)
		{
			// The range [1, 31] is enforced by the CustomSessionFilter constructor, so an invalid
			// mask fails here.
			return new CustomSessionFilter(sessionBitMask);
		}

		internal void Serialize(IBitWriter archive)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

			archive.WriteByte(SERIALIZATION_VERSION);
			serializeRecentVersion(archive);
		}

		internal static SessionFilter Deserialize(IBitReader archive)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

			byte serializationVersion = archive.ReadByte();
			switch (serializationVersion)
			{
				case SERIALIZATION_VERSION:
					return deserializeVersion0(archive);
				default:
					QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of the type {1}.", serializationVersion, typeof(SessionFilter));
					return null;
			}
		}

		/// <summary>
		/// Returns a <see cref="string"/> that represents the current <see cref="object"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="string"/> that represents the current <see cref="object"/>.
		/// </returns>
		public override string ToString()
		{
			return _filter;
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="SessionFilter"/>.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with the current <see cref="SessionFilter"/>.</param>
		/// <returns>
		///   <see langword="true"/> if the specified <see cref="object"/> is equal to the current <see cref="SessionFilter"/>; otherwise, <see langword="false"/>.
		/// </returns>
		public override bool Equals(object obj)
		{
			SessionFilter sessionFilter = obj as SessionFilter;
			if (sessionFilter == null)
			{
				return false;
			}

			// Equality compares the filter text only. Custom filters carry their mask as text, so
			// Custom(5) equals another Custom(5).
			return object.Equals(_filter, sessionFilter._filter);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			return _filter.GetHashCode();
		}

		private void serializeRecentVersion(IBitWriter archive)
		{
			archive.WriteByte((byte)Code);
			if (Code == SessionFilterCode.Custom)
			{
				// Only CustomSessionFilter passes the Custom code to the base constructor, so the
				// cast holds. The mask follows the code as one byte.
				archive.WriteByte(((CustomSessionFilter)this).SessionBitMask);
			}
		}

		private static SessionFilter deserializeVersion0(IBitReader archive)
		{
			byte code = archive.ReadByte();
			// Stays zero for the fixed filters, where getSessionFilter does not use it.
			byte sessionBitMask = 0;
			if (code == (byte)SessionFilterCode.Custom)
			{
				sessionBitMask = archive.ReadByte();
			}
			// Unknown codes make getSessionFilter return null without any verification, so
			// Deserialize can return null.
			return getSessionFilter((SessionFilterCode)code, sessionBitMask);
		}

		private static SessionFilter getSessionFilter(SessionFilterCode code, byte sessionBitMask)
		{
			switch (code)
			{
				case SessionFilterCode.All:
					return All();
				case SessionFilterCode.PrimaryOnly:
					return PrimaryOnly();
				case SessionFilterCode.Custom:
					// A stored mask outside [1, 31] goes through the same range check as a new
					// custom filter.
					return Custom(sessionBitMask);
				default:
					return null;
			}
		}
	}
}
