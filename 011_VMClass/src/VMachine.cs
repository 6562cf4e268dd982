/*
 * Exposes, through ICPVMachine, a virtual machine whose program memory, registers and run control
 * live in static members of Module1. LoadProgram must come first, because it records the data-area
 * size that SaveState and RestoreState use as the byte count when copying program memory. The
 * public Breakpoint, CodeError, CycleStart, CycleEnd and PreCommand methods pass into protected
 * raise_ methods, which fire the matching events. SaveState and RestoreState write and read the
 * same XML element names, so a state can round-trip: memory and registers, the shrink-time flag,
 * and the flash-entry linked list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CPSimulation;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using PelleRa.Public;

namespace VMClass
{
unsafe public partial class VMachine : ICPVMachine
{
    private BreakpointEvent Breakpoint_Callback;

    private CodeErrorEvent CodeError_Callback;

    private CycleStartEvent CycleStart_Callback;

    private CycleEndEvent CycleEnd_Callback;

    private PreCommandEvent PreCommand_Callback;

    private InitNativeBlocksEvent InitNativeBlocks_Callback;

    /// <summary>
    /// Byte count of the program data area, taken from LoadProgram; it sizes the MEMORY copy in
    /// both SaveState and RestoreState, so it stays 0 until a program is loaded.
    /// </summary>
    private int SizeOfDataArea;

    private ICPNativeBlocks vmnativefunctions;

    private void InitNativeBlocks()
    {
    }
    
    public virtual int LoadProgram(string file, int datasize)
    {
        SizeOfDataArea = datasize;
        // The file name is marshaled to an unmanaged ANSI string because the loader takes an sbyte
        // pointer; datasize is stored first so later state copies match the loaded area.
        return Module1.VMP_LoadProgramAndData((sbyte *)Marshal.StringToHGlobalAnsi(file).ToPointer(), datasize);
    }

    public virtual int Run()
    {
        // The parameterless run passes a fixed mode value of 6 to WM_Run; the overload below lets
        // the caller choose the mode.
        return Module1.WM_Run(6);
    }

    public virtual int Run(ushort mode)
    {
        return Module1.WM_Run(mode);
    }

    public virtual int Stop()
    {
        return Module1.WM_Stop();
    }

    public virtual int GetData(Byte[] buffer, UInt32 src_address, UInt32 length)
    {
        // Reads straight from the program data pointer offset by src_address; buffer must hold at
        // least length bytes or the assignment throws IndexOutOfRangeException, and the return
        // value is the count copied, equal to length when the loop runs to the end (0 for a length
        // of 0).
        byte* ptr = (byte*)Module1.pgmData + src_address;
        int ii;
        for (ii = 0; ii < length && (UInt32)(ii + src_address) <= UInt32.MaxValue; ii++)
            buffer[ii] = ptr[ii];
        return ii;
    }

    public virtual int GetData(UInt32 address, Byte len, Byte* buf)
    {
        return Module1.WM_GetData(address, len, buf);
    }

    public virtual int SetData(UInt32 address, Byte len, Byte* buf)
    {
        return Module1.WM_SetData(address, len, buf);
    }

    public virtual int Pause([MarshalAs(UnmanagedType.U1)] Boolean bPause)
    {
        // The Boolean is reduced to a byte, 1 for true and 0 for false, matching the U1 marshaling
        // on the parameter.
        return Module1.Pause((byte)(bPause ? 1 : 0));
    }

    public virtual UInt32 GetCycles()
    {
        return Module1.WM_GetCycles();
    }

    public virtual UInt16 GetStatus1()
    {
        return Module1.WM_GetStatus1();
    }

    public virtual UInt32 GetSystemClock()
    {
        return Module1.VMP_CurrentTime();
    }

    public virtual UInt16 GetProgramCRC()
    {
        return Module1.program_crc;
    }

    public virtual UInt32 GetDataOffset()
    {
        return Module1.wDataOfs;
    }

    public virtual UInt32 GetTaskDuration()
    {
        return (UInt32)Module1.task_duration;
    }

    public virtual UInt32 GetTaskCycle()
    {
        return Module1.task_cycle;
    }

    public virtual void SetTaskCycle(UInt32 cycle, Int32 task)
    {
        // The cycle value is truncated to 16 bits, so 70000 is stored as 4464, and GetTaskCycle
        // then returns the truncated value.
        Module1.task_cycle = (UInt16)cycle;
    }

    public virtual UInt32 GetCycleStart()
    {
        return Module1.cycle_start_adr;
    }

    public virtual void SetCycleStart(UInt32 index)
    {
        Module1.cycle_start_adr = index;
    }

    public virtual void SetBreakpoint(UInt32 address)
    {
        // A single location is held, so each call replaces the previous breakpoint; the address is
        // truncated to 16 bits.
        Module1.breakpoint_location = (UInt16)address;
    }

    public virtual void IgnoreBreakpoints([MarshalAs(UnmanagedType.U1)] Boolean ignore)
    {
        Module1.bIgnoreBreakpoints = ignore;
    }

    public void Breakpoint(UInt32 address, UInt16 command)
    {
        raise_BreakpointReached(address, command);
    }

    public void CodeError(string sErrorMessage)
    {
        raise_CodeErrorReached(sErrorMessage);
    }

    public void CycleStart()
    {
        raise_CycleStartReached();
    }

    public void CycleEnd()
    {
        raise_CycleEndReached();
    }

    public void PreCommand(uint address, ushort command)
    {
        // Forwarded only when bit 0x02 of bRunMode is set: a run mode of 0x03 raises the event,
        // while 0x01 does not.
        if ((Module1.bRunMode & 0x02) != 0)
        {
            raise_PreCommandReached(address, command);
        }
    }

    public virtual event BreakpointEvent BreakpointReached;
    
    /// <summary>
    /// Protected virtual so a subclass can intercept the raise; the null check skips raising when
    /// nothing is subscribed, and the same pattern repeats for each event below.
    /// </summary>
    protected virtual void raise_BreakpointReached(UInt32 address, UInt16 command)
    {
        if (BreakpointReached != null)
            BreakpointReached(address, command);
    }

    public virtual event CodeErrorEvent CodeErrorReached;

    protected virtual void raise_CodeErrorReached(string sErrorMessage)
    {
        if (CodeErrorReached != null)
            CodeErrorReached(sErrorMessage);
    }

    public virtual event CycleStartEvent CycleStartReached;

    protected virtual void raise_CycleStartReached()
    {
        if (CycleStartReached != null)
            CycleStartReached();
    }

    public virtual event CycleEndEvent CycleEndReached;

    protected virtual void raise_CycleEndReached()
    {
        if (CycleEndReached != null)
            CycleEndReached();
    }

    public virtual event PreCommandEvent PreCommandReached;

    protected virtual void raise_PreCommandReached(UInt32 address, UInt16 command)
    {
        if (PreCommandReached != null)
            PreCommandReached(address, command);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool SaveState(XmlWriter refers)
    {
        // Memory and register state are written only while bRunMode is non-zero; otherwise the
        // output holds just SHRINK_TIME and any flash entries.
        if (Module1.bRunMode != 0)
        {
            refers.WriteStartElement("MEMORY");
            Byte[] bmb = new Byte[SizeOfDataArea];
            // Copies exactly SizeOfDataArea bytes out of native memory, so the saved MEMORY block
            // has the size that RestoreState copies back.
            Marshal.Copy(new IntPtr((void*)Module1.pgmData), bmb, 0, SizeOfDataArea);
            refers.WriteValue(System.Convert.ToBase64String(bmb));
            refers.WriteEndElement();
            refers.WriteStartElement("PROGRAM_COUNTER");
            long pcnt = Module1.wProgramCounter;
            refers.WriteValue(pcnt);
            refers.WriteEndElement();
            refers.WriteStartElement("DATA_OFFSET");
            long doffs = Module1.wDataOfs;
            refers.WriteValue(doffs);
            refers.WriteEndElement();
            refers.WriteStartElement("WSTATUS1");
            int wst = Module1.wStatus1;
            refers.WriteValue(wst);
            refers.WriteEndElement();
            refers.WriteStartElement("CYCLES");
            long ncyc = Module1.nCycles;
            refers.WriteValue(ncyc);
            refers.WriteEndElement();
            refers.WriteStartElement("CURRENT_TIME");
            // The current clock is saved so that RestoreState can work out a time offset between
            // the saved moment and the moment of restore.
            long curtime = Module1.VMP_CurrentTime();
            refers.WriteValue(curtime);
            refers.WriteEndElement();
        }
        refers.WriteStartElement("SHRINK_TIME");
        bool shrk = Module1.shrink_time;
        refers.WriteValue(shrk);
        refers.WriteEndElement();

        // Flash entries form a singly linked list walked through next until null; each becomes a
        // FLASH_ENTRY element with Address and Size attributes and its bytes as Base64 text.
        if (Module1.flashData != null)
        {
            refers.WriteStartElement("FLASH_DATA");
            refers.WriteComment("Flash EEPROM data (virtual)");

            Byte[] flb;
            FLASH_ENTRY* fev = Module1.flashData;
            while (fev != null)
            {
                refers.WriteStartElement("FLASH_ENTRY");
                refers.WriteStartAttribute("Address", "");
                long addr = (UInt32)fev->address;
                refers.WriteValue(addr);
                refers.WriteEndAttribute();
                refers.WriteStartAttribute("Size", "");
                int sz = fev->size;
                refers.WriteValue(sz);
                refers.WriteEndAttribute();
                flb = new Byte[fev->size];
                Marshal.Copy(new IntPtr(fev->data), flb, 0, fev->size);
                refers.WriteValue(System.Convert.ToBase64String(flb));
                refers.WriteEndElement();
                fev = fev->next;
            }
            refers.WriteEndElement();
            
        }
        // Returns true whenever no exception is thrown; writer errors propagate to the caller.
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool RestoreState(System.Xml.XPath.XPathNavigator node)
    {
        System.Xml.XPath.XPathNavigator ndt = null;
        // The TIME attribute is required: GetAttribute yields an empty string when it is missing,
        // and long.Parse then throws FormatException. A negative value skips the memory and
        // register restore, leaving only the shrink flag and flash entries.
        long fetime = long.Parse(node.GetAttribute("TIME", "")); 
        if (fetime >= 0)
        {
            ndt = node.SelectSingleNode("MEMORY");
            if (ndt != null)
            {
                Byte[] flb = System.Convert.FromBase64String(ndt.Value);
                // Copies SizeOfDataArea bytes, so the decoded block must be at least that long or
                // Marshal.Copy throws; the loaded program's data size has to match the saved one.
                Marshal.Copy(flb, 0, new IntPtr((void*)Module1.pgmData), SizeOfDataArea);
            }
            ndt = node.SelectSingleNode("PROGRAM_COUNTER");
            if (ndt != null)
            {
                UInt32 val = (UInt32)ndt.ValueAsInt;
                Module1.wProgramCounter = val;
            }
            ndt = node.SelectSingleNode("DATA_OFFSET");
            if (ndt != null)
            { 
                UInt32 val = (UInt32)ndt.ValueAsInt;
                Module1.wDataOfs = val;
            }
            ndt = node.SelectSingleNode("WSTATUS1");
            if (ndt != null)
            { 
                UInt16 val = (UInt16)ndt.ValueAsInt;
                Module1.wStatus1 = val;
            }
            ndt = node.SelectSingleNode("CYCLES");
            if (ndt != null)
            { 
                UInt32 val = (UInt32)ndt.ValueAsInt;
                Module1.nCycles = val;
            }
            ndt = node.SelectSingleNode("CURRENT_TIME");
            if (ndt != null)
            {
                // The offset is the current clock minus the saved clock in unsigned 32-bit
                // arithmetic, so it wraps when the saved time is later: a current time of 1000 and
                // a saved time of 5000 give 4294963296.
                UInt32 val = (UInt32)((UInt32)Module1.VMP_CurrentTime() - (UInt32)ndt.ValueAsLong);
                Module1.cTimeOffset = val;
            }
        }
        ndt = node.SelectSingleNode("SHRINK_TIME");
        if (ndt != null)
        {
            bool val = ndt.ValueAsBoolean;
            Module1.shrink_time = val;
        }

        System.Xml.XPath.XPathNodeIterator featt = node.Select("FLASH_DATA/FLASH_ENTRY");
        System.Collections.IEnumerator fen = null;
        System.Xml.XPath.XPathNavigator fenode = null;
        try 
        {
            FLASH_ENTRY* fev;
            Byte[] flb = null;
            for (fen = featt.GetEnumerator(); fen.MoveNext(); )
            {
                fenode = (System.Xml.XPath.XPathNavigator)fen.Current;
                // Each entry and its data buffer are allocated with Module1.malloc and passed to
                // CPSim_FlashDataAppend in document order. A Size above 65535 makes UInt16.Parse
                // throw OverflowException, and the Base64 text must decode to at least Size bytes
                // for the copy to succeed.
                fev = (FLASH_ENTRY*)Module1.malloc((uint)sizeof(FLASH_ENTRY));
                UInt32 addr = System.UInt32.Parse(fenode.GetAttribute("Address", ""));
                fev->address = addr;
                UInt16  sz = System.UInt16.Parse(fenode.GetAttribute("Size", ""));
                fev->size = sz;
                fev->data = Module1.malloc(fev->size);
                flb = System.Convert.FromBase64String(fenode.Value);                
                Marshal.Copy(flb, 0, new IntPtr(fev->data), fev->size);
                Module1.CPSim_FlashDataAppend(fev);
            }
        }
        finally {
            // Disposes the enumerator when it supports IDisposable, the same cleanup a foreach
            // loop performs, even when parsing an entry throws.
            System.IDisposable disp = fen as System.IDisposable;
            if (disp != null)
                disp.Dispose();
        }
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool ResetState()
    {
        // Success means VMP_FlashDataControl(0) returned 0; any other result maps to false.
        return ((Module1.VMP_FlashDataControl(0) == 0) ? true : false);
    }

    public virtual UInt32 GetProgramSize()
    {
        return (UInt32)Module1.program_size;
    }

    public virtual UInt32 GetDataSize()
    {
        return (UInt32)Module1.data_size;
    }

    public virtual UInt32 GetFlashSize()
    {
        // The running total is a UInt16, so sizes wrap modulo 65536: entries of 40000 and 30000
        // bytes report 4464, and an empty list reports 0.
        UInt16 feoffset = 0;
        if (Module1.flashData != null)
        {
            FLASH_ENTRY* fev;
            fev = Module1.flashData;
            while (fev != null)
            {
                feoffset += (UInt16)fev->size;
                fev = fev->next;
            }
        }
        return feoffset;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool ShrinkTime()
    {
        return Module1.shrink_time;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool ShrinkTime([MarshalAs(UnmanagedType.U1)] bool shrink)
    {
        // Sets the flag and returns the value read back, which is the same flag that SaveState
        // writes as SHRINK_TIME.
        Module1.shrink_time = shrink;
        return Module1.shrink_time;
    }

    public virtual UInt32 GetExecutingIP()
    {
        // Returns the same program counter that SaveState stores as PROGRAM_COUNTER and
        // RestoreState writes back.
        return Module1.wProgramCounter;
    }
}
}
