/*
 * Pairs a shell command string with a flag for checking nonzero returns.
 */
namespace PelleRa.CPD_Objects
{
    public class CPDShellCommand
    {
        public string command;
        public bool checkNonZeroReturn;
    }
}
