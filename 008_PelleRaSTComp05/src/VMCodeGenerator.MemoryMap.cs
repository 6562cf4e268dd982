/*
 * Builds the XML memory map that describes compiled objects (variables, tasks, programs, function
 * blocks, user functions, structures and arrays) and holds a few code-generation helpers beside
 * it. GenerateMemoryMapForVar and GenerateMemoryMapForObject each create one OBJ element and fill
 * its attributes by the object's category. Each then recurses into the object's members and into
 * composite array element types, passing an accumulated base address down so nested absolute
 * addresses add up along the path. MatchFunction resolves a built-in function overload in two
 * passes, first by type names and then by basic-type compatibility. The remaining methods give
 * code offset bounds over an instruction list, save the code block as a binary file and build
 * overlap maps for every POU.
 */
using System;
using System.Xml;
//using SACore;
//using SACore.SADlgForms;
//using SASTEditorNP;
//using PelleRa.STComp05.ASTComp;
//using PelleRa.STComp05.ASTComp.SemanticAnalyzer;

namespace PelleRa.STComp05
{
    #region
    
    public partial class VMCodeGenerator
    {

        #region CODE
        /// <summary>
        /// Maximum code offset value is given instruction list.
        /// </summary>
        public int GetMaxCodeOffs(VMInstrList InstrSet)
        {
            // Scans every instruction in the list and keeps the largest CodeSeg seen.
            VMInstruction I;
            // Starts at 0, so an empty list yields 0, and a list whose CodeSeg values are all
            // negative also yields 0 rather than its true maximum.
            int Result = 0;
            for (int i = 0; i < InstrSet.Count; i++)
            {
                // Instructions are read from InstrSet.InstrLst by index, bounded by
                // InstrSet.Count.
                I = InstrSet.InstrLst[i];
                if (I.CodeSeg > Result)
                    Result = I.CodeSeg;
            }
            // For CodeSeg values 4, 12 and 7 the loop raises Result to 4, then to 12, and leaves
            // it there, returning 12.
            return Result;
        }
        /// <summary>
        /// Minimum code offset value is given instruction list.
        /// </summary>
        public int GetMinCodeOffs(VMInstrList InstrSet)
        {
            // Mirrors GetMaxCodeOffs, keeping the smallest CodeSeg instead of the largest.
            VMInstruction I;
            // Starts at Int32.MaxValue, so an empty list returns Int32.MaxValue while
            // GetMaxCodeOffs returns 0; for an empty list the minimum therefore exceeds the
            // maximum.
            int Result = Int32.MaxValue;
            for (int i = 0; i < InstrSet.Count; i++)
            {
                I = InstrSet.InstrLst[i];
                if (I.CodeSeg < Result)
                    Result = I.CodeSeg;
            }
            // For CodeSeg values 4, 12 and 7 the result drops from MaxValue to 4 and stays there.
            return Result;
        }


        protected XmlElement GenerateMemoryMapForVar(XmlDocument doc, 
                                                   XmlElement root,
                                                   STIdentifier objdef, 
                                                   int GlobBase,
                                                   STParser.ParserArguments arg,
                                                   DebugContents swContents)
                                                                    
        {
              // VarDef is null for any object that is not an STVariable, such as a task, so the
              // visibility filter below only ever applies to variables.
              STVariable VarDef = objdef as STVariable;
              // Emits nothing and returns null when the object is a variable flagged vvFinalCLass
              // and the requested debug contents lack dcGlobalVar.
              if(!swContents.HasBitSet(DebugContents.dcGlobalVar) && VarDef != null && VarDef.VarVisibility.HasBitSet(STVarVisibility.vvFinalCLass)==true)
                  return null;

              // Every object becomes one OBJ element, whatever its category.
              XmlElement Nd = doc.CreateElement("OBJ");
              XmlAttribute TypeAttr = doc.CreateAttribute("ObjType");
              // ObjType is appended while still empty so it comes first among the attributes; its
              // value is set once the category is known, and it stays empty for categories other
              // than variable and task.
              Nd.Attributes.Append(TypeAttr);

              // LName takes Nazwa and PName takes PNazwa, both copied straight from the
              // identifier.
              XmlAttribute Na = doc.CreateAttribute("LName");
              Na.Value = objdef.Nazwa;
              Nd.Attributes.Append(Na);

              Na    = doc.CreateAttribute("PName");
              Na.Value = objdef.PNazwa;
              Nd.Attributes.Append(Na);

              // Only variables and tasks get address and size data; an object of any other
              // category keeps only its names, comment and members.
              if (objdef.TypeCat == STTypeCat.tcVariable)
              {
                  TypeAttr.Value = "VAR";

                  Na    = doc.CreateAttribute("Addr");
                  // A variable with no assigned memory location is written with the marker #null
                  // instead of an address.
                  if (VarDef.fMemLocale == null)
                      Na.Value = "#null";
                  else
                      Na.Value = STUtils.IntToHex(VarDef.fMemLocale.OffsetVaue, (int)arg.CompilerWidth);
                  Nd.Attributes.Append(Na);

                  Na = doc.CreateAttribute("AdrType");
                  // A global variable carries one absolute address; any other variable gets its
                  // relative address (rdlabel) plus a computed absolute address in CAddr.
                  if (VarDef.VarVisibility.HasBitSet(STVarVisibility.vvGlobal))
                      Na.Value = "gdlabel";
                  else
                  {
                      // The rdlabel AdrType is appended right here because Na is reused just below
                      // for CAddr and then for CAdrType.
                      Na.Value = "rdlabel";
                      Nd.Attributes.Append(Na);

                      // CAddr adds the inherited base to the relative offset: an offset of 0x10
                      // under a GlobBase of 0x200 gives 0x210 before it is formatted at the
                      // compiler width.
                      Na = doc.CreateAttribute("CAddr");
                      if(VarDef.fMemLocale == null)
                      Na.Value = "#null";
                      else
                      Na.Value = STUtils.IntToHex(VarDef.fMemLocale.OffsetVaue + GlobBase, (int)arg.CompilerWidth);

                      Nd.Attributes.Append(Na);

                      Na = doc.CreateAttribute("CAdrType");
                      Na.Value = "gdlabel";
                  }
                  // Appends whichever attribute Na holds at this point: AdrType gdlabel for a
                  // global, or CAdrType gdlabel in the relative case, whose AdrType was already
                  // appended above.
                  Nd.Attributes.Append(Na);

                  Na = doc.CreateAttribute("Size");
                  // Size is the allocation size recorded on the variable, written as a decimal
                  // number.
                  Na.Value = String.Format("{0}", VarDef.fAllocSize);
                  Nd.Attributes.Append(Na);

                  Na = doc.CreateAttribute("Type");
                  Na.Value = VarDef.VarType.Nazwa;
                  Nd.Attributes.Append(Na);

                  Na = doc.CreateAttribute("PType");
                  Na.Value = VarDef.VarType.PNazwa;
                  Nd.Attributes.Append(Na);

                  Na = doc.CreateAttribute("TypeStatus");
                  // TypeStatus is the textual form of the category of the variable's type.
                  Na.Value = STUtils.acTypeCatToString(VarDef.VarType.TypeCat);
                  Nd.Attributes.Append(Na);

                  Na = doc.CreateAttribute("VFlags");
                  // VFlags writes the raw visibility flags with a fixed width of 8, independent of
                  // the compiler width used for addresses.
                  Na.Value = STUtils.IntToHex(VarDef.VarVisibility, 8);
                  Nd.Attributes.Append(Na);
                  
                  STTypeDescriptor td = VarDef.VarType.GetTypeDescriptor();
                  // TypeCRC is emitted only when the type descriptor carries ValidFlag, so a type
                  // without a valid descriptor has no TypeCRC attribute at all.
                  if (td.status.HasBitSet(STTypeDescriptor.ValidFlag))
                  {
                      Na = doc.CreateAttribute("TypeCRC");
                      Na.Value = STUtils.PrintCRCHex(td.value);
                      Nd.Attributes.Append(Na);
                  }

                  // For array-typed variables the element type names are written, followed by one
                  // LEVEL per dimension; a dimension declared 1..10 yields LoBound 1 and UpBound
                  // 10.
                  if (VarDef.VarType.TypeCat.HasRequiedType(STTypeCat.tcArrayType))
                  {
                      // The category test and the cast can disagree; when the type object is not
                      // an STArrayType the else branch below runs instead.
                      STArrayType Arr = VarDef.VarType as STArrayType;
                      if (Arr != null)
                      {
                          Na = doc.CreateAttribute("ArrayBase");
                          Na.Value = Arr.TypeOf.Nazwa;
                          Nd.Attributes.Append(Na);

                          Na = doc.CreateAttribute("ArrayBaseP");
                          Na.Value = Arr.TypeOf.PNazwa;
                          Nd.Attributes.Append(Na);

                          XmlElement D = doc.CreateElement("DIMENSIONS");
                          // Levels are written in list order, each with its LevelNo and integer
                          // bounds.
                          for (int i = 0; i < Arr.Levels.Count; i++)
                          {
                              XmlElement Lvl = doc.CreateElement("LEVEL");
                              XmlAttribute La = doc.CreateAttribute("No");
                              La.Value = String.Format("{0}", Arr.Levels[i].LevelNo);
                              Lvl.Attributes.Append(La);

                              La = doc.CreateAttribute("LoBound");
                              La.Value = String.Format("{0}", Arr.Levels[i].LowBoundAsInt);
                              Lvl.Attributes.Append(La);

                              La = doc.CreateAttribute("UpBound");
                              La.Value = String.Format("{0}", Arr.Levels[i].UprBoundAsInt);
                              Lvl.Attributes.Append(La);

                              D.AppendChild(Lvl);
                          }
                          Nd.AppendChild(D);

                          // A composite element type (array, function block, structure or user
                          // function) gets a nested TYPE_DESCR that lays out one element's own
                          // contents.
                          if (Arr.TypeOf.TypeCat.HasRequiedType(STTypeCat.tcArrayType,
                                                                STTypeCat.tcFunctionBlock,
                                                                STTypeCat.tcStructType,
                                                                STTypeCat.tcUserFunction))
                          {
                              XmlElement td2 = doc.CreateElement("TYPE_DESCR");
                              XmlAttribute td2a = doc.CreateAttribute("Name");
                              td2a.Value = Arr.TypeOf.Nazwa;
                              td2.Attributes.Append(td2a);

                              td2a = doc.CreateAttribute("PName");
                              td2a.Value = Arr.TypeOf.PNazwa;
                              td2.Attributes.Append(td2a);

                              // The element layout is built by GenerateMemoryMapForObject with
                              // base 0 and EmitData true, so its addresses are relative to a
                              // single element; the name prefix is derived from the element type's
                              // PName.
                              GenerateMemoryMapForObject(doc, td2, Arr.TypeOf, 0, true, STUtils.GetPrefixForName(td2a.Value), arg, swContents);
                              Nd.AppendChild(td2);
                          }
                      }
                      else
                      {
                          // Placeholders #null and a DIMENSIONS element holding only an XML
                          // comment are written, so the output keeps the same shape as a real
                          // array entry.
                          Na = doc.CreateAttribute("ArrayBase");
                          Na.Value = "#null";
                          Nd.Attributes.Append(Na);

                          Na = doc.CreateAttribute("ArrayBaseP");
                          Na.Value = "#null";
                          Nd.Attributes.Append(Na);

                          XmlElement D= doc.CreateElement("DIMENSIONS");
                          D.AppendChild(doc.CreateComment("VarType is not a STArrayType"));
                          Nd.AppendChild(D);
                      }

                  }

                  // ConstValue is written whenever HasBitSet reports the combined vvConstant |
                  // vvVarConfig mask as set.
                  if (VarDef.VarVisibility.HasBitSet(STVarVisibility.vvConstant | STVarVisibility.vvVarConfig))
                  {
                      Na = doc.CreateAttribute("ConstValue");
                      Na.Value = VarDef.ConstValue;
                      Nd.Attributes.Append(Na);
                  }

              }
              else if (objdef.TypeCat == STTypeCat.tcTask)
              {
                  // A task is always labelled gdlabel and has no relative or computed address.
                  TypeAttr.Value = "TASK";

                  Na = doc.CreateAttribute("Addr");
                  if (objdef.fMemLocale == null)
                      Na.Value = "#null";
                  else
                      Na.Value = STUtils.IntToHex(objdef.fMemLocale.OffsetVaue, (int)arg.CompilerWidth);
                  Nd.Attributes.Append(Na);

                  Na = doc.CreateAttribute("AdrType");
                  Na.Value = "gdlabel";
                  Nd.Attributes.Append(Na);

                  Na = doc.CreateAttribute("Size");
                  Na.Value = String.Format("{0}", objdef.fAllocSize);
                  Nd.Attributes.Append(Na);
              }

              // A non-empty user comment becomes a COMMENT child whose content is built by
              // CPD_Objs.CreateCDataSection; null and empty comments add nothing.
              if (!String.IsNullOrEmpty(objdef.UserComment))
              {
                  XmlElement W = doc.CreateElement("COMMENT");
                  XmlCDataSection csecArc = CPD_Objs.CreateCDataSection(doc, W, objdef.UserComment);

                  W.AppendChild(csecArc);
                  Nd.AppendChild(W);
              }

              // Members are emitted as children of this OBJ, each through a recursive call that
              // applies the same filter and layout rules.
              if(objdef.MembersCount > 0)
              {
                  foreach(STIdentifier I in objdef.Members)
                  {
                      // The base handed down is this object's offset plus GlobBase, or GlobBase
                      // unchanged when it has no memory location; an object at 0x40 under base
                      // 0x100 passes 0x140, so nested CAddr values accumulate along the path.
                      GenerateMemoryMapForVar(doc, Nd, 
                                           I,
                                           (objdef.fMemLocale == null ? GlobBase : objdef.fMemLocale.OffsetVaue + GlobBase),
                                           arg,
                                           swContents);
                  }
              }
               
              // Without a root the element becomes the document element, which XmlDocument accepts
              // only once per document.
              if (root != null)
                  root.AppendChild(Nd);
              else
                  doc.AppendChild(Nd);

              // Returns root, not the new OBJ element, so a caller that passed null gets null back
              // even though an element was added.
              return root;
        }



        protected XmlElement GenerateMemoryMapForObject(XmlDocument doc,
                                                      XmlElement root,
                                                      STIdentifier objdef,
                                                      int GlobBase,
                                                      bool EmitData,
                                                      string PrefixInstance,
                                                      STParser.ParserArguments arg,
                                                      DebugContents swContents)
                                                      
        {
            string PName;
            // PName joins the caller's prefix and this object's name through MakeNamespaceIdent,
            // and it becomes the prefix for every nested call, so qualified names grow by one
            // level per recursion.
            PName = STParser.MakeNamespaceIdent(PrefixInstance, objdef.Nazwa);

            // As in GenerateMemoryMapForVar, ObjType is appended empty and filled once the switch
            // below picks the category.
            XmlElement Nd = doc.CreateElement("OBJ");
            XmlAttribute TypeAttr = doc.CreateAttribute("ObjType");
            Nd.Attributes.Append(TypeAttr);

            XmlAttribute Na = doc.CreateAttribute("LName");
            Na.Value = objdef.Nazwa;
            Nd.Attributes.Append(Na);

            Na = doc.CreateAttribute("PName");
            Na.Value = PName;
            Nd.Attributes.Append(Na);
            // Set when a variable's type is a program, function or function block; it then stops
            // the member loop below from running, since the nested map of that type already lists
            // the members.
            bool IsBlockOrClass = false;

            // Categories that are not listed leave ObjType empty and add no size or address data.
            switch (objdef.TypeCat)
            {
                case STTypeCat.tcVariable:
                    {

                        // Unlike GenerateMemoryMapForVar there is no vvFinalCLass check on the
                        // object itself here; that filter is applied to members in the loop at the
                        // end.
                        STVariable VarDef = objdef as STVariable;
                        TypeAttr.Value = "VAR";

                        Na = doc.CreateAttribute("Addr");
                        if (VarDef.fMemLocale == null)
                            Na.Value = "#null";
                        else
                            Na.Value = STUtils.IntToHex(VarDef.fMemLocale.OffsetVaue, (int)arg.CompilerWidth);

                        Nd.Attributes.Append(Na);

                        // Same address scheme as in GenerateMemoryMapForVar: rdlabel with a
                        // computed CAddr for non-globals, a single gdlabel address for globals.
                        Na = doc.CreateAttribute("AdrType");
                        if (VarDef.VarVisibility.HasBitSet(STVarVisibility.vvGlobal))
                            Na.Value = "gdlabel";
                        else
                        {
                            Na.Value = "rdlabel";
                            Nd.Attributes.Append(Na);

                            Na = doc.CreateAttribute("CAddr");
                            if (VarDef.fMemLocale == null)
                                Na.Value = "#null";
                            else
                                Na.Value = STUtils.IntToHex(VarDef.fMemLocale.OffsetVaue + GlobBase, (int)arg.CompilerWidth);
                            Nd.Attributes.Append(Na);

                            Na = doc.CreateAttribute("CAdrType");
                            Na.Value = "gdlabel";
                        }
                        Nd.Attributes.Append(Na);

                        Na = doc.CreateAttribute("Size");
                        Na.Value = String.Format("{0}", VarDef.fAllocSize);
                        Nd.Attributes.Append(Na);

                        Na = doc.CreateAttribute("Type");
                        Na.Value = VarDef.VarType.Nazwa;
                        Nd.Attributes.Append(Na);

                        Na = doc.CreateAttribute("PType");
                        Na.Value = VarDef.VarType.PNazwa;
                        Nd.Attributes.Append(Na);

                        Na = doc.CreateAttribute("TypeStatus");
                        Na.Value = STUtils.acTypeCatToString(VarDef.VarType.TypeCat);
                        Nd.Attributes.Append(Na);

                        Na = doc.CreateAttribute("VFlags");
                        Na.Value = STUtils.IntToHex(VarDef.VarVisibility, 8);
                        Nd.Attributes.Append(Na);
                      
                        STTypeDescriptor td = VarDef.VarType.GetTypeDescriptor();
                        if (td.status.HasBitSet(STTypeDescriptor.ValidFlag))
                        {
                            Na = doc.CreateAttribute("TypeCRC");
                            Na.Value = STUtils.PrintCRCHex(td.value);
                            Nd.Attributes.Append(Na);
                        }

                        // InitValue is written only when initialisation tokens exist, rendered as
                        // text by ToTextStr(false).
                        if (VarDef.fInitTokens != null)
                        {
                            Na = doc.CreateAttribute("InitValue");
                            Na.Value = VarDef.fInitTokens.ToTextStr(false);
                            Nd.Attributes.Append(Na);
                        }                        

                        // A variable whose type is a program, user function or function block
                        // embeds a full map of that type as a child of its own OBJ.
                        if (VarDef.VarType.TypeCat.HasRequiedType(STTypeCat.tcProgram,
                                                                  STTypeCat.tcUserFunction,
                                                                  STTypeCat.tcFunctionBlock))
                        {
                            // EmitData flips on each level: when true, the type is mapped with
                            // base offset+GlobBase and EmitData false; when false, it is mapped
                            // with GlobBase unchanged and EmitData true. A variable at 0x20 under
                            // base 0x100 with EmitData true passes 0x120 down.
                            if (EmitData)
                                GenerateMemoryMapForObject(doc, Nd, VarDef.VarType,
                                                           (VarDef.fMemLocale == null ? GlobBase : VarDef.fMemLocale.OffsetVaue + GlobBase),
                                                           false,
                                                           PName,
                                                           arg,
                                                           swContents);
                            else
                                GenerateMemoryMapForObject(doc, Nd, VarDef.VarType, GlobBase, true, PName, arg, swContents);
                                        
                            // Marks this variable so its own Members are not walked a second time
                            // below.
                            IsBlockOrClass = true;
                        }


                        // Array handling matches GenerateMemoryMapForVar: element names, one LEVEL
                        // per dimension, and a TYPE_DESCR for composite element types.
                        if (VarDef.VarType.TypeCat.HasRequiedType(STTypeCat.tcArrayType))
                        {
                            STArrayType Arr = VarDef.VarType as STArrayType;
                            if (Arr != null)
                            {
                                Na = doc.CreateAttribute("ArrayBase");
                                Na.Value = Arr.TypeOf.Nazwa;
                                Nd.Attributes.Append(Na);

                                Na = doc.CreateAttribute("ArrayBaseP");
                                Na.Value = Arr.TypeOf.PNazwa;
                                Nd.Attributes.Append(Na);

                                XmlElement D = doc.CreateElement("DIMENSIONS");
                                for (int i = 0; i < Arr.Levels.Count; i++)
                                {
                                    XmlElement Lvl = doc.CreateElement("LEVEL");
                                    XmlAttribute La = doc.CreateAttribute("No");
                                    La.Value = String.Format("{0}", Arr.Levels[i].LevelNo);
                                    Lvl.Attributes.Append(La);

                                    La = doc.CreateAttribute("LoBound");
                                    La.Value = String.Format("{0}", Arr.Levels[i].LowBoundAsInt);
                                    Lvl.Attributes.Append(La);

                                    La = doc.CreateAttribute("UpBound");
                                    La.Value = String.Format("{0}", Arr.Levels[i].UprBoundAsInt);
                                    Lvl.Attributes.Append(La);

                                    D.AppendChild(Lvl);
                                }
                                Nd.AppendChild(D);

                                // Only array, function block, structure and user function element
                                // types get a nested layout; elementary element types stop at the
                                // names and dimensions.
                                if (Arr.TypeOf.TypeCat.HasRequiedType(STTypeCat.tcArrayType,
                                                                      STTypeCat.tcFunctionBlock,
                                                                      STTypeCat.tcStructType,
                                                                      STTypeCat.tcUserFunction))
                                {
                                    XmlElement td2 = doc.CreateElement("TYPE_DESCR");
                                    XmlAttribute td2a = doc.CreateAttribute("Name");
                                    td2a.Value = Arr.TypeOf.Nazwa;
                                    td2.Attributes.Append(td2a);

                                    td2a = doc.CreateAttribute("PName");
                                    td2a.Value = Arr.TypeOf.PNazwa;
                                    td2.Attributes.Append(td2a);

                                    // The element layout again starts at base 0 with EmitData
                                    // true, independent of this variable's own address.
                                    GenerateMemoryMapForObject(doc, td2, Arr.TypeOf, 0, true, STUtils.GetPrefixForName(td2a.Value), arg, swContents);
                                    Nd.AppendChild(td2);
                                }
                            }
                            else
                            {
                                Na = doc.CreateAttribute("ArrayBase");
                                Na.Value = "#null";
                                Nd.Attributes.Append(Na);

                                Na = doc.CreateAttribute("ArrayBaseP");
                                Na.Value = "#null";
                                Nd.Attributes.Append(Na);

                                XmlElement D = doc.CreateElement("DIMENSIONS");
                                D.AppendChild(doc.CreateComment("VarType is not a STArrayType"));
                                Nd.AppendChild(D);
                            }

                        }

                        // Constants and configuration variables also record their declared value
                        // as text.
                        if (VarDef.VarVisibility.HasBitSet(STVarVisibility.vvConstant | STVarVisibility.vvVarConfig))
                        {
                            Na = doc.CreateAttribute("ConstValue");
                            Na.Value = VarDef.ConstValue;
                            Nd.Attributes.Append(Na);
                        }

                        
                        break;
                    }
                // Tasks record an absolute address, always labelled gdlabel, and their size.
                case STTypeCat.tcTask:
                    {

                        TypeAttr.Value = "TASK";

                        Na = doc.CreateAttribute("Addr");
                        if (objdef.fMemLocale == null)
                            Na.Value = "#null";
                        else
                            Na.Value = STUtils.IntToHex(objdef.fMemLocale.OffsetVaue, (int)arg.CompilerWidth);
                        Nd.Attributes.Append(Na);

                        Na = doc.CreateAttribute("AdrType");
                        Na.Value = "gdlabel";
                        Nd.Attributes.Append(Na);

                        Na = doc.CreateAttribute("Size");
                        Na.Value = String.Format("{0}", objdef.fAllocSize);
                        Nd.Attributes.Append(Na);
                        break;
                    }
                // Program, function block, user function, structure and array definitions record
                // only their size and, when valid, a TypeCRC; their contents come from the member
                // loop below.
                case STTypeCat.tcProgram:
                    {

                        TypeAttr.Value = "PRG";

                        Na = doc.CreateAttribute("Size");
                        Na.Value = String.Format("{0}", objdef.fAllocSize);
                        Nd.Attributes.Append(Na);

                        // The descriptor is read through STAbstractType here; structure and array
                        // definitions cast to their own types instead.
                        STTypeDescriptor td = (objdef as STAbstractType).GetTypeDescriptor();
                        if (td.status.HasBitSet(STTypeDescriptor.ValidFlag))
                        {
                            Na = doc.CreateAttribute("TypeCRC");
                            Na.Value = STUtils.PrintCRCHex(td.value);
                            Nd.Attributes.Append(Na);
                        }
                        break;
                    }
                case STTypeCat.tcFunctionBlock:
                    {

                        TypeAttr.Value = "FBLK";

                        Na = doc.CreateAttribute("Size");
                        Na.Value = String.Format("{0}", objdef.fAllocSize);
                        Nd.Attributes.Append(Na);

                        STTypeDescriptor td = (objdef as STAbstractType).GetTypeDescriptor();
                        if (td.status.HasBitSet(STTypeDescriptor.ValidFlag))
                        {
                            Na = doc.CreateAttribute("TypeCRC");
                            Na.Value = STUtils.PrintCRCHex(td.value);
                            Nd.Attributes.Append(Na);
                        }


                        break;
                    }

                case STTypeCat.tcUserFunction:
                    {

                        TypeAttr.Value = "FUNC";

                        Na = doc.CreateAttribute("Size");
                        Na.Value = String.Format("{0}", objdef.fAllocSize);
                        Nd.Attributes.Append(Na);

                        STTypeDescriptor td = (objdef as STAbstractType).GetTypeDescriptor();
                        if (td.status.HasBitSet(STTypeDescriptor.ValidFlag))
                        {
                            Na = doc.CreateAttribute("TypeCRC");
                            Na.Value = STUtils.PrintCRCHex(td.value);
                            Nd.Attributes.Append(Na);
                        }

                        break;
                    }

                case STTypeCat.tcStructType:
                    {
                        TypeAttr.Value = "STRUCT";

                        Na = doc.CreateAttribute("Size");
                        Na.Value = String.Format("{0}", objdef.fAllocSize);
                        Nd.Attributes.Append(Na);

                        // The structure's descriptor is read through STStructType.
                        STTypeDescriptor td = (objdef as STStructType).GetTypeDescriptor();
                        if (td.status.HasBitSet(STTypeDescriptor.ValidFlag))
                        {
                            Na = doc.CreateAttribute("TypeCRC");
                            Na.Value = STUtils.PrintCRCHex(td.value);
                            Nd.Attributes.Append(Na);
                        }

                        break;
                    }

                case STTypeCat.tcArrayType:
                    {
                        TypeAttr.Value = "ARRAY";

                        Na = doc.CreateAttribute("Size");
                        Na.Value = String.Format("{0}", objdef.fAllocSize);
                        Nd.Attributes.Append(Na);

                        // The array's descriptor is read through STArrayType.
                        STTypeDescriptor td = (objdef as STArrayType).GetTypeDescriptor();
                        if (td.status.HasBitSet(STTypeDescriptor.ValidFlag))
                        {
                            Na = doc.CreateAttribute("TypeCRC");
                            Na.Value = STUtils.PrintCRCHex(td.value);
                            Nd.Attributes.Append(Na);
                        }

                        break;
                    }
            }



            // A non-empty user comment is added as a COMMENT child, the same way as in
            // GenerateMemoryMapForVar.
            if (!String.IsNullOrEmpty(objdef.UserComment))
            {
                XmlElement W = doc.CreateElement("COMMENT");
                XmlCDataSection csecArc = CPD_Objs.CreateCDataSection(doc, W, objdef.UserComment);

                W.AppendChild(csecArc);
                Nd.AppendChild(W);
            }

            // Members are walked only when the object has some and was not already expanded
            // through its type above.
            if(objdef.MembersCount > 0 && !IsBlockOrClass)
            {
                foreach(STIdentifier I in objdef.Members)
                {
                    // Unless dcGlobalVar is requested, member variables flagged vvFinalCLass are
                    // skipped; non-variable members always pass this check.
                    if (!swContents.HasBitSet(DebugContents.dcGlobalVar))
                    {
                        STVariable VarDef = I as STVariable;
                        if (VarDef != null && VarDef.VarVisibility.HasBitSet(STVarVisibility.vvFinalCLass))
                            continue;
                    }

                    // Same EmitData toggle as for typed variables: with EmitData true, an object
                    // at 0x40 under base 0x100 hands 0x140 and false to each member, and that
                    // member hands 0x140 unchanged and true to its own members.
                    if (EmitData)
                        GenerateMemoryMapForObject(doc, Nd, I,
                                                 (objdef.fMemLocale == null ? GlobBase : objdef.fMemLocale.OffsetVaue + GlobBase),
                                                 false, PName, arg, swContents);
                    else
                        GenerateMemoryMapForObject(doc, Nd, I, GlobBase, true, PName, arg, swContents);

                }
            }


            // Without a root the element becomes the document element, which XmlDocument accepts
            // only once per document.
            if (root != null)
                root.AppendChild(Nd);
            else
                doc.AppendChild(Nd);

            // Returns root rather than the new element, so a null root yields null.
            return root;
        }

        bool MatchFunction(STParser.ParserArguments arg,
                                         out STFunction FunWy,
                                         out string ErrorInfo,
                                         string FuncName,
                                         STAbstractType RetType,
                                         params STAbstractType[] reqArgs)
        {
            // Searches the global root for FuncName and returns the first overload of that
            // built-in function whose return and parameter types fit; on failure ErrorInfo carries
            // a formatted message.
            IdentRoot Rt = arg.GlobalRoot;

            // Outputs are cleared first, so every failing path leaves FunWy null.
            FunWy = null;
            ErrorInfo = String.Empty;
            int ss;
            STIdentifier Ident = Rt.QueryGlobalNameType(FuncName, out ss);
            if (Ident == null)
            {
                // An unknown name fails with message E03D.
                ErrorInfo = String.Format(Messages.Generator_E03D, FuncName);
                return false;
            }

            // A name that exists but is not a built-in function fails with message E03E.
            if (Ident.TypeCat != STTypeCat.tcBuildInFunction)
            {
                ErrorInfo = String.Format(Messages.Generator_E03E, FuncName);
                return false;
            }

            // Overloads are held as the members of an STFunNames; any other identifier kind fails
            // with message E040.
            if (Ident is STFunNames)
            {
                STFunNames Fn = Ident as STFunNames;

                // First pass: matches by exact type names; members that are not STFunction are
                // ignored.
                for(int i = 0; i < Fn.Members.Count; i++)
                {
                    STFunction X = Fn.Members[i] as STFunction;
                    if (X != null)
                    {
                        // The return type is compared by name ignoring case; a null RetType
                        // accepts any return type.
                        if (RetType == null || X.ReturnType.Nazwa.Equals(RetType.Nazwa, StringComparison.InvariantCultureIgnoreCase))
                        {
                            int xi = 0;
                            int Ai = 0;

                            bool DoIt = true;
                            // A function with no parameters matches at once when no arguments are
                            // requested.
                            if (X.GetParametersCount() == 0 && reqArgs.Length == 0)
                            {
                                FunWy = X;
                                return true;
                            }
                            else if (X.MulitArg)
                            {
                                // For a variadic function the loop runs until both lists are used
                                // up, reusing the last parameter or last argument for the shorter
                                // side: two declared parameters against four arguments compare
                                // (p0,a0), (p1,a1), (p1,a2), (p1,a3), stopping at the first
                                // mismatch.
                                for (; (xi < X.GetParametersCount() || Ai < reqArgs.Length) && DoIt != false; xi++, Ai++)
                                {
                                    STAbstractType xp;
                                    if (xi < X.GetParametersCount())
                                        xp = X.GetParameter(xi).VarType;
                                    else
                                        xp = X.GetParameter(X.GetParametersCount() - 1).VarType;

                                    STAbstractType Am;
                                    if (Ai < reqArgs.Length)
                                        Am = reqArgs[Ai];
                                    else
                                        Am = reqArgs[reqArgs.Length - 1];

                                    // A null on either side leaves DoIt unchanged, so an unknown
                                    // type matches any parameter in this pass; parameter type
                                    // names are compared case-sensitively here, unlike the return
                                    // type.
                                    if (Am != null && xp != null)
                                        DoIt = xp.Nazwa.Equals(Am.Nazwa);
                                }
                            }
                            else if (X.GetParametersCount() == reqArgs.Length)
                            {
                                // A non-variadic function is considered only when its parameter
                                // count equals the argument count, and then its types are compared
                                // position by position.
                                for (; xi < X.GetParametersCount() && Ai < reqArgs.Length && DoIt != false; xi++, Ai++)
                                {
                                    STAbstractType xp;
                                    if (xi < X.GetParametersCount())
                                        xp = X.GetParameter(xi).VarType;
                                    else
                                        xp = X.GetParameter(X.GetParametersCount() - 1).VarType;

                                    STAbstractType Am;
                                    if (Ai < reqArgs.Length)
                                        Am = reqArgs[Ai];
                                    else
                                        Am = reqArgs[reqArgs.Length - 1];

                                    if (Am != null && xp != null)
                                        DoIt = xp.Nazwa.Equals(Am.Nazwa);
                                }
                            }
                            else
                                DoIt = false;

                            // The first fitting overload in member order wins, so the order of
                            // Fn.Members decides between overloads that all fit.
                            if (DoIt)
                            {
                                FunWy = X;
                                return true;
                            }
                        }
                    }
                }

                
                
                // Second pass, reached only when no overload matched by name: the return type and
                // every non-null argument type are reduced through GetBasicType.
                if(RetType != null)
                    RetType = arg.GlobalRoot.GetBasicType(RetType);

                // reqArgs is overwritten in place, so a caller that passes its own array sees the
                // reduced types afterward.
                for (int i = 0; i < reqArgs.Length; i++)
                    if (reqArgs[i] != null)
                        reqArgs[i] = arg.GlobalRoot.GetBasicType(reqArgs[i]);


                // Walks the overloads again with the same control flow as the first pass, now
                // testing compatibility rather than name equality.
                for (int i = 0; i < Fn.Members.Count; i++)
                {
                    STFunction X = Fn.Members[i] as STFunction;
                    if (X != null)
                    {
                        // SubCompareTypes replaces the case-insensitive name comparison of the
                        // first pass.
                        if (RetType == null || arg.GlobalRoot.SubCompareTypes(X.ReturnType, RetType))
                        {
                            int xi = 0;
                            int Ai = 0;
                            bool DoIt = true;

                            if (X.GetParametersCount() == 0 && reqArgs.Length == 0)
                            {
                                FunWy = X;
                                return true;
                            }
                            else if (X.MulitArg)
                            {
                                for (; (xi < X.GetParametersCount() || Ai < reqArgs.Length) && DoIt != false; xi++, Ai++)
                                {
                                    STAbstractType xp;
                                    if (xi < X.GetParametersCount())
                                        xp = X.GetParameter(xi).VarType;
                                    else
                                        xp = X.GetParameter(X.GetParametersCount() - 1).VarType;

                                    STAbstractType Am;
                                    if (Ai < reqArgs.Length)
                                        Am = reqArgs[Ai];
                                    else
                                        Am = reqArgs[reqArgs.Length - 1];

                                    // Here each pair goes to SubCompareTypes as is, nulls
                                    // included, instead of being skipped as in the first pass.
                                    DoIt = arg.GlobalRoot.SubCompareTypes(xp, Am);
                                }
                            }
                            else if (X.GetParametersCount() == reqArgs.Length)
                            {
                                for (; xi < X.GetParametersCount() && Ai < reqArgs.Length && DoIt != false; xi++, Ai++)
                                {
                                    STAbstractType xp;
                                    if (xi < X.GetParametersCount())
                                        xp = X.GetParameter(xi).VarType;
                                    else
                                        xp = X.GetParameter(X.GetParametersCount() - 1).VarType;

                                    STAbstractType Am;
                                    if (Ai < reqArgs.Length)
                                        Am = reqArgs[Ai];
                                    else
                                        Am = reqArgs[reqArgs.Length - 1];

                                    DoIt = arg.GlobalRoot.SubCompareTypes(xp, Am);
                                }
                            }
                            else
                                DoIt = false;

                            if (DoIt)
                            {
                                FunWy = X;
                                return true;
                            }
                        }
                    }
                }

                // No overload fitted in either pass; the message E03F names the function by its
                // PNazwa.
                ErrorInfo = String.Format(Messages.Generator_E03F, Ident.PNazwa);
                
            }
            else
            {
                // The identifier was a built-in function but not an STFunNames holder of
                // overloads.
                ErrorInfo = String.Format(Messages.Generator_E040, Ident.PNazwa);
            }

            // Reached only after ErrorInfo has been set by one of the two failure branches.
            return false;
        }

        /// <summary>
        /// Does nothing here; as a virtual method it gives derived generators a point to save the
        /// memory file.
        /// </summary>
        public virtual void OnSaveMemoryFile(string FileName)
        {

        }
        #endregion

        #region STIdentifier

        public virtual void SaveCodeMemBlockToBinFile(string StoreBinary)
        {
            // The image covers only the span between the lowest and highest allocated code
            // addresses that CodeAlloc reports.
            int CodeMin = this.CodeAlloc.GetMinAllocAdress();
            int CodeMax = this.CodeAlloc.GetMaxAllocAdress();
            // CodeBlock writes that address range to the file named by StoreBinary.
            this.CodeBlock.MemBlockToBinFile(StoreBinary, CodeMin, CodeMax);
        }
        #endregion



        #region MEMORY
        

        public bool CreateVariablesOverlapMap(STParser.ParserArguments arg)
        {
            // Builds an overlap map for each POU in a fixed order: user functions, then function
            // blocks, then programs, each through CreatePOUOvrMap.
            IdentRoot sTr = arg.GlobalRoot;

            foreach(STIdentifier I in sTr.GetTreeUserFunctions())
            {
                // Only entries whose category is tcUserFunction are processed; others in the list
                // are passed over.
                if (I.TypeCat == STTypeCat.tcUserFunction)
                {
                    STFunction V = I as STFunction;
                    // An entry that does not cast to STFunction reports E007 at its source line
                    // and ends the whole run.
                    if (V == null)
                        return arg.Errors.ReportError(I.fSrcLineOffset, String.Format(Messages.Generator_E007, I.PNazwa));
                    

                    // A failing CreatePOUOvrMap reports E04C at the POU's source line; the value
                    // of ReportError is returned directly, so processing stops at the first
                    // failing POU.
                    if (!CreatePOUOvrMap(arg, V))
                        return arg.Errors.ReportError(I.fSrcLineOffset, String.Format(Messages.Generator_E04C, V.PNazwa));
                }
            }

            // foreach casts each listed element to STFunctionBlock, and only those with the
            // tcFunctionBlock category are mapped.
            foreach (STFunctionBlock I in sTr.GetTreeFunBlocks())
            {
                if (I.TypeCat == STTypeCat.tcFunctionBlock)
                {
                    STFunctionBlock V = I;
                    if (V == null)
                        return arg.Errors.ReportError(I.fSrcLineOffset, String.Format(Messages.Generator_E00C, I.PNazwa));

                    // As with functions, the first failure reports E04C and ends the run.
                    if (!CreatePOUOvrMap(arg, V))
                        return arg.Errors.ReportError(I.fSrcLineOffset, String.Format(Messages.Generator_E04C, V.PNazwa));
                }
            }

            // Programs are mapped last, with the same category check and error handling.
            foreach (STProgram I in sTr.GetTreePrograms())
            {
                if (I.TypeCat == STTypeCat.tcProgram)
                {
                    STProgram P = I;
                    if (P == null)
                        return arg.Errors.ReportError(I.fSrcLineOffset, String.Format(Messages.Generator_E011, I.PNazwa));

                    if (!CreatePOUOvrMap(arg, P))
                        return arg.Errors.ReportError(I.fSrcLineOffset, String.Format(Messages.Generator_E04C, P.PNazwa));
                }
            }

            // Reached only when every POU's overlap map was built without error.
            return true;
        }
        #endregion
  
    }
    #endregion
}
