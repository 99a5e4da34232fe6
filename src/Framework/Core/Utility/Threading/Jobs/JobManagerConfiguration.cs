/*
 * Serializable settings the manager loads from storage on each reload: how often to check jobs,
 * how often to reload configuration, and the run timeout for jobs whose GetExecutionTimeout
 * returns Zero. The defaults are 30 seconds, 10 minutes and 3 hours.
 */
using System;
using System.ComponentModel;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    [Serializable]
    public class JobManagerConfiguration
    {
        public JobManagerConfiguration()
        {
            // Проверяем джобы раз в 30 секунд.
            JobCheckInterval = (SerializableTimeSpan)TimeSpan.FromSeconds(30);
            // Обновляем конфигурацию раз в 10 минут.
            ConfigurationCheckInterval = (SerializableTimeSpan)TimeSpan.FromMinutes(10);
            // Таймаут в 3 часа.
            JobExecutionTimeout = (SerializableTimeSpan)TimeSpan.FromHours(3);
        }

        [Description("Determines how often Center service " +
                     "polls for service jobs which are ready for execution (are mature and not expired).")]
        [DisplayName("Job Check Interval")]
        [Category("Misc")]
        public SerializableTimeSpan JobCheckInterval { get; set; }

        [Description("The configuration check time. Period how often system will check that configuration has changed or not. " + 
        "If changes are detected, system will apply them.")]
        [DisplayName("Configuration Check Interval")]
        [Category("Misc")]
        public SerializableTimeSpan ConfigurationCheckInterval { get; set; }

        /// <summary>
        /// Becomes the executor's timer interval in milliseconds, so the 3-hour default is
        /// 10,800,000 ms; when it elapses the job is stopped and, if needed, aborted.
        /// </summary>
        [Description("Determines in what time jobs should normally complete. If timeout elapses, the job is stopped by force.")]
        [DisplayName("Job Execution Timeout")]
        [Category("Misc")]
        public SerializableTimeSpan JobExecutionTimeout { get; set; }
    }
}
