// Stands in for the native VM core of the original VMClass.dll / VMClass32.dll (C code compiled into the
// mixed-mode assembly, not in this repository): the globals and functions VMachine calls as Module1, and the
// flash list node FLASH_ENTRY. Managed C#, compiled into both VMClass projects (one copy of the state per
// assembly, as the native globals were); addresses are uint, so the 16-bit build (013) narrows by its casts.
// This file: loader, run loop with task timing, pause/stop, callbacks, stacks, data access, flash list.
// Module1.Interpreter.cs: the instruction set.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using PelleRa.Public;

namespace VMClass
{
    public unsafe struct FLASH_ENTRY
    {
        public uint address;
        public ushort size;
        public void* data;
        public FLASH_ENTRY* next;
    }

    public static unsafe partial class Module1
    {
        public static byte* pgmData;
        public static byte[] pgmCode = new byte[0];
        public static uint wProgramCounter, wDataOfs, nCycles, cTimeOffset, program_size, data_size, task_duration, cycle_start_adr;
        public static uint breakpoint_location = uint.MaxValue;
        public static ushort wStatus1, program_crc, task_cycle = 100, bRunMode;
        public static bool bIgnoreBreakpoints, shrink_time;
        public static FLASH_ENTRY* flashData;
        public static uint[] callStack = new uint[256], dataOfsStack = new uint[256];
        public static uint callSP, dataOfsSP;

        public static BreakpointEvent Breakpoint_Callback;
        public static CodeErrorEvent CodeError_Callback;
        public static CycleStartEvent CycleStart_Callback;
        public static CycleEndEvent CycleEnd_Callback;
        public static PreCommandEvent PreCommand_Callback;

        static volatile bool bStop, bPause;
        static readonly object sync = new object();

        public static void* malloc(uint size)
        {
            return Marshal.AllocHGlobal((int)size).ToPointer();
        }

        /// <summary>
        /// Reads the code image into code memory at its load address and clears a data area of datasize bytes;
        /// the .dcp beside it gives the load address, the address size and the VM description the program
        /// was compiled with. Returns 0, or -1 when the image or the description cannot be read.
        /// </summary>
        public static int VMP_LoadProgramAndData(sbyte* file, int datasize)
        {
            string name = new string(file);
            if (!File.Exists(name))
                return -1;
            byte[] image = File.ReadAllBytes(name);
            uint load = 0;
            string spec = null;
            addressBytes = 2;
            try
            {
                System.Xml.XmlDocument dcp = new System.Xml.XmlDocument();
                dcp.Load(Path.ChangeExtension(name, ".dcp"));
                System.Xml.XmlElement t = dcp.SelectSingleNode("//TARGET") as System.Xml.XmlElement;
                addressBytes = t.GetAttribute("AddressSize") == "8" ? 4 : 2;
                spec = t.SelectSingleNode("VMACH/FILE_LOC").InnerText;
                load = uint.Parse(((System.Xml.XmlElement)t.SelectSingleNode("MEMORY_MAP[@Type='code']/file")).GetAttribute("LoadAddr"));
            }
            catch (Exception)
            {
            }
            if (LoadSpec(spec, Path.GetDirectoryName(Path.GetFullPath(name))) != 0)
                return -1;
            pgmCode = new byte[load + image.Length + 16];
            image.CopyTo(pgmCode, load);
            if (pgmData != null)
                Marshal.FreeHGlobal((IntPtr)pgmData);
            pgmData = (byte*)malloc((uint)datasize + 16);
            for (int i = 0; i < datasize + 16; i++)
                pgmData[i] = 0;
            data_size = (uint)datasize;
            program_size = (uint)image.Length;
            ushort crc = 0xFFFF;
            foreach (byte b in image)
                for (int i = 0, c = crc ^ b; i < 8; i++)
                    crc = (ushort)(c = (c & 1) != 0 ? (c >> 1) ^ 0xA001 : c >> 1);
            program_crc = crc;
            nCycles = 0;
            wStatus1 = 0;
            bRunMode = 0;
            callSP = dataOfsSP = wDataOfs = 0;
            bStop = bPause = false;
            wProgramCounter = load;
            return 0;
        }

        /// <summary>
        /// Runs task cycles every task_cycle ms (at once with shrink_time, whose clock then runs ahead) until
        /// WM_Stop, an error or the program's end; blocks the calling thread. The first cycle starts at the load
        /// address, each later one where the last ended (TRML). Bit 0x02 of mode raises PreCommand before every
        /// instruction.
        /// </summary>
        public static int WM_Run(ushort mode)
        {
            bRunMode = mode;
            int rc = 0;
            while (!bStop && rc == 0)
            {
                int t0 = Environment.TickCount;
                if (CycleStart_Callback != null)
                    CycleStart_Callback();
                rc = ExecuteCycle();
                if (rc != 0 || bStop)
                    break;
                nCycles++;
                task_duration = (uint)(Environment.TickCount - t0);
                if (CycleEnd_Callback != null)
                    CycleEnd_Callback();
                int rest = task_cycle - (int)task_duration;
                if (shrink_time)
                    cTimeOffset -= (uint)Math.Max(rest, 0);
                else if (rest > 0)
                    lock (sync)
                        if (!bStop)
                            Monitor.Wait(sync, rest);
            }
            bStop = bPause = false;
            return rc;
        }

        public static int WM_Stop()
        {
            lock (sync)
            {
                bStop = true;
                Monitor.PulseAll(sync);
            }
            return 0;
        }

        public static int Pause(byte pause)
        {
            lock (sync)
            {
                bPause = pause != 0;
                Monitor.PulseAll(sync);
            }
            return 0;
        }

        /// <summary>Waits while paused; true when the run is to stop.</summary>
        static bool Hold()
        {
            if (bPause)
                lock (sync)
                    while (bPause && !bStop)
                        Monitor.Wait(sync);
            return bStop;
        }

        /// <summary>Raises CodeError and gives the run's return code.</summary>
        static int Fault(string message, int code)
        {
            if (CodeError_Callback != null)
                CodeError_Callback(message);
            return code;
        }

        public static int WM_GetData(uint address, byte len, byte* buf)
        {
            if (pgmData == null || address + len > data_size)
                return -1;
            for (int i = 0; i < len; i++)
                buf[i] = pgmData[address + i];
            return len;
        }

        public static int WM_SetData(uint address, byte len, byte* buf)
        {
            if (pgmData == null || address + len > data_size)
                return -1;
            for (int i = 0; i < len; i++)
                pgmData[address + i] = buf[i];
            return len;
        }

        public static uint WM_GetCycles()
        {
            return nCycles;
        }

        public static ushort WM_GetStatus1()
        {
            return wStatus1;
        }

        /// <summary>System clock in ms; the program's clock is this minus cTimeOffset.</summary>
        public static uint VMP_CurrentTime()
        {
            return (uint)Environment.TickCount;
        }

        /// <summary>Command 0 erases the flash list (returns 0); other commands are unknown (-1).</summary>
        public static int VMP_FlashDataControl(int command)
        {
            if (command != 0)
                return -1;
            while (flashData != null)
            {
                FLASH_ENTRY* e = flashData;
                flashData = e->next;
                Marshal.FreeHGlobal((IntPtr)e->data);
                Marshal.FreeHGlobal((IntPtr)e);
            }
            return 0;
        }

        public static void CPSim_FlashDataAppend(FLASH_ENTRY* entry)
        {
            entry->next = null;
            FLASH_ENTRY* e = flashData;
            while (e != null && e->next != null)
                e = e->next;
            if (e == null)
                flashData = entry;
            else
                e->next = entry;
        }
    }
}
