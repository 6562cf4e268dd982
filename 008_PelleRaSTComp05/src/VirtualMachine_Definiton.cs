namespace PelleRa.STComp05 {
  #region Virtual Machine Instruction Data Types

  /// <summary>
  ///  Instruction Types that are possible in the Virtual Machine ST Assembler:
  ///     standard, label, immediate value, comment, directive, ...
  ///  <remarks>
  ///  standard instruction - instruction with operands
  ///  label instruction - instruction that operates symbol definitions
  ///  immediate value - instruction that operates with the immediate values
  ///  comment - instruction that acts like a comment object (unknown for VM assembler)
  ///  directive - instruction that operates with the virtual machine directives
  ///  sizeoper - operator for definition  sizes of definitions or contents of the memory cells
  ///  locationptr - intructions that operates with the labels or symbols)
  ///  sourcedata - instruction that operates with the directive string constants (eg. $COMMENT ...$ENDCOMMENT)
  ///  </remarks>
  /// </summary>
  public enum VMInstrType
  {
    /// <summary>
    ///   Standard virtual machine instruction that contains op code and arguments [0|1|2 arguments]
    /// </summary>
    itStandard,
    /// <summary>
    /// Immediate value instruction that assigns directily a value 
    /// </summary>
    /// <example>
    /// MVD = 1232343
    /// </example>
    itImmediateValue,

    /// <summary>
    /// Comment instruction
    /// </summary>
    itComment,
    /// <summary>
    /// Directive instruction
    /// </summary>
    itDirective,

    /// <summary>
    /// Label instruction
    /// </summary>
    itLabel,

    /// <summary>
    /// Size operator
    /// </summary>
    itSizeOper,

    /// <summary>
    /// Location operators
    /// </summary>
    itLocationPtr,

    /// <summary>
    /// Source data strings
    /// </summary>
    itSourceData,

    itCallFunction = itStandard, itOperation = itStandard, itOperand = itStandard, itVarOperand = itStandard, Command = itStandard
  };

  /// <summary>
  /// Class that defines subtypes of debugging data sequence that appeared
  /// by concatenation of specific VM dissassembling events
  /// </summary>
  public static class VMInstrDebugInfo {
    /// <summary>
    /// Default value without an concatenation blocks
    /// </summary>
    public const int vidNone = 0;
    /// <summary>
    /// Only if statement
    /// </summary>
    public const int vidIf = 1;
    /// <summary>
    /// Expression
    /// </summary>
    public const int vidExpr = 2;
    /// <summary>
    /// Assignment
    /// </summary>
    public const int vidAssign = 3;
    /// <summary>
    /// Function block call
    /// </summary>
    public const int vidFBCall = 4;
    /// <summary>
    /// Function or procedure call
    /// </summary>
    public const int vidFunCall = 5;
    /// <summary>
    /// Return statement
    /// </summary>
    public const int vidReturn = 6;
    /// <summary>
    /// Exit statement
    /// </summary>
    public const int vidExit = 7;
    /// <summary>
    /// While statement
    /// </summary>
    public const int vidWhile = 0x8;
    /// <summary>
    /// Repeat statement
    /// </summary>
    public const int vidRepeat = 0x9;

    /// <summary>
    /// If then sequence
    /// </summary>
    public const int vidIfThen = vidIf + 0x10000;
    /// <summary>
    /// If else sequence
    /// </summary>
    public const int vidIfElse = vidIf + 0x20000;
    /// <summary>
    /// while do if guard then
    /// </summary>
    public const int vidWhileDo = vidWhile + 0x10000;
    /// <summary>
    /// Repear until guard
    /// </summary>
    public const int vidRepeatUntil =  vidRepeat + 0x10000;
  };

  #endregion
}
