/*
 * Schedules and supervises every job added from assemblies, using stored job records (IJobData) as
 * the source of truth and one JobExecutor per job. AddJobs creates each job through its
 * JobRelationsAttribute. Start then registers the jobs with storage, loads the manager
 * configuration and starts a one-second timer. Each tick is guarded so ticks never overlap; it
 * reloads configuration when ConfigurationCheckInterval has passed and checks jobs when
 * JobCheckInterval has passed. A check reads the job list once and runs four stages in order:
 * reset records stuck in InProgress or Stopping, compute next start times, start due jobs, and
 * stop jobs whose record says Stopping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Timers;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    public class JobManager
    {
        #region Instance Members

        private bool _isStarted;
        /// <summary>
        /// Both intervals come from configure, which Start runs before the timer, so the first tick
        /// already has them.
        /// </summary>
        private TimeSpan _jobCheckInterval;
        private TimeSpan _configurationCheckInterval;
        private JobManagerConfiguration _configuration;
        private readonly IJobStorageController _storageController;
        private readonly JobAlertManagerBase _alertManager;
        /// <summary>
        /// Filled by AddJobs and read on timer threads; jobs must be added before Start for
        /// registerJobs to report them.
        /// </summary>
        private readonly List<JobExecutor> _jobExecutors = new List<JobExecutor>();
        /// <summary>
        /// Base tick of 1000 ms. The real work cadence comes from the two intervals and is only as
        /// precise as one second, so with the default 30-second check interval, checks run roughly
        /// every 30 to 31 seconds.
        /// </summary>
        private readonly System.Timers.Timer _timer = new System.Timers.Timer(1000);
        private readonly Stopwatch _jobCheckStopwatch = new Stopwatch();
        /// <summary>
        /// Neither stopwatch runs until its first use, so the first tick both reloads configuration
        /// and checks jobs.
        /// </summary>
        private readonly Stopwatch _configurationCheckStopwatch = new Stopwatch();

        /// <exception cref="ArgumentNullException">Thrown if storageController argument is null.</exception>
        public JobManager(IJobStorageController storageController, JobAlertManagerBase alertManager)
        {
            _storageController = storageController.EnsureArgumentNotNull("storageController");
            _alertManager = alertManager.EnsureArgumentNotNull("alertManager");

            _timer.Elapsed += timerElapsed;
        }

        #endregion

        /// <exception cref="ArgumentNullException">Thrown if assembly argument is null.</exception>
        public void AddJobs(Assembly jobsAssembly)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(jobsAssembly, "assembly");

            foreach (JobRelationsAttribute jobAttribute in JobBase.GetJobRelationsAttributes(jobsAssembly))
            {
                // Each job type needs a constructor taking its JobRelationsAttribute; construction
                // failures propagate out of AddJobs.
                var job = (JobBase)Activator.CreateInstance(jobAttribute.JobType, jobAttribute);
                _jobExecutors.Add(job.GetExecutor(_storageController, _alertManager));
            }
        }

        public void Start()
        {
            if (_isStarted) return;

            registerJobs();
            // Any failure in registerJobs or configure propagates and leaves the manager not
            // started.
            configure();
            _timer.Start();
            _isStarted = true;
            Log.Info("Job Manager started.");
        }

        public void Stop()
        {
            if (!_isStarted) return;

            // Stopping the timer first prevents new ticks. Each StopJob may block for up to the
            // executor's stop timeout when its job is running.
            _timer.Stop();
            foreach (JobExecutor jobExecutor in _jobExecutors)
            {
                jobExecutor.StopJob();
            }
            _isStarted = false;
            Log.Info("Job Manager stopped.");
        }

        public JobBase GetJob(int jobId)
        {
            // The id must belong to a job added to this manager.
            return _jobExecutors.Find(je => je.Job.Id == jobId).Job;
        }

        private void registerJobs()
        {
            var jobs = new List<JobBase>();
            foreach (JobExecutor jobExecutor in _jobExecutors)
            {
                jobs.Add(jobExecutor.Job);
            }
            _storageController.RegisterJobs(jobs);
        }

        private void timerElapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers raises Elapsed on pool threads, so a tick can start while the previous
            // one still runs; TryEnter makes such a tick return immediately.
            if (!Monitor.TryEnter(_timer))
            {
                return;
            }
            try
            {
                // Время от времени нужно обновлять конфигурацию менеджера и раннеров
                // (для получения новых настроек менеджера, таймаутов выполнения джобов и т.п.)
                if (!_configurationCheckStopwatch.IsRunning || _configurationCheckStopwatch.Elapsed > _configurationCheckInterval)
                {
                    // A failed reload is logged and the stopwatch still restarts, so the next
                    // attempt waits a full interval.
                    try
                    {
                        configure();
                    }
                    catch (Exception ex)
                    {
                        Log.Warn(ex, "Failed to get job manager configuration from storage.");
                    }
                    // Restarting after the work measures the interval from the end of this reload,
                    // not from its start.
                    _configurationCheckStopwatch.Reset();
                    _configurationCheckStopwatch.Start();
                }

                // Время от времени нужно проверять состояние заданий
                // (наличие неисправных, готовых к запуску, запрошенных на выполнение).
                if (!_jobCheckStopwatch.IsRunning || _jobCheckStopwatch.Elapsed > _jobCheckInterval)
                {
                    try
                    {
                        checkJobs();
                    }
                    catch (Exception ex)
                    {
                        Log.Warn(ex, "Failed to check jobs.");
                    }
                    _jobCheckStopwatch.Reset();
                    _jobCheckStopwatch.Start();
                }
            }
            finally
            {
                Monitor.Exit(_timer);
            }
        }

        private IEnumerable<IJobData> getAllJobs()
        {
            try
            {
                return _storageController.GetJobList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get job list.");
                // A failed read is logged and returns null, which checkJobs passes to its
                // emptiness check before any stage runs.
                return null;
            }
        }

        /// <exception cref="ArgumentNullException">Thrown if jobData argument is null.</exception>
        private JobExecutor getRegisteredJobExecutor(IJobData jobData)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(jobData, "jobData");

            // Finds the first executor with the record's id; null when storage holds a job that
            // was not added to this manager.
            JobExecutor jobExecutor = _jobExecutors.Find(je => je.Job.Id == jobData.Id);
            if (jobExecutor == null)
            {
                Log.Warn("Job executor is not registered: {0}.", jobData);
            }

            return jobExecutor;
        }

        private void fixJobs(IEnumerable<IJobData> jobs)
        {
            try
            {
                QUAREVIAUtils.VerifyArgumentNotNull(jobs, "jobs");

                foreach (IJobData job in jobs)
                {
                    fixJob(job);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to fix jobs.");
            }
        }

        private void fixJob(IJobData job)
        {
            try
            {
                QUAREVIAUtils.VerifyArgumentNotNull(job, "job");

                JobExecutor jobExecutor = getRegisteredJobExecutor(job);
                if (jobExecutor != null)
                {
                    // Храним статус в базе в In Progress, но при этом ничего не делаем (что-то пошло не так)
                    // сбросим статус.
                    if (job.Status == JobStatus.InProgress && jobExecutor.ExecutionStatus == JobStatus.Idle)
                    {
                        Log.Info("Job status is in 'InProgress' but it is not running. Fixing it: {0}.", job);
                        resetJob(job);
                    }
                    // Храним статус в базе в Stopping, но при этом ничего не делаем (что-то пошло не так)
                    // сбросим статус.
                    if (job.Status == JobStatus.Stopping && jobExecutor.ExecutionStatus == JobStatus.Idle)
                    {
                        Log.Info("Job status is in 'Stopping' but it is idle. Fixing it: {0}.", job);
                        resetJob(job);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to fix job: {0}.", job);
            }
        }

        private void resetJob(IJobData job)
        {
            job.Status = JobStatus.Idle;
            // Failure is recorded so the reset shows up as an unsuccessful run, and the event-log
            // entry gives the reason.
            job.LastResult = JobResult.Failure;
            _storageController.SaveJob(job);
            _storageController.SaveJobEventLog(job.Id, "Job seemed to be hung and was interrupted.");
        }

        private void setJobsNextStartTime(IEnumerable<IJobData> jobs)
        {
            try
            {
                QUAREVIAUtils.VerifyArgumentNotNull(jobs, "jobs");

                DateTime currentUtcDateTime = _storageController.GetDateTimeUtc();
                foreach (IJobData job in jobs)
                {
                    // Recomputes only for enabled idle jobs that have no next time, carry the
                    // LATEST_TIME marker, or already started at or after a past next time.
                    // Example: Next 10:00, LastStart 10:00:05, now 10:01 → recompute; Next 10:00,
                    // LastStart 09:00, now 10:01 → left for runReadyForExecutionJobs to start.
                    if (job.IsEnabled &&
                        job.Status == JobStatus.Idle &&
                        (job.NextStartUtcDateTime == null ||
                         job.NextStartUtcDateTime == QUAREVIAEpoch.LATEST_TIME ||
                         (job.NextStartUtcDateTime <= currentUtcDateTime &&
                          job.LastStartUtcDateTime >= job.NextStartUtcDateTime)))
                    {
                        setJobNextStartTime(job, currentUtcDateTime);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to set jobs next start time.");
            }
        }

        private void setJobNextStartTime(IJobData jobData, DateTime currentUtcDateTime)
        {
            try
            {
                QUAREVIAUtils.VerifyArgumentNotNull(jobData, "jobData");

                JobExecutor jobExecutor = getRegisteredJobExecutor(jobData);
                if (jobExecutor != null)
                {
                    // Unconfigured jobs are parked at LATEST_TIME once, with a Failure result and
                    // one event-log entry. The marker brings them back here on every check, so a
                    // job that becomes configured later gets a real time.
                    if (jobExecutor.Job.IsConfigured)
                    {
                        jobData.NextStartUtcDateTime = jobExecutor.Job.GetNextRunUtcDateTime(jobData, currentUtcDateTime);
                    }
                    else if (jobData.NextStartUtcDateTime != QUAREVIAEpoch.LATEST_TIME)
                    {
                        jobData.NextStartUtcDateTime = QUAREVIAEpoch.LATEST_TIME; //никогда больше не запускать
                        jobData.Status = JobStatus.Idle;
                        jobData.LastResult = JobResult.Failure;
                        _storageController.SaveJobEventLog(jobData.Id, "Job is not configured.");
                    }
                    // Saved in both branches, even when nothing changed.
                    _storageController.SaveJob(jobData);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to set job next start time: {0}.", jobData);
            }
        }

        private void runReadyForExecutionJobs(IEnumerable<IJobData> jobs)
        {
            try
            {
                QUAREVIAUtils.VerifyArgumentNotNull(jobs, "jobs");

                DateTime currentUtcDateTime = _storageController.GetDateTimeUtc();
                foreach (IJobData job in jobs)
                {
                    // Due means the next time has passed and no start has happened since it. A
                    // null NextStart makes the lifted comparison false, so the job is skipped; a
                    // null LastStart makes >= false, so the negation lets a never-started job run.
                    // Example: Next 10:00, LastStart 09:00, now 10:01 → started.
                    if (job.IsEnabled &&
                        job.Status == JobStatus.Idle &&
                        job.NextStartUtcDateTime <= currentUtcDateTime &&
                        !(job.LastStartUtcDateTime >= job.NextStartUtcDateTime))
                    {
                        // Если job готов к запуску - запускаем...
                        runJob(job);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to run ready for execution jobs.");
            }
        }

        private void runJob(IJobData jobData)
        {
            try
            {
                QUAREVIAUtils.VerifyArgumentNotNull(jobData, "jobData");

                JobExecutor jobExecutor = getRegisteredJobExecutor(jobData);
                if (jobExecutor != null)
                {
                    jobExecutor.StartJob(jobData);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to run job: {0}.", jobData);
            }
        }

        private void stopRequestedJobs(IEnumerable<IJobData> jobs)
        {
            try
            {
                QUAREVIAUtils.VerifyArgumentNotNull(jobs, "jobs");

                foreach (IJobData job in jobs)
                {
                    // Acts only on records set to Stopping in storage; the executor ignores the
                    // request unless its job is running.
                    if (job.Status == JobStatus.Stopping)
                    {
                        stopRequestedJob(job);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to stop jobs.");
            }
        }

        private void stopRequestedJob(IJobData jobData)
        {
            try
            {
                QUAREVIAUtils.VerifyArgumentNotNull(jobData, "jobData");

                JobExecutor jobExecutor = getRegisteredJobExecutor(jobData);
                if (jobExecutor != null)
                {
                    jobExecutor.StopJob();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to stop job: {0}.", jobData);
            }
        }

        private void configure()
        {
            _configuration = _storageController.GetJobManagerConfiguration();
            // Intervals are read on every reload, so changes in storage take effect from the next
            // tick after that reload.
            _jobCheckInterval = (TimeSpan)_configuration.JobCheckInterval;
            _configurationCheckInterval = (TimeSpan)_configuration.ConfigurationCheckInterval;
            // Each executor applies the new configuration only if its job is idle.
            configureJobExecutors();
        }

        private void configureJobExecutors()
        {
            foreach (JobExecutor jobExecutor in _jobExecutors)
            {
                jobExecutor.Configure(_configuration);
            }
        }

        //MainThreadRoutine
        private void checkJobs()
        {
            IEnumerable<IJobData> jobs = getAllJobs();
            if (CollectionsUtil.IsEmpty(jobs))
            {
                return;
            }

            // Each stage catches and logs its own errors, so a failure in one still lets the later
            // stages run on the same list.
            fixJobs(jobs);
            setJobsNextStartTime(jobs);
            runReadyForExecutionJobs(jobs);
            stopRequestedJobs(jobs);
        }
    }
}
