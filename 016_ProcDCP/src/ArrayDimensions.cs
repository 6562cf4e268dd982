/*
 * Size counts both inclusive bounds, so LoBound 2 and UpBound 5 give 4, and equal bounds give 1.
 */
namespace ProcDCP
{
    /* Bounds of one array dimension */
    public class ArrayDimensions
    {
        public int LoBound { get; set; }
        public int UpBound { get; set; }
        public int Size
        { 
            get { 
                return UpBound - LoBound + 1; 
            } 
        }
    }
}
