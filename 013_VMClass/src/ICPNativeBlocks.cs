/*
 * Declares calls to set up, run and tear down native blocks addressed by selector and instance.
 */
using PelleRa.Public;

namespace VMClass
{
    public interface ICPNativeBlocks
    {
        int InitNativeBlock(ushort fb_selector, ushort fb_instance);
        unsafe int ExecNativeBlock(ushort fb_selector, ushort fb_instance, byte* par_in, byte* par_out);
        void InitNativeBlocks();
        void DestroyNativeBlocks();
    }
}
