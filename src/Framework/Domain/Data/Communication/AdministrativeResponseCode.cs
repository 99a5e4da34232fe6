namespace QUAREVIA.Framework.Domain.Data.Communication
{
	/// <summary>
	/// Codes to indicate the success or failure of a command on the server
	/// </summary>
	public enum AdministrativeResponseCode
	{
		/// <summary>
		/// The command was successfully performed
		/// </summary>
		Success = 0,
		/// <summary>
		/// The attempt to perform the command failed
		/// </summary>
		Failure = 1,
	}
}
