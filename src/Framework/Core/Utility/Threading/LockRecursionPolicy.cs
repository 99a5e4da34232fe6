namespace QUAREVIA.Framework.Core.Utility.Threading
{
	/// <summary>
	/// Combination component for QUAREVIALock and QUAREVIAReaderWriterLock
	/// </summary>
	public enum LockRecursionPolicy
	{
		/// <summary>
		/// Separate from System.Threading.LockRecursionPolicy, which has the same name and members;
		/// qualify the name when both namespaces are imported.
		/// </summary>
		NoRecursion,
		SupportsRecursion
	}
}
