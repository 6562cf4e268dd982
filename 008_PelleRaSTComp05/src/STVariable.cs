using System;
using System.Xml.Serialization;
//using PelleRa.STComp05.STAssemblyCode;

namespace PelleRa.STComp05
{
  #region --- Variable Class ---

#if OTHER_VERSION_STVARIABLE // STVariable is built from ST_Types.cs; this copy names types that exist nowhere
  [Serializable]
  public class STVariable
  {
    public STVarLocale VarLocale;
    public STVCPlaceholder PlaceHolder;
    public STParam ConnectedParam;
    public STVarType VariableType;
    public STVCPlaceholder ImplicitDeref;
    public STParamPassType ParamPassType;

    /// <summary>
    /// Type and locale objects are always created, so they are never null after construction;
    /// ImplicitDeref starts as null.
    /// </summary>
    public STVariable()
    {
      VariableType = new STVarType();
      VarLocale    = new STVarLocale();
      ImplicitDeref = null;
    }
  }
#endif

  [Serializable]
  public class STVCPlaceholder {
    public STVCPlaceholder() { }
  }

  [Serializable]
  public class STVarLocale
  {
    /// <summary>
    /// Levels reported by STIdentifier.BrowseIdent: own member, enclosing scope, global table,
    /// ambiguous global name, not found at the root.
    /// </summary>
    public const int lDirectIdent = 0, lLocal = 1, lGlobal = 2, lStdMemberCall = 3, lGlobalNamespace = 4;
    /// <summary>
    /// OffsetVaue is measured from OffsetRelTo when that is set.
    /// </summary>
    public Int32 OffsetVaue;
    public STIdentifier OffsetRelTo;
    public bool OffsetBasedOnThisVar;
    /// <summary>
    /// MemKind says whether the variable lives in data memory or code memory.
    /// </summary>
    public MemoryType MemKind;
    public enum MemoryType {mtData, mtCode};
    public string CodeDeclare;
    public int DeclaredBaseSize;
  }

  #endregion
}
