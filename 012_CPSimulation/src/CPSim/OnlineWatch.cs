using System;
using System.Globalization;
using PelleRa.Public;
using ProcDCP;

namespace CPSim
{
    /// <summary>
    /// Online manager between the editors and a simulation target: the variables of the program's DCP
    /// (refreshed from the target at every cycle end and breakpoint), writes back to the target, and the target's cycle end,
    /// breakpoint and stop events. It runs the DCP's first task, the one task the target knows.
    /// </summary>
    public class OnlineWatch
    {
        ICPSim_Target target;
        ProcessorDCP processor;
        bool paused;

        public event CycleEndEvent OnCycleEnd;
        public event BreakpointEvent OnBreakpoint;
        public event StoppedEvent OnStopped;

        public VariableBindingList OnlineVariables { get; private set; }

        /// <summary>Instance path of the POU shown; GetVariable2 looks below it first, then matches a full name or
        /// its end (e.g. "acc.sum" finds "$DEFAULT.T1.Main_01.acc.sum").</summary>
        public string CurrentInstanceOfPOU { get; set; }

        public OnlineWatch(ICPSim_Target target, string fileDCP)
        {
            this.target = target;
            processor = ProcessorDCP.CreateInstance(fileDCP);
            OnlineVariables = new VariableBindingList();
            foreach (Variable v in processor.GetGlobals(8))
                AddVariable(v);
            foreach (string task in processor.TaskNames)
                foreach (Variable v in processor.GetMembers(task, 8))
                    AddVariable(v);
            target.OnCycleEnd += Target_OnCycleEnd;
            target.OnBreakpoint += Target_OnBreakpoint;
            target.OnStopped += Target_OnStopped;
        }

        void AddVariable(Variable v)
        {
            OnlineVariables.Add(v);
            if (v.SubMembers != null)
                foreach (Variable m in v.SubMembers)
                    AddVariable(m);
        }

        /// <summary>Loads the task's code image named in the DCP, sets its cycle and start address and runs it.</summary>
        public int Start()
        {
            string task = processor.TaskNames[0];
            TaskData data = processor.GetTaskData(task);
            int rc = target.LoadProgram(processor.GetXCPFromTaskName(task), (int)data.DataSize);
            if (rc != 0)
                return rc;
            target.SetTaskCycle(data.CycleLength, 0);
            target.SetCycleStart(data.StartAddress, 0);
            paused = false;
            return target.Run(6);
        }

        public int Stop()
        {
            return target.Stop();
        }

        /// <summary>True while the run is paused: by Pause, or stopped at a breakpoint.</summary>
        public bool Paused { get { return paused; } }

        /// <summary>Pauses a running target, or lets a paused one (e.g. after a breakpoint) run on.</summary>
        public void Pause()
        {
            paused = !paused;
            target.Pause(paused);
        }

        public Variable GetVariable2(string name)
        {
            Variable v = (CurrentInstanceOfPOU == null ? null : Find(CurrentInstanceOfPOU + "." + name)) ?? Find(name);
            if (v != null)
                Read(v);
            return v;
        }

        public void SetVariable(Variable v)
        {
            uint a = v.Address;
            string s = v.Value;
            switch (v.Type)
            {
                case "REAL": target.SetDataReal(a, float.Parse(s, CultureInfo.InvariantCulture)); return;
                case "LREAL": target.SetDataLReal(a, double.Parse(s, CultureInfo.InvariantCulture)); return;
            }
            if (v.TypeStatus == "string type")
            {
                target.SetDataString(a, s);
                return;
            }
            ulong n = s.StartsWith("-") ? (ulong)long.Parse(s) : ulong.Parse(s);
            switch (Math.Abs(Width(v.Type)))
            {
                case 1: target.SetDataByte(a, (byte)n); break;
                case 2: target.SetDataWord(a, (ushort)n); break;
                case 4: target.SetDataDWord(a, (uint)n); break;
                case 8: target.SetDataLWord(a, n); break;
            }
        }

        Variable Find(string name)
        {
            foreach (Variable v in OnlineVariables)
                if (string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase) || v.Name.EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
                    return v;
            return null;
        }

        /// <summary>Bytes of an elementary integer type (negative: signed), 0 for other types.</summary>
        static int Width(string type)
        {
            switch (type)
            {
                case "BOOL": case "BYTE": case "USINT": return 1;
                case "SINT": return -1;
                case "WORD": case "UINT": return 2;
                case "INT": return -2;
                case "DWORD": case "UDINT": case "TIME": case "DATE": case "TIME_OF_DAY": return 4;
                case "DINT": case "FINT": return -4;
                case "LWORD": case "ULINT": case "DATE_AND_TIME": return 8;
                case "LINT": return -8;
                default: return 0;
            }
        }

        void Read(Variable v)
        {
            uint a = v.Address;
            int w = Width(v.Type);
            ulong n = 0;
            switch (Math.Abs(w))
            {
                case 1: n = target.GetDataByte(a); break;
                case 2: n = target.GetDataWord(a); break;
                case 4: n = target.GetDataDWord(a); break;
                case 8: n = target.GetDataLWord(a); break;
            }
            if (w < 0)
                v.Value = ((long)(n << (64 + 8 * w)) >> (64 + 8 * w)).ToString();
            else if (w > 0)
                v.Value = n.ToString();
            else if (v.Type == "REAL")
                v.Value = target.GetDataReal(a).ToString("R", CultureInfo.InvariantCulture);
            else if (v.Type == "LREAL")
                v.Value = target.GetDataLReal(a).ToString("R", CultureInfo.InvariantCulture);
            else if (v.TypeStatus == "string type")
                v.Value = target.GetDataString(a);
            else
                return;
            v.Valid = true;
        }

        void Target_OnCycleEnd()
        {
            foreach (Variable v in OnlineVariables)
                Read(v);
            if (OnCycleEnd != null)
                OnCycleEnd();
        }

        void Target_OnBreakpoint(uint address, ushort command)
        {
            paused = true;
            foreach (Variable v in OnlineVariables)
                Read(v);
            if (OnBreakpoint != null)
                OnBreakpoint(address, command);
        }

        void Target_OnStopped(int reason)
        {
            target.OnCycleEnd -= Target_OnCycleEnd;
            target.OnBreakpoint -= Target_OnBreakpoint;
            target.OnStopped -= Target_OnStopped;
            if (OnStopped != null)
                OnStopped(reason);
        }
    }
}
