using System;

namespace QUAREVIA.Framework.Core.Utility
{
	/// <summary>
	/// The IniFile class allows several optional behavioral options
	/// </summary>
	[Flags]
	public enum IniFileOptions
	{
		/// <summary>
		/// The default - do nothing special in updating an existing file.
		/// </summary>
		None = 0,

		/// <summary>
		/// When the file is saved (Dispose is called), all Key entries that do not
		/// match the default values will be updated or created,
		/// which will ensure that the file has all the default key/value pairs.
		/// </summary>
		UpdateOrCreateDefaultsInFile = 1,
	}
}
