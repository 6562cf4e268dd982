/*
 * Connects managed callers to the VM core held in Module1. The constructor hands the core five
 * event delegates, and each one is also kept in a field of this instance. Each typed getter or
 * setter passes the core a pointer to one local value together with that value's byte size.
 * SetData copies a whole buffer in chunks. The stack readers copy the used part of the call stack
 * or the data offset stack into a new array.
 */
using System;
using CPSimulation;
using PelleRa.Public;

namespace VMClass
{
/// <summary>
/// The rest of VMachine, built into both VMClass32 (011) and VMClass (013): the constructor that registers
/// the callbacks with the core, typed little-endian data access and the stacks.
/// </summary>
unsafe public partial class VMachine
{
    public VMachine()
    {
        // Each delegate goes both into this instance's field and into Module1, so a new callback
        // needs both assignments.
        Module1.Breakpoint_Callback = Breakpoint_Callback = new BreakpointEvent(Breakpoint);
        Module1.CodeError_Callback = CodeError_Callback = new CodeErrorEvent(CodeError);
        Module1.CycleStart_Callback = CycleStart_Callback = new CycleStartEvent(CycleStart);
        Module1.CycleEnd_Callback = CycleEnd_Callback = new CycleEndEvent(CycleEnd);
        Module1.PreCommand_Callback = PreCommand_Callback = new PreCommandEvent(PreCommand);
    }

    /// <summary>
    /// The local starts at zero, and its byte count (1, 2, 4 or 8) must match its type so that the
    /// core fills exactly that value.
    /// </summary>
    public virtual byte GetDataByte(uint address) { byte v = 0; Module1.WM_GetData(address, 1, &v); return v; }
    public virtual ushort GetDataWord(uint address) { ushort v = 0; Module1.WM_GetData(address, 2, (byte*)&v); return v; }
    public virtual uint GetDataDWord(uint address) { uint v = 0; Module1.WM_GetData(address, 4, (byte*)&v); return v; }
    public virtual ulong GetDataLWord(uint address) { ulong v = 0; Module1.WM_GetData(address, 8, (byte*)&v); return v; }
    public virtual float GetDataReal(uint address) { float v = 0; Module1.WM_GetData(address, 4, (byte*)&v); return v; }
    public virtual double GetDataLReal(uint address) { double v = 0; Module1.WM_GetData(address, 8, (byte*)&v); return v; }
    public virtual void SetDataByte(uint address, byte val) { Module1.WM_SetData(address, 1, &val); }
    public virtual void SetDataWord(uint address, ushort val) { Module1.WM_SetData(address, 2, (byte*)&val); }
    public virtual void SetDataDWord(uint address, uint val) { Module1.WM_SetData(address, 4, (byte*)&val); }
    public virtual void SetDataLWord(uint address, ulong val) { Module1.WM_SetData(address, 8, (byte*)&val); }
    public virtual void SetDataReal(uint address, float val) { Module1.WM_SetData(address, 4, (byte*)&val); }
    public virtual void SetDataLReal(uint address, double val) { Module1.WM_SetData(address, 8, (byte*)&val); }

    public virtual void SetData(byte[] buffer, uint dst_address, uint buffer_offset, uint length)
    {
        // The length argument is a byte, so the copy goes in chunks of at most 255. For example,
        // length 600 writes 255, 255 and 90 bytes at offsets 0, 255 and 510. The pointer has no
        // bounds check, so buffer_offset plus length must stay within the buffer.
        fixed (byte* p = buffer)
            for (uint i = 0; i < length; i += 255)
                Module1.WM_SetData(dst_address + i, (byte)Math.Min(255, length - i), p + buffer_offset + i);
    }

    public virtual uint[] GetStackContent(StackTypes stack_type)
    {
        // The stack pointer counts the entries in use, so the copy holds entries 0 to SP-1, and an
        // empty stack gives an empty array.
        uint[] content = new uint[GetStackPointer(stack_type)];
        Array.Copy(stack_type == StackTypes.CallStack ? Module1.callStack : Module1.dataOfsStack, content, content.Length);
        return content;
    }

    public virtual uint GetStackPointer(StackTypes stack_type)
    {
        return stack_type == StackTypes.CallStack ? Module1.callSP : Module1.dataOfsSP;
    }
}
}
