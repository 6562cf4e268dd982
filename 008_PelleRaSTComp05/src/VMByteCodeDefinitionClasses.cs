using System;
using System.Collections.Generic;
using PelleRa.SADlg;

namespace PelleRa.STComp05 {
  /// <summary>
  /// Delegate to handle VC Dissassembling Events generated in PelleRa Virtual Compiler
  /// </summary>
  /// <param name="del">Identifier that is sent to the owner of the list to remove 
  /// itself from the public list. This object is an OrphanCleaner</param>
	public delegate void OnRemoveGarbageCollector( STIdentifier del );

  /// <summary>
  ///  Interface that is used in Optimization and registeration of optimized variables
  ///  in the Overlay Variable Mapping List
  /// <remarks>
  ///  Used exclusively in the STParser..Optimization.cs file
  /// </remarks>
  /// </summary>
  public interface STIOptimizeAbility {
    /// <summary>
    /// assign the variable overlay node to this object
    /// <remarks>
    /// search instances of IOptimizaAbility interface in source code to see, 
    /// where it is implemented.
    /// </remarks>
    /// </summary>
    void SetOptOverlayMap( VarOvrMappingNode<VarOvrMappingStub> nwmap );

    /// <summary>
    /// returns the pointer to a variable overlay map node
    /// </summary>
    /// <returns>variable overlay map node</returns>
    VarOvrMappingNode<VarOvrMappingStub> GetOptOverlayMap();

    /// <summary>
    /// Returns the reference to the master STIdentifier variable that is linked to this instance
    /// For example a local non-static variable of a function is linked to a static variable quivalent
    /// </summary>
    /// <returns>reference to the variable quivalent to this variable in the variable list saved 
    /// in a function header struct</returns>
    STIdentifier GetThisMasterID();

  };


  /// <summary>
  /// Standard errors that can be reported by the STComp05 compiler
  /// </summary>
  public enum STStandardErrors {
    /// <summary>
    /// Premature end of program reached error
    /// </summary>
    seUnexpEOF,
    /// <summary>
    /// The identifier is already declared
    /// </summary>
    seDuplicateIdentifier,
    /// <summary>
    /// The expected range of value is not valid
    /// </summary>
    seRangeError,
    /// <summary>
    /// Invalida character in STCode found
    /// </summary>
    seInvalidCharacter,
    /// <summary>
    /// Found wrong number of brackets
    /// </summary>
    seUnmatchedBrackets,
    /// <summary>
    /// Type name not recognized
    /// </summary>
    seTypeNotFound,
    /// <summary>
    /// Identifier is not declared
    /// </summary>
    seIdentifierNotRegistered,
    /// <summary>
    /// The reference to the overloaded function is ambigous
    /// </summary>
    seAmbigousName,
    /// <summary>
    /// The initialisator is too big
    /// </summary>
    seLongInitialiator,
    /// <summary>
    /// Identifier expected
    /// </summary>
    seIdentifierExpected,
    /// <summary>
    /// The local vairable could not be
    /// found
    /// </summary>
    seLocalVariableNotFound,
    /// <summary>
    /// Identifier not found
    /// </summary>
    seIdentifierNotFound,
    /// <summary>
    /// Expects the Type Name Symbol
    /// </summary>
    seTypeNameExpected,

    // Names other compiler files use for the errors above
    seCantResolveSymbol = seIdentifierNotFound, seVarIdentNotFound = seIdentifierNotFound, seIdentifierCantBeResolved = seIdentifierNotFound,
    seMemberNotFoundInVarType = seIdentifierNotFound, ErUnknownName = seIdentifierNotFound, ObjNotFound = seIdentifierNotFound,
    ttEntryNotFoundInGlobalRoot = seIdentifierNotFound, EM_CANNOT_FIND_ID_NAMED = seIdentifierNotFound, seE117_IdentifierNOtFunType = seIdentifierNotFound,
    seUnknownTypeName = seTypeNotFound, CantResolveType = seTypeNotFound, seUnknowDataType = seTypeNotFound, seUndeclVarType = seTypeNotFound,
    EM_VAR_TYPE_IS_NOT_DEFINED = seTypeNotFound, FBP_RReqBasicTypeNotDefined = seTypeNotFound, seVarTypeNotSet = seTypeNotFound,
    seUnknownType = seTypeNotFound, seGlobalNameError = seTypeNotFound, ErBuildInTypeByQualify = seTypeNotFound, seIdentifierIsNotType = seTypeNotFound,
    seSuchIdentifierIsAlreadyDefined = seDuplicateIdentifier, seNameIdentifierAlreadyUsed = seDuplicateIdentifier, rpErrNameRedeclaration = seDuplicateIdentifier,
    seAlreadyDeclared = seDuplicateIdentifier, seDuplicateName = seDuplicateIdentifier, seErrorRegisterVar = seDuplicateIdentifier,
    seRegisterMemberFailed = seDuplicateIdentifier, seInternalCompiler = seDuplicateIdentifier,
    seIdentFound = seAmbigousName, seUsageErrExpType = seAmbigousName
  }

  /// <summary>
  /// Type of a symbol detected by the STLexParser object
  /// </summary>
  public enum STTokenType
  {
    /// <summary>
    /// An identifier token type
    /// </summary>
    ttIdentifier,
    /// <summary>
    /// Constant expression (int, real, string)
    /// </summary>
    ttImmConstant,
    /// <summary>
    /// Keyword token
    /// </summary>
    ttKeyword,
    /// <summary>
    /// Invalid token (or the parser cannot obtain the token type
    /// </summary>
    ttInvalid,
    /// <summary>
    /// Operator symbol 
    /// </summary>
    ttOperator,
    /// <summary>
    /// Delimiter (eg. semicolon, colon, brackets)
    /// </summary>
    ttDelimiter,
    /// <summary>
    /// Comment string
    /// </summary>
    ttComment,
    /// <summary>
    /// Unknown token (cannot apply any rule for parsing the source code at this locati0n)
    /// </summary>
    ttUnknown,

    /// <summary>
    /// Directive token (eg. $PERSISTENT :)
    /// </summary>
    ttDirective,

    /// <summary>
    /// White space token such as spaces, tabs, new lines
    /// </summary>
    ttWhiteSpace,

    /// <summary>
    /// Variable location descriptor eg TI100 type token
    /// </summary>
    ttVarLocDesc,

    /// <summary>
    /// Third level operator label eg $10$
    /// </summary>
    ttILLabel,

    /// <summary>
    /// Preprocessor embedded VC code for VC Blocks
    /// </summary>
    ttVCBlock,

    ttIdent = ttIdentifier
  }

  /// <summary>
  /// Special category type for internal structure representation of src identifiers.
  /// </summary>
  public enum CategoryType
  {
    /// <summary>
    /// Variable is integral number of any greater precision
    /// $T($P) := [INT,  DINT, ... ,SINT&lt;n&gt;] 
    /// </summary>
    ctINTType,

    /// <summary>
    /// Variable is a floating point number of any greater precision
    /// $T($P) := [REAL, LREAL, ... ,REAL&lt;n&gt;] 
    /// </summary>
    ctREALType,

    /// <summary>
    /// Variable is a string of any greatr precision
    /// $T($P) := [STRING, WSTRING] 
    /// </summary>
    ctSTRINGType,

    /// <summary>
    /// Variable is an array 
    /// $T($P) := [Array[Range] Of &lt;$T($P)&gt;] 
    /// </summary>
    ctARRAYType,

    /// <summary>
    /// Variable is of structural type
    /// $T($P) := [ $F v1 : t1; v2 : t2; ... ; vn : tn $E ] 
    /// </summary>
    ctSTRUCTType,

    /// <summary>
    /// Variable type is not yet determined
    /// </summary>
    ctUnknownType,

    /// <summary>
    /// Variable is an unsigned integral number
    /// $T($P) := [UINT, UDINT, ... ,ULINT] 
    /// </summary>
    ctUINTType,

    /// <summary>
    /// Variable is an function block
    /// $T($P) := [Funtion_Block_name instance] 
    /// </summary>
    ctFUNBLKType,

    ctSINTType = ctINTType, ctUndefined = ctUnknownType
  };

  /// <summary>
  /// Different type if messages the compiler indicates during compiling.
  /// </summary>
  public enum CompilerReport
  {
    /// <summary>
    /// Standard Error - the program can't be compiled
    /// </summary>
    crError,
    /// <summary>
    /// Level 1 warning - compiler found potentially unsafe 
    /// construction
    /// </summary>
    crWarning,
    /// <summary>
    /// Hint - Compiler found suboptimal construction
    /// </summary>
    crHint
  }

  /// <summary>
  /// Structure for function block hardware parameters encapsulation
  /// </summary>
  [Serializable()]
  public struct FBHardwareParameters {
    /// <summary>
    /// How a function block is coded towards its fuction code depending on
    /// the target hardware.
    /// </summary>
    public int HardwareCodeSelector;
    /// <summary>
    /// Align of variables in non-static a named form
    /// </summary>
    public int NamedVariablesAlign;
    /// <summary>
    /// The number of extra bytes, that should be allocated for every user defined function.
    /// </summary>
    public int ExtraAllocBytes;
    /// <summary>
    /// The number of bytes of the local variables allocated for a function.
    /// </summary>
    public int WholeSizeAllocBytes;
  };

  /// <summary>
  /// Describes the type category of the src identifier.
  /// </summary>
  public enum STTypeCat {
    /// <summary>
    /// A variable type
    /// </summary>
    tcVariable,

    /// <summary>
    /// User function type
    /// </summary>
    tcUserFunction,

    /// <summary>
    /// Build-in type
    /// </summary>
    tcBuildInType,

    /// <summary>
    /// An array type
    /// </summary>
    tcArrayType, 

    /// <summary>
    /// A structure type
    /// </summary>
    tcStructType, 

    /// <summary>
    /// Enumeration type
    /// </summary>
    tcEnumType, 

    /// <summary>
    /// Type with associated alias
    /// </summary>
    tcAliasType,

    /// <summary>
    /// String type
    /// </summary>
    tcStringType,

    /// <summary>
    /// Function block type
    /// </summary>
    tcFunctionBlock,

    /// <summary>
    /// ST program (main function)
    /// </summary>
    tcProgram,

    /// <summary>
    /// Build-in function
    /// </summary>
    tcBuildInFunction,

    /// <summary>
    /// System function
    /// </summary>
    tcSysProc,

    /// <summary>
    /// Multitasking add-on task type symbol
    /// </summary>
    tcTask,

    /// <summary>
    /// A package in src
    /// </summary>
    tcPackage,

    /// <summary>
    /// A namespace in src
    /// </summary>
    tcNamespace,

    /// <summary>
    /// Inline Function 
    /// </summary>
    tcInlineFunction,

    tcVarType = tcBuildInType, tcStructure = tcStructType,
    tcConstVar = tcVariable, tcMemberVariable = tcVariable, tcPackageVariable = tcVariable, tcUnknown = tcVariable,
    Function = tcSysProc, FunctionBlockInstance = tcFunctionBlock, FunctInstanceID = tcUserFunction
  };

  /// <summary>
  /// Describes the status of the memory allocation for a given 
  /// object
  /// </summary>
  [FlagsAttribute()]
  public enum AllocStatus	{
    /// <summary>
    /// Not set (not allowed)
    /// </summary>
    asNotSet = 0x0000,

    /// <summary>
    /// Memory was allocated successfully
    /// </summary>
    asCalculated = 0x0001,

    /// <summary>
    /// Current object is allocated on one of the undetermined 
    /// object list, and can be fixed into memory.
    /// </summary>
    asDefferedCalculationFixed = 0x0002,

    /// <summary>
    /// Current object is allocated on one of the undetermined 
    /// object list, and can't be fixed into memory.
    /// </summary>
    asDefferedCalculationDynamic = 0x0004,

    /// <summary>
    /// Memory allocation for this object is not allowed
    /// </summary>
    asForbiddenAllocation = 0x0008,

    asAllocated = asCalculated
  };

  /// <summary>
  /// Debug Contents Inhibit Flags for preventing from filling 
  /// sections with unnecessary or confidential data
  /// </summary>
  [FlagsAttribute()]
  public enum DebugContents
  {
    /// <summary>
    /// No restrictions - every info is dumped
    /// </summary>
    dcInhibitNone = 0x0000,
    /// <summary>
    /// Virtual machine source code is not dumped
    /// </summary>
    dcExcludeVMASM = 0x0001,
    /// <summary>
    /// Debug info is not dumped - value not used at
    /// the moment and always disabled
    /// </summary>
    dcIncludeSourceInfo = 0x0004,
    /// <summary>
    /// Expanded source after preprocessing is written to
    /// the debug dala section
    /// </summary>
    dcIncludeExpandedSource = 0x0008,
    /// <summary>
    /// Hidden variables are not writter to the debug data section
    /// </summary>
    dcIgnoreHiddenVariables = 0x0010,
    /// <summary>
    /// Code signature MD5 for source code is not located into 
    /// debug data storage
    /// </summary>
    dcExcludeMD5source = 0x0020,
    /// <summary>
    /// Hidden (vvFinalCLass) variables are written to the memory map as well
    /// </summary>
    dcGlobalVar = 0x0040,
    /// <summary>
    /// Location and source data lines are kept in the VM code listing
    /// </summary>
    debugGraphData = 0x0080,
    debugInstrSrcEnabled = dcIncludeSourceInfo
  };

  /// <summary>
  /// Special type descriptor constants for BuildInTypes
  /// </summary>
  public enum STTypeDescriptorBuildIn : long
  {
    /// <summary>
    /// Boolean type
    /// </summary>
    tdBOOL = 0x1001000000000000L,
    /// <summary>
    /// Short integer type
    /// </summary>
    tdSINT = 0x1001000000000001L,
    /// <summary>
    /// Unsigned short integer type
    /// </summary>
    tdBYTE = 0x1001000000000002L,
    /// <summary>
    /// Integer type
    /// </summary>
    tdINT = 0x1002000000000003L,
    /// <summary>
    /// Unsigned Integer type
    /// </summary>
    tdWORD = 0x1002000000000004L,
    /// <summary>
    /// Double precision integer
    /// </summary>
    tdDINT = 0x1004000000000005L,
    /// <summary>
    /// Unsigned Double precision integer
    /// </summary>
    tdDWORD = 0x1004000000000006L,
    /// <summary>
    /// Triple precision integer
    /// </summary>
    tdLINT = 0x1008000000000007L,
    /// <summary>
    /// Unsigned Triple precision integer
    /// </summary>
    tdLWORD = 0x1008000000000008L,
    /// <summary>
    /// Unsigned Short integer type [USINT]
    /// </summary>
    tdUSINT = 0x1001000000000009L,
    /// <summary>
    /// Unsigned Integer type [UNIT]
    /// </summary>
    tdUINT = 0x100200000000000AL,
    /// <summary>
    /// Unsigned Double precision integer [UDINT]
    /// </summary>
    tdUDINT = 0x100400000000000BL,
    /// <summary>
    /// Unsigned Triple precision integer [ULINT]
    /// </summary>
    tdULINT = 0x100800000000000CL,
    /// <summary>
    /// Floating point type
    /// </summary>
    tdREAL = 0x100400000000000DL,
    /// <summary>
    /// Long floating point type
    /// </summary>
    tdLREAL = 0x100800000000000EL,
    /// <summary>
    /// String type
    /// </summary>
    tdSTRING = 0x200000000000000FL,
    /// <summary>
    /// Four byte 16 bit unicode/CHAR type (manufacturer dependent)
    /// </summary>
    tdWSTRING = 0x210000000000000FL,
    /// <summary>
    /// CP* Fixed point type [32 bit]
    /// </summary>
    tdFINT = 0x1004000100000010L,
    /// <summary>
    /// CP* Semaphore type [32 bit]
    /// </summary>
    tdSEMA = 0x1001000100000011L,
    /// <summary>
    /// CP* Deffered Pointer type [32 bit]
    /// </summary>
    tdDPTR = 0x2000000100000012L,
    /// <summary>
    /// Time type [32 bit]
    /// </summary>
    tdTIME = 0x1004000000000013L,
    /// <summary>
    /// Date type [32 bit]
    /// </summary>
    tdDATE = 0x1004000000000014L,
    /// <summary>
    /// Date & Time type [64 bit]
    /// </summary>
    tdDT = 0x1008000000000015L,
    /// <summary>
    /// Time of the day type [32 bit]
    /// </summary>
    tdTOD = 0x1004000000000016L
  };

  /// <summary>
  /// Structure for variable name pointer values encapsulation
  /// </summary>
  [Serializable()]
  public struct STTypeDescriptor{
    /// <summary>
    /// A descriptor whose status has this bit holds a computed value
    /// </summary>
    public const AllocStatus ValidFlag = AllocStatus.asCalculated;

    /// <summary>
    /// Describes the allocation status of the memory for an object
    /// </summary>
    public AllocStatus status;

    /// <summary>
    /// Variable's type descriptor encapsulating the meta data of source identifier
    /// </summary>
    public long value;
  }
}
