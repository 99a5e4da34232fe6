/*
 * Persistence contract behind job scheduling: loads manager and per-job configuration, registers
 * JobBase instances, lists and saves IJobData, appends log messages and records completion with a
 * JobResult; GetDateTimeUtc returns the current UTC time.
 */
using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
	public interface IJobStorageController
	{
		JobManagerConfiguration GetJobManagerConfiguration ();
		object GetJobConfiguration (int jobId);
        void RegisterJobs (IEnumerable<JobBase> jobs);
        IEnumerable<IJobData> GetJobList();
        void SaveJob(IJobData jobData);
        void SaveJobEventLog(int jobId, string message);
        void CompleteJob(int jobId, string xmlData, JobResult result);
        DateTime GetDateTimeUtc();
	}
}
