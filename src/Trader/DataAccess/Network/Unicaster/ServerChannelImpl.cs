/*
 * Listens for incoming NETS sessions. Start obtains a subsystem from the shared cache and opens a
 * listening session with this object as sink. Each session-accepted message becomes an
 * InboundChannelImpl announced through NewChannelAccepted. Stop, which Dispose also runs, returns
 * the subsystem to the cache.
 */
using System;
using QUAREVIA.DotNets;
using QUAREVIA.DotNets.Payload;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    internal sealed class ServerChannelImpl : IServerChannel, IDisposable, INetsSessionEventSink
    {
        private readonly SubsystemsCache _subsystemsCache;
        private readonly ILogger _logger;
        private NetsSubsystem _subsystem;
        private SourceConfiguration _subsystemConfiguration;
        private bool _autoCloseInboundChannel;

        public ServerChannelImpl(SubsystemsCache subsystemsCache, ILogger logger)
        {
            _subsystemsCache = subsystemsCache;
            _logger = logger;
        }

        public void Start(ServerChannelConfiguration configuration)
        {
            // Stored before the early return, so a repeated Start still changes the flag used for
            // channels accepted later.
            _autoCloseInboundChannel = configuration.AutoCloseInboundChannel;

            if (_subsystem != null)
            {
                return;
            }

            // Kept because Stop frees the cached subsystem by this configuration.
            _subsystemConfiguration = new SourceConfiguration(configuration.SubsystemId, configuration.SecurityId, configuration.SecurityToken, configuration.GroupName);
            try
            {
                _subsystem = _subsystemsCache.CreateSubsystem(_subsystemConfiguration, _logger);
                _subsystem.CreateListeningSession(configuration.Port, NetsPortSecurity.NoSecurityChecks, configuration.IPAddress, configuration.Properties, this);
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to create NETS subsystem or session.", ex);
                // If CreateSubsystem threw, _subsystem is still null and Stop does nothing; if the
                // listening session failed, the subsystem is freed before the exception is
                // rethrown.
                Stop();
                throw;
            }
        }

        public void Stop()
        {
            if (_subsystem != null)
            {
                _subsystemsCache.FreeSubsystem(_subsystemConfiguration);
                // Clearing it lets a later Start create a fresh subsystem.
                _subsystem = null;
            }
        }

        public event Action<IInboundChannel> NewChannelAccepted;

        bool INetsSessionEventSink.OnMessage(NetsSession session, NetsMessage message)
        {
            if (SessionAcceptedMessagePayload.IsValidMessage(message))
            {
                // The channel attaches its session in its own constructor, so it exists even when
                // no handler is subscribed; other message types are ignored.
                onNewChannelAccepted(new InboundChannelImpl(new SessionAcceptedMessagePayload(message), _subsystem, _autoCloseInboundChannel));
            }

            return true;
        }

        void INetsSessionEventSink.OnClose(NetsSession session, NetsError? error)
        {
        }

        public void Dispose()
        {
            dispose(true);
            GC.SuppressFinalize(this);
        }

        private void onNewChannelAccepted(IInboundChannel channel)
        {
            Action<IInboundChannel> handler = NewChannelAccepted;
            if (handler != null)
            {
                handler(channel);
            }
        }

        private void dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
        }
    }
}
