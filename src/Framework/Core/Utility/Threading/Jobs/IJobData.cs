/*
 * Stored state of one job: fixed Id and XmlData, settable status and enabled flag, nullable UTC
 * start times and last result.
 */
using System;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    public interface IJobData
    {
        int Id { get; }
        JobStatus Status { get; set; }
        System.DateTime? LastStartUtcDateTime { get; set; }
        System.DateTime? NextStartUtcDateTime { get; set; }
        JobResult? LastResult { get; set; }
        bool IsEnabled { get; set; }
        string XmlData { get; }
    }
}
