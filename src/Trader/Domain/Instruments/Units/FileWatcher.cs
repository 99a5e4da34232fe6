/*
 * Watches one XML file and posts its change and deletion callbacks to the given synchronization
 * context. Change reports are throttled with a shared timer: the first change is posted at once
 * and starts a quiet period. Changes during that period only mark a pending change, which is
 * reported when the period ends and starts a new one. A deletion cancels the period, posts the
 * deleted callback and lets the next change be reported at once. Start must succeed for events to
 * flow.
 */
using System;
using System.IO;
using System.Threading;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Domain.Instruments.Units
{
    internal sealed class FileWatcher : IDisposable
    {
        #region Constructors

        public FileWatcher( Action changed, Action deleted, SynchronizationContext synchronizationContext,
                            SharedTimer<Guid> sharedTimer )
        {
            QUAREVIAUtils.VerifyArgumentNotNull( changed, "changed" );
            QUAREVIAUtils.VerifyArgumentNotNull( deleted, "deleted" );
            QUAREVIAUtils.VerifyArgumentNotNull( sharedTimer, "sharedTimer" );

            _changed = changed;
            _deleted = deleted;
            _fileSystemWatcher = new FileSystemWatcher();
            _fileSystemWatcher.Changed += processChanged;
            _fileSystemWatcher.Deleted += processChanged;
            _fileSystemWatcher.Filter = SYSTEM_WATCHER_FILE_FILTER;
            // LastWrite produces the Changed events; FileName and DirectoryName are what let
            // deletions be seen.
            _fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
            _syncronizationContext = synchronizationContext;
            _sharedTimer = sharedTimer;
            // Length of the quiet period, configured in seconds.
            _throttlingTime = TimeSpan.FromSeconds( Configuration.ChangingFileThrottlingValue );
        }

        #endregion

        #region Public methods

        public void Start( string fileName )
        {
            string folder = Path.GetDirectoryName( fileName );
            // A missing or nonexistent folder returns without error, and the previous file name
            // and state stay as they were.
            if( string.IsNullOrEmpty( folder ) || !Directory.Exists( folder ) )
            {
                return;
            }

            _fileName = fileName;
            _fileSystemWatcher.Path = folder;
            _fileSystemWatcher.EnableRaisingEvents = true;
            // The first change after starting is reported without waiting.
            _isForcedNextCall = true;
        }

        public void Stop()
        {
            _isForcedNextCall = false;
            stopTimer();
            _fileSystemWatcher.EnableRaisingEvents = false;
        }

        #endregion

        #region Instance methods

        private void processChanged( object sender, FileSystemEventArgs fileSystemEventArgs )
        {
            // The watcher covers every xml file in the folder, so events for other files are
            // dropped; the comparison is ordinal and therefore case-sensitive.
            if( string.CompareOrdinal( _fileName, fileSystemEventArgs.FullPath) != 0 )
            {
                return;
            }

            switch( fileSystemEventArgs.ChangeType )
            {
                case WatcherChangeTypes.Changed:
                    {
                        unitsConfigurationFileChanged();
                        break;
                    }

                case WatcherChangeTypes.Deleted:
                    {
                        // A deletion ends any quiet period and drops a pending change, and it lets
                        // the next change be reported at once.
                        if( _isTimerActive )
                        {
                            stopTimer();
                        }
                        _isForcedNextCall = true;
                        _syncronizationContext.Post( arg => _deleted(), null );
                        break;
                    }
            }
        }

        private void unitsConfigurationFileChanged()
        {
            // During a quiet period the change is only remembered; processTimerCallback reports it
            // when the period ends.
            if( _isTimerActive )
            {
                _hasPendingChange = true;
                return;
            }

            if( _isForcedNextCall )
            {
                _isForcedNextCall = false;
                _syncronizationContext.Post( arg => _changed(), null );
            }

            // E.g. with a 2 second period, changes at 0 s, 0.5 s and 1 s post one callback at 0 s
            // and a second at 2 s, which starts another period.
            startTimer( processTimerCallback, _throttlingTime );
        }

        private void startTimer( SendOrPostCallback callback, TimeSpan timeout )
        {
            _isTimerActive = true;
            _hasPendingChange = false;
            // The per-instance Guid keys this watcher's entry in the shared timer so stopTimer can
            // remove it.
            _sharedTimer.AddCallback( _pendingCallGuid, callback, null, timeout );
        }

        private void stopTimer()
        {
            _sharedTimer.Remove( _pendingCallGuid );
            _isTimerActive = false;
        }

        private void processTimerCallback( object state )
        {
            if( _isTimerActive )
            {
                stopTimer();
            }

            _isForcedNextCall = true;
            if( _hasPendingChange )
            {
                _hasPendingChange = false;
                unitsConfigurationFileChanged();
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Stop runs first, so the timer entry is removed and events are off before the
            // handlers are detached.
            Stop();
            _fileSystemWatcher.Changed -= processChanged;
            _fileSystemWatcher.Deleted -= processChanged;
            _fileSystemWatcher.Dispose();
        }

        #endregion

        #region Static fields

        private const string SYSTEM_WATCHER_FILE_FILTER = "*.xml";

        #endregion

        #region Instance fields

        private string _fileName;
        private bool _isTimerActive;
        private bool _isForcedNextCall;
        private bool _hasPendingChange;

        private readonly TimeSpan _throttlingTime;
        private readonly FileSystemWatcher _fileSystemWatcher;
        private readonly SynchronizationContext _syncronizationContext;
        private readonly SharedTimer<Guid> _sharedTimer;
        private readonly Action _changed;
        private readonly Action _deleted;
        private readonly Guid _pendingCallGuid = Guid.NewGuid();

        #endregion
    }
}
