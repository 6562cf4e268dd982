namespace PelleRa.STComp04
{
    /// <summary>
    /// Values are implicit and follow declaration order from 0, so ctUnknownType is 5 rather than
    /// last. Append new categories at the end to keep existing values.
    /// </summary>
    public enum CategoryType
    {
        ctINTType,
        ctREALType,
        ctSTRINGType,
        ctARRAYType,
        ctSTRUCTType,
        ctUnknownType,
        ctUINTType,
        ctFUNBLKType
    }
    public enum CompilerReport
    {
        /// <summary>
        /// Implicit values run crError 0, crWarning 1, crHint 2. Reordering changes any comparison
        /// or stored value.
        /// </summary>
        crError,
        crWarning,
        crHint
    }
    public enum STStandardErrors
    {
        seUnexpEOF,
        seDuplicateIdentifier,
        seRangeError,
        seInvalidCharacter
    }
    public enum STTokenType
    {
        ttIdentifier,
        ttImmConstant,
        ttKeyword,
        /// <summary>
        /// ttInvalid and ttUnknown are separate members with separate values.
        /// </summary>
        ttInvalid,
        ttOperator,
        ttDelimiter,
        ttComment,
        ttUnknown,
        ttDirective,
        ttWhiteSpace,
        ttVarLocDesc
    }
    public enum STTypeCat
    {
        tcVariable,
        tcUserFunction,
        tcBuildInType,
        tcArrayType,
        tcStructType,
        tcEnumType,
        tcAliasType,
        tcStringType,
        tcFunctionBlock,
        tcProgram,
        tcBuildInFunction,
        tcSysProc,
        tcTask,
        tcPackage,
        tcCustomTypes
    }
    public enum VMInstrType
    {
        itStandard,
        itImmediateValue,
        itComment,
        itDirective,
        itLabel
    }
}
