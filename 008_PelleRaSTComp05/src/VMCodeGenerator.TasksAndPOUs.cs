/*
 * Generates the VM code that starts and loops each task, and finishes the code of functions,
 * function blocks and programs by turning variable operands into memory offsets.
 * PrepareCodeForTasks builds each task's init list and body list out of labels, CALB calls and a
 * closing TRML. It also appends every one of those instructions to GlobalCodeInstr, so each
 * instruction object is shared by two lists. PrepareCodeForPOUs walks the function, function block
 * and program indexes. For each code list it optionally strips MMV instructions through
 * RemoveMMVCalls, resolves operands with ResolveVariableLocation and then hands the list to
 * AppendMatchingCodeList, in that order. ResolveVariableLocation writes computed locations back
 * into the variables' fMemLocale, so later operands naming the same variable reuse them.
 */
#region Using directives

using System;
using System.Windows.Forms;

#endregion

namespace PelleRa.STComp05 {
  /// <summary>
  /// Klasa konstruuje notacje dla instrukcji w celu jej umieszczenia w kodzie VM-SoftPLC.
  /// W procesie kompilacji umieszcza wszystki instrukcje w jednej globalnej kolekcji GlobalCodeInstr.
  /// W szczeg?lnym wypadku program/zadanie mo?e mie? w ramach jednej sekcji kilka niezale?nych blok?w kodu 
  /// odpowiadaj?cych poszczeg?lnym sekcjom programu/zadania takich jak [initcod],[excecod] oraz [addcod].
  /// </summary>
  public partial class VMCodeGenerator {

    /// <summary>
    /// Rewrites wmi in place as a call to a built-in function named nzw, choosing the overload
    /// whose first parameter is the integer type matching the compiler width, and duplicates the
    /// instruction's first operand. It returns true on success; on failure it returns whatever the
    /// error reporter returns.
    /// </summary>
    private static bool UseSimpleDirectiveExpansion(STParser.ParserArguments arg, VMInstruction wmi, string nzw) {
      IdentRoot gidx = arg.GlobalRoot;
      string query_key = nzw;
      int search_lvl;
      // The name must resolve to a built-in function group (STFunNames); anything else, including
      // no match at all, ends in error E117.
      STIdentifier tmpi = gidx.QueryGlobalNameType(query_key, out search_lvl, STTypeCat.tcBuildInFunction); 
      STFunNames instrDef = tmpi as STFunNames;
      if (instrDef == null) {
        return (arg.Errors.ReportStandardError(wmi.fSrcLineOffset, STStandardErrors.seE117_IdentifierNOtFunType, nzw));
      }
      string typeNaz;
      // A 32-bit compiler looks for the DINT overload and any other width looks for INT, both in
      // the default namespace.
      if (arg.CompilerWidth == STParser.ParserArguments.PointerWidth.pw32bit) {
        typeNaz = STParser.MakeNamespaceIdent(STParser.fDefNamespace, "DINT");
      } else {
        typeNaz = STParser.MakeNamespaceIdent(STParser.fDefNamespace, "INT");
      }
      STAbstractType sType = gidx.QueryGlobalNameType(typeNaz, out search_lvl, STTypeCat.tcBuildInType) as STAbstractType;

      STBuildInFunc sInstr = null;
      // The first overload whose parameter 0 has exactly that type object wins; overloads with no
      // parameters are skipped. If none match, error E051 names both the function and the type.
      foreach (STBuildInFunc instrPrt in instrDef.Members) {
        if (instrPrt != null && instrPrt.MembersCount > 0) {
          STVariable instrArg = instrPrt.GetParameter(0);
          if (instrArg.VarType == sType) {
            sInstr = instrPrt;
            break;
          }
        }
      }

      if (sInstr == null)
        return (arg.Errors.ReportError(wmi.fSrcLineOffset, string.Format(Messages.Generator_E051, nzw, typeNaz)));

      wmi.InstrName = sInstr.PNazwa;
      wmi.InstrExec = sInstr;
      // For multi-argument built-ins, every '*' in the VM code template becomes '2'; for example a
      // template "AB*" is emitted as "AB2".
      if (sInstr.MulitArg)
        wmi.InstrCode = sInstr.BuildInVMCode.Replace('*', '2');
      else
        wmi.InstrCode = sInstr.BuildInVMCode;
      wmi.InstrType = VMInstrType.itStandard;
      // Makes a new operand from the first operand's name, code, identifier and type and inserts
      // it at index 0, so the original operand moves to index 1. The instruction must already have
      // at least one operand.
      VMOperand wmo = wmi.Operands[0];
      VMOperand wmn = new VMOperand(wmo.OperName, wmo.OperCode, wmo.RelIdent, wmo.OperType);
      wmi.Operands.Insert(0, wmn);
      return true;
    }

    /// <summary>
    /// Funkcja konstruuje kod dla zada?. Umieszcza instrukcje w dw?ch klasach w strukturze obiektu zadania STTask
    /// fInitCode bedzie zawiera? kod wykonywany przy inicjalizacji i w p?tli cyklu zadania.
    /// fBodyCode bedzie zawiera? sam? p?tle cyklu zadania.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="arg"></param>
    /// <returns></returns>
    public bool PrepareCodeForTasks(RootElementIndex index, STParser.ParserArguments arg) {

      IdentRoot gidx = arg.GlobalRoot;
      LocationList locErrors = arg.Errors;

      // Only entries whose category is tcTask are processed. Any previous fInitCode and fBodyCode
      // lists are replaced, so calling this twice rebuilds them from scratch.
      foreach (STTask retask in index.tskIndex) {

        if (retask.TypeCat == STTypeCat.tcTask) {
          STTask task = retask as STTask;
          if (task == null) {
            return (locErrors.ReportError(retask.fSrcLineOffset, string.Format(Messages.Generator_E011, retask.PNazwa)));
          }

          task.fInitCode = new VMInstrList();
          task.fBodyCode = new VMInstrList();

          // In FPGA mode a TASKSETUP instruction carries a 4-hex-digit timing word and the task's
          // loop label. It goes only into GlobalCodeInstr, not into either task list.
          if (arg.UseFPGAModifications) {
            VMInstruction vmi = new VMInstruction();
            vmi.InstrName = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "TASKSETUP");
            vmi.InstrType = VMInstrType.itStandard;
            // TaskType 0 is cyclic and encodes TimeInterval. Because 0000 is the event encoding
            // and FFFF the free-run encoding, an interval of 0 becomes 1 and 65535 becomes 65534,
            // each with warning W014.
            if (task.TaskType == 0) {
              // cykliczne
              if (task.TimeInterval == 0) {
                arg.Errors.ReportWarning(task.fSrcLineOffset, string.Format(Messages.Generator_W014, task.TimeInterval, 1));
                task.TimeInterval = 1;
              }
              if (task.TimeInterval == 65535) {
                arg.Errors.ReportWarning(task.fSrcLineOffset, string.Format(Messages.Generator_W014, task.TimeInterval, 65534));
                task.TimeInterval = 65534;
              }
              vmi.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(task.TimeInterval, 4, true),
                null, VMInstrType.itImmediateValue));
            } else if (task.TaskType == 1) {
              // event
              vmi.Operands.Add(new VMOperand("#", "0000", null, VMInstrType.itImmediateValue));
            } else if (task.TaskType == 2) {
              // freeRun
              vmi.Operands.Add(new VMOperand("#", "FFFF", null, VMInstrType.itImmediateValue));
            } else {
              // An unknown task type only warns (W015) and is encoded like a cyclic task using its
              // TimeInterval unchanged.
              arg.Errors.ReportWarning(task.fSrcLineOffset, string.Format(Messages.Generator_W015, task.PNazwa));
              vmi.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(task.TimeInterval, 4, true),
                null, VMInstrType.itImmediateValue));
            }
            vmi.Operands.Add(new VMOperand(STParser.CreateLoopTaskLabel(task.PNazwa), null, null, VMInstrType.itLabel));
            GlobalCodeInstr.AddInstr(vmi);
          }

          // The begin label opens the init list. The init list ends up as the begin label followed
          // by one CALB per called program, each pointing at that program's init-code label.
          VMInstruction vlabel = new VMInstruction();
          vlabel.InstrName = STParser.CreateBeginTaskLabel(task.PNazwa);
          vlabel.InstrType = VMInstrType.itLabel;
          GlobalCodeInstr.AddInstr(vlabel);
          task.fInitCode.AddInstr(vlabel);

          //category of instruction can also be a label 
          for (int i = 0; i < task.CallProgram.Count; i++) {
            STVariable pv = task.CallPrgData[i];
            STProgram tmpr = pv.VarType as STProgram;
            VMInstruction vmi = new VMInstruction();
            vmi.InstrName = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "CALB");
            vmi.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(pv.fMemLocale.OffsetVaue, (int)arg.CompilerWidth, true),
                null, VMInstrType.itImmediateValue));
            vmi.Operands.Add(new VMOperand(STParser.CreateInitCodeLabel(tmpr.PNazwa), null, null, VMInstrType.itLabel));
            GlobalCodeInstr.AddInstr(vmi);
            task.fInitCode.AddInstr(vmi);
          }

          // The loop label opens the body list, and TRML at 154 references the same label, so the
          // body list is the loop label, one CALB per program aimed at its exec-code label, then
          // TRML.
          VMInstruction vtlabel = new VMInstruction();
          vtlabel.InstrName = STParser.CreateLoopTaskLabel(task.PNazwa);
          vtlabel.InstrType = VMInstrType.itLabel;
          GlobalCodeInstr.AddInstr(vtlabel);
          task.fBodyCode.AddInstr(vtlabel);

          for (int i = 0; i < task.CallProgram.Count; i++) {
            STVariable pv = task.CallPrgData[i];
            STProgram tmpr = pv.VarType as STProgram;
            VMInstruction vmi = new VMInstruction();
            vmi.InstrName = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "CALB");
            vmi.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(pv.fMemLocale.OffsetVaue, (int)arg.CompilerWidth, true),
                null, VMInstrType.itImmediateValue));
            vmi.Operands.Add(new VMOperand(STParser.CreateExecCodeLabel(tmpr.PNazwa), null, null, VMInstrType.itLabel));
            GlobalCodeInstr.AddInstr(vmi);
            task.fBodyCode.AddInstr(vmi);
          }

          VMInstruction vls = new VMInstruction();
          vls.InstrName = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "TRML");
          vls.InstrType = VMInstrType.itStandard;
          vls.Operands.Add(new VMOperand(STParser.CreateLoopTaskLabel(task.PNazwa), null, null, VMInstrType.itLabel));
          GlobalCodeInstr.AddInstr(vls);
          task.fBodyCode.AddInstr(vls);


        }
      }

      // Returns false if the error list holds any error, including errors reported before this
      // method ran; warnings such as W014 do not affect the result.
      return (!locErrors.HasErrors());
    }

    /// <summary>
    /// Test lokalizacji zmiennych. Dla funkcji i blok?w dysponujemy ju? adresami w pamieci.
    /// Nale?y ostatecznie umie?ci? instrukcje dla zada? i program?w.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="arg"></param>
    /// <returns></returns>
    public bool PrepareCodeForPOUs(RootElementIndex index, STParser.ParserArguments arg) {

      IdentRoot gidx = arg.GlobalRoot;
      LocationList locErrors = arg.Errors;

      // Each user function is resolved and appended. For a name group, only the first user
      // function is compiled, and warning W00B is given when the group has mutants. The first
      // failure returns at once and leaves the remaining POUs unprocessed.
      foreach (STIdentifier tmpf in index.usrFnIndex) {
        if (tmpf.TypeCat == STTypeCat.tcUserFunction) {
          STFunction fun = null;
            if(tmpf is STFunNames) {
              if((tmpf as STFunNames).HaveMutants) {
                arg.Errors.ReportWarning(-1, string.Format(Messages.Generator_W00B));
              }
              fun = (tmpf as STFunNames).ReturnFirstUserFunction();
            } else if(tmpf is STFunction) {
              fun = tmpf as STFunction;
            }
          if (fun == null) {
            return (locErrors.ReportError(-1, string.Format(Messages.Generator_E007, tmpf.PNazwa)));
          }
          if(!ResolveVariableLocation(arg,fun,fun.fBodyCode)) {
            return (locErrors.ReportError(-1, string.Format(Messages.Generator_E020, fun.PNazwa)));
          }
          AppendMatchingCodeList(fun.fBodyCode, false);
        }
      }

      // A function block's init code is always resolved and appended. Its body code is processed
      // only when bit 4 of fbFunBlkParams is clear, as tested by HasBitSet.
      foreach (STIdentifier tmpf in index.fbIndex) {
        if (tmpf.TypeCat == STTypeCat.tcFunctionBlock) {
          STFunctionBlock fob = null;
          if(tmpf is STFunctionBlock) {
            fob = tmpf as STFunctionBlock;
          }

          if (fob == null) {
            return (locErrors.ReportError(-1, string.Format(Messages.Generator_E00C, tmpf.PNazwa)));
          }
          if(!ResolveVariableLocation(arg,fob,fob.fInitCode)) {
            return (locErrors.ReportError(-1, string.Format(Messages.Generator_E021, fob.PNazwa)));
          }
          AppendMatchingCodeList(fob.fInitCode, false);

          if (!CPD_Objs.HasBitSet(fob.fbFunBlkParams, 4)) {
            if(!ResolveVariableLocation(arg,fob,fob.fBodyCode)) {
              return (locErrors.ReportError(-1, string.Format(Messages.Generator_E021, fob.PNazwa)));
            }
            AppendMatchingCodeList(fob.fBodyCode, false);
          }

        }
      }

      foreach (STIdentifier tmpr in index.prgIndex) {
        if (tmpr.TypeCat == STTypeCat.tcProgram) {
          STProgram prg = tmpr as STProgram;
          if (prg == null) {
            return (locErrors.ReportError(-1, string.Format(Messages.Generator_E011, tmpr.PNazwa)));
          }

          // For programs with Flags bit 1, MMV instructions are removed from both lists before any
          // address resolution, so their operands are never resolved.
          if(CPD_Objs.HasBitSet(prg.Flags, 1)) {
            if(!RemoveMMVCalls(prg,arg,prg.fInitCode)) {
              return (locErrors.ReportError(prg.fSrcLineOffset, string.Format(Messages.Generator_E022, prg.PNazwa)));
            }
            if(!RemoveMMVCalls(prg,arg,prg.fBodyCode)) {
              return (locErrors.ReportError(prg.fSrcLineOffset, string.Format(Messages.Generator_E022, prg.PNazwa)));
            }
          }

          // Init code is resolved and appended before body code, so the init list always precedes
          // the body list for the same program.
          if(!ResolveVariableLocation(arg,prg,prg.fInitCode)) {
              return (locErrors.ReportError(prg.fSrcLineOffset, string.Format(Messages.Generator_E023, prg.PNazwa)));
          }
          AppendMatchingCodeList(prg.fInitCode, false);
          if(!ResolveVariableLocation(arg,prg,prg.fBodyCode)) {
              return (locErrors.ReportError(prg.fSrcLineOffset, string.Format(Messages.Generator_E023, prg.PNazwa)));
          }
          AppendMatchingCodeList(prg.fBodyCode, false);
        }
      }

      // Reaching the end returns true whatever warnings were issued; unlike PrepareCodeForTasks,
      // earlier errors in the list are not checked here.
      return true;
    }

    /// <summary>
    /// Removing of MMV directive from the code list
    /// </summary>
    /// <param name="InstrList"></param>
    /// <param name="arg"></param>
    /// <returns></returns>
    public bool RemoveMMVCalls(STProgram MasterID, STParser.ParserArguments arg, VMInstrList InstrList) {

      // search_lvl is used twice: first as the lookup's output search level, which must be 0, and
      // then, starting from that 0, as the loop index over InstrList.
      int search_lvl;
      string instrName = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "MMV");
      IdentRoot gidx = arg.GlobalRoot;
      string query_key = instrName;
      STIdentifier tmpi = gidx.QueryGlobalNameType(query_key, out search_lvl, STTypeCat.tcSysProc); 
      STFunNames sProc = tmpi as STFunNames;
      // If the system procedure MMV is not found at level 0, error E024 is reported and the list
      // is left untouched.
      if (search_lvl != 0 || sProc == null) {
        return (arg.Errors.ReportError(MasterID.fSrcLineOffset, string.Format(Messages.Generator_E024)));
      }

      // Removal happens in place. The index advances only when nothing was removed, so adjacent
      // MMVs are all caught. For example, [MMV, MMV, X] removes index 0 twice, then keeps X and
      // stops.
      while (search_lvl < InstrList.Count) {
        VMInstruction vmi = InstrList.InstrLst[search_lvl];
        // An instruction counts as MMV if it is bound to the MMV procedure object, or if its name
        // equals the namespaced or bare "MMV", compared case-insensitively with the current
        // culture.
        if (vmi.InstrExec == sProc) {
          InstrList.InstrLst.RemoveAt(search_lvl);
        } else if (vmi.InstrName.Equals(instrName, StringComparison.CurrentCultureIgnoreCase)) {
          InstrList.InstrLst.RemoveAt(search_lvl);
        } else if (vmi.InstrName.Equals("MMV", StringComparison.CurrentCultureIgnoreCase)) {
          InstrList.InstrLst.RemoveAt(search_lvl);
        } else
          search_lvl++;
      }

      return true;
    }

    /// <summary>
    /// <para>Funkcja rozwiazuje wszystkie adresy wewnatrz listy instrukcji dla zmiennych.</para>
    /// <para>MasterID to jest struktura STIdentifier, zawieraj?ca zestaw symboli w kt?rych nale?y szuka? symbole dla lokalnych zmiennych</para>
    /// </summary>
    /// <param name="InstrList"></param>
    /// <param name="arg"></param>
    /// <returns></returns>
    public bool ResolveVariableLocation(STParser.ParserArguments arg, STIdentifier MasterID, VMInstrList InstrList) {

      // prgZadania is non-null only when MasterID is a program. It is used solely to suppress the
      // foreign-offset warning further down.
      STProgram prgZadania = MasterID as STProgram;

      // A null list is treated as nothing to resolve and succeeds.
      if (InstrList == null)
        return true;
      
      for (int ix = 0; ix < InstrList.Count; ix++) {
        VMInstruction vmi = InstrList.InstrLst[ix];
        // When AssertValidInstructionType returns true, warning W00C with the instruction dump is
        // reported, and processing of the instruction continues anyway.
        if(AssertValidInstructionType(vmi,arg)) {
          arg.Errors.ReportWarning(-1, string.Format(Messages.Generator_W00C, vmi.DumpData()));
        }
        // Labels and Directives instructions can be bypassed
        if (vmi.InstrType == VMInstrType.itStandard || vmi.InstrType == VMInstrType.itImmediateValue) {
          for (int i = 0; vmi.Operands != null && i < vmi.Operands.Count; i++) {
            VMOperand wo = vmi.Operands[i];
            if (wo.OperType == VMInstrType.itVarOperand) {

              bool needSolveAddress = false;
              // An operand keeps its existing code only if that code parses as a 16-bit hex
              // number. For example, "7FFF" and "FFFF" (read as -1) are kept, while "10000"
              // overflows and "G1" fails format, so both are resolved again. Int32.MaxValue is a
              // safe sentinel because ToInt16 can never return it.
              if (string.IsNullOrEmpty(wo.OperCode)) {
                needSolveAddress = true;
              } else {
                int filterSet;
                try {
                  filterSet = Convert.ToInt16(wo.OperCode, 0x10);
                } catch (System.ArgumentException) {
                  filterSet = Int32.MaxValue;
                  /* ignored */
                } catch (System.OverflowException) {
                  filterSet = Int32.MaxValue;
                  /* ignored */
                } catch (System.FormatException) {
                  filterSet = Int32.MaxValue;
                  /* ignored */
                }
                if (filterSet == Int32.MaxValue)
                  needSolveAddress = true;
              }

              if (needSolveAddress) {

                int oix;
                // An operand without a bound identifier is first looked up in MasterID by its full
                // name.
                if (wo.RelIdent == null) {
                  wo.RelIdent = MasterID.GetIdentifierByName(wo.OperName);
                  int iRoot = wo.OperName.IndexOf('.');
                  // try to solve FB.Q i.e. outputs from FB
                  if (wo.RelIdent == null && iRoot != -1) {
                    STVariable xo = MasterID.GetIdentifierByName(wo.OperName.Substring(0, iRoot)) as STVariable;
                    if (xo != null && xo.VarType != null) {
                      bool tmp;
                      if (xo.VarType.TypeCat == STTypeCat.tcUserFunction) {
                        tmp = arg.GlobalRoot.InheritMembersForInstance((xo.VarType as STFunNames).ReturnFirstUserFunction(), xo, arg.Errors, -1);
                      } else {
                        tmp = arg.GlobalRoot.InheritMembersForInstance(xo.VarType, xo, arg.Errors, -1);
                      }
                      if (!tmp) {
                        return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E025, wo.DumpData())));
                      }
                      wo.RelIdent = MasterID.GetIdentifierByName(wo.OperName);
                    } else if (FixTypicalOperandVariable(wo, MasterID, arg)) {
                      /*ok */
                    } else
                      return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E026, wo.DumpData())));
                  }
                  // Names without a dot that were not found, and dotted names still unresolved
                  // after inheritance, end with error E027.
                  if (wo.RelIdent == null)
                    return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E027, wo.DumpData())));

                }

                // Proste rozwiazywanie adresow

                if (wo.RelIdent is STVariable) {

                  STVariable stv_l = wo.RelIdent as STVariable;
                  if (stv_l == null)
                    return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E028, wo.RelIdent.PNazwa, wo.GetType().ToString())));
                  // rozwiazanie adresow dla rozszerzonych identyfikatorow ( ZMIENNA.POLE ) bez koniecznosci
                  // kompletnego zrealizowania funkcji rozwiazywania "structured variables"
                  if (stv_l.fMemLocale == null) {

                    // Browses for the prefix that GetPrefixForName extracts from the variable's
                    // name relative to MasterID; the container's type decides how the member is
                    // found.
                    string tmps = STUtils.GetPrefixForName(stv_l.RNazwa(MasterID.PNazwa));
                    STVariable tmpv;

                    tmpv = MasterID.BrowseIdent(tmps, arg.GlobalRoot, out oix) as STVariable;
                    // If the prefix is not a variable, the operand name itself is split on dots
                    // and the member offsets are summed along the path. For example, "A.b.c" with
                    // A at 10, b at 4 within A's type and c at 2 within b's type yields 16.
                    if (tmpv == null) {
                      tmps = wo.OperName;
                      int dotx = tmps.IndexOf('.');
                      if (dotx == -1) {
                        return (arg.Errors.ReportError(vmi.fSrcLineOffset, string.Format(Messages.Generator_E057, tmps)));
                      }
                      /* tmp - > UkladXD.ukla.ru.data */
                      string[] qs = tmps.Split('.');
                      /* tmpv -> UkladXD.ukla */
                      tmpv = MasterID.BrowseIdent(qs[0], arg.GlobalRoot, out oix) as STVariable;
                      if (tmpv == null) {
                        return (arg.Errors.ReportError(vmi.fSrcLineOffset, string.Format(Messages.Generator_E02B, qs[0])));
                      }
                      if (tmpv.fMemLocale == null) {
                        return (arg.Errors.ReportError(vmi.fSrcLineOffset, string.Format(Messages.Generator_E056, qs[0], MasterID.PNazwa)));
                      }
                      STAbstractType at = tmpv.VarType;
                      int oax = tmpv.fMemLocale.OffsetVaue;
                      int iy = 1;
                      // Every path step needs a known type for the previous segment and a member
                      // with a location; otherwise E05A, E058 or E059 names the failing segment.
                      while (iy < qs.Length) {
                        if (at == null) {
                          return (arg.Errors.ReportError(vmi.fSrcLineOffset, string.Format(Messages.Generator_E05A, qs[iy - 1])));
                        }
                        tmpv = at.QueryMemberName(qs[iy]) as STVariable;
                        if (tmpv == null) {
                          return (arg.Errors.ReportError(vmi.fSrcLineOffset, string.Format(Messages.Generator_E058, qs[iy], at.PNazwa)));
                        }
                        if (tmpv.fMemLocale == null) {
                          return (arg.Errors.ReportError(vmi.fSrcLineOffset, string.Format(Messages.Generator_E059, qs[iy], at.PNazwa))); 
                        }
                        oax += tmpv.fMemLocale.OffsetVaue;
                        at = tmpv.VarType;
                        iy++;
                      }
                      stv_l.fMemLocale = new STVarLocale();
                      stv_l.fMemLocale.OffsetVaue = oax;
                      stv_l.fMemLocale.CodeDeclare = "#internal";
                      stv_l.fMemLocale.OffsetRelTo = MasterID;
                    } else {
                      // For a function block container, the member is searched in the block by the
                      // variable's own name. The address is the member offset plus the instance
                      // offset; for example, instance 0x20 and member 3 give 0x23. A non-zero
                      // search level only warns (W00D).
                      if (tmpv.VarType.TypeCat == STTypeCat.tcFunctionBlock) {
                        STFunctionBlock fob = null;
                        fob = tmpv.VarType as STFunctionBlock;
                        if (fob == null) {
                          return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E00C, tmpv.VarType.PNazwa)));
                        }
                        STIdentifier stv = fob.BrowseIdent(stv_l.Nazwa, arg.GlobalRoot, out oix);
                        if (oix != 0) {
                          arg.Errors.ReportWarning(vmi.fSrcLineOffset, string.Format(Messages.Generator_W00D, oix));
                        }
                        if (stv == null) {
                          return (arg.Errors.ReportError(vmi.fSrcLineOffset, string.Format(Messages.Generator_E029, stv_l.Nazwa, tmps)));
                        }
                        if (stv.fMemLocale == null) {
                          return (arg.Errors.ReportError(vmi.fSrcLineOffset, string.Format(Messages.Generator_E02A, stv_l.Nazwa)));
                        }
                        stv_l.fMemLocale = new STVarLocale();
                        if (tmpv.fMemLocale == null) {
                          return (arg.Errors.ReportError(vmi.fSrcLineOffset, string.Format(Messages.Generator_E02A, tmpv.Nazwa)));
                        }
                        stv_l.fMemLocale.OffsetVaue = stv.fMemLocale.OffsetVaue + tmpv.fMemLocale.OffsetVaue;
                        stv_l.fMemLocale.CodeDeclare = "#internal";
                        stv_l.fMemLocale.OffsetRelTo = MasterID;
                      } else if (tmpv.VarType.TypeCat == STTypeCat.tcUserFunction) {
                        STFunction fun = null;
                        if(tmpv.VarType is STFunNames) {
                          if((tmpv.VarType as STFunNames).HaveMutants) {
                            arg.Errors.ReportWarning(-1, string.Format(Messages.Generator_W00E, tmpv.VarType.PNazwa));
                          }
                          fun = (tmpv.VarType as STFunNames).ReturnFirstUserFunction();
                        }
                        if (fun == null) {
                          return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E007, tmpv.VarType.PNazwa)));
                        }
                        STIdentifier stv = fun.BrowseIdent(stv_l.Nazwa, arg.GlobalRoot, out oix);
                        if (stv == null) {
                          return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E029, stv_l.Nazwa, tmps)));
                        }
                        if (stv.fMemLocale == null) {
                          return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E02A, stv_l.Nazwa)));
                        }
                        stv_l.fMemLocale = new STVarLocale();
                        if (tmpv.fMemLocale == null) {
                          return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E02A, tmpv.Nazwa)));
                        }
                        stv_l.fMemLocale.OffsetVaue = stv.fMemLocale.OffsetVaue + tmpv.fMemLocale.OffsetVaue;
                        stv_l.fMemLocale.CodeDeclare = "#internal";
                        stv_l.fMemLocale.OffsetRelTo = MasterID;
                      } else if (tmpv.VarType.TypeCat == STTypeCat.tcStructType) {
                        STStructType st = tmpv.VarType as STStructType;
                        if (st == null) {
                          return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E046, tmpv.VarType.PNazwa)));
                        }
                        STIdentifier stv = st.BrowseIdent(stv_l.Nazwa, arg.GlobalRoot, out oix);
                        if (oix != 0) {
                          arg.Errors.ReportWarning(-1, string.Format(Messages.Generator_W00D, oix));
                        }
                        if (stv == null) {
                          return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E029, stv_l.Nazwa, tmps)));
                        }
                        if (stv.fMemLocale == null) {
                          return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E02A, stv_l.Nazwa)));
                        }
                        stv_l.fMemLocale = new STVarLocale();
                        if (tmpv.fMemLocale == null) {
                          return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E02A, tmpv.Nazwa)));
                        }
                        stv_l.fMemLocale.OffsetVaue = stv.fMemLocale.OffsetVaue + tmpv.fMemLocale.OffsetVaue;
                        stv_l.fMemLocale.CodeDeclare = "#internal";
                        stv_l.fMemLocale.OffsetRelTo = MasterID;
                      } else {
                        // Any other container category only warns (W00F); the location stays null,
                        // so error E02C follows just below.
                        arg.Errors.ReportWarning(-1, string.Format(Messages.Generator_W00F, STUtils.STTypeCatToString(tmpv.VarType.TypeCat), tmpv.PNazwa));
                      }
                    }
                  }
                  //getting address
                  if (stv_l.fMemLocale == null) {
                    return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E02C, stv_l.PNazwa)));
                  }

                  // An address relative to something other than MasterID normally warns. No
                  // warning is given for MMV, GARD and GAWR, for programs with Flags bit 1 when
                  // the variable has visibility bit vvGlobalShadow or is an array with bit vvGlobal, or when
                  // the matching system procedure parameter has bit 1024 and the variable has bit
                  // 16384.
                  if (stv_l.fMemLocale.OffsetRelTo != MasterID) {

                    bool warnIf = true;
                    warnIf &= (!vmi.InstrName.Equals(STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "MMV")));
                    warnIf &= (!vmi.InstrName.Equals(STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "GARD")));
                    warnIf &= (!vmi.InstrName.Equals(STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "GAWR")));
                    warnIf &= ( prgZadania == null || (
                      !CPD_Objs.HasBitSet(prgZadania.Flags, 1) ||
                      !CPD_Objs.HasBitSet(stv_l.VarVisibility, STVariable.vvGlobalShadow)) );
                    warnIf &= (prgZadania == null || (
                      !CPD_Objs.HasBitSet(prgZadania.Flags, 1) ||
                      !CPD_Objs.HasBitSet(stv_l.VarVisibility, STVariable.vvGlobal) ||
                      !(arg.GlobalRoot.GetCategoryType(stv_l.VarType) == CategoryType.ctARRAYType)
                    )
                    );
                    if (warnIf) {
                      if (vmi.InstrExec != null) {
                        STVMSysProc sProc = vmi.InstrExec as STVMSysProc;
                        if (sProc != null) {
                          // The system procedure parameter at the operand's own position i is
                          // consulted, so operand order is expected to match the parameter order.
                          STVariable vmiPrm = sProc.GetParameter(i);
                          if (CPD_Objs.HasBitSet(vmiPrm.VarVisibility, 1024) &&
                            CPD_Objs.HasBitSet(stv_l.VarVisibility, STVariable.vvGlobal)) {
                            warnIf = false;
                          }
                        }
                      }
                    }
                    if(warnIf) {
                      arg.Errors.ReportWarning(vmi.fSrcLineOffset, string.Format(Messages.Generator_W010, stv_l.PNazwa));
                    }
                  }
                  // The final operand code is the variable offset plus the operand's ExtraBias, in
                  // hex with the compiler width as digit count; for example, offset 0x23 with bias
                  // 2 gives 0x25.
                  wo.OperCode = STUtils.IntToHexEx(stv_l.fMemLocale.OffsetVaue + wo.ExtraBias, (int)arg.CompilerWidth, true);
                } else {
                  // A bound identifier that is not a variable, such as a type or function, cannot
                  // be given an address and fails with E02D.
                  return (arg.Errors.ReportError(-1, string.Format(Messages.Generator_E02D, wo.DumpData())));
                }
              } // solve address

            }
          }
        }
      }
      // True is returned only after every variable operand of every instruction has received an
      // address; each earlier failure returns immediately.
      return true;
    }

  }
}
