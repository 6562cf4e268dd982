/*
 * Represents an alias type that is marked as never allocatable when built, and holds its
 * underlying type's name plus untyped low and high constraints.
 */
using System;
using System.Xml.Serialization;
//using PelleRa.STComp05.STAssemblyCode;

namespace PelleRa.STComp05
{
  #region --- Alias Type ---

  [Serializable]
  public class STAliasType: STAbstractType
  {
    public String BasicName;
    public Object LowConstraint;
    public Object HighConstraint;

    public STAliasType() : base()
    {
      fTypeCat   = STTypeCat.tcAliasType;
      fAllocated = AllocStatus.asForbiddenAllocation;
    }

    public void CopyParamFrom(STAbstractType basicType)
    {
      // A null argument leaves BasicName as it was.
      if (basicType != null) BasicName = basicType.PNazwa;
    }

  }

  #endregion
}
