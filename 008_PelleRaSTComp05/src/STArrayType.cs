/*
 * Models an array type as a list of dimension levels plus an element type. GetTotalElements
 * multiplies the integer extents, and ReorderParameters renumbers the levels densely.
 * MakeArrayDeclaration rebuilds the text form, recursing into nested array or string element types
 * and otherwise asking the global root for a type name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
//using PelleRa.STComp05.STAssemblyCode;


namespace PelleRa.STComp05
{
  #region --- Array Type ---

  [Serializable]
  public class STArrayType: STAbstractType
  {
    public const int aaDisplayAsString = 1;
    public List<STArrayLevel> Levels;
    public STAbstractType TypeOf;
    public String TypeOfAsString;
    public bool Aligned;
    public int fArrAttributes;

    public STArrayType() : base()
    {
      Levels     = new List<STArrayLevel>();
      fTypeCat   = STTypeCat.tcArrayType;
      fMemberList = new List<STIdentifier>();
      fAllocated = AllocStatus.asNotSet;
    }

    public int GetTotalElements()
    {
      // Starting at 1 means an array with no levels reports one element; levels 0..9 and 1..3 give
      // 10 * 3 = 30. Only the integer bounds are read.
      int total = 1;
      foreach (STArrayLevel level in Levels)
        total *= (level.UprBoundAsInt - level.LowBoundAsInt + 1);
      return total;
    }

    /// <summary>
    /// Renumbers LevelNo to 0, 1, 2 in ascending order of the old numbers without reordering the
    /// Levels list, so numbers 3, 1, 7 become 1, 0, 2; on ties the earlier level gets the lower
    /// number.
    /// </summary>
    public void ReorderParameters()
    {
      // create a temp list
      List<STArrayLevel> tempLevels = new List<STArrayLevel>(Levels);
      int newLevelNo = 0;
      // as long as there are items in temp list extract the lowest
      while (tempLevels.Count > 0)
      {
        STArrayLevel minLevel = tempLevels[0];
        foreach (STArrayLevel lvl in tempLevels) if (lvl.LevelNo < minLevel.LevelNo) minLevel = lvl;
        minLevel.LevelNo = newLevelNo++; // reassign level number
        tempLevels.Remove(minLevel);     // remove the lowest from temp
      }
    }

    public string MakeArrayDeclaration(STParser.ParserArguments args)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("ARRAY[");
      for (int i = 0; i < Levels.Count; i++)
      {
        STArrayLevel lvl = Levels[i];
        sb.AppendFormat("{0}..{1}, ", lvl.LowBoundAsInt, lvl.UprBoundAsInt);
      }
      // Drops the trailing ", " after the last level; with no levels the text stays ARRAY[] OF.
      if (Levels.Count != 0) sb.Remove(sb.Length - 2, 2);

      if (TypeOf == null) // We know the array type from parser
        sb.AppendFormat("] OF {0}", TypeOfAsString);
      else // get the shortest unique name
      {
        int minDepth;
        switch (TypeOf.TypeCat)
        {
          case STTypeCat.tcArrayType:
            sb.AppendFormat("] OF {0}", ((STArrayType)TypeOf).MakeArrayDeclaration(args));
            break;
          case STTypeCat.tcStringType:
            sb.AppendFormat("] OF {0}",
             ((STBIStringType)TypeOf).MakeStringDeclaration(args));
            break;
          default: // it must be named !
            // Named element types are written using the name that the global root in args
            // resolves.
            string typeName = args.GlobalRoot.ShortestUniqueTypeName(TypeOf, out minDepth);
            sb.AppendFormat("] OF {0}", typeName);
            break;
        }
      }

      return sb.ToString();
    }

  }

  #endregion

  
  #region --- Array Level ---

  /// <summary>
  /// One array dimension whose bound variables start empty; the AsInt fields are what the element
  /// count and the declaration text read.
  /// </summary>
  [Serializable()]
  public class STArrayLevel
  {
    public int LevelNo;
    public STVariable LowBound;
    public int LowBoundAsInt;
    public STVariable UprBound;
    public int UprBoundAsInt;
    public STArrayLevel(int PLevelNo)
    {
      LevelNo = PLevelNo;
      LowBound  = new STVariable();
      UprBound  = new STVariable();
    }
  }


  #endregion

}
