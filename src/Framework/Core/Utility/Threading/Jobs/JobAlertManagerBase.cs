using System.Collections.Generic;
using QUAREVIA.Framework.Core.LifetimeManagement;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    /// <summary>
    /// Raises alerts about failed jobs and, once a job runs well again, clears its alert and acknowledges that the job is fixed.
    /// Where alerts go is up to the application (derived class).
    /// </summary>
    public abstract class JobAlertManagerBase
    {
        #region Instance Members

        /// <summary>
        /// Ids of jobs with a raised alert that has not been cleared. Both methods lock the set
        /// itself, so an add and a remove for the same id never interleave.
        /// </summary>
        private readonly HashSet<int> _alertedJobIds = new HashSet<int>();

        #endregion

        /// <summary>
        /// Raises an alert about the job unless the job's alert configuration disables alerts.
        /// </summary>
        public void AddJobAlert(JobBase job, string message)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(job, "job");

            JobAlertConfiguration configuration = job.GetAlertConfiguration();
            // A null configuration counts as alerts enabled. Only an explicit AlertsEnabled of
            // false suppresses the alert, and then the job is not recorded either.
            if (configuration != null && !configuration.AlertsEnabled)
            {
                return;
            }
            // The id is recorded before SendJobAlert runs. If sending throws, the job still counts
            // as alerted, and a later ClearAndSendJobIsFixedAck still sends the acknowledgement.
            lock (_alertedJobIds)
            {
                _alertedJobIds.Add(job.Id);
            }
            SendJobAlert(job, message);
        }

        /// <summary>
        /// Clears the alert of the job, if it has one, and sends the acknowledgement that the job is fixed.
        /// </summary>
        public void ClearAndSendJobIsFixedAck(JobBase job)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(job, "job");

            bool wasAlerted;
            lock (_alertedJobIds)
            {
                // Remove returns false for a job never alerted or already cleared. Repeated
                // AddJobAlert calls store one id, so at most one acknowledgement follows each run
                // of alerts.
                wasAlerted = _alertedJobIds.Remove(job.Id);
            }
            if (wasAlerted)
            {
                SendJobIsFixedAck(job);
            }
        }

        protected abstract void SendJobAlert(JobBase job, string message);

        protected abstract void SendJobIsFixedAck(JobBase job);
    }
}
