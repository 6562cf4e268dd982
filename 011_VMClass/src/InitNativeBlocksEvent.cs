/*
 * Declares a parameterless, void-returning delegate type: the type of VMachine's
 * InitNativeBlocks_Callback field.
 */
namespace VMClass
{
    public delegate void InitNativeBlocksEvent();
}
