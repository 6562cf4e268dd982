/*
 * Groups a task's scheduling and memory description. A TaskData that was never filled in has
 * LoopType None, since None is the enum's zero member.
 */
using System;


namespace ProcDCP
{
    /* Defines task */
    [Serializable]
    public struct TaskData
    {
        public UInt32 CycleLength;      // { variableLength } 
        public TaskLoopTypes LoopType;   // { cont | cyclic | ondemand } 
        public UInt32 StartAddress;     // { variableAddress }
        public UInt32 DataSize;         // { variableSize } 
        public UInt32 CodeSize;         // { variableSize } 
    }

    public enum TaskLoopTypes
    {
        None, Cyclic, Continous, OnDemand
    }
}
