/*
 * Serializable record pairing a domain task with its status and a hosted flag; the status enum's
 * zero value is Unknown, so a default struct reads as Unknown.
 */
using System;

namespace MelbeMex.Sys.Runtime.Domain
{
    public enum DomainTaskStatus
    {
        Unknown = 0,
        Started,
        Aborted,
        Failed,
        Complete
    }

    [Serializable]
    public struct DomainTaskState
    {
        public bool Hosted;
        public DomainTask Task;
        public DomainTaskStatus Status;
    }
}
