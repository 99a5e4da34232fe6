/*
 * Shares NETS groups and subsystems among Unicaster channels by reference counting: sources with
 * the same group name and subsystem id get one subsystem, and a group stays while any cached
 * subsystem belongs to it. Each CreateSubsystem adds a reference and each FreeSubsystem drops one;
 * the last drop closes the subsystem and, when no other subsystem uses it, its group. Each
 * subsystem has a background thread that waits for incoming messages and processes them until it
 * is closed. One lock guards both dictionaries and the counts, and closing happens outside it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using QUAREVIA.DotNets;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    /// <summary>
    /// The NETS groups and subsystems of the Unicaster channels: channels with the same group and
    /// subsystem id share one subsystem, kept while a channel uses it. Each subsystem has a thread
    /// that dispatches its incoming messages to the channels.
    /// </summary>
    internal sealed class SubsystemsCache : IDisposable
    {
        private sealed class SubsystemEntry
        {
            /// <summary>
            /// Set by Close so the dispatch thread leaves its wait even if no message ever arrives.
            /// </summary>
            private readonly ManualResetEvent _stopped = new ManualResetEvent(false);
            private readonly ILogger _logger;

            public SubsystemEntry(NetsSubsystem subsystem, ILogger logger)
            {
                Subsystem = subsystem;
                _logger = logger;
                // A background thread, so it does not keep the process alive; it starts with the
                // entry.
                new Thread(dispatchMessages) { IsBackground = true, Name = "NETS " + subsystem.SubsystemName }.Start();
            }

            public NetsSubsystem Subsystem { get; private set; }

            /// <summary>
            /// Count of channels holding the subsystem, changed only under the cache's lock.
            /// </summary>
            public int References { get; set; }

            public void Close()
            {
                _stopped.Set();
                Subsystem.Close();
            }

            private void dispatchMessages()
            {
                try
                {
                    WaitHandle[] handles = { Subsystem.MessageAvailableHandle, _stopped };
                    // WaitAny gives 0 for a message and 1 for the stop event, and the lower index
                    // when both are signalled, so the stop event is checked again.
                    while (WaitHandle.WaitAny(handles) == 0 && !_stopped.WaitOne(0))
                    {
                        try
                        {
                            Subsystem.ProcessIncoming();
                        }
                        catch (ObjectDisposedException)
                        {
                            // The subsystem was closed during processing, so the thread ends.
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Other failures are logged and the loop goes on, so one bad message
                            // does not stop dispatch.
                            _logger.Error("NETS subsystem " + Subsystem.SubsystemName + " failed to dispatch its messages.", ex);
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                    // the subsystem was closed while the thread waited
                }
            }
        }

        private readonly IDictionary<string, string> _parameters;
        private readonly Dictionary<string, NetsGroup> _groups = new Dictionary<string, NetsGroup>(StringComparer.Ordinal);
        /// <summary>
        /// Keyed by getKey; this dictionary is also the lock for _groups and for every entry's
        /// References.
        /// </summary>
        private readonly Dictionary<string, SubsystemEntry> _subsystems = new Dictionary<string, SubsystemEntry>(StringComparer.Ordinal);
        private bool _disposed;

        public SubsystemsCache(IDictionary<string, string> parameters)
        {
            _parameters = parameters;
        }

        public NetsSubsystem CreateSubsystem(SourceConfiguration configuration, ILogger logger)
        {
            lock (_subsystems)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("SubsystemsCache");
                }

                SubsystemEntry entry;
                // Two channels whose sources map to the same key share the entry: the first
                // creates it, the second raises References to 2.
                if (!_subsystems.TryGetValue(getKey(configuration), out entry))
                {
                    NetsSubsystem subsystem = getGroup(configuration, logger).CreateSubsystem(
                        (uint)configuration.SubsystemId, configuration.SubsystemName, NetsNotificationModel.Event, null);
                    entry = new SubsystemEntry(subsystem, logger);
                    _subsystems.Add(getKey(configuration), entry);
                }
                entry.References++;
                return entry.Subsystem;
            }
        }

        public void FreeSubsystem(SourceConfiguration configuration)
        {
            SubsystemEntry entry;
            NetsGroup unusedGroup;
            lock (_subsystems)
            {
                // An unknown key is ignored; otherwise one reference is dropped: 2 to 1 returns at
                // once, while 1 to 0 removes the entry.
                if (!_subsystems.TryGetValue(getKey(configuration), out entry) || --entry.References > 0)
                {
                    return;
                }

                _subsystems.Remove(getKey(configuration));
                unusedGroup = entry.Subsystem.Group;
                // The group is closed only when no remaining subsystem belongs to it.
                foreach (SubsystemEntry other in _subsystems.Values)
                {
                    if (other.Subsystem.Group == unusedGroup)
                    {
                        unusedGroup = null;
                        break;
                    }
                }
                if (unusedGroup != null)
                {
                    _groups.Remove(unusedGroup.GroupName);
                }
            }

            // closed outside the lock: a channel may be waiting for it on the dispatching thread
            entry.Close();
            if (unusedGroup != null)
            {
                unusedGroup.Close();
            }
        }

        public void Dispose()
        {
            List<SubsystemEntry> entries;
            List<NetsGroup> groups;
            lock (_subsystems)
            {
                _disposed = true;
                // Snapshotted and cleared under the lock, then closed outside it, subsystems
                // before groups as in FreeSubsystem; a second call finds nothing to close.
                entries = new List<SubsystemEntry>(_subsystems.Values);
                groups = new List<NetsGroup>(_groups.Values);
                _subsystems.Clear();
                _groups.Clear();
            }

            foreach (SubsystemEntry entry in entries)
            {
                entry.Close();
            }
            foreach (NetsGroup group in groups)
            {
                group.Close();
            }
        }

        private NetsGroup getGroup(SourceConfiguration configuration, ILogger logger)
        {
            NetsGroup group;
            // Called under the lock. Groups are keyed by name only, so a later source with the
            // same group name but other options or security id reuses the existing group.
            if (!_groups.TryGetValue(configuration.GroupName, out group))
            {
                group = new NetsGroup(configuration.GroupName, configuration.GroupOptions, configuration.SecurityId, _parameters);
                // The group's log lines and session failures go to the logger of the first channel
                // that needed the group.
                group.Log += (severity, message) => log(logger, severity, message);
                group.SessionException += (session, ex) => logger.Error("NETS session " + session.SessionId + " failed to process a message.", ex);
                _groups.Add(configuration.GroupName, group);
            }
            return group;
        }

        private static void log(ILogger logger, LogSeverity severity, string message)
        {
            // Error and Warning map to their own levels; every other severity is logged as Info.
            switch (severity)
            {
                case LogSeverity.Error:
                    logger.Error(message);
                    break;
                case LogSeverity.Warning:
                    logger.Warn(message);
                    break;
                default:
                    logger.Info(message);
                    break;
            }
        }

        private static string getKey(SourceConfiguration configuration)
        {
            // Group name and subsystem id joined by '#', e.g. group G and id 5 give G#5.
            return configuration.GroupName + "#" + configuration.SubsystemId;
        }
    }
}
