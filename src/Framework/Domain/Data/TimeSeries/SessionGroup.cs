namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	using System;
	using QUAREVIA.Framework.Core.Utility;
	using QUAREVIA.Framework.Domain.DataContract;

	/// <summary>
	/// The ID of the group from which sessions should be included.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{Code}: {_groupName} - {_groupTypeId}")]
	public sealed class SessionGroup
	{
		/// <summary>
		/// This name is reserved: Custom rejects it, so no custom group can carry the standard
		/// name.
		/// </summary>
		public const string QUAREVIA_STANDARD_GROUP_NAME = "QUAREVIA Standard";

		/// <summary>
		/// The standard group uses Guid.Empty as its type ID and is the only instance with the
		/// standard code.
		/// </summary>
		private static readonly SessionGroup _quareviaStandard = new SessionGroup(QUAREVIA_STANDARD_GROUP_NAME, Guid.Empty, SessionGroupCode.QuareviaStandard);

		private readonly string _groupName;
		private readonly Guid _groupTypeId = Guid.Empty;
		public readonly SessionGroupCode Code;

		private const int SERIALIZATION_VERSION = 0;

		/// <summary>
		/// Instances come only from QuareviaStandard and Custom, so each group passes their checks.
		/// </summary>
		private SessionGroup(string groupName, Guid groupTypeId, SessionGroupCode code)
		{
			_groupName = groupName;
			_groupTypeId = groupTypeId;
			this.Code = code;
		}

		/// <summary>
		/// Gets a default session group containing all sessions that are categorized in the QUAREVIA Desktop Window as Outright, Spread, and Non-Trading.
		/// </summary>
		/// <returns><see cref="SessionGroupCode.QuareviaStandard"/></returns>
		public static SessionGroup QuareviaStandard()
		{
			return _quareviaStandard;
		}

		/// <summary>
		/// Provides a some custom group depending on a goal.
		/// </summary>
		/// <param name="groupName">The name of group of sessions.</param>
		/// <param name="groupTypeId">The ID of group type of sessions.</param>
		/// <returns><see cref="SessionGroupCode.Custom"/></returns>
		public static SessionGroup Custom(string groupName, string groupTypeId)
		{
			QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(groupName, "groupName");
			QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(groupTypeId, "groupTypeId");
			// string.Equals here is ordinal and case-sensitive, so a name that differs only in
			// case is allowed.
			QUAREVIAUtils.VerifyArgument(!string.Equals(groupName, QUAREVIA_STANDARD_GROUP_NAME), "A name of custom session group should be different from standard one.");

			// The Guid constructor throws FormatException when the text is not a valid GUID.
			return new SessionGroup(groupName, new Guid(groupTypeId), SessionGroupCode.Custom);
		}

		/// <summary>
		/// Gets a value indicating whether is standard QUAREVIA group.
		/// </summary>
		public bool IsQuareviaStandard
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return this == _quareviaStandard; }
		}

		public string GroupName
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _groupName; }
		}

		public Guid GroupTypeId
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _groupTypeId; }
		}

		internal void Serialize(IBitWriter archive)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

			archive.WriteByte(SERIALIZATION_VERSION);
			serializeRecentVersion(archive);
		}

		internal static SessionGroup Deserialize(IBitReader archive)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

			byte serializationVersion = archive.ReadByte();
			switch (serializationVersion)
			{
				case SERIALIZATION_VERSION:
					return deserializeVersion0(archive);
				default:
					QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of the type {1}.", serializationVersion, typeof(SessionGroup));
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
			return _groupName;
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="SessionGroup"/>.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with the current <see cref="SessionGroup"/>.</param>
		/// <returns>
		///   <see langword="true"/> if the specified <see cref="object"/> is equal to the current <see cref="SessionGroup"/>; otherwise, <see langword="false"/>.
		/// </returns>
		public override bool Equals(object obj)
		{
			SessionGroup sessionGroup = obj as SessionGroup;
			if (sessionGroup == null)
			{
				return false;
			}
			// Code is not compared. Custom groups can never use the standard name, so a custom
			// group never equals the standard one.
			if (_groupTypeId != sessionGroup._groupTypeId)
			{
				return false;
			}
			if (!string.Equals(_groupName, sessionGroup._groupName))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// The hash combines the same two fields that Equals compares, which keeps hashing
			// consistent with equality.
			return HashCodeUtility.
				hash(
					HashCodeUtility.hash(
						HashCodeUtility.SEED
						, _groupName.GetHashCode()
				   ),
					_groupTypeId.GetHashCode());
		}

		private void serializeRecentVersion(IBitWriter archive)
		{
			archive.WriteByte((byte)Code);
			// The standard group is rebuilt from its code alone, so only custom groups store a
			// name and type ID.
			if (Code == SessionGroupCode.Custom)
			{
				archive.WriteString(this.GroupName);
				// Guid.ToString uses the hyphenated form, which the Guid constructor in Custom
				// parses back.
				archive.WriteString(this.GroupTypeId.ToString());
			}
		}

		private static SessionGroup deserializeVersion0(IBitReader archive)
		{
			byte typeCode = archive.ReadByte();
			// These empty defaults matter only for the standard code, which does not read them.
			string groupName = string.Empty;
			string groupTypeId = string.Empty;
			if (typeCode == (byte)SessionGroupCode.Custom)
			{
				groupName = archive.ReadString();
				groupTypeId = archive.ReadString();
			}
			return getSessionGroup((SessionGroupCode)typeCode, groupName, groupTypeId);
		}

		private static SessionGroup getSessionGroup(SessionGroupCode code, string groupName, string groupTypeId)
		{
			switch (code)
			{
				case SessionGroupCode.QuareviaStandard:
					return QuareviaStandard();
				case SessionGroupCode.Custom:
					// Stored values pass the same checks as new ones, so an archived reserved
					// name, empty string or malformed GUID fails here.
					return Custom(groupName, groupTypeId);
				default:
					// Unknown codes yield null without any verification.
					return null;
			}
		}
	}
}
