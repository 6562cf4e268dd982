using System;

namespace PelleRa.STComp05
{
    /// <summary>
    /// Thrown by LocationList when more errors are reported than the configured maximum.
    /// </summary>
    public class MaximumErrorsReachedException : Exception
    {
    }

    public class CustomizedKeyValPair<K, V>
    {
        public K Key;
        public V Value;

        public CustomizedKeyValPair(K key, V value)
        {
            Key = key;
            Value = value;
        }
    }

    // The holders below give the bits of STVariable.VarVisibility (written as VFlags/visibility
    // into debug and library files), STFunctionBlock.fbFunBlkParams, STProgram.Flags and
    // VMCodeGenerator.VMCodeGenFlags the names some compiler files use for them.

    /// <summary>
    /// Parameter kinds of library POUs; voHardware is the HARDWARE_BODY_CALL bit of fbFunBlkParams.
    /// </summary>
    public enum STVarOptions
    {
        voConstant = STVariable.vvConstant, voInput = STVariable.vvInpFunPar, voOutput = STVariable.vvOutFunPar,
        voInOut = STVariable.vvInOutFunPar, voHardware = 0x40, voLibraVar = 1 << 25
    }

    public static class STVarVisibility
    {
        public const int vvGlobal = STVariable.vvGlobal, vvConstant = STVariable.vvConstant, vvVarConfig = STVariable.vvVariableReplacedConst;
        public const int vvGlbVar = STVariable.vvAbsolute, vvSessionVar = STVariable.vvGlobal, vvRetainSess = STVariable.vvRetain;
        public const int vvNoInitUnlinkedIOVar = STVariable.vvHardware, vvNoInitLinkedIOVar = STVariable.vvHardware;
        public const int vvFinalCLass = STVariable.vvHiddenNoReportVariable, vvHWParam = 0x40, vvEnHWIndex = 0x80;
        public const int vmInExLibrary = STVariable.vvGlobal, vmConstantVar = STVariable.vvConstant, vmRetainVar = STVariable.vvRetain;
        public const int vmInputMark = STVariable.vvInpFunPar, vmOutputMark = STVariable.vvOutFunPar;
    }

    public static class STVarFlags
    {
        /// <summary>
        /// Argument kinds of system procedures (:imm.*, :imm.TYPE, :gclabel, :rclabel, :gdlabel, :rdlabel).
        /// </summary>
        public enum STVarVisibility
        {
            ImmAnySize = STVariable.vvImmAnySize, ImmSized = STVariable.vvImmSized,
            GcLabel = STVariable.vvImmgcLabel, RcLabel = STVariable.vvImmrcLabel,
            GdLabel = STVariable.vvImmgdLabel, RdLabel = STVariable.vvImmrdLabel
        }
    }

    public static class STVisibility
    {
        public const int Constant = STVariable.vvConstant, FirstRunBit = STVariable.vvVariableReplacedConst;
        public const int vrCVConnect = 1 << 26, vrLVConnect = 1 << 27, vrIsConnP = 1 << 28, vrNetConnection = 1 << 29;
    }

    public enum STIdentFlag { idrVarConst = STVariable.vvConstant, idrIndirect = 1 << 30 }

    public enum EVarVisible { PLocal = STVarLocale.lLocal, PRemoteBurst = STVariable.vvHiddenNoReportVariable }

    /// <summary>
    /// Levels BrowseIdent reports for names that are no instances.
    /// </summary>
    public enum STAbstractTypeIdInfo { idGlobalType = STVarLocale.lGlobal, idBuiltInType = STVarLocale.lGlobalNamespace }

    /// <summary>
    /// ErrorReason of IdentRoot.QueryGlobalNameType: the name is ambiguous.
    /// </summary>
    public enum STIdentError { eiAmbiguousName = 2 }

    /// <summary>
    /// Values of CreateMemoryBytesForConstant's convert argument: byte order of the image.
    /// </summary>
    public static class STLanguages
    {
        public const int stLangIL_COMPATIBLE = 0, stLangCoDeSysSpecific = 1;
    }

    /// <summary>
    /// Kind of a {B:..}/{E:..} source position mark in the VM code.
    /// </summary>
    public enum STCompilerSourceCodeInfoMode
    {
        scimStartLine, scimEndLine, scimFunCall, scimEndFunCall, scimIf, scimThen, scimElse,
        scimWhile, scimWhileDo, scimRepeat, scimUntil, scimReturn, scimExit
    }

    public static class VMOperandType
    {
        public const VMInstrType otMemoryRef = VMInstrType.itStandard, ID = VMInstrType.itStandard;
    }

    public enum BITypesFlags { btfIsWchar = 1 }

    public static class STStringTypeFlags
    {
        public const int Wide = (int)BITypesFlags.btfIsWchar;
    }

    public static class VMCGflags
    {
        public const int OptimizeVarAlloc = VMCodeGenerator.vmcgEnableVarOverlayMap;
    }

    public enum VMGenFlags { fVmGenFlagExtAccNeeded = VMCodeGenerator.vmcgDiscrGlobalShadowVars }

    public enum STIdentifierFlagsEnum { fIdfMemCopyRtExtWithDiscr = STProgram.pfDiscriminatedGlobalShadow }

    /// <summary>
    /// LoopType of a task as the DCP reader decodes it.
    /// </summary>
    public static class TaskTypes
    {
        public const int ttCyclic = 0;
    }

    public static class EVMWidth
    {
        public const STParser.ParserArguments.PointerWidth AVR = STParser.ParserArguments.PointerWidth.pw16bit;
    }

    public static class EFlagsOther
    {
        public const int foCheckForDirectIO = 0x00010000;
    }

    /// <summary>
    /// Extension forms of CPD_Objs.HasBitSet and CPD_Objs.HasRequiedType.
    /// </summary>
    public static class STFlagExtensions
    {
        public static bool HasBitSet(this int FVal, int RBit)
        {
            return CPD_Objs.HasBitSet(FVal, RBit);
        }

        public static bool HasBitSet(this AllocStatus FVal, AllocStatus RBit)
        {
            return (FVal & RBit) != 0;
        }

        public static bool HasBitSet(this DebugContents FVal, DebugContents RBit)
        {
            return (FVal & RBit) != 0;
        }

        public static bool HasRequiedType(this STTypeCat CheckType, params STTypeCat[] AvailTable)
        {
            return CPD_Objs.HasRequiedType(CheckType, AvailTable);
        }
    }
}
