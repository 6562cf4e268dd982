/*
 * A struct type whose constructor sets the struct category, an empty member list and an unset
 * allocation status, with an Aligned flag.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
//using PelleRa.STComp05.STAssemblyCode;

namespace PelleRa.STComp05
{
  #region - Struct Type Class -

  [Serializable]
  public class STStructType: STAbstractType
  {
    public bool Aligned;

    public STStructType() : base()
    {
      fTypeCat = STTypeCat.tcStructType;
      fMemberList = new List<STIdentifier>();
      fAllocated = AllocStatus.asNotSet;
    }

  }
  #endregion
}
