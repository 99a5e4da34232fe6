/*
 * Holds the settings ServerChannelImpl.Start needs to open a listening NETS session, and derives
 * the session flags and bind address from them.
 */
using System;
using System.Net;
using QUAREVIA.DotNets;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    public sealed class ServerChannelConfiguration
    {
        private readonly NetsSessionFlags _flags;

        /// <summary>
        /// Short form: empty group name, security id 0, the 16 bytes of a fresh random Guid as
        /// token, and auto-close off.
        /// </summary>
        public ServerChannelConfiguration(int subsystemId, int port, bool compressed, bool secure)
            : this(subsystemId, port, compressed, secure, string.Empty, 0u, Guid.NewGuid().ToByteArray(), false)
        {
        }

        public ServerChannelConfiguration(int subsystemId, int port, bool compressed, bool secure, string groupName, uint securityId, byte[] securityToken, bool autoCloseInboundChannel)
        {
            GroupName = groupName;
            SubsystemId = subsystemId;
            SecurityId = securityId;
            SecurityToken = securityToken;
            Port = port;

            // Flags start empty and gain Compressed and Secure independently, so both may be set.
            if (compressed)
            {
                _flags |= NetsSessionFlags.Compressed;
            }

            if (secure)
            {
                _flags |= NetsSessionFlags.Secure;
            }

            AutoCloseInboundChannel = autoCloseInboundChannel;
        }

        public IPAddress IPAddress
        {
            get
            {
                if (Port != 0)
                {
                    return null;
                }

                return new IPAddress(0L);
            }
        }

        public NetsSessionProperties Properties
        {
            // Builds a new properties object on each read, carrying only the flags.
            get { return new NetsSessionProperties { Flags = _flags }; }
        }

        public string GroupName { get; private set; }

        public int SubsystemId { get; private set; }

        public uint SecurityId { get; private set; }

        public byte[] SecurityToken { get; private set; }

        public int Port { get; private set; }

        public bool AutoCloseInboundChannel { get; private set; }
    }
}
