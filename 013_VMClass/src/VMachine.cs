/*
 * Wraps a native virtual machine whose state lives in static Module1 members, letting a host load
 * a program, run, stop or pause it, read and write its data memory, set breakpoints and query
 * counters. The public Breakpoint, CodeError, CycleStart, CycleEnd and PreCommand methods forward
 * to the matching events through the protected raise_ methods. LoadProgram records the data area
 * size that SaveState and RestoreState use as the length of the memory image, so it has to run
 * before either of them. SaveState writes XML elements that RestoreState reads back by the same
 * names.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using CPSimulation;
using PelleRa.Public;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace VMClass
{
    public partial class VMachine : ICPVMachine
    {
        private BreakpointEvent Breakpoint_Callback;
        private CodeErrorEvent CodeError_Callback;
        private CycleStartEvent CycleStart_Callback;
        private CycleEndEvent CycleEnd_Callback;
        private PreCommandEvent PreCommand_Callback;

        /// <summary>
        /// The add and remove accessors of this event and the next four are marked Synchronized, so
        /// they run under a lock on the instance.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public virtual event BreakpointEvent BreakpointReached;

        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public virtual event CodeErrorEvent CodeErrorReached;
        
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public virtual event CycleStartEvent CycleStartReached;

        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public virtual event CycleEndEvent CycleEndReached;

        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public virtual event PreCommandEvent PreCommandReached;

        private InitNativeBlocksEvent InitNativeBlocks_Callback;

        private void InitNativeBlocks()
        {
        }

        /// <summary>
        /// Length in bytes of the memory image copied by SaveState and RestoreState; it stays zero
        /// until LoadProgram sets it.
        /// </summary>
        int SizeOfDataArea;
        private ICPNativeBlocks vmnativefunctions;

        /// <summary>
        /// Copies the path into unmanaged memory as a null-terminated ANSI string and passes that
        /// pointer and datasize to the native loader, returning the loader's result unchanged.
        /// </summary>
        public virtual int LoadProgram(string file, int datasize)
        {
            int result;
            SizeOfDataArea = datasize;
            IntPtr ptr = Marshal.StringToHGlobalAnsi(file);
            unsafe
            {
                sbyte *hf;
                hf = (sbyte*)ptr.ToPointer();
                int iValue = Module1.VMP_LoadProgramAndData(hf, datasize);
                
                result = iValue;
            }
            return result;
            
        }

        public virtual int Run()
        {
            // Passes a fixed mode of 6; the overload below lets the caller choose the mode.
            int result = Module1.WM_Run(6);
            return result;
        }

        public virtual int Run(ushort mode)
        {
            int result = Module1.WM_Run(mode);
            return result;
        }

        public virtual int Stop()
        {
            int result = Module1.WM_Stop();
            return result;
        }

        /// <summary>
        /// Copies straight from the native data area at pgmData plus src_address without a native
        /// call, and always returns 0. The loop ends after length bytes, or earlier if src_address
        /// plus the index, summed as a long, would pass uint.MaxValue; buffer must hold at least
        /// length bytes or SetValue throws.
        /// </summary>
        public virtual unsafe int GetData(byte[] buffer, uint src_address, uint length)
        {
            int result;

            byte* rgb = (byte*)(Module1.pgmData + src_address);
            for (int i = 0; i < length && i + src_address <= uint.MaxValue; i++)
            {
                buffer.SetValue(*(rgb + i), i);
            }
            result = 0;
            return result;

        }

        public virtual unsafe int GetData(uint address, byte len, byte* buf)
        {
            // The address is cut to 16 bits before the native call, so 0x10005 reaches it as
            // 0x0005; SetData below does the same.
            int result = Module1.WM_GetData((ushort)address, len, buf);
            return result;
        }

        public virtual unsafe  int SetData(uint address, byte len, byte* buf)
        {
            int result = Module1.WM_SetData((ushort)address, len, buf);
            return result;
        }

        public virtual int Pause([MarshalAs(UnmanagedType.U1)] bool bPause)
        {
            int result = Module1.Pause((byte)(bPause ? 1 : 0));
            return result;
        }

        public virtual uint GetCycles()
        {
            uint result = Module1.WM_GetCycles();
            return result;
        }

        public virtual ushort GetStatus1()
        {
            ushort result = Module1.WM_GetStatus1();
            return result;
        }

        public virtual uint GetSystemClock()
        {
            uint result = Module1.VMP_CurrentTime();
            return result;
        }

        public virtual ushort GetProgramCRC()
        {
            ushort result = Module1.program_crc;
            return result;
        }

        public virtual uint GetDataOffset()
        {
            uint result = Module1.wDataOfs;
            return result;
        }

        public virtual uint GetTaskDuration()
        { 
            uint result = (uint)Module1.task_duration;
            return result;
        }

        public virtual uint GetTaskCycle()
        {
            uint result = Module1.task_cycle;
            return result;
        }
         
        public virtual void SetTaskCycle(uint cycle, int task)
        {
            // Only the low 16 bits of cycle are stored, so 70000 becomes 4464.
            Module1.task_cycle = (ushort)cycle;
        }

        public virtual uint GetCycleStart()
        {
            uint result = Module1.cycle_start_adr;
            return result;
        }

        public virtual void SetCycleStart(uint index)
        {
            Module1.cycle_start_adr = (ushort)index;
        }

        public virtual void SetBreakpoint(uint address)
        {
            // Only one breakpoint location is held: each call replaces the previous address, cut
            // to 16 bits like the cycle start above.
            Module1.breakpoint_location = (ushort)address;
        }

        public virtual void IgnoreBreakpoints([MarshalAs(UnmanagedType.U1)] bool ignore)
        {
            Module1.bIgnoreBreakpoints = ignore;
        }

        public void Breakpoint(uint address, ushort command)
        {
            // Nothing happens when no handler is attached to BreakpointReached.
            this.raise_BreakpointReached(address, command);
        }

        public void CodeError(string sErrorMessage)
        {
            this.raise_CodeErrorReached(sErrorMessage);
        }

        public void CycleStart()
        {
            this.raise_CycleStartReached();
        }

        public void CycleEnd()
        {
            this.raise_CycleEndReached();
        }

        public void PreCommand(uint address, ushort command)
        {
            // The event fires only when bit 0x02 of bRunMode is set: a mode of 3 raises it, a mode
            // of 1 does not.
            if ((Module1.bRunMode & 0x02) != 0)
            {
                this.raise_PreCommandReached(address, command);
            }
        }

        [SpecialName]
        protected virtual void raise_BreakpointReached(uint address, ushort command)
        {
            // The delegate is read into a local once, so a handler removed on another thread
            // between the null check and the call cannot make the call hit null; the other raise_
            // methods follow the same pattern.
            BreakpointEvent breakpointEvent = null;
            breakpointEvent = this.BreakpointReached;
            if (breakpointEvent != null)
            {
                breakpointEvent(address, command);
            }
        }

        [SpecialName]
        protected virtual void raise_CodeErrorReached(string sErrorMessage)
        {
            CodeErrorEvent codeErrorEvent = null;
            codeErrorEvent = this.CodeErrorReached;
            if (codeErrorEvent != null)
            {
                codeErrorEvent(sErrorMessage);
            }
        }

        [SpecialName]
        protected virtual void raise_CycleStartReached()
        {
            CycleStartEvent cycleStartEvent = null;
            cycleStartEvent = this.CycleStartReached;
            if (cycleStartEvent != null)
            {
                cycleStartEvent();
            }
        }

        [SpecialName]
        protected virtual void raise_CycleEndReached()
        {
            CycleEndEvent cycleEndEvent = null;
            cycleEndEvent = this.CycleEndReached;
            if (cycleEndEvent != null)
            {
                cycleEndEvent();
            }
        }

        [SpecialName]
        protected virtual void raise_PreCommandReached(uint address, ushort command)
        {
            PreCommandEvent preCommandEvent = null;
            preCommandEvent = this.PreCommandReached;
            if (preCommandEvent != null)
            {
                preCommandEvent(address, command);
            }
        }

        /// <summary>
        /// Writes the runtime registers and memory only when bRunMode is nonzero, always writes
        /// SHRINK_TIME, and adds FLASH_DATA only when the flash list has entries; the result is
        /// always true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe  bool SaveState(XmlWriter refers)
        {
            FLASH_ENTRY* flashData;
            byte[] memory = null;
            byte[] flashBytes = null;
            bool result;
            if (Module1.bRunMode != 0)
            {
                refers.WriteStartElement("MEMORY");
                // The image is exactly SizeOfDataArea bytes read from pgmData, stored as Base64
                // text.
                memory = new byte[this.SizeOfDataArea];
                IntPtr ptr = new IntPtr((void*)Module1.pgmData);
                Marshal.Copy(ptr, memory, 0, this.SizeOfDataArea);
                refers.WriteValue(System.Convert.ToBase64String(memory));
                refers.WriteEndElement();
                refers.WriteStartElement("PROGRAM_COUNTER");
                // Unsigned values are widened through ulong to long so they are written as
                // non-negative numbers.
                refers.WriteValue((long)((ulong)Module1.wProgramCounter));
                refers.WriteEndElement();
                refers.WriteStartElement("DATA_OFFSET");
                refers.WriteValue((long)((ulong)Module1.wDataOfs));
                refers.WriteEndElement();
                refers.WriteStartElement("WSTATUS1");
                refers.WriteValue((int)Module1.wStatus1);
                refers.WriteEndElement();
                refers.WriteStartElement("CYCLES");
                refers.WriteValue((long)((ulong)Module1.nCycles));
                refers.WriteEndElement();
                refers.WriteStartElement("CURRENT_TIME");
                refers.WriteValue((long)((ulong)Module1.VMP_CurrentTime()));
                refers.WriteEndElement();
            }
            refers.WriteStartElement("SHRINK_TIME");
            refers.WriteValue(Module1.shrink_time);
            refers.WriteEndElement();
            if (Module1.flashData != null)
            {
                refers.WriteStartElement("FLASH_DATA");
                refers.WriteComment("Flash EEPROM data (virtual)");
                flashData = Module1.flashData;
                // Walks the singly linked flash list through next, writing each entry's address
                // and size as attributes and its bytes as Base64 content.
                while (flashData != null)
                {
                    refers.WriteStartElement("FLASH_ENTRY");
                    refers.WriteStartAttribute("Address", "");
                    refers.WriteValue((long)((ulong)flashData->address));
                    refers.WriteEndAttribute();
                    refers.WriteStartAttribute("Size", "");
                    refers.WriteValue((int)flashData->size);
                    refers.WriteEndAttribute();
                    flashBytes = new byte[(int)flashData->size];
                    IntPtr flashDataPtr = new IntPtr(flashData->data);
                    Marshal.Copy(flashDataPtr, flashBytes, 0, (int)flashData->size);
                    refers.WriteValue(System.Convert.ToBase64String(flashBytes));
                    refers.WriteEndElement();
                    flashData = flashData->next;
                }
                refers.WriteEndElement();
            }
        	result = true;
            return result;
        }
		
		/// <summary>
		/// Parses the TIME attribute first and throws if it is not a valid integer; a negative
		/// value skips the memory and register section and restores only SHRINK_TIME and the flash
		/// entries.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe bool RestoreState(XPathNavigator node)
		{
			XPathNavigator xpathNavigator = null;
			byte[] flashBytes = null;
			XPathNodeIterator xpathNodeIterator = null;
			IEnumerator enumerator = null;
			byte[] memory = null;
			bool result;
			long num = long.Parse(node.GetAttribute("TIME", ""));
			if (num >= 0L)
			{
				// Each element is optional; a missing one leaves the matching native value as it
				// was.
				xpathNavigator = node.SelectSingleNode("MEMORY");
				if (xpathNavigator != null)
				{
					memory = System.Convert.FromBase64String(xpathNavigator.Value);
					IntPtr ptr = new IntPtr((void*)Module1.pgmData);
					// Copies SizeOfDataArea bytes, so the decoded image must be at least that long
					// or Marshal.Copy throws; a longer image is cut short.
					Marshal.Copy(memory, 0, ptr, this.SizeOfDataArea);
				}
				xpathNavigator = node.SelectSingleNode("PROGRAM_COUNTER");
				if (xpathNavigator != null)
				{
					Module1.wProgramCounter = (ushort)xpathNavigator.ValueAsInt;
				}
				xpathNavigator = node.SelectSingleNode("DATA_OFFSET");
				if (xpathNavigator != null)
				{
					Module1.wDataOfs = (ushort)xpathNavigator.ValueAsInt;
				}
				xpathNavigator = node.SelectSingleNode("WSTATUS1");
				if (xpathNavigator != null)
				{
					Module1.wStatus1 = (ushort)xpathNavigator.ValueAsInt;
				}
				xpathNavigator = node.SelectSingleNode("CYCLES");
				if (xpathNavigator != null)
				{
					Module1.nCycles = (uint)xpathNavigator.ValueAsLong;
				}
				xpathNavigator = node.SelectSingleNode("CURRENT_TIME");
				if (xpathNavigator != null)
				{
					// Stores the gap between the current clock and the saved one, wrapping through
					// int: now 5000 and saved 3000 give 2000, now 100 and saved 300 give
					// 4294967096.
					Module1.cTimeOffset = (uint)((int)Module1.VMP_CurrentTime() - (int)xpathNavigator.ValueAsLong);
				}
			}
			xpathNavigator = node.SelectSingleNode("SHRINK_TIME");
			if (xpathNavigator != null)
			{
				Module1.shrink_time = xpathNavigator.ValueAsBoolean;
			}
			// Entries are appended to whatever flash list already exists; nothing here clears it
			// first.
			xpathNodeIterator = node.Select("FLASH_DATA/FLASH_ENTRY");
			enumerator = xpathNodeIterator.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					XPathNavigator xpathNavigator2 = (XPathNavigator)enumerator.Current;
					// Each entry and its data buffer are allocated with the native malloc and then
					// handed to CPSim_FlashDataAppend.
					FLASH_ENTRY* entry = (FLASH_ENTRY*)Module1.malloc((uint)sizeof(FLASH_ENTRY));
					// Address and Size are parsed as int and then cut to 16 bits, so 70000 becomes
					// 4464.
					entry->address = (ushort)int.Parse(xpathNavigator2.GetAttribute("Address", ""));
					entry->size = (ushort)int.Parse(xpathNavigator2.GetAttribute("Size", ""));
					entry->data = Module1.malloc(entry->size);
					flashBytes = System.Convert.FromBase64String(xpathNavigator2.Value);
					IntPtr entryData = new IntPtr(entry->data);
					// Copies Size bytes, so the Base64 content must decode to at least Size bytes
					// or Marshal.Copy throws.
					Marshal.Copy(flashBytes, 0, entryData, (int)entry->size);
					Module1.CPSim_FlashDataAppend(entry);
				}
			}
			finally
			{
				// Disposes the enumerator when it supports that, as foreach would, even when
				// parsing throws.
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			result = true;
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool ResetState()
		{
			// Returns true when the native flash control call with argument 0 returns nonzero.
			int num = ((Module1.VMP_FlashDataControl(0) != 0) ? 1 : 0);
			bool result = (byte)num != 0;
			return result;
		}

		public virtual uint GetProgramSize()
		{
			uint result = (uint)Module1.program_size;
			return result;
		}

		public virtual uint GetDataSize()
		{
			uint result = (uint)Module1.data_size;
			return result;
		}

		public virtual unsafe uint GetFlashSize()
		{
			// Sums the size of every flash entry by walking the list; an empty list gives 0.
			uint num = 0u;
			if (Module1.flashData != null)
			{
				FLASH_ENTRY* ptr = Module1.flashData;
				while (ptr != null)
				{
					num += (uint)ptr->size;
					ptr = ptr->next;
				}
			}
			uint result = num;
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool ShrinkTime()
		{
			bool result = Module1.shrink_time;
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool ShrinkTime([MarshalAs(UnmanagedType.U1)] bool shrink)
		{
			// Writes the flag, then returns it as read back from the native field.
			Module1.shrink_time = shrink;
			bool result = Module1.shrink_time;
			return result;
		}

		public virtual uint GetExecutingIP()
		{
			// Reads the same program counter field that SaveState writes and RestoreState sets.
			uint result = Module1.wProgramCounter;
			return result;
		}
	}
}
