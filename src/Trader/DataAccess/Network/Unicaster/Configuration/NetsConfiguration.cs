/*
 * Builds and holds two things for the Unicaster middleware: per-channel source and target
 * settings, and a flat table of name/value parameters. The constructor reads parameters from the
 * configuration section, then lets values from an INI file in the settings folder replace them,
 * then fills three defaults for any keys still missing. Each channel listed in the section gets a
 * source with subsystem id 2, security id 0 and a fresh random Guid token. Its targets are the
 * primary host followed by its failover hosts. Later ConfigureChannel calls replace a channel's
 * entry and pass the new value to the callback given at construction.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Utility;
using System.IO;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration
{
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Unicaster",
        Justification = "'Unicaster' is a name of the middleware and can be considered weel-known.")]
    internal sealed class NetsConfiguration
    {
        /// <summary>
        /// Invoked after ConfigureChannel stores a new value, with that channel and value; it is
        /// not invoked for channels read from the section in the constructor.
        /// </summary>
        public delegate void ConfigurationChangedCallback(UnicasterChannels channel, ChannelConfiguration value);

        /// <summary>
        /// Source subsystem id for channels read from the section and for the ConfigureChannel
        /// overload that takes no subsystem id.
        /// </summary>
        private const int CLIENT_SUBSYSTEM_ID = 2;

        private const string SSL_CAFILE_PARAMETER = "SSL_CAFile";
        private const string USE_SO_KEEP_ALIVE_MODE_PARAMETER = "UseSOKeepAliveMode";
        private const string USE_SO_KEEP_ALIVE_MODE_PARAMETER_VALUE = "0";
        private const string DEF_MAX_QUEUED_BYTES_IN_KB_PARAMETER = "DefMaxQueuedBytesIn(Kb)";
        private const string DEF_MAX_QUEUED_BYTES_IN_KB_PARAMETER_VALUE = "32768";
        private const string CAFILE_NAME = "ca.pem";
        private const string INI_FILE_NAME = "NetsConfiguration.ini";

        private readonly ConfigurationChangedCallback _changedCallback;
        /// <summary>
        /// Keyed by channel with capacity for every enum member; assignment overwrites, so the last
        /// configuration written for a channel wins.
        /// </summary>
        private readonly IDictionary<UnicasterChannels, ChannelConfiguration> _channels = 
            new Dictionary<UnicasterChannels, ChannelConfiguration>(EnumHelper<UnicasterChannels>.Size);
        /// <summary>
        /// Ordinal comparer makes names case-sensitive: an INI key "ssl_cafile" is a separate entry
        /// and would not stop the SSL_CAFile default from being added.
        /// </summary>
        private readonly IDictionary<string, string> _parameters = new Dictionary<string, string>(StringComparer.Ordinal);

        public NetsConfiguration(UnicasterConfigurationSection configuration, IPathProvider pathProvider, ConfigurationChangedCallback changedCallback)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(changedCallback, "changedCallback");

            _changedCallback = changedCallback;
            
            // A null section skips all reading, including the three defaults, so Parameters stays
            // empty and every indexer lookup throws.
            if(configuration != null)
            {
                readNetsParameters(configuration.Parameters, pathProvider);
                if(configuration.Channels.Count != 0)
                    readChannelsConfiguration(configuration.Channels);
            }
        }

        public ChannelConfiguration this[UnicasterChannels channel]
        {
            get
            {
                ChannelConfiguration channelConfig;
                if(!_channels.TryGetValue(channel, out channelConfig))
                {
                    throw new ArgumentException("Channel not configured.", "channel");
                }
                return channelConfig;
            }
        }

        private void readChannelsConfiguration(ItemCollection<ChannelConfigElement> channels)
        {
            foreach(ChannelConfigElement channelConfig in channels)
            {
                // Parsing ignores case, so names differing only in case map to one channel and the
                // later element overwrites the earlier one; an unknown name makes Enum.Parse
                // throw.
                var channel = (UnicasterChannels) Enum.Parse(typeof (UnicasterChannels), channelConfig.Name, true);
                // Channels from the section get security id 0 and a new random 16-byte token on
                // every construction; ConfigureChannel can replace both later.
                _channels[channel] = new ChannelConfiguration(
                                    new SourceConfiguration(CLIENT_SUBSYSTEM_ID, 0, Guid.NewGuid().ToByteArray()),
                                    readTargetConfigurations(channelConfig));
            }
        }

        private static TargetConfiguration[] readTargetConfigurations(ChannelConfigElement channel)
        {
            // The primary host is always element 0 of the result; failover hosts follow in the
            // order the collection enumerates them.
            var primaryChannel = new TargetConfiguration(channel.RemoteHost, channel.Port, channel.TargetSubsystem, channel.Compressed, channel.Secure);
            var result = new List<TargetConfiguration>(channel.FailoverChannels.Count + 1) { primaryChannel };
            foreach (RemoteHostConfigElement config in channel.FailoverChannels)
            {
                result.Add(new TargetConfiguration(config.RemoteHost, config.Port, config.TargetSubsystem, config.Compressed, config.Secure));
            }
            return result.ToArray();
        }

        private void readNetsParameters(NameValueConfigurationCollection parameters, IPathProvider pathProvider)
        {
            foreach (NameValueConfigurationElement p in parameters)
            {
                _parameters.Add(p.Name, p.Value);
            }

            // The INI values are applied with the indexer, so a key already set by the section is
            // overwritten rather than rejected.
            new IniFileReader(Path.Combine(pathProvider.SettingsFolder, INI_FILE_NAME),
                        ComponentHome<ILogger>.GetComponent()).Read((key, value) =>
                            {
                                _parameters[key] = value;
                                return true;
                            });
            // Defaults fill only gaps left by both the section and the INI file; the CA file
            // default is ca.pem in the assembly's folder.
            if (!_parameters.ContainsKey(SSL_CAFILE_PARAMETER))
                _parameters.Add(SSL_CAFILE_PARAMETER, Path.Combine(QUAREVIA.Trader.Core.Config.Configuration.GetAssemblyPath(), CAFILE_NAME));
            if(!_parameters.ContainsKey(USE_SO_KEEP_ALIVE_MODE_PARAMETER))
                _parameters.Add(USE_SO_KEEP_ALIVE_MODE_PARAMETER, USE_SO_KEEP_ALIVE_MODE_PARAMETER_VALUE);

            if (!_parameters.ContainsKey(DEF_MAX_QUEUED_BYTES_IN_KB_PARAMETER))
                _parameters.Add(DEF_MAX_QUEUED_BYTES_IN_KB_PARAMETER, DEF_MAX_QUEUED_BYTES_IN_KB_PARAMETER_VALUE);
        }

        public void ConfigureChannel(UnicasterChannels channel, uint securityId, byte[] securityToken, IList<TargetConfiguration> targetConfigs)
        {
            ConfigureChannel(channel, securityId, securityToken, targetConfigs, CLIENT_SUBSYSTEM_ID);
        }

        public void ConfigureChannel(UnicasterChannels channel, uint securityId, byte[] securityToken, IList<TargetConfiguration> targetConfigs, int sourceSSID)
        {
            // The entry is stored before the callback runs, so a callback reading this indexer
            // sees the new value.
            var config = new ChannelConfiguration(new SourceConfiguration(sourceSSID, securityId, securityToken), targetConfigs);
            _channels[channel] = config;
            _changedCallback(channel, config);
        }

        /// <summary>
        /// Returns the internal dictionary itself, so changes made through it are seen by every
        /// later reader, such as the SubsystemsCache built at Start.
        /// </summary>
        public IDictionary<string, string> Parameters
        {
            [DebuggerStepThrough]
            get { return _parameters; }
        }
    }
}
