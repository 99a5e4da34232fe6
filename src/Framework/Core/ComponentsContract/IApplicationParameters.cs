namespace QUAREVIA.Framework.Core.ComponentsContract
{
	/// <summary>
	/// Data that must come from the host in order to initialize the solution (e.g., systemId)
	/// </summary>
	public interface IApplicationParameters
	{
		/// <summary>
		/// To be used in retrieving the serialization version when unpacking messages
		/// </summary>
		byte SerializationVersion { get; }

		/// <summary>
		/// Gets the system's id (ROM).
		/// </summary>
		/// <value>Valid system ids are larger or equal to 0.</value>
		int SystemId { get; }

		/// <summary>
		/// Valid system ROMs are larger or equal to 0.
		/// </summary>
		int SystemRom { get; }

		/// <summary>
		/// The system type code used to distinguish the type of system.
		/// From the CHM, this value is optional for system policies (schedulable systems).
		/// </summary>
		SystemTypeCode SystemType { get; }

		/// <summary>
		/// Gets the value of the parameter with the specified key from the application parameters.
		/// </summary>
		string this[string index] { get; }

		/// <summary>
		/// Supplied by the host like the other members here. This contract fixes no format,
		/// trailing separator or rule for an empty value, so callers should not assume one when
		/// building links from it.
		/// </summary>
		string BaseHelpURL { get; }
	}
}
