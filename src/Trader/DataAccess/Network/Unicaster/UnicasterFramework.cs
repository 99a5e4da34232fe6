/*
 * Owns the outbound channels, one instance per channel type, and the SubsystemsCache shared by
 * them and by server channels. Start builds that cache from the configuration parameters, so
 * channels created before Start receive a null cache. Outbound channels are created on the first
 * GetChannel and then reused. Reconfiguration goes through NetsConfiguration, whose callback
 * pushes the new settings to an instance that already exists. Stop disposes all instances, and
 * Dispose, also run on process exit, calls Stop once.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    internal sealed class UnicasterFramework : IUnicasterFramework, IRunnableComponent
    {
        /// <summary>
        /// Orders channels by their enum value taken as a byte; the difference of two bytes always
        /// fits an int, so the subtraction cannot overflow.
        /// </summary>
        private sealed class KeysComparer : IComparer<UnicasterChannels>
        {
            #region IComparer<UnicasterChannels> members

            public int Compare(UnicasterChannels x, UnicasterChannels y)
            {
                return (byte)x - (byte)y;
            }

            #endregion
        }

        private readonly Configuration.NetsConfiguration _configuration;

        // key - channel type, value - outbound channel instance
        private readonly IDictionary<UnicasterChannels, IOutboundChannelInternal> _channelsInstancesList =
            new SortedList<UnicasterChannels, IOutboundChannelInternal>(EnumHelper<UnicasterChannels>.Size, new KeysComparer());

        /// <summary>
        /// Null until Start runs; each Start call assigns a new cache.
        /// </summary>
        private SubsystemsCache _subsystemsCache;
        private bool _isDisposed;
        /// <summary>
        /// Default mediator; the internal constructor assigns its argument after the public
        /// constructor has run.
        /// </summary>
        private readonly INetworkAvailabilityChangeMediator _networkAvailabilityChangeMediator =
            new NetworkAvailabilityChangeMediator();

        public UnicasterFramework(UnicasterConfigurationSection channels, IPathProvider pathProvider)
        {
            _configuration = new NetsConfiguration(channels, pathProvider, configurationChangedCallback);
            // The handler stays subscribed until Dispose removes it.
            AppDomain.CurrentDomain.ProcessExit += domainUnloadHandler;
        }

        internal UnicasterFramework(UnicasterConfigurationSection channels, IPathProvider pathProvider, INetworkAvailabilityChangeMediator networkAvailabilityChangeMediator)
            : this(channels, pathProvider)
        {
            _networkAvailabilityChangeMediator = networkAvailabilityChangeMediator;
        }

        private void configurationChangedCallback(UnicasterChannels channel, ChannelConfiguration value)
        {
            // Only channels already created are updated; a channel created later reads the current
            // value from _configuration at that time.
            IOutboundChannelInternal outboundChannel = getChannel(channel, false);
            if(outboundChannel != null)
            {
                outboundChannel.SetConfiguration(value);
            }
        }

        public void Dispose()
        {
            dispose(true);
            GC.SuppressFinalize(this);
        }

        private void dispose(bool disposing)
        {
            if(_isDisposed) return;
            
            if (disposing)
            {
                Stop();
                AppDomain.CurrentDomain.ProcessExit -= domainUnloadHandler;
                // Set only after Stop completes, so a second Dispose does nothing.
                _isDisposed = true;
            }            
        }

        /// <summary>
        /// Get already configured outbound gateway channel.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public IOutboundChannel GetChannel(UnicasterChannels channel)
        {
            // Creates the channel on first use; if the channel was never configured, the
            // NetsConfiguration indexer throws ArgumentException.
            return getChannel(channel, true);
        }

        [DebuggerStepThrough]
        public IOutboundChannel GetChannel(UnicasterChannels channel, bool autoCreate)
        {
            // With autoCreate false, returns null for a channel not created yet.
            return getChannel(channel, autoCreate);
        }

        /// <summary>
        /// Configure outbound gateway channel.
        /// </summary>
        /// <param name="channel">outbound channel type</param>
        /// <param name="targetConfigurations">host and port where a channel should connect to.</param>
        /// /// <param name="securityId">security id</param>
        /// /// <param name="securityToken">security token</param>
        [DebuggerStepThrough]
        public void ConfigureChannel(UnicasterChannels channel, IList<TargetConfiguration> targetConfigurations,
            uint securityId, byte[] securityToken)
        {
            _configuration.ConfigureChannel(channel, securityId, securityToken, targetConfigurations);
            // outbound channel is configured via callback
        }

        public void ConfigureChannel(UnicasterChannels channel, IList<TargetConfiguration> targetConfigurations, uint securityId, byte[] securityToken, int subsystemId)
        {
            _configuration.ConfigureChannel(channel, securityId, securityToken, targetConfigurations, subsystemId);
            // outbound channel is configured via callback
        }

        public IServerChannel CreateServerChannel()
        {
            // Server channels are not tracked here, so Stop does not dispose them.
            return new ServerChannelImpl(_subsystemsCache, ComponentHome<ILogger>.GetComponent());
        }

        public void StopReconnectingChannels()
        {
            lock(_channelsInstancesList)
            {
                // Each instance is called while the list lock is held, which blocks creation and
                // Stop until all have returned.
                foreach(IOutboundChannelInternal channelInstance in _channelsInstancesList.Values)
                {
                    channelInstance.StopReconnectingChannel();
                }
            }
        }
        
        public bool IsRunning { get; private set; }

        private void domainUnloadHandler(object sender, EventArgs e)
        {
            Dispose();
        }

        private IOutboundChannelInternal getChannel(UnicasterChannels channel, bool autoCreate)
        {
            lock (_channelsInstancesList)
            {
                IOutboundChannelInternal outboundChannel;
                if (!_channelsInstancesList.TryGetValue(channel, out outboundChannel))
                {
                    if (autoCreate)
                    {
                        var log = ComponentHome<ILogger>.GetComponent();
                        // The configuration lookup throws before anything is added, so a failed
                        // creation leaves the list unchanged.
                        outboundChannel = new OutboundChannelImpl(channel, _configuration[channel], _subsystemsCache, _networkAvailabilityChangeMediator, log);
                        _channelsInstancesList.Add(channel, outboundChannel);
                    }
                }
                return outboundChannel;
            }
        }

        public void Start()
        {
            lock (_channelsInstancesList)
            {
                _subsystemsCache = new SubsystemsCache(_configuration.Parameters);
                IsRunning = true;
            }
        }

        public void Stop()
        {
            lock (_channelsInstancesList)
            {
                // The cache is disposed only when at least one channel was created.
                if (_channelsInstancesList.Count != 0)
                {
                    // Iterates a copy of the values so that disposing instances does not enumerate
                    // the live collection.
                    foreach (var instance in _channelsInstancesList.Values.ToArray())
                    {
                        instance.Dispose();
                    }
                    _channelsInstancesList.Clear();               
                    _subsystemsCache.Dispose();
                }
                IsRunning = false;
            }
        }
    }

    public sealed class UnicasterHome : ComponentHome<IUnicasterFramework>
    {
        /// <summary>
        /// Private constructor stops the class from being instantiated anywhere else.
        /// </summary>
        private UnicasterHome(){}
    }
}
