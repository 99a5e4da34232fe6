namespace QUAREVIA.Framework.Core.ComponentsContract
{
	/// <summary>
	/// Session configuration
	/// </summary>
	public interface IConfiguration
	{
		/// <summary>
		/// Returns the whole session configuration as XML text; callers parse it themselves.
		/// </summary>
		string GetConfigurationXML();

		/// <summary> 
		/// Gets the system's identification (ROM).
		/// </summary>
		/// <returns>The system's ID. Valid IDs are greater or equal to 0.</returns>
		int GetSystemId();

		/// <summary>
		/// Sets the new identification for the system.
		/// </summary>
		/// <param name="newSystemId">New system's ROM. Valid ROMs are greater or equal to 0.</param>
		void SetSystemId(int newSystemId);

		/// <summary>
		/// SystemTypeCode values are not contiguous, so check against named members, not a numeric
		/// range.
		/// </summary>
		SystemTypeCode GetSystemType();

		/// <summary> Gets the current product version in the string form. </summary>
		/// <returns> The current product version in the string form. </returns>
		string GetSystemVersion();
	}
}
