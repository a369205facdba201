/*
 * Publishing state payload, made of an enabled flag and an optional nested task record. The task's
 * start and completion times keep their UTC offset and may be null.
 */
using System;

namespace Cyletec.NDI.Common.RestModels
{
    public class PublishStatus
    {
        public bool Enabled { get; set; }
        public PublishStatus_Task Task { get; set; }
    }

    public class PublishStatus_Task
    {
        public DateTimeOffset? StartTime { get; set; }
        public DateTimeOffset? CompletedTime { get; set; }
        public string TaskId { get; set; }
        public string Status { get; set; }
        public string DetailUrl { get; set; }
        public string Step { get; set; }
    }
}
