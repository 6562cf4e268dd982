/*
 * Holds two label strings, a list of function blocks and two integer maximums together as one
 * argument object.
 */
using System.Collections.Generic;

namespace PelleRa.STComp05
{
    public class FPGAParserArguments
    {
        public string GiveUIDLabel;
        public List<STFunctionBlock> UIDsBlockList;
        public string BackUIDLabel;
        public int MaxCommonHardwareAddress;
        public int MaxCommonGlobalDataArea;

        public FPGAParserArguments()
        { }
    }
}
