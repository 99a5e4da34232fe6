using System;
using System.Collections.Generic;
using System.Threading;
using QUAREVIA.DotNets.Native;

namespace QUAREVIA.DotNets
{
    /// <summary>
    /// NETS group: the container of subsystems sharing one initialization of the NETS library.
    /// </summary>
    public sealed class NetsGroup : IDisposable
    {
        private readonly String _groupName;
        private readonly IntPtr _handle;
        private readonly List<NetsSubsystem> _subsystems = new List<NetsSubsystem>();
        private Int32 _closed;
        // kept for the native side's log callback to stay alive as long as the group
        private readonly Action<LogSeverity, String> _logCallback;

        /// <summary>
        /// Initialize a NETS group.
        /// </summary>
        /// <param name="groupName">group name</param>
        /// <param name="options">group options</param>
        /// <param name="securityId">security id the group presents to its peers</param>
        /// <param name="parameters">NETS library parameters (name, value)</param>
        public NetsGroup(String groupName, NetsGroupOptions options, UInt32 securityId, IDictionary<String, String> parameters)
        {
            NetsErrorCode errorCode;
            _logCallback = LogString;
            _handle = UnsafeNativeMethods.NETSCS_InitGroup(groupName, options, securityId, parameters, _logCallback, out errorCode);
            if (errorCode != NetsErrorCode.Success)
                throw new NetsException(string.Format("Group initialization failed. GroupName: {0}, Options: {1}", groupName, options), errorCode);
            _groupName = groupName;
        }

        /// <summary>
        /// Log lines of the group and of the NETS library under it.
        /// </summary>
        public event Action<LogSeverity, String> Log;

        /// <summary>
        /// An event sink failed while processing a message of a session.
        /// </summary>
        public event Action<NetsSession, Exception> SessionException;

        public String GroupName
        {
            get { return _groupName; }
        }

        internal IntPtr Handle
        {
            get { return _handle; }
        }

        /// <summary>
        /// Start a subsystem in the group.
        /// </summary>
        public NetsSubsystem CreateSubsystem(UInt32 subsystemId, String subsystemName, NetsNotificationModel options, INetsSessionEventSink eventSink)
        {
            if (_closed != 0)
                throw new ObjectDisposedException("NetsGroup");
            return new NetsSubsystem(this, subsystemId, subsystemName, options, eventSink);
        }

        /// <summary>
        /// Close the subsystems of the group and the group.
        /// </summary>
        public void Close()
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
                return;
            NetsSubsystem[] subsystems;
            lock (_subsystems)
            {
                subsystems = _subsystems.ToArray();
            }
            foreach (NetsSubsystem subsystem in subsystems)
            {
                subsystem.Close();
            }
            UnsafeNativeMethods.NETSCS_CloseGroup(_handle);
        }

        void IDisposable.Dispose()
        {
            Close();
        }

        internal void OnSubsystemCreated(NetsSubsystem subsystem)
        {
            lock (_subsystems)
            {
                _subsystems.Add(subsystem);
            }
        }

        internal void OnSubsystemRemoved(NetsSubsystem subsystem)
        {
            lock (_subsystems)
            {
                _subsystems.Remove(subsystem);
            }
        }

        internal void LogString(LogSeverity severity, String message)
        {
            Action<LogSeverity, String> handler = Log;
            if (handler != null)
                handler(severity, message);
        }

        internal void OnException(NetsSession session, Exception ex)
        {
            Action<NetsSession, Exception> handler = SessionException;
            if (handler != null)
                handler(session, ex);
            else
                LogString(LogSeverity.Error, string.Format("Session {0} failed to process a message: {1}", session.SessionId, ex));
        }
    }
}
