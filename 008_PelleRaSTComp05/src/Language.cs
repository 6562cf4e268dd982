/*
 * Gathers as string constants the keywords, terminals, base type name, directive names and
 * instruction mnemonics that the statement compiler matches or emits.
 */
namespace PelleRa.STComp05
{
    /// <summary>
    /// Keywords, terminals, directive names (upper case, as CheckIsDirective compares them) and
    /// VM instruction names used by the statement compiler.
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// Because these are const, their values are built into each assembly that uses them, so a
        /// change here reaches those assemblies only after they are rebuilt.
        /// </summary>
        public const string fKeyIF = "IF", fKeyTHEN = "THEN", fKeyELSE = "ELSE", fKeyELSIF = "ELSIF", fKeyEND_IF = "END_IF";
        public const string fKeyWHILE = "WHILE", fKeyDO = "DO", fKeyEND_WHILE = "END_WHILE";
        public const string fKeyREPEAT = "REPEAT", fKeyUNTIL = "UNTIL", fKeyEND_REPEAT = "END_REPEAT";
        public const string fKeyFOR = "FOR", fKeyTO = "TO", fKeyBY = "BY", fKeyEND_FOR = "END_FOR";
        public const string fKeyCASE = "CASE", fKeySTCaseOF = "OF", fKeyEND_CASE = "END_CASE", fKeyEXIT = "EXIT", fKeyRETURN = "RETURN";
        public const string fKeyPROGRAM = "PROGRAM", fKeyFUNCTION = "FUNCTION", fKeyFUNCTION_BLOCK = "FUNCTION_BLOCK";
        public const string fTermCOLON = ":", fTermASSIGN = ":=", fBaseBOOL = "BOOL";
        public const string fDyrektywaError = "ERROR", fDyrektywaWarning = "WARNING", fDyrektywaHint = "HINT", fDyrektywaVMASM = "VMASM";
        public const string fDyrektywaNS = "NS", fDyrektywaIL = "IL", fDyrektywaSysProcCall = "SYSPROCCALL", fDyrektywaForceDefault = "FORCEDEFAULT";
        public const string fVMInstrJZ = "JZ", fVMInstrJMP = "JMP", fVMInstrJNZ = "JNZ", fVMInstrEQ = "EQ", fVMInstrGE = "GE", fVMInstrLE = "LE";
        /// <summary>
        /// fVMInstrRETURN holds the same text as fKeyRETURN, one as an instruction name and the
        /// other as a keyword.
        /// </summary>
        public const string fVMInstrNOP = "NOP", fVMInstrRETURN = "RETURN", fVMInstrCALB = "CALB", fVMInstrSTRASGN = "STRASGN";
        public const string fVMInstrMEMCP = "MEMCP", fVMInstrMEMCP4A = "MEMCP4A", fVMInstrHWFBC = "HWFBC", fVMInstrHWFBC4A = "HWFBC4A";
    }
}
