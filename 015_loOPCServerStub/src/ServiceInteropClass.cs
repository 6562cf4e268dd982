/*
 * Holds the process-wide state that the bridge shares: a 64 KB shadow copy of VM memory read
 * through one stream and reader, a 256-byte scratch buffer for encoding writes, two lock objects,
 * and three events that pass writes, status queries and direct reads to whatever handler
 * subscribed. The static constructor builds the buffers and locks before any member is used.
 */
using System;
using System.IO;

namespace loOPCServerStub
{
    public delegate void loBLQueueVMMemory(UInt16 Address, byte[] Mem);
    public delegate object loGetRunningState(int Command, object Argument);
    public delegate bool loGetFromVMMemory(UInt16 Address, Type ReqestClass, out object val);
    public enum ServiceInteropClassMode
    {
        sicmShadowBuffer = 0,
        sicmDirectVMCall = 1,
    }

    public static class ServiceInteropClass
    {
        public static event loBLQueueVMMemory CallbackSetNewVal;
        public static event loGetRunningState CallbackGetVMStatus;
        public static event loGetFromVMMemory CallbackGetVMMemory;
        
        public static bool bRepeat;
        public static object hSyncRoot;
        public static object hWriteRoot;
        public static byte[] VMachMemory;
        public static MemoryStream VMms;
        public static BinaryReader VMBrdr;
        public static byte[] VMHelper;
        public static MemoryStream Helper;
        public static BinaryWriter HeBrwr;
        /// <summary>
        /// Static fields start zeroed, so the mode is sicmShadowBuffer until a caller sets
        /// sicmDirectVMCall.
        /// </summary>
        public static ServiceInteropClassMode Mode;
        public static string LastExceptionMessage;

        static ServiceInteropClass()
        {
            // 65536 bytes covers every UInt16 address, so a one-byte read at any address stays in
            // range.
            VMachMemory = new byte[65536];
            VMms = new MemoryStream(VMachMemory, 0, 65536);
            VMBrdr = new BinaryReader(VMms);

            VMHelper = new byte[256];
            Helper = new MemoryStream(VMHelper, 0, 256);
            HeBrwr = new BinaryWriter(Helper);

            hSyncRoot = new object();
            hWriteRoot = new object();
        }
        public static void DoCallbackSetNewVal(UInt16 address, byte[] b)
        {         
             // A handler must be attached before any setter runs, because invoking an event that
             // has no subscribers throws NullReferenceException.
             CallbackSetNewVal(address, b);          
        }

        public static bool CheckIsRunning()
        {
            // Sends command 0 with a null argument, then unboxes the handler's result, so the
            // handler must return a boxed bool.
            return (bool)CallbackGetVMStatus(0, null);
        }

        public static bool DoCallbackGetVMMemory(UInt16 address, Type rt, out object r)
        {
            return CallbackGetVMMemory(address, rt, out r);
        }
    }
}
