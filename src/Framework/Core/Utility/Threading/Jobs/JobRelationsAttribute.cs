using System;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    /// <summary>
    /// Attribute which defines relations between unique job ID, job implementation type and its configuration type.
    /// By default there is no configuration for a job.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class JobRelationsAttribute : Attribute
    {
        /// <summary>
        /// Gets the job identifier.
        /// </summary>
        public int JobId { get; private set; }

        /// <summary>
        /// Gets the type of the job.
        /// </summary>
        public Type JobType { get; private set; }

        /// <summary>
        /// Gets the type of the configuration of the job.
        /// </summary>
        public Type JobConfigType { get; private set; }

        /// <exception cref="ArgumentNullException">Thrown if jobType argument is null.</exception>
        public JobRelationsAttribute(int jobId, Type jobType, Type jobConfigType)
        {
            // The key matching stored job data to an executor. Lookups return the first match, so
            // a duplicate ID hides later attributes.
            JobId = jobId;
            JobType = jobType.EnsureArgumentNotNull("jobType");
            // Null means the job has no configuration type, and ConfigType then returns null.
            JobConfigType = jobConfigType;
        }

        /// <summary>
        /// For jobs without a configuration type.
        /// </summary>
        public JobRelationsAttribute(int jobId, Type jobType): this(jobId, jobType, null)
        {
        }
    }
}
