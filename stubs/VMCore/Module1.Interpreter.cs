// Stands in for the interpreter of the native VM core (see Module1.cs): the instruction set.
namespace VMClass
{
    public static unsafe partial class Module1
    {
        static int LoadSpec()
        {
            return 0;
        }

        static int ExecuteCycle()
        {
            return 0;
        }
    }
}
