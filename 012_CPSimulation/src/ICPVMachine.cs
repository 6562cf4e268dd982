/*
 * Declares the operations and events that a loaded VM must offer CPTarget, which creates the VM by
 * reflection and forwards memory, register, stack and control calls to it; also defines the step
 * flags that CPTarget tests.
 */
using System.Xml;
using System.Xml.XPath;
using PelleRa.Public;

namespace CPSimulation
{
    /// <summary>
    /// Bit flags combined in CPTarget's debugging mode, each tested with a bitwise AND; StepOut is
    /// 4 and StepOver is 8, so the values don't follow declaration order.
    /// </summary>
    enum DebbuggingModes : int
    {
        None        = 0x00000000,
        CycleByCycle = 0x00000001,
        StepInto    = 0X00000002,
        StepOver    = 0x00000008,
        StepOut     = 0x00000004,  
        StepByStep  = 0x00000010
    }
    public interface ICPVMachine
    {
        int LoadProgram(string file, int datasize);
        int Run(ushort mode);
        int Run();
        int Stop();

        byte GetDataByte(uint address);
        void SetDataByte(uint address, byte val);
        ushort GetDataWord(uint address);
        void SetDataWord(uint address, ushort val);
        uint GetDataDWord(uint address);
        void SetDataDWord(uint address, uint val);
        ulong GetDataLWord(uint address);
        void SetDataLWord(uint address, ulong val);
        float GetDataReal(uint address);
        void SetDataReal(uint address, float val);
        double GetDataLReal(uint address);
        void SetDataLReal(uint address, double val);

        int Pause(bool bPause);

        uint GetCycles();
        ushort GetStatus1();
        uint GetSystemClock();
        ushort GetProgramCRC();
        uint GetDataOffset();
        uint GetTaskDuration();
        uint GetTaskCycle();
        void SetTaskCycle(uint cycle,int task);
        uint GetCycleStart();
        void SetCycleStart(uint index);

        void SetBreakpoint(uint address);
        event BreakpointEvent BreakpointReached;

        event CodeErrorEvent CodeErrorReached;

        event CycleStartEvent CycleStartReached;

        event CycleEndEvent CycleEndReached;

        event PreCommandEvent PreCommandReached;


    

        bool SaveState(System.Xml.XmlWriter refers);
        bool RestoreState(System.Xml.XPath.XPathNavigator node);
        bool ResetState();


        uint GetProgramSize();
        /// <summary>
        /// allocated datasize
        /// </summary>
        uint GetDataSize();
        /// <summary>
        /// allocated flashsize
        /// </summary>
        uint GetFlashSize();




        bool ShrinkTime(bool shrink);
        bool ShrinkTime();
        void IgnoreBreakpoints(bool ignore);

        uint GetExecutingIP();

        /// <summary>
        /// Fills buffer with length bytes read from src_address; CPTarget sizes the buffer to
        /// length.
        /// </summary>
        int GetData(byte[] buffer, uint src_address, uint length); 
        /// <summary>
        /// Copies length bytes of buffer, starting at buffer_offset, to dst_address; CPTarget
        /// always passes offset 0.
        /// </summary>
        void SetData(byte[] buffer, uint dst_address, uint buffer_offset, uint length);


        uint[] GetStackContent(StackTypes stack_type);

        /// <summary>
        /// CPTarget compares CallStack pointer values to decide StepOver and StepOut stops.
        /// </summary>
        uint GetStackPointer(StackTypes stack_type);

    }
}
