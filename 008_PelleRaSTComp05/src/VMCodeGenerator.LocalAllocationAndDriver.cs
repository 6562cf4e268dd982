/*
 * Lays out memory for the variables of POUs and programs and drives the whole code-generation
 * pass. AllocateLocalVarsEx dispatches to an optimized or a plain allocator. The plain allocators
 * walk a parent's members, give each variable an offset in a VMMemoryAllocator and sum the sizes
 * into the parent's size. They return 0 when every variable is placed, 1 when a type size is still
 * unknown and 2 when the area is full. BeginGenerateCodeEx gathers the programs that tasks call
 * and builds a dependency list of the types they need. It allocates those types in reverse
 * discovery order, retries deferred ones in ProceedUndefinedPOUs, and then runs the global, task
 * and code stages in a fixed order over the shared DataAlloc, CodeAlloc and CodeBlock fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PelleRa.SADlg;

namespace PelleRa.STComp05
{
    public partial class VMCodeGenerator
    {
        /// <summary>
        /// Places one variable stv inside Parent using the same steps as the loop body of
        /// AllocateLocalVarsExOld. The return code is 0, 1 or 2 with the same meaning as there.
        /// ParentAlloc is passed by ref so the caller keeps a running sum across calls. SessionIns
        /// must hold the variables already placed in the current pass, so that a return of 1 can
        /// clear their locations.
        /// </summary>
        private static int AllocateLocalVariablePhyAllocate(STIdentifier Parent, VMMemoryAllocator LocMap,
                List<STIdentifier> Unresolved, bool L_AlignLocalVarsToMultItSize, int MasterMult, LocationList Errors,
                ref int ParentAlloc, List<STVariable> SessionIns, STVariable stv)
        {
            // Categories whose size is expected to come from their type. Any other category only
            // raises warning W006, and allocation still goes on.
            STTypeCat[] LocalVarAlloCategories;

            if (stv.fMemLocale == null)     // allokacja lokalna
            {
                // A size of 0, or a missing asAllocated bit, means the variable has no usable size
                // yet, so it is copied from its type before placement.
                if (stv.fAllocSize == 0 || !CPD_Objs.HasBitSet((int)stv.fAllocated, (int)AllocStatus.asAllocated))
                {
                    LocalVarAlloCategories = new STTypeCat[] { STTypeCat.tcFunctionBlock, STTypeCat.tcUserFunction, STTypeCat.tcArrayType, STTypeCat.tcStructType, STTypeCat.tcStringType };
                    if (Array.IndexOf(LocalVarAlloCategories, stv.VarType.TypeCat) == -1)
                        Errors.ReportWarning(stv.fSrcLineOffset, string.Format(Messages.Generator_W006, stv.PNazwa, stv.VarTypeAsString));

                    if (stv.VarType.TypeCat == STTypeCat.tcUserFunction)
                    {
                        // For a user-function type, size and status come from the first user
                        // function that the STFunNames returns, not from the type entry itself.
                        STFunction RetSuitableFunction = (stv.VarType as STFunNames).ReturnFirstUserFunction();
                        stv.fAllocSize = RetSuitableFunction.fAllocSize;
                        stv.fAllocated = RetSuitableFunction.fAllocated;
                    }
                    else
                    {
                        stv.fAllocSize = stv.VarType.fAllocSize;
                        stv.fAllocated = stv.VarType.fAllocated;
                    }
                    // The size is still unknown after the copy, so the type has not been laid out
                    // yet. The type and Parent are each added to Unresolved once, and every
                    // variable placed in this session loses its location, so a later retry starts
                    // Parent from scratch.
                    if (stv.fAllocSize == 0 || !CPD_Objs.HasBitSet((int)stv.fAllocated, (int)AllocStatus.asAllocated))
                    {
                        if (Unresolved.IndexOf(stv.VarType) == -1)
                            Unresolved.Add(stv.VarType);
                        if (Unresolved.IndexOf(Parent) == -1)
                            Unresolved.Add(Parent);
                        foreach (STVariable iv in SessionIns)
                            iv.fMemLocale = null;
                        return 1;
                    }
                }
                // sprawdzanie wyrównania
                int start;
                // Alignment rule in this mode: FB, program and user-function types use 8, and
                // array, struct and string types use 4. Other types align to their own size,
                // raised to MasterMult when it is not -1. Example: a 2-byte INT with MasterMult 4
                // gets iMin 4. A 3-byte type with MasterMult -1 gets iMin 3, which raises W079 but
                // is still passed on as the alignment.
                if (L_AlignLocalVarsToMultItSize)       // program
                {
                    int iMin = stv.fAllocSize;
                    if (CPD_Objs.HasRequiedType(stv.VarType.TypeCat, STTypeCat.tcFunctionBlock, STTypeCat.tcProgram, STTypeCat.tcUserFunction))
                        iMin = 8;
                    else if (CPD_Objs.HasRequiedType(stv.VarType.TypeCat, STTypeCat.tcArrayType, STTypeCat.tcStructType, STTypeCat.tcStringType))
                        iMin = 4;
                    if (MasterMult != -1)
                        iMin = Math.Max(MasterMult, iMin);
                    if (iMin != 1 && iMin != 2 && iMin != 4 && iMin != 8)
                        Errors.ReportWarning(stv.fSrcLineOffset, string.Format(Messages.Parser_W079, stv.PNazwa, iMin));

                    // Asks the allocator for the lowest start address with room for fAllocSize at
                    // alignment iMin. If there is none, the result is error E015 and code 2, and
                    // variables placed earlier in this pass keep their locations.
                    if (!LocMap.GetMinAddrWithReqSize(stv.fAllocSize, out start, iMin))
                    {
                        Errors.ReportError(stv.fSrcLineOffset, string.Format(Messages.Generator_E015, stv.PNazwa, stv.fAllocSize));
                        return 2;
                    }
                }
                else                    // funkcja
                {
                    // Without alignment the first free range large enough is taken, so variables
                    // pack tightly.
                    if (!LocMap.GetMinAddrWithReqSize(stv.fAllocSize, out start))
                    {
                        Errors.ReportError(stv.fSrcLineOffset, string.Format(Messages.Generator_E015, stv.PNazwa, stv.fAllocSize));
                        return 2;
                    }
                }

                // A failed reservation only produces a warning, and the variable still receives
                // the start address.
                if (!LocMap.AllocAtAdress(start, stv.fAllocSize, true))
                    Errors.ReportWarning(stv.fSrcLineOffset, Messages.Generator_E004);
                // ParentAlloc adds raw sizes only, so it leaves out any alignment gaps between
                // variables.
                ParentAlloc += stv.fAllocSize;
                // The new location is an offset relative to Parent, not an absolute address.
                stv.fMemLocale = new STVarLocale();
                stv.fMemLocale.OffsetRelTo = Parent;
                stv.fMemLocale.OffsetVaue = start;
                SessionIns.Add(stv);
            }
            else // uplasowana
            {
                // The variable already has a location. Its size is counted and W007 is reported,
                // and its fixed range is reserved so later variables are placed around it. An
                // overlap gives W008.
                ParentAlloc += stv.fAllocSize;
                Errors.ReportWarning(stv.fSrcLineOffset, string.Format(Messages.Generator_W007, stv.PNazwa));
                if (!LocMap.AllocAtAdress(stv.fMemLocale.OffsetVaue, stv.fAllocSize, true))
                    Errors.ReportWarning(stv.fSrcLineOffset, string.Format(Messages.Generator_W008, stv.PNazwa));
            }
            return 0;
        }

        /// <summary>
        /// Uses the optimized allocator only when the OptimizeVarAlloc flag is set and Parent
        /// implements STIOptimizeAbility. In every other case the plain allocator runs with the
        /// same arguments.
        /// </summary>
        public int AllocateLocalVarsEx(STIdentifier Parent, STParser.ParserArguments arg,
                        VMMemoryAllocator LocMap, List<STIdentifier> Unresolved, bool L_AlignLocalVarsToMultItSize, int MasterMult)
        {
            if (CPD_Objs.HasBitSet(VMCodeGenFlags, VMCGflags.OptimizeVarAlloc) && (Parent is STIOptimizeAbility))
            {
                return AllocateLocalVarsEx2(Parent, arg, LocMap, Unresolved, L_AlignLocalVarsToMultItSize, MasterMult);
            }
            else
            {
                return AllocateLocalVarsExOld(Parent, arg, LocMap, Unresolved, L_AlignLocalVarsToMultItSize, MasterMult);
            }
        }

        /// <summary>
        /// Allocates every tcVariable member of Parent in LocMap in member order; members of other
        /// categories are skipped. It then corrects Parent.fAllocSize. Returns 1 as soon as one
        /// member's type is unresolved, and 2 when LocMap has no room.
        /// </summary>
        public int AllocateLocalVarsExOld(STIdentifier Parent, STParser.ParserArguments arg,
                        VMMemoryAllocator LocMap, List<STIdentifier> Unresolved, bool L_AlignLocalVarsToMultItSize, int MasterMult)
        {
            // deklaracja lokalna
            int ParentAlloc = 0;
            // Variables given a location in this call, kept so an early return of 1 can undo their
            // locations.
            List<STVariable> SessionIns = new List<STVariable>();
            // deklaracja wyliczanej programowej
            LocationList Errors = arg.Errors;
            foreach (STIdentifier ident in Parent.Members)
            {
                if (ident.TypeCat == STTypeCat.tcVariable)
                {
                    STVariable stv = ident as STVariable;
                    if (stv.fMemLocale == null)     // allokacja lokalna
                    {
                        // Size unknown: take it from the type. A user function supplies its first
                        // user function's size.
                        if (stv.fAllocSize == 0 || !CPD_Objs.HasBitSet((int)stv.fAllocated, (int)AllocStatus.asAllocated))
                        {
                            STTypeCat[] LocalVarAlloCategories = new STTypeCat[] { STTypeCat.tcFunctionBlock, STTypeCat.tcUserFunction, STTypeCat.tcArrayType, STTypeCat.tcStructType, STTypeCat.tcStringType };
                            if (Array.IndexOf(LocalVarAlloCategories, stv.VarType.TypeCat) == -1)
                                Errors.ReportWarning(stv.fSrcLineOffset, string.Format(Messages.Generator_W006, stv.PNazwa, stv.VarTypeAsString));

                            if (stv.VarType.TypeCat == STTypeCat.tcUserFunction)
                            {
                                STFunction RetSuitableFunction = (stv.VarType as STFunNames).ReturnFirstUserFunction();
                                stv.fAllocSize = RetSuitableFunction.fAllocSize;
                                stv.fAllocated = RetSuitableFunction.fAllocated;
                            }
                            else
                            {
                                stv.fAllocSize = stv.VarType.fAllocSize;
                                stv.fAllocated = stv.VarType.fAllocated;
                            }
                            // The type is still not laid out. Both the type and Parent are queued
                            // in Unresolved without duplicates, and the locations set in this call
                            // are cleared before returning 1.
                            if (stv.fAllocSize == 0 || !CPD_Objs.HasBitSet((int)stv.fAllocated, (int)AllocStatus.asAllocated))
                            {
                                if (Unresolved.IndexOf(stv.VarType) == -1)
                                    Unresolved.Add(stv.VarType);
                                if (Unresolved.IndexOf(Parent) == -1)
                                    Unresolved.Add(Parent);
                                foreach (STVariable iv in SessionIns)
                                    iv.fMemLocale = null;
                                return 1;
                            }
                        }
                        // sprawdzanie wyrównania
                        int start;
                        // Alignment: 8 for FB, program and user function, 4 for array, struct and
                        // string, otherwise the variable's own size. MasterMult raises it when it
                        // is not -1, and a value outside 1, 2, 4 and 8 triggers W079.
                        if (L_AlignLocalVarsToMultItSize)       // program
                        {
                            int iMin = stv.fAllocSize;
                            if (CPD_Objs.HasRequiedType(stv.VarType.TypeCat, STTypeCat.tcFunctionBlock, STTypeCat.tcProgram, STTypeCat.tcUserFunction))
                                iMin = 8;
                            else if (CPD_Objs.HasRequiedType(stv.VarType.TypeCat, STTypeCat.tcArrayType, STTypeCat.tcStructType, STTypeCat.tcStringType))
                                iMin = 4;
                            if (MasterMult != -1)
                                iMin = Math.Max(MasterMult, iMin);
                            if (iMin != 1 && iMin != 2 && iMin != 4 && iMin != 8)
                                Errors.ReportWarning(stv.fSrcLineOffset, string.Format(Messages.Parser_W079, stv.PNazwa,  iMin));

                            if (!LocMap.GetMinAddrWithReqSize(stv.fAllocSize, out start, iMin))
                            {
                                Errors.ReportError(stv.fSrcLineOffset, string.Format(Messages.Generator_E015, stv.PNazwa, stv.fAllocSize));
                                return 2;
                            }
                        }
                        else                    // funkcja
                        {
                            if (!LocMap.GetMinAddrWithReqSize(stv.fAllocSize, out start))
                            {
                                Errors.ReportError(stv.fSrcLineOffset, string.Format(Messages.Generator_E015, stv.PNazwa, stv.fAllocSize));
                                return 2;
                            }

                        }

                        // The offset is recorded even if the reservation fails, which is reported
                        // only as a warning.
                        if (!LocMap.AllocAtAdress(start, stv.fAllocSize, true))
                            Errors.ReportWarning(-1, Messages.Generator_E004);
                        ParentAlloc += stv.fAllocSize;
                        stv.fMemLocale = new STVarLocale();
                        stv.fMemLocale.OffsetRelTo = Parent;
                        stv.fMemLocale.OffsetVaue = start;
                        SessionIns.Add(stv);
                    }
                    else // uplasowana
                    {
                        // Pre-located variable: its size still counts toward ParentAlloc, and its
                        // range is reserved at the fixed offset.
                        ParentAlloc += stv.fAllocSize;
                        Errors.ReportWarning(-1, string.Format(Messages.Generator_W007, stv.PNazwa));
                        if (!LocMap.AllocAtAdress(stv.fMemLocale.OffsetVaue, stv.fAllocSize, true))
                            Errors.ReportWarning(-1, string.Format(Messages.Generator_W008, stv.PNazwa));
                    }
                }
            }
            // Parent had no declared size. In aligned mode the size is the span of the allocator,
            // max minus min address plus one, so gaps count. Example: min 0 and max 7 give 8,
            // while ParentAlloc for a 2-byte and a 4-byte variable would be 6. Without alignment
            // the plain sum is used.
            if (Parent.fAllocSize == 0) // korekta rozmiaru
            {
                if (L_AlignLocalVarsToMultItSize)
                    Parent.fAllocSize = LocMap.GetMaxAllocAdress() - LocMap.GetMinAllocAdress() + 1;
                else
                    Parent.fAllocSize = ParentAlloc;
            }
            else if (Parent.TypeCat == STTypeCat.tcStructType)
            {
                int mAdr;
                if (L_AlignLocalVarsToMultItSize)
                    mAdr = LocMap.GetMaxAllocAdress() - LocMap.GetMinAllocAdress() + 1;
                else
                    mAdr = Math.Max(Parent.fAllocSize, ParentAlloc);
                if (mAdr != Parent.fAllocSize)
                    Errors.ReportWarning(Parent.fSrcLineOffset, string.Format(Messages.Generator_W009, Parent.fAllocSize, mAdr, Parent.PNazwa));
                Parent.fAllocSize = Math.Max(Parent.fAllocSize, mAdr);
            }
            else
            {
                // Other parents with a declared size always get W009, even when both sizes match,
                // and then keep the larger of the two.
                Errors.ReportWarning(Parent.fSrcLineOffset, string.Format(Messages.Generator_W009, Parent.fAllocSize, ParentAlloc, Parent.PNazwa));
                Parent.fAllocSize = Math.Max(Parent.fAllocSize, ParentAlloc);
            }
            return 0;
        }

        /// <summary>
        /// Lays out a program's variables directly in the shared DataAlloc area rather than in a
        /// local map. Global-shadow variables reuse the location of the global of the same name.
        /// Return codes match AllocateLocalVarsExOld. On success the program's size is set and the
        /// asCalculated bit is added.
        /// </summary>
        public int AllocateProgramVarsWithDiscr(STProgram prg, STParser.ParserArguments arg, List<STIdentifier> Unresolved, bool L_AlignLocalVarsToMultItSize)
        {
            IdentRoot root = arg.GlobalRoot;
            LocationList Errors = arg.Errors;
            // deklaracja lokalna
            int ParentAlloc = 0;
            // Holds every variable given a location in this call, shadows included, so that a
            // return of 1 can clear them all.
            List<STVariable> Backup = new List<STVariable>();
            // deklaracja wyliczanej programowej
            for (int i = 0; i < prg.MembersCount; i++)
            {
                STIdentifier ident = prg.GetMember(i);
                if (ident.TypeCat == STTypeCat.tcVariable)
                {
                    STVariable stv = ident as STVariable;
                    if (stv == null)
                        Errors.ReportError(stv.fSrcLineOffset, string.Format(Messages.Generator_E016, stv.PNazwa));
                    // Shadow variable: looks up a variable global of the same Nazwa. It must exist
                    // at level 0, or E017 is reported with the found level. The variable is marked
                    // vvHiddenNoReportVariable and takes the global's location. When no global is
                    // found the location stays null and the variable falls into the local
                    // allocation branch below.
                    if (CPD_Objs.HasBitSet(stv.VarVisibility, STVariable.vvGlobalShadow))
                    {
                        int levelo;
                        STVariable glbVar = root.QueryGlobalNameType(stv.Nazwa, out levelo, STTypeCat.tcVariable) as STVariable;
                        // The error is reported; a missing global leaves the location unset.
                        if (glbVar == null || levelo != 0)
                            Errors.ReportError(prg.fSrcLineOffset, string.Format(Messages.Generator_E017, levelo));
                        CPD_Objs.SetBitSet(ref stv.VarVisibility, true, STVariable.vvHiddenNoReportVariable);
                        if (stv.fMemLocale != null)
                            Errors.ReportWarning(stv.fSrcLineOffset, string.Format(Messages.Generator_W00A, stv.PNazwa));
                        stv.fMemLocale = glbVar != null ? glbVar.fMemLocale : null;
                        Backup.Add(stv);
                    }
                    if (stv.fMemLocale == null)     // allokacja lokalna
                    {
                        // Same size resolution as in AllocateLocalVarsExOld. An unresolved type
                        // queues the type and prg, then clears every Backup location.
                        if (stv.fAllocSize == 0 || !CPD_Objs.HasBitSet((int)stv.fAllocated, (int)AllocStatus.asAllocated))
                        {
                            STTypeCat[] LocalVarAlloCategories = new STTypeCat[] { STTypeCat.tcFunctionBlock, STTypeCat.tcUserFunction, STTypeCat.tcArrayType, STTypeCat.tcStructType, STTypeCat.tcStringType };
                            if (Array.IndexOf(LocalVarAlloCategories, stv.VarType.TypeCat) == -1)
                                Errors.ReportWarning(stv.fSrcLineOffset, string.Format(Messages.Generator_W006, stv.PNazwa, stv.VarTypeAsString));

                            if (stv.VarType.TypeCat == STTypeCat.tcUserFunction)
                            {
                                STFunction RetSuitableFunction = (stv.VarType as STFunNames).ReturnFirstUserFunction();
                                stv.fAllocSize = RetSuitableFunction.fAllocSize;
                                stv.fAllocated = RetSuitableFunction.fAllocated;
                            }
                            else
                            {
                                stv.fAllocSize = stv.VarType.fAllocSize;
                                stv.fAllocated = stv.VarType.fAllocated;
                            }
                            if (stv.fAllocSize == 0 || !CPD_Objs.HasBitSet((int)stv.fAllocated, (int)AllocStatus.asAllocated))
                            {
                                if (Unresolved.IndexOf(stv.VarType) == -1)
                                    Unresolved.Add(stv.VarType);
                                if (Unresolved.IndexOf(prg) == -1)
                                    Unresolved.Add(prg);
                                foreach (STVariable iv in Backup)
                                    iv.fMemLocale = null;
                                return 1;
                            }
                        }

                        // sprawdzanie wyrównania
                        int start;
                        // Here alignment is 8 for FB, program and user function, 4 for struct,
                        // array and string, otherwise the variable's own size. No MasterMult and
                        // no W079 check apply.
                        if (L_AlignLocalVarsToMultItSize)       // program
                        {
                            int iMin = stv.fAllocSize;
                            if (CPD_Objs.HasRequiedType(stv.VarType.TypeCat, STTypeCat.tcFunctionBlock, STTypeCat.tcProgram, STTypeCat.tcUserFunction))
                                iMin = 8;
                            else if (CPD_Objs.HasRequiedType(stv.VarType.TypeCat, STTypeCat.tcStructType, STTypeCat.tcArrayType, STTypeCat.tcStringType))
                                iMin = 4;
                            // sprawdzanie wyrównania
                            if (!DataAlloc.GetMinAddrWithReqSize(stv.fAllocSize, out start, iMin))
                            {
                                Errors.ReportError(stv.fSrcLineOffset, string.Format(Messages.Generator_E015, stv.PNazwa, stv.fAllocSize));
                                return 2;
                            }
                        }
                        else                    // funkcja
                        {
                            if (!DataAlloc.GetMinAddrWithReqSize(stv.fAllocSize, out start))
                            {
                                Errors.ReportError(stv.fSrcLineOffset, string.Format(Messages.Generator_E015, stv.PNazwa, stv.fAllocSize));
                                return 2;
                            }

                        }

                        // The offset is relative to prg but is reserved in the global DataAlloc
                        // map, so it must not collide with global data.
                        if (!DataAlloc.AllocAtAdress(start, stv.fAllocSize, true))
                            Errors.ReportWarning(-1, Messages.Generator_E004);
                        ParentAlloc += stv.fAllocSize;
                        stv.fMemLocale = new STVarLocale();
                        stv.fMemLocale.OffsetRelTo = prg;
                        stv.fMemLocale.OffsetVaue = start;
                        Backup.Add(stv);
                    }
                    else // uplasowana
                    {
                        // Located variables count toward the program size. Only non-shadow ones
                        // get W007 and a reservation, because a shadow's range already belongs to
                        // its global.
                        ParentAlloc += stv.fAllocSize;
                        if (!CPD_Objs.HasBitSet(stv.VarVisibility, STVariable.vvGlobalShadow))
                        {
                            Errors.ReportWarning(stv.fSrcLineOffset, string.Format(Messages.Generator_W007, stv.PNazwa));
                            if (!DataAlloc.AllocAtAdress(stv.fMemLocale.OffsetVaue, stv.fAllocSize, true))
                                Errors.ReportWarning(stv.fSrcLineOffset, string.Format(Messages.Generator_W008, stv.PNazwa));
                        }
                    }
                }
            }

            // The program size is the plain sum of variable sizes. A declared size is kept only if
            // it is larger, and W009 is always reported in that case.
            if (prg.fAllocSize == 0) // korekta rozmiaru
            {
                prg.fAllocSize = ParentAlloc;
            }
            else
            {
                Errors.ReportWarning(prg.fSrcLineOffset, string.Format(Messages.Generator_W009, prg.fAllocSize, ParentAlloc, prg.PNazwa));
                prg.fAllocSize = Math.Max(prg.fAllocSize, ParentAlloc);
            }

            // The bit is OR-ed in, so any status bits already set are kept.
            prg.fAllocated |= AllocStatus.asCalculated;

            return 0;
        }

        /// <summary>
        /// Runs the generator and turns MaximumErrorsReachedException into one more error item at
        /// location 0, returning false instead of throwing.
        /// </summary>
        public virtual bool BeginGenerateCode(STParser.ParserArguments arg)
        {
            try
            {
                return BeginGenerateCodeEx(arg);
            }
            catch (MaximumErrorsReachedException)
            {
                arg.Errors.Items.Add(new LocationInfo(0, Messages.Utils_E001, CompilerReport.crError));
                return false;
            }
        }

        /// <summary>
        /// Order of stages: dependency types are allocated and their deferred ones retried, then
        /// globals are allocated and initialized. Programs are then laid out and retried, task
        /// space reserved, directives expanded, and task and POU code generated. VMI call addresses
        /// are checked and labels computed last. Each failing stage reports its own error and
        /// stops. The result is true only when no error was recorded anywhere.
        /// </summary>
        public bool BeginGenerateCodeEx(STParser.ParserArguments arg)
        {
            // inicjalizacja pamięci danych
            if (arg.CompilerWidth == STParser.ParserArguments.PointerWidth.pw32bit)
            {
                DataAlloc = new VMMemoryAllocator(Max32bM_GlobalAreaData);
                CodeAlloc = new VMMemoryAllocator(Max32bM_GlobalAreaCode);
                CodeBlock = new VMMemoryBlock(Max32bM_GlobalAreaCode);
            }
            //
            List<STProgram> prg_Code = new List<STProgram>();
            IdentRoot root = arg.GlobalRoot;
            // Index of user functions, FBs, programs and tasks; only the task part is read here,
            // the rest is passed on to later stages.
            RootElementIndex re_index = root.MakeRootIndex(STTypeCat.tcUserFunction, STTypeCat.tcFunctionBlock, STTypeCat.tcProgram, STTypeCat.tcTask);
            // przeszukanie tasków oraz stworzenie listy wszytkich wywoływanych programów
            foreach (STTask tsk in re_index.tskIndex)
            {
                // Loops to CallProgram.Count but reads CallPrgData, so CallPrgData needs at least
                // that many entries. Each called program type is collected once.
                for (int i = 0; i < tsk.CallProgram.Count; i++)
                {
                    STVariable stv = tsk.CallPrgData[i];
                    STProgram _prg = stv.VarType as STProgram;
                    if (prg_Code.IndexOf(_prg) == -1)
                        prg_Code.Add(_prg);
                }
            }
            // przeszukanie zmiennych globalnych
            List<STIdentifier> dependencyList = new List<STIdentifier>(prg_Code.Count);
            // The dependency list starts with the called programs so their members get expanded
            // below.
            dependencyList.AddRange(prg_Code.ToArray());
            foreach (STIdentifier ident in arg.GlobalRoot.GetGlobalVarList())
                if (ident.TypeCat == STTypeCat.tcVariable)
                {
                    STVariable stv = ident as STVariable;
                    // Only globals whose VarVisibility passes HasBitSet with mask 16392 add their
                    // types to the list.
                    if (CPD_Objs.HasBitSet(stv.VarVisibility, 16392))
                        ProceedBuildDependencyList(ident, dependencyList);
                }

            // rekurencyjne przeszukanie zbudowanej ostatnio listy
            for (int i = 0; i < dependencyList.Count; i++)
            {
                // The list grows while it is walked, so entries added now are visited later, which
                // yields the transitive closure. IndexOf checks keep duplicates out.
                STIdentifier iid = dependencyList[i];
                int rslt = ProceedBuildDependencyList(iid, dependencyList);
                // Built-ins give -1 and are dropped. i is stepped back so the entry that moves
                // into slot i is not skipped. Their members are still scanned below because iid is
                // held locally.
                if (rslt == -1) // usunięcie wbudowanych z listy
                {
                    dependencyList.RemoveAt(i);
                    i--;
                }
                // jeżeli to jest złożony typ to elementy też są dodatkowo sprawdzane
                if (iid.Members != null)
                    foreach (STIdentifier ide in iid.Members)
                        ProceedBuildDependencyList(ide, dependencyList);
            }
            // dependencyList zawiera teraz wszystkie elementy potrzebne do poprawnego działania programu
            // sortowanie do postaci drzewa, gdzie korzenie będą dostępne najpóźniej
            foreach (STProgram prg in prg_Code)
                dependencyList.Remove(prg);
            // After the programs are removed, reversing puts the deepest dependencies first.
            // Example: discovery order struct S, array A, FB F becomes F, A, S, so F has a size
            // before A is laid out.
            dependencyList.Reverse();
            // The overlap map is built only when variable allocation is optimized. If it fails,
            // generation stops with E04B.
            if (CPD_Objs.HasBitSet(VMCodeGenFlags, VMCGflags.OptimizeVarAlloc) && !CreateVariablesOverlapMap(arg))
                return arg.Errors.ReportError(-1, Messages.Generator_E04B);

            //
            List<STIdentifier> UndefinedPOUs = new List<STIdentifier>();
            // The local map size comes from user configuration for 32-bit width, defaulting to
            // Max32bM_LocalAreaData, and is 65536 otherwise. One loc_map is shared by all later
            // AllocateLocallyType calls.
            uint max32bmLocalAreaData;
            if (arg.CompilerWidth == STParser.ParserArguments.PointerWidth.pw32bit)
            {
                max32bmLocalAreaData = (uint)PelleRa.SADlg.ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.STComp05.Max32bM_LocalAreaData", (int)Max32bM_LocalAreaData);
            }
            else
            {
                max32bmLocalAreaData = 65536;
            }
            VMMemoryAllocator loc_map = new VMMemoryAllocator(max32bmLocalAreaData);
            //
            #region Alokacja obiektów wymaganych dla funkcji
            for (int i = 0; i < dependencyList.Count; i++)
            {
                STIdentifier iid = dependencyList[i];
                // Results 0 and 1 both move on to the next entry; what AllocateLocallyType left in
                // UndefinedPOUs is retried after the loop. Any other result stops generation with
                // E053.
                int rslt = AllocateLocallyType(arg, iid, loc_map, UndefinedPOUs);
                switch (rslt)
                {
                    case 0:
                        continue;
                    case 1:
                        continue;
                    default:
                        return arg.Errors.ReportError(iid.fSrcLineOffset, string.Format(Messages.Generator_E053, iid.PNazwa));
                }
            }
            //
            if (!ProceedUndefinedPOUs(UndefinedPOUs, arg, loc_map))
                return false;
            #endregion
            //
            if (!AllocateGlobalVars(arg))
                return arg.Errors.ReportError(-1, Messages.Generator_E018);
            // zainicjalizowanie zmiennych globalnych oraz lokalnych dla programów
            if (!InitializeGlobalVariables(arg))
                return arg.Errors.ReportError(-1, Messages.Generator_E019);

            // zaalokowanie przestrzeni zmiennych dla wszystkich programów i dodanie ich do listy funkcji
            // ponowna allokacja lokalnych w programie
            foreach (STProgram prg in prg_Code)
                AllocateLocallyType(arg, prg, loc_map, UndefinedPOUs);
            //
            if (!ProceedUndefinedPOUs(UndefinedPOUs, arg, loc_map))
                return false;
            //
            // zarezerwowanie zmiennych systemowych taskow (czas i zmienne programowe) - przed programami !!!
            if (!AllocateSpaceForTasks(re_index, arg))
                return arg.Errors.ReportError(-1, Messages.Generator_E01B);

            //
            if (!ExpandDirectives(re_index, arg))
                return arg.Errors.ReportError(-1, Messages.Generator_E04E);

            // wygenerowanie kodu dla zarezerwowanych programów taskow
            if (!PrepareCodeForTasks(re_index, arg))
                return arg.Errors.ReportError(-1, Messages.Generator_E01C);
            // wygenerowanie kodu zarezerwowanych isntrukcji programow uzytkownika
            if (!PrepareCodeForPOUs(re_index, arg))
                return arg.Errors.ReportError(-1, Messages.Generator_E01D);
            // sprawdzenie poprawości adresów wywołań VMI
            if (!ChcekVMICalls(arg, GlobalCodeInstr))
                return arg.Errors.ReportError(-1, Messages.Generator_E01E);
            // policzeneie etykiet skokowych identyfikujących cel skoku
            if (!ComputeLabels(GlobalCodeInstr, arg))
                return arg.Errors.ReportError(-1, Messages.Generator_E01F);
            //
            return !arg.Errors.HasErrors();
        }

        /// <summary>
        /// Retries deferred POUs until no further progress is made. A success may unblock entries
        /// before it, so the index goes back to 0 each time. Returns true only when the list ends
        /// up empty.
        /// </summary>
        private bool ProceedUndefinedPOUs(List<STIdentifier> UndefinedPOUs, STParser.ParserArguments arg,
                                                    VMMemoryAllocator loc_map)
        {
            int i = 0;
            while (i < UndefinedPOUs.Count)
            {
                STIdentifier iid = UndefinedPOUs[i];
                int rslt = AllocateLocallyType(arg, iid, loc_map, UndefinedPOUs);
                switch (rslt)
                {
                    case 0:
                        // Restarting at 0 means the loop ends only after a pass in which every
                        // remaining entry returns 1.
                        i = 0;
                        continue;
                    case 1:
                        i++;
                        continue;
                    default:
                        // Codes other than 0 and 1 abort with E00A, which includes the code.
                        return arg.Errors.ReportError(iid.fSrcLineOffset, string.Format(Messages.Generator_E00A, iid.PNazwa, rslt));
                }
            }
            // Still-deferred entries form a dependency that cannot be resolved. They are listed as
            // in "E054A, B", then marked with hint H001 for the first and H002 for the rest, and
            // E055 is returned.
            if (UndefinedPOUs.Count > 0)
            {
                StringBuilder sb = new StringBuilder(Messages.Generator_E054);
                i = 0;
                while (i < UndefinedPOUs.Count)
                {
                    sb.Append(UndefinedPOUs[i].PNazwa);
                    i++;
                    if (i < UndefinedPOUs.Count)
                        sb.Append(", ");
                }
                arg.Errors.ReportError(-1, sb.ToString());
                for (i = 0; i < UndefinedPOUs.Count; i++)
                {
                    STIdentifier sti = UndefinedPOUs[i];
                    if (i == 0)
                        arg.Errors.ReportHint(sti.fSrcLineOffset, string.Format(Messages.Generator_H001, sti.PNazwa));
                    else
                        arg.Errors.ReportHint(sti.fSrcLineOffset, string.Format(Messages.Generator_H002, sti.PNazwa));
                }
                return arg.Errors.ReportError(-1, Messages.Generator_E055);
            }
            else
                UndefinedPOUs.Clear();
            return true;
        }

        /// <summary>
        /// metoda rekurencyjna do tworzenia listy programow niezbednych wykonania
        /// </summary>
        private int ProceedBuildDependencyList(STIdentifier ident, List<STIdentifier> dependencyList)
        {
            // Adds only the direct entries for one identifier, and the caller's loop provides the
            // depth. It returns -1 for built-in, string, system and namespace categories, 0 when
            // the identifier was handled, and -2 for any category not listed.
            switch (ident.TypeCat)
            {
                case STTypeCat.tcBuildInType:
                case STTypeCat.tcStringType:
                case STTypeCat.tcBuildInFunction:
                case STTypeCat.tcSysProc:
                case STTypeCat.tcNamespace:
                    return -1;
                case STTypeCat.tcUserFunction:
                case STTypeCat.tcStructType:
                case STTypeCat.tcFunctionBlock:
                case STTypeCat.tcProgram:
                    if (dependencyList.IndexOf(ident) == -1)
                        dependencyList.Add(ident);
                    return 0;
                // A variable adds its type, not the variable itself.
                case STTypeCat.tcVariable:
                    if (ident is STVariable)
                    {
                        STVariable stv = ident as STVariable;
                        if (dependencyList.IndexOf(stv.VarType) == -1)
                            dependencyList.Add(stv.VarType);
                    }
                    return 0;
                // An array adds itself and its element type TypeOf, so the element type is laid
                // out before the array once the list is reversed.
                case STTypeCat.tcArrayType:
                    if (dependencyList.IndexOf(ident) == -1)
                        dependencyList.Add(ident);
                    if (ident is STArrayType)
                    {
                        STArrayType acs = ident as STArrayType;
                        if (dependencyList.IndexOf(acs.TypeOf) == -1)
                            dependencyList.Add(acs.TypeOf);
                    }
                    return 0;
                // Unlisted categories get -2, which the caller does not treat as removable, so
                // they stay in the list.
                default:
                    return -2;
            }
        }

    }
}
