/*
 * Runs one job on a dedicated background thread and mirrors its lifecycle into storage and alerts.
 * The manager calls Configure on configuration refreshes and StartJob when a job is due. StartJob
 * reloads the job's configuration, marks the stored record InProgress with a start time, loads
 * extended data and saves, then starts the one-shot timeout timer and the thread. The thread runs
 * Job.Start and completes the record as Success or Failure. StopJob, called by the manager or by
 * the timeout timer, asks the job to stop, waits, then aborts the thread.
 */
using System;
using System.Threading;
using System.Timers;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    public class JobExecutor
    {
        #region Instance Members

        private static readonly TimeSpan JobStoppingTimeOut = TimeSpan.FromSeconds(60);
        private Thread _jobThread;
        /// <summary>
        /// One-shot timer (AutoReset false), started just before the thread and stopped when the
        /// thread finishes; its Elapsed handler calls StopJob, and ConfigureInternal sets its
        /// interval.
        /// </summary>
        private readonly System.Timers.Timer _jobExecutionTimeoutTimer;
        private readonly IJobStorageController _storageController;
        private readonly JobAlertManagerBase _alertManager;

        /// <exception cref="ArgumentNullException">Thrown if job argument is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown if storageController argument is null.</exception>
        public JobExecutor(JobBase job, IJobStorageController storageController, JobAlertManagerBase alertManager)
        {
            Job = job.EnsureArgumentNotNull("job");
            _storageController = storageController.EnsureArgumentNotNull("storageController");
            _alertManager = alertManager.EnsureArgumentNotNull("alertManager");
            Job.InfoMessage += jobInfoMessage;
            // Job messages land in the job's event log, and errors also raise an alert.
            Job.ErrorMessage += jobErrorMessage;
            _jobExecutionTimeoutTimer = new System.Timers.Timer { AutoReset = false };
            _jobExecutionTimeoutTimer.Elapsed += jobTimerElapsed;
        }

        #endregion

        public JobStatus ExecutionStatus
        {
            get { return Job.ExecutionStatus; }
        }

        public JobBase Job { get; private set; }

        /// <exception cref="ArgumentNullException">Thrown if configuration argument is null.</exception>
        public void Configure(JobManagerConfiguration configuration)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(configuration, "configuration");

            try
            {
                // Skipped unless the job is idle, so a running job keeps the configuration and
                // timeout it started with.
                if (ExecutionStatus == JobStatus.Idle)
                {
                    ConfigureInternal(configuration);
                }
            }
            catch (Exception ex)
            {
                // Logged rather than thrown, so the manager's loop over executors goes on to
                // configure the rest.
                Log.Warn(ex, "Failed to configure job {0}.", Job);
            }
        }

        protected virtual void ConfigureInternal(JobManagerConfiguration configuration)
        {
            // Получим конфигурацию джоба и сделаем её доступной.
            configureJob();

            // Определим timeout выполнения джоба.
            TimeSpan executionTimeout = Job.GetExecutionTimeout();
            // Значение 'TimeSpan.Zero' означает, что timeout определяется менеджером.
            if (executionTimeout == TimeSpan.Zero)
            {
                // Example: a job returning Zero under the default three-hour manager setting gets
                // an interval of 10,800,000 ms.
                executionTimeout = (TimeSpan)configuration.JobExecutionTimeout;
            }
            // И скофигурируем таймер задания выполнения джоба.
            _jobExecutionTimeoutTimer.Interval = executionTimeout.TotalMilliseconds;
        }

        public void StartJob(IJobData jobData)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(jobData, "jobData");
            QUAREVIAUtils.VerifyArgument(jobData.Id == Job.Id, "Invalid job data passed.");

            try
            {
                // A start request for a job that is already running or stopping is silently
                // ignored.
                if (ExecutionStatus == JobStatus.Idle)
                {
                    // The executor and the stored record must both be idle; a failed check throws,
                    // is caught below and is only logged.
                    QUAREVIAUtils.Verify(jobData.Status == JobStatus.Idle, "Can't start a job which is not idle: {0}.", jobData);

                    // Получим конфигурацию джоба и сделаем её доступной.
                    configureJob();

                    jobData.Status = JobStatus.InProgress;
                    // The start time comes from the storage controller, the same clock the manager
                    // uses to decide when jobs are due.
                    Job.JobStartUtcTimestamp = _storageController.GetDateTimeUtc();
                    Job.LoadJobExtendedData(jobData.XmlData);
                    // LastStart at or after NextStart keeps the manager from starting this run
                    // again, and makes it compute a new NextStart once the job is idle.
                    jobData.LastStartUtcDateTime = Job.JobStartUtcTimestamp;
                    // The record is saved before any thread exists, so a storage failure here
                    // leaves the job not running.
                    _storageController.SaveJob(jobData);

                    _jobThread = new Thread(executeJob) { IsBackground = true };
                    // The timer starts before the thread so the timeout covers the whole run.
                    _jobExecutionTimeoutTimer.Start();
                    _jobThread.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Failed to start job {0}.", Job);
            }
        }

        public void StopJob()
        {
            try
            {
                // Only a running job is stopped; a second call after Job.Stop sees Stopping and
                // returns at once. The call blocks its caller, a manager tick or the timer, for up
                // to the stop timeout plus ten seconds.
                if (ExecutionStatus == JobStatus.InProgress)
                {
                    Log.Info("Job is being stopped: {0}.", this);
                    Job.Stop();

                    // Подождём, когда задание завершит работу.
                    if (!_jobThread.Join(JobStoppingTimeOut))
                    {
                        Log.Warn("Job {0} was not normally stopped and will be aborted.", Job);
                        // Abort raises ThreadAbortException inside executeJob, which records the
                        // event and resets the abort there.
                        _jobThread.Abort();
                        _jobThread.Join(10000);
                    }
                    else
                    {
                        saveJobEvent("Job stopped.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Failed to stop job {0}.", Job);
            }
        }

        //ExecutorThreadRoutine
        private void executeJob()
        {
            try
            {
                if (Thread.CurrentThread.Name == null)
                {
                    Thread.CurrentThread.Name = string.Format("Job Executor {0}", this);
                }

                try
                {
                    Log.Debug("Job execution started.");
                    saveJobEvent("Job execution started.");

                    // Blocks until StartInternal returns; Start itself returns the status to Idle.
                    Job.Start();
                    
                    completeJobSafe(JobResult.Success);
                    _alertManager.ClearAndSendJobIsFixedAck(Job);
                    Log.Debug("Job execution completed.");
                    saveJobEvent("Job execution completed.");

                    // Returning here skips the Reset and Failure completion below, which run only
                    // after an abort or an exception.
                    return;
                }
                catch (ThreadAbortException)
                {
                    // Job can't overcome abort signal because of its inner logic.
                    // Only last chance to save some info for monitoring - catch and handle this exception.
                    // Nothing to action because we expect termination of the job thread.
                    saveJobEvent("Job aborted.");
                    // Cancels the abort, so the thread goes on to the Reset and Failure completion
                    // instead of ending after this catch.
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Job execution failed.");
                    saveJobEvent(String.Format("Job execution failed: {0}.", ex));
                    _alertManager.AddJobAlert(Job, ex.ToString());
                }
                finally
                {
                    // Stops the timeout timer on every exit path, including the successful return
                    // above.
                    _jobExecutionTimeoutTimer.Stop();
                }
                // Если execution не был завершен нормально, теоретически возможна ситуация,
                // когда Job.ExecutionStatus не Idle при том, что поток выполнения jobа уже не существует.
                // Таким образом требуется явный сброс статуса Job.ExecutionStatus.
                Job.Reset();
                completeJobSafe(JobResult.Failure);
            }
            catch (Exception ex)
            {
                // Keeps any exception, including one from Reset or the Failure completion, from
                // escaping the thread, where an unhandled one would end the process.
                Log.Warn(ex, "Failed to execute job.");
            }
        }

        private void completeJobSafe(JobResult result)
        {
            try
            {
                // Failures are only logged, so the success path still goes on to clear alerts.
                _storageController.CompleteJob(Job.Id, Job.SerializeJobExtendedData(), result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to complete job: {0}.", this);
            }
        }

        private void jobInfoMessage(object sender, JobLogEventArgs e)
        {
            saveJobEvent(e.Message);
        }

        private void jobErrorMessage(object sender, JobLogEventArgs e)
        {
            saveJobEvent(e.Message);
            _alertManager.AddJobAlert(Job, e.Message);
        }

        private void saveJobEvent(string message)
        {
            try
            {
                _storageController.SaveJobEventLog(Job.Id, message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to store log message '{0}' for job {1}", message, Job);
            }
        }

        private void configureJob()
        {
            // Configuration is read from storage on every call, so changes apply at the next start
            // or refresh.
            Job.Configure(_storageController.GetJobConfiguration(Job.Id));
        }

        private void jobTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Raised on a thread-pool thread; StopJob runs there and blocks that thread while it
            // waits for the job thread.
            Log.Info("Job execution timeout elapsed. Job will be stopped: {0}.", this);
            saveJobEvent("Job execution timeout elapsed.");
            StopJob();
        }

        #region System.Object's override

        public override string ToString()
        {
            return string.Format("Job{0}", Job);
        }

        #endregion
    }
}
