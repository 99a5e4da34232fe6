/*
 * Holds an immutable NETS unicaster target: host name, port, subsystem number, and session flags
 * derived from compression and encryption switches. The host name and port are validated when it
 * is constructed.
 */
using System;
using QUAREVIA.DotNets;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration
{
    /// <summary>
    /// As a struct, default(TargetConfiguration) skips the constructor and has a null host name,
    /// port 0 and default properties.
    /// </summary>
    public struct TargetConfiguration
    {
        private readonly string _hostName;
        private readonly int _port;
        private readonly NetsSessionProperties _properties;
        private readonly int _subsystem;

        public TargetConfiguration(string hostName, int port, int subsystem, bool isCompressed, bool isEncrypted)
        {
            if (string.IsNullOrEmpty(hostName))
            {
                throw new NetsUnicasterInvalidConfigurationException("Unicaster (NETS) invalid configuration - RemoteHostName not specified");
            }
            // Ports 0 to 65535 inclusive are accepted, so 0 passes and 65536 throws.
            if (port < 0 || port > 65535)
            {
                throw new NetsUnicasterInvalidConfigurationException(string.Format("Unicaster (NETS) invalid configuration - IP port '{0}' is out of range", port));
            }

            _port = port;
            _hostName = hostName;
			_subsystem = subsystem;
            // The subsystem value itself is stored without any range check.
            _properties = new NetsSessionProperties {Flags = getSessionFlags(isCompressed, isEncrypted)};
        }

        public string HostName
        {
            get { return _hostName; }
        }

        public int Port
        {
            get { return _port; }
        }

        public int Subsystem
        {
            get { return _subsystem; }
        }

        internal NetsSessionProperties Properties
        {
            get { return _properties; }
        }

        private static NetsSessionFlags getSessionFlags(bool isCompressed, bool isEncrypted)
        {
            // Each switch adds one flag. Both true gives Compressed | Secure, and both false
            // leaves no flags set.
            NetsSessionFlags flags = 0;
            if (isCompressed)
            {
                flags |= NetsSessionFlags.Compressed;
            }

            if (isEncrypted)
            {
                flags |= NetsSessionFlags.Secure;
            }
            return flags;
        }

    }
}
