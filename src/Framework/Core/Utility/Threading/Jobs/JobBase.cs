/*
 * Base for scheduled jobs whose id, implementation type and configuration type come from
 * assembly-level JobRelationsAttribute entries, found by job type or by id with a linear scan of
 * one assembly. A job keeps the configuration object passed to Configure. Its ExecutionStatus
 * moves Idle→InProgress→Idle around StartInternal, and to Stopping on Stop. Optional extended data
 * goes in and out as an XML string: LoadJobExtendedData before a run, SerializeJobExtendedData on
 * completion. The message helpers format text, write it to Log and raise InfoMessage or
 * ErrorMessage, which the JobExecutor from GetExecutor subscribes to.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using QUAREVIA.Framework.Core.LifetimeManagement;
using QUAREVIA.Framework.Core.Utility.Serialization;
using QUAREVIA.Framework.Core.Utility.Xml;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    public abstract class JobBase
    {
        #region Instance Members

        /// <summary>
        /// Holds the last value given to SetConfiguration. IsConfigured and GetAlertConfiguration
        /// read it, and it stays null until the executor first calls Configure.
        /// </summary>
        private object _configuration;
        /// <summary>
        /// Cache for GetExecutor, so that repeated calls on one job instance return the same
        /// executor and attach its event handlers only once.
        /// </summary>
        private JobExecutor _jobExecutor;
        public abstract string Name { get; }

        /// <summary>
        /// Gets next start time (UTC) for a job.
        /// Only one of the job details could be used in a calculation: job status, end date or last at start UTC.
        /// </summary>
        /// <param name="jobData">Job data.</param>
        /// <param name="currentUtcDateTime">The current UTC date time.</param>
        /// <returns></returns>
        public abstract DateTime GetNextRunUtcDateTime(IJobData jobData, DateTime currentUtcDateTime);

        /// <summary>
        /// The job's actual work. It runs synchronously inside Start on the executor's background
        /// thread, and long-running implementations can poll ExecutionStatus for Stopping.
        /// </summary>
        protected abstract void StartInternal();

        #endregion

        protected JobBase()
        {
        }

        /// <exception cref="QUAREVIAException">Thrown if JobRelationsAttribute
        ///                          passed is not for the current job type.</exception>
        protected JobBase(JobRelationsAttribute relations)
        {
            Id = relations.JobId;
            ExecutionStatus = JobStatus.Idle;
            // Checked after Id and status are set, so a mismatched attribute, such as one
            // declaring another JobType, makes construction throw.
            QUAREVIAUtils.VerifyArgument(relations.JobType == GetType(), "Incorrect JobRelationsAttribute passed.");
        }

        public int Id { get; private set; }

        /// <exception cref="ArgumentNullException">Thrown if storageController argument is null.</exception>
        public JobExecutor GetExecutor(IJobStorageController storageController, JobAlertManagerBase alertManager)
        {
            // Created on the first call; later calls return the same executor and ignore their
            // arguments. A null storage controller or alert manager makes the JobExecutor
            // constructor throw.
            return _jobExecutor ?? (_jobExecutor = CreateJobExecutor(Id, storageController, alertManager));
        }

        public virtual void Configure(object configuration)
        {
            // The executor calls this before each start and on each manager configuration refresh
            // while the job is idle, each time with configuration freshly read from storage.
            SetConfiguration(configuration);
        }

        /// <summary>
        /// Gets the job execution time.
        /// </summary>
        /// <returns>The value of <see cref=" TimeSpan.Zero"/>
        /// means that there is no timeout.</returns>
        public virtual TimeSpan GetExecutionTimeout()
        {
            // Zero tells JobExecutor.ConfigureInternal to use the manager's JobExecutionTimeout
            // instead.
            return TimeSpan.Zero;
        }

        public Type ConfigType
        {
            // Looks up the attribute in the assembly that defines the concrete job type, and
            // throws when none names that type.
            get { return GetJobRelationsAttribute(GetType()).JobConfigType; }
        }

        public virtual int? GetBacklogSize()
        {
            return null;
        }

        public event EventHandler<JobLogEventArgs> InfoMessage;
        public event EventHandler<JobLogEventArgs> ErrorMessage;

        #region Abstract implementation

        protected virtual void StopInternal()
        {
        }

        #endregion

        public void Start()
        {
            ExecutionStatus = JobStatus.InProgress;
            // The finally puts the status back to Idle even when StartInternal throws, so the
            // executor and the manager's status checks see the job as not running afterwards.
            try
            {
                StartInternal();
            }
            finally
            {
                ExecutionStatus = JobStatus.Idle;
            }
        }

        public void Stop()
        {
            ExecutionStatus = JobStatus.Stopping;
            // Only signals the job. Stopping is set before StopInternal so the running
            // StartInternal can notice it; waiting for the thread and aborting are done by
            // JobExecutor.StopJob.
            StopInternal();
        }

        public void Reset()
        {
            ExecutionStatus = JobStatus.Idle;
        }


        /// <exception cref="QUAREVIAException">Thrown if 'ExtendedDataType' is null.</exception>
        internal void LoadJobExtendedData(string xmlData)
        {
            // With no XML, a declared ExtendedDataType gets a fresh instance from its
            // parameterless constructor. With no type either, ExtendedData keeps whatever it held
            // from an earlier run.
            if (!String.IsNullOrEmpty(xmlData))
            {
                // Stored XML for a job that declares no extended data type throws here; StartJob
                // catches and logs that, and the run does not start.
                QUAREVIAUtils.VerifyNotNull(ExtendedDataType, "ExtendedData type is null.");
                ExtendedData = XmlUtility.DeserializeObject(ExtendedDataType, xmlData, false);
            }
            else if (ExtendedDataType != null)
            {
                ExtendedData = Activator.CreateInstance(ExtendedDataType);
            }
        }

        internal string SerializeJobExtendedData()
        {
            // Returns null when there is no extended data. The result goes to CompleteJob so that
            // changes made during the run are stored.
            return ExtendedData == null ? null : XmlUtility.SerializeObject(ExtendedData);
        }

        public DateTime JobStartUtcTimestamp { get; set; }

        public JobStatus ExecutionStatus { get; private set; }

        public virtual JobAlertConfiguration GetAlertConfiguration()
        {
            return _configuration as JobAlertConfiguration;
        }

        protected internal virtual bool IsConfigured
        {
            // Reads without verification so the check cannot throw. The manager uses it to choose
            // between computing a next run and parking the job.
            get { return GetConfiguration(false) != null; }
        }

        protected virtual Type ExtendedDataType
        {
            get { return null; }
        }

        protected object ExtendedData { get; private set; }

        protected virtual JobExecutor CreateJobExecutor(int jobId, IJobStorageController storageController, JobAlertManagerBase alertManager)
        {
            return new JobExecutor(this, storageController, alertManager);
        }
        
        protected object GetConfiguration(bool verify = true)
        {
            // With verify true (the default), an unconfigured job throws. The check goes through
            // IsConfigured, so overrides of it change what counts as configured.
            QUAREVIAUtils.Verify(!verify || IsConfigured, "Job is not configured");
            return _configuration;
        }

        protected virtual bool SetConfiguration(object configuration)
        {
            _configuration = configuration;
            return true;
        }

        protected void OnErrorMessage(Exception ex, string format, params object[] args)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(format, "format");

            string message = SafeFormatter.SafeFormat(format, args);
            Log.Error(ex, message);
            // Errors go through ErrorMessage, which the executor turns into both an event-log
            // entry and an alert. The exception's ToString is appended, and a null ex appends
            // nothing after 'Exception:'.
            EventsHelper.InvokeEventHandler(ErrorMessage, this, new JobLogEventArgs(message + " Exception:" + ex));
        }

        protected void OnWarnMessage(Exception ex, string format, params object[] args)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(format, "format");

            string message = SafeFormatter.SafeFormat(format, args);
            Log.Warn(ex, message);
            // Warnings are raised through InfoMessage, so the executor stores them in the event
            // log without creating an alert.
            EventsHelper.InvokeEventHandler(InfoMessage, this, new JobLogEventArgs(message + " Exception:" + ex));
        }

        protected void OnInfoMessage(string format, params object[] args)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(format, "format");

            string message = SafeFormatter.SafeFormat(format, args);
            Log.Info(message);
            EventsHelper.InvokeEventHandler(InfoMessage, this, new JobLogEventArgs(message));
        }

        #region System.Object's override

        public override string ToString()
        {
            return string.Format("[ID={0} Name={1}]", Id, Name);
        }

        #endregion

        public static JobRelationsAttribute GetJobRelationsAttribute(Type jobType)
        {
            var assembly = Assembly.GetAssembly(jobType);
            JobRelationsAttribute result = getJobRelationsAttribute(
                jra => jra.JobType == jobType, // найти по признаку jobType
                assembly);
            QUAREVIAUtils.VerifyNotNull(result, "JobRelationsAttribute for job type '{0}' not found.", jobType);
            return result;
        }

        public static JobRelationsAttribute GetJobRelationsAttribute(int jobId, Assembly jobsAssembly)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(jobsAssembly, "assembly");
            JobRelationsAttribute result = getJobRelationsAttribute(
                jra => jra.JobId == jobId, // найти по признаку jobID
                jobsAssembly);
            QUAREVIAUtils.VerifyNotNull(result, "JobRelationsAttribute for job ID='{0}' not found.", jobId);
            return result;
        }

        public static IEnumerable<JobRelationsAttribute> GetJobRelationsAttributes(Assembly jobsAssembly)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(jobsAssembly, "assembly");
            var attributes = jobsAssembly.GetCustomAttributes(typeof(JobRelationsAttribute), false);
            foreach (JobRelationsAttribute attribute in attributes)
            {
                yield return attribute;
            }
        }

        #region Private methods

        /// <summary>
        /// Returns the first attribute matching the predicate, in the order reflection yields them,
        /// or null when none matches. The public lookups turn that null into an exception.
        /// </summary>
        private static JobRelationsAttribute getJobRelationsAttribute(MethodUtil.Func<JobRelationsAttribute, bool> predicate, Assembly jobsAssembly)
        {
            foreach (JobRelationsAttribute jobAttr in GetJobRelationsAttributes(jobsAssembly))
            {
                if (predicate(jobAttr))
                {
                    return jobAttr;
                }
            }
            return null;
        }
        #endregion
    }
}
