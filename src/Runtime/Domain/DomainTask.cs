/*
 * Serializable value type holding a task's identifier, configuration, type name and description,
 * all as strings.
 */
using System;

namespace MelbeMex.Sys.Runtime.Domain
{
    [Serializable]
    public struct DomainTask
    {
        public string TaskID;
        public string Config;
        public string TypeName;
        public string Description;
    }
}
