/*
 * A function subclass whose base is built with the inline-function category, adding a Precompiled
 * flag.
 */
using System;
using System.Xml.Serialization;
//using PelleRa.STComp05.STAssemblyCode;

namespace PelleRa.STComp05
{
  [Serializable]
  public class STInlineFunc: STFunction
  {
    public bool Precompiled;

    public STInlineFunc() : base(STTypeCat.tcInlineFunction) { }

  }

}
