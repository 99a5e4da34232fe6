using System;
using System.ComponentModel;

namespace QUAREVIA.Framework.Core.LifetimeManagement
{
    /// <summary>
    /// Alert settings of a job: a job configuration derived from this class tells the job alert manager
    /// whether failures of the job raise alerts.
    /// </summary>
    [Serializable]
    public class JobAlertConfiguration
    {
        public JobAlertConfiguration()
        {
            // Alerts are on by default, so a job configuration raises alerts on failure unless it
            // turns them off.
            AlertsEnabled = true;
        }

        [Description("Determines whether a failure of the job raises an alert.")]
        [DisplayName("Alerts Enabled")]
        [Category("Alerts")]
        public bool AlertsEnabled { get; set; }
    }
}
