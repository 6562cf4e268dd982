/*
 * Wraps a virtual machine loaded at run time as a simulation target with debugging support.
 * LoadProgram reads the address size from the program's .dcp file, loads the matching VM assembly
 * from this assembly's folder, wires the machine's events to private handlers and loads the
 * program. Those handlers apply breakpoints, stepping modes and statistics before raising this
 * object's own events. Run executes the machine on a BackgroundWorker, and Stop cancels it and
 * waits for it, after which OnStopped reports a result code. Memory, register, stack and state
 * accessors forward to the loaded machine, so LoadProgram must succeed before they are used.
 */
using System;
using System.ComponentModel;
using PelleRa.Public;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Text;
using System.Resources;
using System.Globalization;

namespace CPSimulation
{
    public class CPTarget : System.MarshalByRefObject, ICPSim_Target, ICPSim_DebuggingTarget
    {
        /// <summary>
        /// Machine created by LoadProgram; null until then, and replaced by a new instance on every
        /// load.
        /// </summary>
        [NonSerialized]
        public ICPVMachine vmachine;
        /// <summary>
        /// Runs vmachine.Run off the calling thread; created once in the constructor and reused for
        /// each Run call.
        /// </summary>
        BackgroundWorker simulationThread;
        /// <summary>
        /// Address size read from the .dcp file in LoadProgram; 8 selects VMClass32.dll, and 4 is
        /// the fallback when the file can't be read.
        /// </summary>
        public byte bAddressNibbles = 4;

        /// <summary>
        /// Subscribers of the public events are kept in these fields by the custom accessors below;
        /// the private handlers read them and skip the call when a field is null.
        /// </summary>
        [NonSerialized]
        CodeErrorEvent codeErrorHandler;
        [NonSerialized]
        CycleStartEvent cycleStartHandler;
        [NonSerialized]
        CycleEndEvent cycleEndHandler;
        [NonSerialized]
        BreakpointEvent breakpointHandler;
        [NonSerialized]
        StoppedEvent stoppedHandler;
        [NonSerialized]
        PreCommandEvent preCommandHandler;

        /// <summary>
        /// Set from the configuration dialog; when true, PreCommand feeds each command it sees into
        /// StatisticsData.
        /// </summary>
        public bool bStatistics;
        /// <summary>
        /// Replaced by a fresh instance on each LoadProgram, so counts never carry over between
        /// programs.
        /// </summary>
        public strStatisticsData StatisticsData;

        /// <summary>
        /// The custom accessors combine or remove delegates on the backing field, as the other
        /// events below do; removing a delegate that was never added leaves the field unchanged.
        /// </summary>
        public event PelleRa.Public.CodeErrorEvent OnCodeError
        {
            add
            {
                codeErrorHandler = (PelleRa.Public.CodeErrorEvent)Delegate.Combine(codeErrorHandler, value);
            }
            remove
            {
                codeErrorHandler = (PelleRa.Public.CodeErrorEvent)Delegate.Remove(codeErrorHandler, value);
            }
        }


        public event PelleRa.Public.CycleStartEvent OnCycleStart
        {
            add
            {
                cycleStartHandler = (PelleRa.Public.CycleStartEvent)Delegate.Combine(cycleStartHandler, value);
            }
            remove
            {
                cycleStartHandler = (PelleRa.Public.CycleStartEvent)Delegate.Remove(cycleStartHandler, value);
            }
        }


        public event PelleRa.Public.CycleEndEvent OnCycleEnd
        {
            add
            {
                cycleEndHandler = (PelleRa.Public.CycleEndEvent)Delegate.Combine(cycleEndHandler, value);
            }
            remove
            {
                cycleEndHandler = (PelleRa.Public.CycleEndEvent)Delegate.Remove(cycleEndHandler, value);
            }
        }


        public event PelleRa.Public.BreakpointEvent OnBreakpoint
        {
            add
            {
                breakpointHandler = (PelleRa.Public.BreakpointEvent)Delegate.Combine(breakpointHandler, value);
            }
            remove
            {
                breakpointHandler = (PelleRa.Public.BreakpointEvent)Delegate.Remove(breakpointHandler, value);
            }
        }


        public event PelleRa.Public.StoppedEvent OnStopped
        {
            add
            {
                stoppedHandler = (PelleRa.Public.StoppedEvent)Delegate.Combine(stoppedHandler, value);
            }
            remove
            {
                stoppedHandler = (PelleRa.Public.StoppedEvent)Delegate.Remove(stoppedHandler, value);
            }
        }

        public event PelleRa.Public.PreCommandEvent OnPreCommand
        {
            add
            {
                preCommandHandler = (PelleRa.Public.PreCommandEvent)Delegate.Combine(preCommandHandler, value);
            }
            remove
            {
                preCommandHandler = (PelleRa.Public.PreCommandEvent)Delegate.Remove(preCommandHandler, value);
            }
        }



        /// <summary>
        /// Addresses checked by PreCommand before each command; cleared on LoadProgram, and
        /// duplicates are allowed.
        /// </summary>
        public List<uint> breakpointList = new List<uint>();

        public ResourceManager LocRM = null;

        public CPTarget()
        {
            simulationThread = new BackgroundWorker();
            simulationThread.WorkerSupportsCancellation = true;
            simulationThread.DoWork += new DoWorkEventHandler(simulationThread_DoWork);
            simulationThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(simulationThread_RunWorkerCompleted);

            LocRM = new ResourceManager("CPSimulation.CPSimulationTargetStrings", Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Returning null gives this remoted object an infinite lease, so its remoting lifetime
        /// never expires.
        /// </summary>
        public sealed override Object InitializeLifetimeService()
        {
            return null;
        }
        #region ICPSim_Target Members

        public string Name
        {
            get
            {
                return LocRM.GetString("strTargetName");
            }
        }

        /// <summary>
        /// Returns the machine's own load result, or -1 when the VM assembly can't be loaded or
        /// created, or when its load throws.
        /// </summary>
        public int LoadProgram(string sProgramName, int datasize)
        {
            breakpointList.Clear();
            StatisticsData = new strStatisticsData();
            //// set up DCP file name
            fileDCP = Path.ChangeExtension(sProgramName, ".dcp");
            // read address size from DCP file
            try
            {
                // Any failure here lands in the catch and falls back to 4, for example a missing
                // .dcp file, a missing TARGET node (null navigator) or an unparsable AddressSize.
                // Example: loading main.bin reads main.dcp from the same folder.
                XmlDocument doc = new XmlDocument();
                // With no resolver, the document can't pull in external entities or DTDs.
                doc.XmlResolver = null;
                doc.Load(fileDCP);
                XPathNavigator rootnav = doc.CreateNavigator();
                XPathNavigator projectnav = rootnav.SelectSingleNode("/" + PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/TARGET");
                string sz = projectnav.GetAttribute("AddressSize", "");
                bAddressNibbles = Byte.Parse(sz);
            }
            catch
            {
                bAddressNibbles = 4;
            }

            string assemblyName;
            // Only 8 picks the other assembly; 4, 6 or any unexpected value all use VMClass.dll.
            switch (bAddressNibbles)
            {
                case 8:
                    assemblyName = "VMClass32.dll";
                    break;
                default:
                    assemblyName = "VMClass.dll";
                    break;
            }


            int t;



            try
            {
                // The VM assembly is looked up beside this assembly, not in the working directory.
                string assemblyFullname = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName);
                Assembly VMClassAssembly = System.Reflection.Assembly.LoadFrom(assemblyFullname);
                // CreateInstance returns null when the type isn't found; the following event
                // wiring then throws, and that exception becomes -1.
                vmachine = (ICPVMachine)VMClassAssembly.CreateInstance("VMClass.VMachine");


                vmachine.CodeErrorReached += new PelleRa.Public.CodeErrorEvent(CodeError);
                vmachine.CycleStartReached += new PelleRa.Public.CycleStartEvent(CycleStart);
                vmachine.CycleEndReached += new PelleRa.Public.CycleEndEvent(CycleEnd);
                // PreCommand is attached here every time; Configure detaches it before attaching
                // it again when statistics are switched on after loading.
                vmachine.PreCommandReached += new PelleRa.Public.PreCommandEvent(PreCommand);
                vmachine.BreakpointReached += new PelleRa.Public.BreakpointEvent(Breakpoint);
                t = vmachine.LoadProgram(sProgramName, datasize);
            }
            catch (Exception)
            {
                t = -1;
            }
            return t;
        }

        /// <summary>
        /// Returns 0 when no program has been loaded.
        /// </summary>
        public ushort GetProgramCRC()
        {
            if (vmachine != null)
            {
             
                return vmachine.GetProgramCRC();


            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Capabilities reported to the host; any name not listed, including a differently cased
        /// one, yields false.
        /// </summary>
        public bool GetCapability(string cap)
        {
            switch (cap)
            {
                case "CanResetRetain": return true;
                case "CanPause": return true;
                case "CanSpeedup": return true;
                case "SupportsBreakpoints": return true;
                default: return false;
            }
        }
        public void SetTaskCycle(uint cycle, int task)
        {
            vmachine.SetTaskCycle(cycle, 0);
        }

        public void SetCycleStart(uint addr, int task)
        {
            vmachine.SetCycleStart(addr);
        }

        public int SelectTask(int task_no)
        {
            return -1;
        }

        /// <summary>
        /// Passes the mode byte as the worker argument; RunWorkerAsync throws
        /// InvalidOperationException while a previous run is still busy, so Stop must finish before
        /// running again.
        /// </summary>
        public int Run(byte mode)
        {
            simulationThread.RunWorkerAsync(mode);
            return 0;
        }

        /// <summary>
        /// Cancellation only sets a flag, so vmachine.Stop is what makes Run return; the loop then
        /// waits for the worker. IsBusy clears only when the completion callback posted to the
        /// starting thread runs. When Stop is called on that UI thread, pumping messages with
        /// DoEvents lets the callback run, so OnStopped fires before Stop returns.
        /// </summary>
        public int Stop()
        {
            simulationThread.CancelAsync();
            if (vmachine != null)
            {
                vmachine.Stop();
            }
            while (simulationThread.IsBusy)
            {
                Thread.Sleep(200);
                Application.DoEvents();
            }
            return 0;
        }

        public int Pause(bool bPause)
        {
            return vmachine.Pause(bPause);
        }

        /// <summary>
        /// Reports online only while the worker is running vmachine.Run.
        /// </summary>
        public bool IsOnLine()
        {
            return simulationThread.IsBusy;
        }
        public byte GetDataByte(uint addr)
        {
            return vmachine.GetDataByte(addr);
        }
        public ushort GetDataWord(uint addr)
        {
            return vmachine.GetDataWord(addr);
        }
        public uint GetDataDWord(uint addr)
        {
            return vmachine.GetDataDWord(addr);
        }
        public ulong GetDataLWord(uint addr)
        {
            return vmachine.GetDataLWord(addr);
        }
        public float GetDataReal(uint addr)
        {
            return vmachine.GetDataReal(addr);
        }
        public double GetDataLReal(uint addr)
        {
            return vmachine.GetDataLReal(addr);
        }
        public void SetDataByte(uint addr, byte val)
        {
            vmachine.SetDataByte(addr, val);
        }
        public void SetDataWord(uint addr, ushort val)
        {
            vmachine.SetDataWord(addr, val);
        }
        public void SetDataDWord(uint addr, uint val)
        {
            vmachine.SetDataDWord(addr, val);
        }
        public void SetDataLWord(uint addr, ulong val)
        {
            vmachine.SetDataLWord(addr, val);
        }
        public void SetDataReal(uint addr, float val)
        {
            vmachine.SetDataReal(addr, val);
        }
        public void SetDataLReal(uint addr, double val)
        {
            vmachine.SetDataLReal(addr, val);
        }
        #endregion

        void CodeError(string msg)
        {
            if (codeErrorHandler != null)
            {
                codeErrorHandler(msg);
            }
        }

        /// <summary>
        /// Pauses and notifies only when the CycleByCycle bit is set; otherwise cycle starts are
        /// not reported to OnCycleStart at all.
        /// </summary>
        void CycleStart()
        {
            if ((debuggingMode & (ushort)DebbuggingModes.CycleByCycle) != 0)
            {
                vmachine.Pause(true);
                if (cycleStartHandler != null)
                {
                    cycleStartHandler();
                }
            }
        }
        /// <summary>
        /// Every cycle end is forwarded, whatever the debugging mode.
        /// </summary>
        void CycleEnd()
        {
            if (cycleEndHandler != null)
            {
                cycleEndHandler();
            }
        }

        /// <summary>
        /// Called by the machine before each command while this handler is subscribed. A listed
        /// breakpoint wins: it pauses, reports through Breakpoint with 0xFF in place of a step mode
        /// and returns, so stepping checks and statistics are skipped for that command. Otherwise
        /// each set mode bit is tested in turn, so several modes can act on one command.
        /// </summary>
        public void PreCommand(uint address, ushort command)
        {
            if (breakpointList.Contains(address))
            {
                vmachine.Pause(true);
                Breakpoint(address, 0xFF);
                return;
            }
            // Compared with the call stack pointer recorded by SetDebuggingMode or by the last
            // step stop.
            uint callLevel = vmachine.GetStackPointer(StackTypes.CallStack);
            // StepOut stops only once the pointer is below the recorded value. Example: with 3
            // recorded, commands at 4 and at 3 both run on; the first command at 2 pauses and
            // records 2.
            if ((debuggingMode & (ushort)DebbuggingModes.StepOut) != 0)
            {
                if (currentCallLevel > callLevel)
                {
                    vmachine.Pause(true);
                    currentCallLevel = vmachine.GetStackPointer(StackTypes.CallStack);
                    if (breakpointHandler != null)
                    {
                        breakpointHandler(address, (ushort)DebbuggingModes.StepOut); 
                    }
                }

            }
            // StepOver stops at the recorded level or below, so commands inside deeper calls run
            // through. Example: with 3 recorded, commands at 4 run on, and the next one at 3
            // pauses.
            if ((debuggingMode & (ushort)DebbuggingModes.StepOver) != 0)
            {
                if (currentCallLevel >= callLevel)
                {
                    vmachine.Pause(true);
                    currentCallLevel = vmachine.GetStackPointer(StackTypes.CallStack);
                    if (breakpointHandler != null)
                    {
                        breakpointHandler(address, (ushort)DebbuggingModes.StepOver);
                    }
                }

            }
            // StepInto pauses before every command and reports through OnPreCommand rather than
            // OnBreakpoint.
            if ((debuggingMode & (ushort)DebbuggingModes.StepInto) != 0)
            {
                vmachine.Pause(true);
                if (preCommandHandler != null)
                {
                    preCommandHandler(address, (ushort)DebbuggingModes.StepInto);
                }
            }
            // Counting happens after the step checks, so a command that pauses the machine is
            // still counted.
            if (bStatistics)
            {
                StatisticsData.AddCommand(command);
            }

        }

        /// <summary>
        /// Pauses the machine, then notifies OnBreakpoint subscribers; PreCommand calls it with
        /// 0xFF as the second argument.
        /// </summary>
        void Breakpoint(uint index, ushort command)
        {
            vmachine.Pause(true);
            if (breakpointHandler != null)
            {
                breakpointHandler(index, command);
            }
        }

        /// <summary>
        /// Passes the address to the machine only; it is not added to breakpointList, which
        /// AddBreakpoint maintains.
        /// </summary>
        public void SetBreakpoint(uint addr)
        {
            vmachine.SetBreakpoint(addr);
        }

        /// <summary>
        /// Shows the dialog modally and applies its checkbox only on OK. Removing before adding
        /// keeps a single PreCommand subscription even though LoadProgram already attached one; a
        /// fresh delegate matches because delegate equality compares target and method. Unchecking
        /// detaches the handler, which also stops breakpoint and step checks until the next
        /// LoadProgram attaches it again.
        /// </summary>
        public void Configure()
        {
            Configuration dlg = new Configuration(this);
            dlg.chkRaisePreCommand.Checked = bStatistics;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                bStatistics = dlg.chkRaisePreCommand.Checked;
                if (bStatistics)
                {
                    if (vmachine != null)
                    {
                        vmachine.PreCommandReached -= new PelleRa.Public.PreCommandEvent(PreCommand);
                        vmachine.PreCommandReached += new PelleRa.Public.PreCommandEvent(PreCommand);
                    }
                }
                else
                {

                    if (vmachine != null)
                    {

                        vmachine.PreCommandReached -= new PelleRa.Public.PreCommandEvent(PreCommand);
                    }
                }
            }

        }

        #region simulationThread

        /// <summary>
        /// Runs on a pool thread. The argument is unboxed as byte first because a boxed byte can't
        /// be cast straight to ushort. A divide by zero in the machine yields -7; any other
        /// exception shows a message box and yields -2.
        /// </summary>
        void simulationThread_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;

            int retCode = 0;
            try
            {
                retCode = vmachine.Run((ushort)(byte)e.Argument);
            }

            catch (System.DivideByZeroException)
            {
                retCode = -7;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Simulation has been stopped: '{0}' class: {1}", ex.Message, ex.GetType().ToString()));
                retCode = -2;
            }


            e.Result = retCode;

            // A pending cancellation means Stop was called, so the run is reported as cancelled
            // (-5) rather than by its return code.
            if (bw.CancellationPending)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Maps the outcome to one OnStopped code: -4 for an exception escaping DoWork, -5 for
        /// cancellation, and otherwise the machine's return code. Result is read only in the last
        /// branch because RunWorkerCompletedEventArgs.Result throws when the run failed or was
        /// cancelled.
        /// </summary>
        void simulationThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (stoppedHandler != null)
                {
                    stoppedHandler(-4);
                }
            }
            else if (e.Cancelled)
            {
                if (stoppedHandler != null)
                {
                    stoppedHandler(-5);
                }
            }
            else
            {
                if (stoppedHandler != null)
                {
                    stoppedHandler((int)e.Result);
                }
            }
        }
        #endregion

        public bool SaveState(System.Xml.XmlWriter refers)
        {
            return vmachine.SaveState(refers);
        }
        public bool RestoreState(XPathNavigator node)
        {
            return vmachine.RestoreState(node);
        }
        public void ProvideVariableLookup(GetVariableAtAddress lookupFunc)
        {

        }
        /// <summary>
        /// Version of this simulation assembly, not of the loaded VM.
        /// </summary>
        public System.Version VersionInfo
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        public uint ProgramSize
        {
            get { return vmachine.GetProgramSize(); }
        }
        public uint DataSize
        {
            get { return vmachine.GetDataSize(); }
        }
        public uint FlashSize
        {
            get { return vmachine.GetFlashSize(); }
        }

        public void ResetState()
        {
        }

        /// <summary>
        /// Fills the $$FLASHUSAGE$$ placeholder of the localized template with the machine's flash
        /// size and returns the rest of the template unchanged.
        /// </summary>
        public string GenerateReport()
        {
            string report = LocRM.GetString("strReportTemplate");
            report = report.Replace("$$FLASHUSAGE$$", FlashSize.ToString());
            return report;
        }

        public uint GetExecutingIP()
        {
            return vmachine.GetExecutingIP();
        }

        public bool Accelerate(bool on)
        {
            return vmachine.ShrinkTime(on);
        }

        public uint GetTaskCycle()
        {
            return vmachine.GetTaskCycle();
        }

        /// <summary>
        /// Collects the machine's counters into one VMTaskState; each value is read by a separate
        /// call.
        /// </summary>
        public VMTaskState GetTaskState()
        {
            VMTaskState taskState = new VMTaskState();
            taskState.Cycles = vmachine.GetCycles();
            taskState.Status1 = vmachine.GetStatus1();
            taskState.SystemClock = vmachine.GetSystemClock();
            taskState.Duration = vmachine.GetTaskDuration();
            taskState.CycleTime = vmachine.GetTaskCycle();
            return taskState;
        }

        /// <summary>
        /// Appends without checking for duplicates, so the same address can be listed more than
        /// once; the catch returns false if Add throws.
        /// </summary>
        public bool AddBreakpoint(uint address)
        {
            try
            {
                breakpointList.Add(address);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes every copy of the address and returns true if at least one was listed.
        /// </summary>
        public bool RemoveBreakpoint(uint address)
        {
            return breakpointList.RemoveAll(item => item == address) > 0;
        }

        public uint[] GetBreakpoints()
        {
            return breakpointList.ToArray();
        }

        /// <summary>
        /// Allocates a buffer of exactly length bytes and has the machine fill it from
        /// startAddress.
        /// </summary>
        public byte[] GetData(string taskName, uint startAddress, uint length)
        {
            byte[] ret = new byte[length];
            vmachine.GetData(ret, startAddress, length);
            return ret;
        }

        public uint[] GetStack(string taskName, StackTypes stack)
        {
            return vmachine.GetStackContent(stack);
        }

        /// <summary>
        /// Builds a register snapshot from the machine's data offset, cycle start, instruction
        /// pointer and both stack pointers.
        /// </summary>
        public VMRegisters GetRegisters(string taskName)
        {
            VMRegisters registers = new VMRegisters();
            registers.wDataOfs = vmachine.GetDataOffset();
            registers.cycleStartAdr= vmachine.GetCycleStart() ;
            registers.wProgramCounter = vmachine.GetExecutingIP();
            registers.wDataOfsStackPtr = vmachine.GetStackPointer(StackTypes.DataOfsStack);
            registers.wCallingStackPtr = vmachine.GetStackPointer(StackTypes.CallStack);
            return registers;
        }

        /// <summary>
        /// Copies length bytes from the start of data to startAddress.
        /// </summary>
        public bool SetData(byte[] data, string taskName, uint startAddress, uint length)
        {
            vmachine.SetData(data, startAddress, 0, length);
            return true;
        }

        /// <summary>
        /// Reads a string laid out as follows: byte 0 holds the current length in characters, byte
        /// 1 the capacity (see SetDataString), the word at offset 2 the flags, and the characters
        /// start at offset 4. Flag bit 0 means two bytes per character, decoded as UTF-16
        /// little-endian; otherwise each character is one ASCII byte. Example: length 5 with bit 0
        /// set reads 10 bytes from addr + 4 into a five-character string.
        /// </summary>
        public string GetDataString(uint addr)
        {
            // read byte length
            int length = (int)vmachine.GetDataByte(addr); // length;
            uint flags = (uint)GetDataWord(addr + 2);

            int multi = 1;                              // word tombot String2-kent

            if ((flags & 0x0001) != 0)
            {
                multi++;
            }

            byte[] bytes = new byte[length * multi];


            vmachine.GetData(bytes, addr + 4, (uint)(length * multi));

            if (multi == 1)
            {
                return System.Text.ASCIIEncoding.ASCII.GetString(bytes, 0, length * multi);
            }
            else
            {
                return System.Text.Encoding.Unicode.GetString(bytes, 0, length * multi);
            }
        }

        /// <summary>
        /// Writes in the layout GetDataString reads, encoding by flag bit 0 of the stored flags;
        /// Encoding.ASCII turns characters outside ASCII into '?'. The length is capped first at
        /// 252 characters and then at the capacity byte at addr + 1. Example: eight characters with
        /// bit 0 set and capacity 6 store length 6 and write 12 of the 16 encoded bytes. The flags
        /// and capacity bytes are left unchanged.
        /// </summary>
        public void SetDataString(uint addr, string data)
        {
            byte[] bytes;
            uint flags = (uint)GetDataWord(addr + 2);
            if ((flags & 0x0001) != 0)
            {
                bytes = Encoding.Unicode.GetBytes(data);
            }
            else
            {
                bytes = Encoding.ASCII.GetBytes(data);
            }

            uint length = (uint)data.Length;
            if (length > 252)
            { // truncate too long names
                length = 252;
            }

            uint size = GetDataByte(addr + 1);
            if (length > size)
            {
                length = size;
            }
            uint byteCount = length;
            if ((flags & 0x0001) != 0)
            {
                byteCount = length * 2;
            }
            vmachine.SetDataByte(addr, (byte)length);
            vmachine.SetData(bytes, addr + 4, 0, byteCount);
        }
        #region debug interface
        /// <summary>
        /// Path of the .dcp file that LoadProgram derives from the program name.
        /// </summary>
        private string fileDCP;
        /// <summary>
        /// Bit set of DebbuggingModes values, tested in PreCommand and CycleStart.
        /// </summary>
        private ushort debuggingMode=0;      
        /// <summary>
        /// Call stack pointer that StepOut and StepOver compare against; updated at each step stop.
        /// </summary>
        private uint currentCallLevel = 0;


        /// <summary>
        /// Records the current call stack pointer only when mode is exactly StepOut or StepOver; a
        /// combined value is stored without refreshing it. Returns the stored mode.
        /// </summary>
        public ushort SetDebuggingMode(ushort mode)
        {
            switch (mode)
            {
                case (ushort)DebbuggingModes.StepOut:
                case (ushort)DebbuggingModes.StepOver:
                    currentCallLevel = vmachine.GetStackPointer(StackTypes.CallStack);
                    debuggingMode = mode;
                    break;
                default:
                    debuggingMode = mode;
                    break;

            }
            return debuggingMode;
        }
        #endregion
    }

    /// <summary>
    /// Keeps per-cycle command counts and computed times, with the smallest and largest values
    /// seen. The constructor builds a table from VM code to constant time using the VM description
    /// XML; if loading fails, bSpec stays false and only counts are kept.
    /// </summary>
    [Serializable]
    public class strStatisticsData
    {
        public int CommandCount;
        public int CommandCountMin;
        public int CommandCountMax;
        public int CalcCycleTime;
        public int CalcCycleTimeMin;
        public int CalcCycleTimeMax;
        
        System.Xml.XPath.XPathNavigator navigator;
        /// <summary>
        /// Keyed by the hex vmcode attribute parsed as an integer, so "1A" becomes 26; the first
        /// entry for a code wins.
        /// </summary>
        Dictionary<int, int> functionTimes = new Dictionary<int,int>();
        bool bSpec;
        public strStatisticsData()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PelleRa.SADlg.ConfigManager.ROM.ReadConfigString("INSTALL.VMDescription", "VM/PelleRaVM.xml")));
                this.navigator = doc.CreateNavigator();

                XPathNodeIterator iter = navigator.Select("/" + PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/FUNCTIONS/function");
                while (iter.MoveNext())
                {
                    // Functions without a constant time_consumption value are left out, so their
                    // commands add no time.
                    XPathNavigator vmcode = iter.Current.SelectSingleNode("time_consumption/value[@type=\"constant\"]");
                    if (vmcode != null)
                    {
                        int index = int.Parse(iter.Current.GetAttribute("vmcode", ""), System.Globalization.NumberStyles.HexNumber);
                        if (!functionTimes.ContainsKey(index)) functionTimes.Add(index,vmcode.ValueAsInt);
                    }
                }

                bSpec = true;
            }
            catch
            {
                bSpec = false;
            }
        }
        /// <summary>
        /// Either closes a cycle or adds one command to the running totals; the return value is 0
        /// in both cases.
        /// </summary>
        public int AddCommand(ushort command)
        {
            // 0x1D1C closes the current cycle. The first close seeds any zero min or max from the
            // current totals; after that, totals above zero update the extremes and are reset.
            // Example: a first cycle of 5 commands and 40 time gives min and max 5 and 40; a next
            // cycle of 3 and 25 gives command min 3, max 5, time min 25, max 40. A close with no
            // commands changes nothing.
            if (command == 0x1D1C)
            {
                if (CommandCountMin == 0) CommandCountMin = CommandCount;
                if (CommandCountMax == 0) CommandCountMax = CommandCount;
                if (CalcCycleTimeMin == 0) CalcCycleTimeMin = CalcCycleTime;
                if (CalcCycleTimeMax == 0) CalcCycleTimeMax = CalcCycleTime;
                if (CommandCount > 0)
                {
                    CommandCountMax = Math.Max(CommandCountMax, CommandCount);
                    CommandCountMin = Math.Min(CommandCountMin, CommandCount);
                    CalcCycleTimeMax = Math.Max(CalcCycleTimeMax, CalcCycleTime);
                    CalcCycleTimeMin = Math.Min(CalcCycleTimeMin, CalcCycleTime);
                    CommandCount = CalcCycleTime = 0;
                }
            }
            else
            {
                CommandCount++;
                // Swaps the two bytes of the command to form the lookup key, so 0x3412 becomes
                // 0x1234; the cast truncates the int shift result back to 16 bits.
                ushort vmcode = (ushort)(command >> 8 | command << 8);
                if (bSpec)
                {
                   if (functionTimes.ContainsKey((int)vmcode)) CalcCycleTime+=functionTimes[(int)vmcode];
                }
            }
            return 0;
        }
    }
}
