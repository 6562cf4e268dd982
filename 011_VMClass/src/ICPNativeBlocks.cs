using System;

namespace VMClass
{
    /// <summary>
    /// Contract for native function blocks. A selector (type) and an instance counter together name
    /// one instance, so InitNativeBlock and ExecNativeBlock must get the same pair for the same
    /// instance. ExecNativeBlock reads inputs and writes outputs directly through pointers into the
    /// VM program's memory.
    /// </summary>
    public interface ICPNativeBlocks
    {
        /// <summary>
        /// Initializes the native block instance that is determined by its selector (type)
        /// and instance counter.
        /// </summary>
        /// <param name="fb_selector">Selector (or type) value of the native FB instance</param>
        /// <param name="fb_instance">Instance counter of the native FB instance</param>
        int InitNativeBlock(UInt16 fb_selector, UInt16 fb_instance);

        /// <summary>
        /// Executes the native block instance determined by its selector (type) and instance counter.
        /// The input and output parameters are passed/returned vs. pointers to the in/out memory of the VM's program.
        /// </summary>
        /// <param name="fb_selector">Selector (or type) value of the native FB instance</param>
        /// <param name="fb_instance">Instance counter of the native FB instance</param>
        /// <param name="par_in">Pointer to the input parameters of the native FB instance</param>
        /// <param name="par_out">Pointer to the output parameters of the native FB instance</param>
        unsafe int ExecNativeBlock(UInt16 fb_selector, UInt16 fb_instance, Byte* par_in, Byte* par_out);

        /// <summary>
        /// Initializes user defined native blocks.
        /// </summary>
        void InitNativeBlocks();

        /// <summary>
        /// Destroys (destructs) the user defined native blocks.
        /// </summary>
        void DestroyNativeBlocks();

    }
}
