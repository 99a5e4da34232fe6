/*
 * Runs a real JobManager over one job, ScheduledJob with id 901; the assembly attribute ties it to
 * its configuration type, so AddJobs finds it by scanning this assembly. JobStorage plays the
 * application's storage: it hands out the job data and configuration, keeps the event log and
 * completed results, and supplies the clock that tests move by setting Now. AlertLog records the
 * alerts the manager sends. Each test sets JobConfiguration, runs the manager through runManager
 * and waits with waitFor for the storage to show the expected events, results or times before the
 * manager stops.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using QUAREVIA.Framework.Core.LifetimeManagement;
using QUAREVIA.Framework.Core.Utility.Threading.Jobs;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Trader.Api.Tests;
using Xunit;

[assembly: JobRelations(901, typeof(JobManagerTests.ScheduledJob), typeof(JobManagerTests.ScheduledJobConfiguration))]

namespace QUAREVIA.Trader.Api.Tests
{
    public class JobManagerTests
    {
        /// <summary>
        /// The test clock starts here; job times are checked as offsets from T0.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// New for each test, since xUnit builds a test class instance per test.
        /// </summary>
        private readonly JobStorage _storage = new JobStorage();
        private readonly AlertLog _alerts = new AlertLog();

        [Fact]
        public void JobManagerRunsTheJobsOfAnAssemblyThroughTheStorage()
        {
            _storage.JobConfiguration = new ScheduledJobConfiguration();

            // A default configuration has a zero RunInterval, so the job is due at T0, the clock's
            // unchanged value.
            runManager(() => Assert.True(waitFor(() => _storage.Events.Contains("Job execution completed.")), "the job did not run"));

            Assert.Equal(new[] { JobResult.Success }, _storage.Results.ToArray());
            Assert.Equal(T0, _storage.Job.LastStartUtcDateTime);
            // Count 1 in the stored XmlData is the RunCount after one run, as serialized by the
            // manager.
            Assert.Contains("<Count>1</Count>", _storage.Job.XmlData);
            Assert.Equal(new[] { "Job execution started.", "Job execution completed." }, _storage.Events);
            Assert.Empty(_alerts.Sent);
        }

        [Fact]
        public void JobRunsOnlyOnceItsNextStartTimeIsReached()
        {
            // With a one-hour interval the first start is set to T0 plus one hour, not run at T0.
            _storage.JobConfiguration = new ScheduledJobConfiguration { RunInterval = TimeSpan.FromHours(1) };

            runManager(() =>
            {
                // The next start is T0 + 1h while the clock stays at T0, so nothing runs yet.
                Assert.True(waitFor(() => _storage.Job.NextStartUtcDateTime == T0.AddHours(1)), "no next start time");
                Assert.Null(_storage.Job.LastStartUtcDateTime);

                // Moving the clock to the due time lets the manager start the job, after which the
                // next start becomes T0 + 2h.
                _storage.Now = T0.AddHours(1);
                Assert.True(waitFor(() => _storage.Results.Count == 1), "the job did not run when due");
                Assert.True(waitFor(() => _storage.Job.NextStartUtcDateTime == T0.AddHours(2)), "the next start time was not advanced");
            });

            Assert.Equal(T0.AddHours(1), _storage.Job.LastStartUtcDateTime);
            Assert.Single(_storage.Results);
        }

        [Fact]
        public void FailedRunRaisesAnAlertAndTheNextSuccessfulRunClearsIt()
        {
            // With FailingRuns 1 the first run throws and the second succeeds.
            _storage.JobConfiguration = new ScheduledJobConfiguration { FailingRuns = 1 };

            runManager(() =>
            {
                Assert.True(waitFor(() => _storage.Results.Count == 1), "the job did not run");
                // The failed run sends one alert through SendJobAlert.
                Assert.Equal(new[] { "alert 901" }, _alerts.Sent);

                // Moving the clock on lets the job run again; its success adds the "fixed"
                // acknowledgement as the second entry.
                _storage.Now = T0.AddMinutes(1);
                Assert.True(waitFor(() => _alerts.Sent.Count == 2), "the job did not run again");
            });

            Assert.Equal(new[] { JobResult.Failure, JobResult.Success }, _storage.Results.ToArray());
            Assert.Equal(new[] { "alert 901", "fixed 901" }, _alerts.Sent);
            // The extended data of the first run came back to the job for the second.
            Assert.Contains("<Count>2</Count>", _storage.Job.XmlData);
            // The event log keeps the exception text after the failure prefix.
            Assert.Contains(_storage.Events, e => e.StartsWith("Job execution failed: System.InvalidOperationException: run 1 fails"));
        }

        [Fact]
        public void JobRunningLongerThanTheExecutionTimeoutIsStopped()
        {
            // The 300 ms timeout is reached while the job blocks in StartInternal until
            // StopInternal releases it.
            _storage.Configuration.JobExecutionTimeout = (SerializableTimeSpan)TimeSpan.FromMilliseconds(300);
            _storage.JobConfiguration = new ScheduledJobConfiguration { RunsUntilStopped = true };

            runManager(() => Assert.True(waitFor(() => _storage.Events.Contains("Job stopped.")), "the job was not stopped"));

            Assert.Contains("Job execution timeout elapsed.", _storage.Events);
            Assert.Equal(JobStatus.Idle, _storage.Job.Status);
        }

        [Fact]
        public void UnconfiguredJobIsNeverRun()
        {
            // JobConfiguration stays null, so GetJobConfiguration returns null for job 901.
            runManager(() => Assert.True(waitFor(() => _storage.Events.Contains("Job is not configured.")), "no event"));

            // The unconfigured job gets LATEST_TIME as its next start, so it never falls due, and
            // Failure is stored without a run.
            Assert.Equal(QUAREVIAEpoch.LATEST_TIME, _storage.Job.NextStartUtcDateTime);
            Assert.Equal(JobResult.Failure, _storage.Job.LastResult);
            Assert.Empty(_storage.Results);
        }

        [Fact]
        public void JobStoredAsInProgressButNotRunningIsResetAndRun()
        {
            _storage.JobConfiguration = new ScheduledJobConfiguration();
            // Stored as InProgress though no run is active at start; the manager logs it as hung
            // first, then runs it.
            _storage.Job.Status = JobStatus.InProgress;

            runManager(() => Assert.True(waitFor(() => _storage.Results.Count == 1), "the job did not run"));

            Assert.Equal("Job seemed to be hung and was interrupted.", _storage.Events[0]);
            Assert.Equal(new[] { JobResult.Success }, _storage.Results.ToArray());
        }

        private void runManager(Action whileRunning)
        {
            // AddJobs registers the jobs this assembly declares through JobRelations, here
            // ScheduledJob only.
            var manager = new JobManager(_storage, _alerts);
            manager.AddJobs(typeof(JobManagerTests).Assembly);
            manager.Start();
            try
            {
                whileRunning();
            }
            finally
            {
                // Stop runs in finally, so a failed assertion still stops the manager's work.
                manager.Stop();
            }
        }

        private static bool waitFor(Func<bool> condition)
        {
            // Checks up to 100 times, 50 ms apart, about five seconds, then returns one last check
            // of the condition.
            for (int attempt = 0; attempt < 100 && !condition(); attempt++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        public sealed class ScheduledJobConfiguration : JobAlertConfiguration
        {
            public TimeSpan RunInterval { get; set; }
            public int FailingRuns { get; set; }
            public bool RunsUntilStopped { get; set; }
        }

        public sealed class RunCount
        {
            public int Count { get; set; }
        }

        /// <summary>
        /// Counts its runs in its extended data; the first FailingRuns runs fail.
        /// </summary>
        public sealed class ScheduledJob : JobBase
        {
            /// <summary>
            /// Holds a RunsUntilStopped run until StopInternal sets it.
            /// </summary>
            private readonly ManualResetEvent _stopRequested = new ManualResetEvent(false);

            public ScheduledJob(JobRelationsAttribute relations) : base(relations)
            {
            }

            public override string Name
            {
                get { return "Scheduled"; }
            }

            public override DateTime GetNextRunUtcDateTime(IJobData jobData, DateTime currentUtcDateTime)
            {
                // The next run is the current time plus RunInterval; at T0 with one hour that
                // gives T0 + 1h.
                return currentUtcDateTime + configuration.RunInterval;
            }

            /// <summary>
            /// Makes the base class keep ExtendedData as a RunCount, which the manager stores as
            /// the job's XmlData.
            /// </summary>
            protected override Type ExtendedDataType
            {
                get { return typeof(RunCount); }
            }

            protected override void StartInternal()
            {
                // ExtendedData carries the count of earlier runs, so Count goes up by one per run.
                var runs = (RunCount)ExtendedData;
                runs.Count++;
                if (configuration.RunsUntilStopped)
                {
                    // The count rises before the wait, so a stopped run still counts.
                    _stopRequested.WaitOne();
                }
                // Runs up to FailingRuns throw; with FailingRuns 1, run 1 throws and run 2 passes.
                if (runs.Count <= configuration.FailingRuns)
                {
                    throw new InvalidOperationException("run " + runs.Count + " fails");
                }
            }

            protected override void StopInternal()
            {
                _stopRequested.Set();
            }

            private ScheduledJobConfiguration configuration
            {
                // Casts whatever the base class's GetConfiguration returns, so it fails for a
                // configuration of another type.
                get { return (ScheduledJobConfiguration)GetConfiguration(); }
            }
        }

        private sealed class JobData : IJobData
        {
            public int Id { get; set; }
            public JobStatus Status { get; set; }
            public DateTime? LastStartUtcDateTime { get; set; }
            public DateTime? NextStartUtcDateTime { get; set; }
            public JobResult? LastResult { get; set; }
            public bool IsEnabled { get; set; }
            public string XmlData { get; set; }
        }

        /// <summary>
        /// The application's storage of job 901, with a clock the test sets.
        /// </summary>
        private sealed class JobStorage : IJobStorageController
        {
            /// <summary>
            /// The one job the storage lists, enabled so the manager schedules it.
            /// </summary>
            public readonly JobData Job = new JobData { Id = 901, IsEnabled = true };
            /// <summary>
            /// A zero JobCheckInterval lets the manager check jobs again with no wait, so clock
            /// moves are seen quickly.
            /// </summary>
            public readonly JobManagerConfiguration Configuration = new JobManagerConfiguration { JobCheckInterval = (SerializableTimeSpan)TimeSpan.Zero };
            public readonly List<string> Events = new List<string>();
            public readonly List<JobResult> Results = new List<JobResult>();
            /// <summary>
            /// Null until a test sets it, which leaves job 901 unconfigured.
            /// </summary>
            public object JobConfiguration;
            private DateTime _now = T0;

            public DateTime Now
            {
                // Write-only and taken under the Events lock, the same lock GetDateTimeUtc takes,
                // so the manager reads a time set from the test thread.
                set { lock (Events) { _now = value; } }
            }

            public JobManagerConfiguration GetJobManagerConfiguration()
            {
                return Configuration;
            }

            public object GetJobConfiguration(int jobId)
            {
                // Any id other than the job's gets null.
                return jobId == Job.Id ? JobConfiguration : null;
            }

            public void RegisterJobs(IEnumerable<JobBase> jobs)
            {
            }

            public IEnumerable<IJobData> GetJobList()
            {
                return new IJobData[] { Job };
            }

            public void SaveJob(IJobData jobData)
            {
            }

            public void SaveJobEventLog(int jobId, string message)
            {
                lock (Events)
                {
                    Events.Add(message);
                }
            }

            public void CompleteJob(int jobId, string xmlData, JobResult result)
            {
                // Puts the job back to Idle and stores the result and serialized extended data on
                // the job data, where the assertions read them.
                Job.Status = JobStatus.Idle;
                Job.LastResult = result;
                Job.XmlData = xmlData;
                // Results is locked because the manager adds to it while the test thread reads it.
                lock (Results)
                {
                    Results.Add(result);
                }
            }

            public DateTime GetDateTimeUtc()
            {
                lock (Events)
                {
                    return _now;
                }
            }
        }

        private sealed class AlertLog : JobAlertManagerBase
        {
            public readonly List<string> Sent = new List<string>();

            protected override void SendJobAlert(JobBase job, string message)
            {
                // Records only the job id, not the message.
                Sent.Add("alert " + job.Id);
            }

            protected override void SendJobIsFixedAck(JobBase job)
            {
                Sent.Add("fixed " + job.Id);
            }
        }
    }
}
