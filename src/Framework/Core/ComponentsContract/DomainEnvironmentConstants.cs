namespace QUAREVIA.Framework.Core.ComponentsContract
{
	/// <summary>
	/// Each string is the name of a host property, not a path or a value. The C# identifier can be
	/// renamed freely, but the string text must stay identical on the side that sets the property
	/// and on every side that reads it.
	/// </summary>
	public static class DomainEnvironmentConstants
	{
		/// <summary>
		/// Path where the sound files are installed
		/// </summary>
		public const string SOUNDS_DIRECTORY_PROPERTY_NAME = "CQGICSoundsDirectory";

		/// <summary>
		/// The root configuration directory
		/// </summary>
		public const string CONFIG_DIRECTORY_PROPERTY_NAME = "CQGICConfigDirectory";

		/// <summary>
		/// Root directory for log files
		/// </summary>
		public const string LOG_DIRECTORY_PROPERTY_NAME = "CQGICLogDirectory";

		/// <summary>
		/// Path to the user's private directory
		/// </summary>
		public const string PRIVATE_DIRECTORY_PROPERTY_NAME = "CQGICPrivateDirectory";

		/// <summary>
		/// Path to the public directory
		/// </summary>
		public const string PUBLIC_DIRECTORY_PROPERTY_NAME = "CQGICPublicDirectory";

		/// <summary>
		/// Path to the temporary directory
		/// </summary>
		public const string TEMP_DIRECTORY_PROPERTY_NAME = "CQGICTempDirectory";

		/// <summary>
		/// Proxy settings 
		/// </summary>
		public const string PROXY_SETTINGS_PROPERTY_NAME = "CQGICProxySettings";

		/// <summary>
		/// DNS settings 
		/// </summary>
		public const string DNS_CACHE_SETTINGS_PROPERTY_NAME = "CQGICDNSCacheSettings";

		/// <summary>
		/// ICE hardware serial number.
		/// </summary>
		public const string HARDWARE_SERIAL_NUMBER_SETTINGS_PROPERTY_NAME = "CQGICHardwareSerialNumber";
	}
}
