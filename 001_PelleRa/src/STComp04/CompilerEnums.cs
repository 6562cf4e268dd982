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
    /// <summary>
    /// STVariable.VarVisibility bits by their role; vvInit marks a variable with an initial value.
    /// </summary>
    public enum STVariableVisibility
    {
        vvInput = STVariable.vvInpFunPar, vvOutput = STVariable.vvOutFunPar, vvInputOutput = STVariable.vvInOutFunPar,
        vvGlobal = STVariable.vvGlobal, vvInit = 0x2000000, vvInitializedTrue = vvInit
    }
    /// <summary>
    /// Languages of items (the SupportedLanguageID of their editors); ObjLanguageID also indexes
    /// PelleRaShared.ConfigEditorNames.
    /// </summary>
    public enum STDefinedLanguages { STUserDefined = 2 }
    public enum ObjLanguageID { langST = 2 }
    public enum ProjectCompilerSettings { ccsSyntaxVer = 1 }
    /// <summary>
    /// ReturnClassID of the project items; also the index of their icon in the tree.
    /// </summary>
    public enum STClClassID { STidtProgram = 3, STidtFBlock = 4, STidtFunction = 5 }
    /// <summary>
    /// Icons of the project tree (MDIForm's image list) beside the class IDs.
    /// </summary>
    public enum ts { tsBlock = 3, tsFunctionBlock = 4, tsUserFunction = 5, tsVariable = 6, tsAlertedFolderClosed = 9, tsIOInput = 10, tsIOOutput = 11, tsIOInputOutput = 12 }
}
