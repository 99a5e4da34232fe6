namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	using QUAREVIA.Framework.Core.Utility;
	using QUAREVIA.Framework.Domain.DataContract;

	/// <summary>
	/// Describes trading sessions on trading venue in which instrument was available for trading.
	/// </summary>
	public sealed class SessionSpecification
	{
		private SessionGroup _sessionGroup;
		private SessionFilter _sessionFilter;
		private SessionFlags _sessionFlags;

		private const int SERIALIZATION_VERSION = 0;

		/// <summary>
		/// Initializes a new instance of the <see cref="SessionSpecification"/> class.
		/// </summary>
		public SessionSpecification()
		{
			// Defaults are the standard group, all sessions and no extra flags.
			_sessionGroup = SessionGroup.QuareviaStandard();
			_sessionFilter = SessionFilter.All();
			_sessionFlags = SessionFlags.None;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SessionSpecification"/> class.
		/// </summary>
		/// <param name="sessionSpecification">The session specification.</param>
		public SessionSpecification(SessionSpecification sessionSpecification)
		{
			// The group and filter are shared, not cloned. Their fields are readonly, so neither
			// copy can change the other through them. A null argument throws
			// NullReferenceException.
			_sessionFilter = sessionSpecification.SessionFilter;
			_sessionGroup = sessionSpecification.SessionGroup;
			_sessionFlags = sessionSpecification.SessionFlags;
		}

		/// <summary>
		/// Gets or sets the ID of the group from which sessions should be included: <see cref="Domain.Data.TimeSeries.SessionGroup"/>.
		/// </summary>
		/// <value>The sessions group.</value>
		public SessionGroup SessionGroup
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _sessionGroup; }
			[System.Diagnostics.DebuggerStepThrough]
			set { _sessionGroup = QUAREVIAUtils.EnsureArgumentNotNull(value); }
		}

		/// <summary>
		/// Gets or sets the session filter that can be used to restrict the session(s) for which data is returned: <see cref="Domain.Data.TimeSeries.SessionFilter"/>.
		/// </summary>
		/// <value>The session filter.</value>
		public SessionFilter SessionFilter
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _sessionFilter; }
			[System.Diagnostics.DebuggerStepThrough]
			set { _sessionFilter = QUAREVIAUtils.EnsureArgumentNotNull(value); }
		}

		/// <summary>
		/// Gets or sets the exchange session flags for additional filtering the trading sessions.
		/// </summary>
		/// <value>The session flags.</value>
		public SessionFlags SessionFlags
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _sessionFlags; }
			// Flags are not checked. Any value is stored and later written as a 32-bit unsigned
			// integer.
			[System.Diagnostics.DebuggerStepThrough]
			set { _sessionFlags = value; }
		}

		public void Serialize(IBitWriter archive)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

			archive.WriteByte(SERIALIZATION_VERSION);
			serializeRecentVersion(archive);
		}

		/// <summary>
		/// Fields are overwritten in place. On an unsupported version they stay unchanged if Verify
		/// returns.
		/// </summary>
		public void Deserialize(IBitReader archive)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

			byte serializationVersion = archive.ReadByte();
			switch (serializationVersion)
			{
				case SERIALIZATION_VERSION:
					deserializeVersion0(archive);
					break;
				default:
					QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of the type {1}.", serializationVersion, typeof(SessionSpecification));
					break;
			}
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="SessionSpecification"/>.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with the current <see cref="SessionSpecification"/>.</param>
		/// <returns>
		///   <see langword="true"/> if the specified <see cref="object"/> is equal to the current <see cref="SessionSpecification"/>; otherwise, <see langword="false"/>.
		/// </returns>
		public override bool Equals(object obj)
		{
			SessionSpecification sessionSpecification = obj as SessionSpecification;
			if (sessionSpecification == null)
			{
				return false;
			}

			// Group and filter are compared by their value equality, not by reference.
			return
				object.Equals(_sessionGroup, sessionSpecification._sessionGroup) &&
				object.Equals(_sessionFilter, sessionSpecification._sessionFilter) &&
				_sessionFlags == sessionSpecification._sessionFlags
				;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// The hash covers the same three fields that Equals compares.
			return HashCodeUtility.hash(
					HashCodeUtility.hash(
						HashCodeUtility.hash(
							HashCodeUtility.SEED
							, _sessionGroup
						)
					, _sessionFilter
				   )
				, _sessionFlags
				);
		}

		private void serializeRecentVersion(IBitWriter archive)
		{
			// The write order (flags, group, filter) must match deserializeVersion0 exactly. Each
			// nested object writes its own version byte.
			ArchiveUtils.WriteUInt32(archive, (uint)_sessionFlags);
			_sessionGroup.Serialize(archive);
			_sessionFilter.Serialize(archive);
		}

		private void deserializeVersion0(IBitReader archive)
		{
			// The fields are assigned directly, not through the property setters.
			_sessionFlags = (SessionFlags)ArchiveUtils.ReadUInt32(archive);
			_sessionGroup = SessionGroup.Deserialize(archive);
			_sessionFilter = SessionFilter.Deserialize(archive);
		}
	}
}
