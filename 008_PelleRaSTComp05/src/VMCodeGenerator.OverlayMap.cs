/*
 * Builds the variable overlay map of one program unit. CreatePOUOvrMap picks the mergeable members
 * and cuts the body code into contexts at labels and after jump or return instructions, recording
 * where each variable is used. It then drops every variable used in more than one context and
 * links the rest into a VarOvrMappingNode tree, which it stores back through SetOptOverlayMap.
 * DetermineTempExclVar decides, inside one context, whether a variable's span of use overlaps any
 * other variable. Debug-only helpers print the contexts and check type CRCs for duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelleRa.Public;

namespace PelleRa.STComp05
{
    public partial class VMCodeGenerator
    {
        /// <summary>
        /// These are public static fields, not constants, so other code can change the limits at
        /// run time.
        /// </summary>
        public static uint Max32bM_GlobalAreaCode = 0x4000000; //Pamiêæ VM obs³ugiwane przez PelleRa dla GlbCode
        public static uint Max32bM_GlobalAreaData = 0x4000000; //Pamiêæ VM obs³ugiwane przez PelleRa dla GlbData
        public static uint Max32bM_LocalAreaData = 0x100000; //Pamiêæ VM obs³ugiwane przez PelleRa dla LocData

        #region Variable overlay mapping functions
        /// <summary>
        /// One straight-line context of body code. It holds the labels that start it (or a
        /// generated name), the instructions in it, and each use of a tracked variable paired with
        /// that instruction's index in fBodyCode.
        /// </summary>
        public class CtxFlowVars
        {
            public List<string> InstrGroupLabels;
            public List<CustomizedKeyValPair<STVariable, int>> UsedVars;
            public List<VMInstruction> ContainedCode;

            public CtxFlowVars()
            {
                InstrGroupLabels = new List<string>();
                UsedVars = new List<CustomizedKeyValPair<STVariable, int>>();
                ContainedCode = new List<VMInstruction>();
            }
        }
        /// <summary>
        /// Create optimized POU variable overlay map
        /// </summary>
        /// <param name="arg">ParserArguments structure</param>
        /// <param name="MasterStub">internal working object</param>
        /// <returns>false when not all regions can be optimized due to internal compiler error</returns>
        public bool CreatePOUOvrMap(STParser.ParserArguments arg, STIOptimizeAbility MasterStub)
        {
            /* General ideas
             * 
             * 1. Create contexts for variable inspection
             * 2. Remove internal only variables used in current context
             *    when used in other context
             * 3. Create variable overlap partial order (POOrder)
             * 
             */
            STVariable Var;
            PelleRa.STComp05.STIdentifier me = MasterStub.GetThisMasterID();
            Dictionary<string, STVariable> localvar = new Dictionary<string, STVariable>();

            // Names must be unique here, since Dictionary.Add throws on a repeated key. Operand
            // names are later matched with the default comparer, which is case-sensitive.
            foreach (STIdentifier elem in me.Members)
            {
                Var = elem as STVariable;
                if (Var != null)
                {
                    // Only variables with bit vvMergeableVariable set and bit vvVariableReplacedConst clear take part in
                    // overlaying; every other member keeps its own memory.
                    if (
                        CPD_Objs.HasBitSet(Var.VarVisibility, STVariable.vvMergeableVariable) &&
                        !CPD_Objs.HasBitSet(Var.VarVisibility, STVariable.vvVariableReplacedConst)
                        )
                    {
                        localvar.Add(Var.Nazwa, Var);
                    }
                }
            }

            List<CtxFlowVars> contexts = new List<CtxFlowVars>();
            CtxFlowVars actctx = null;
            int coui = 0; //current operation index
            {
                VMInstruction curinstr;
                bool contextfinished = true;
                // Instructions after which control may leave the straight line. Both the plain and
                // the $VMSYS-qualified spellings are listed, and they are matched without case.
                string[] flowinstr = new string[]
                {
                    "$VMSYS.JMP",
                    "$VMSYS.JZ",
                    "$VMSYS.JNZ",
                    "$VMSYS.JR",
                    "$VMSYS.JRN",
                    "$VMSYS.JRZ",
                    "$VMSYS.RETURN",
                    "$VMSYS.JNUL",
                    "JMP",
                    "JZ",
                    "JNZ",
                    "JR",
                    "JRN",
                    "JRZ",
                    "RETURN",
                    "JNUL"
                };

                if (me.fBodyCode != null)
                {
                    for (; coui < me.fBodyCode.InstrLst.Count; coui++)
                    {
                        //Go to next instruction code
                        curinstr = me.fBodyCode.InstrLst[coui];
                        // A run of consecutive labels opens a single context, so several labels at
                        // the same spot share it.
                        if ((curinstr.InstrType == VMInstrType.itLabel)) //New labels! Sync to one ctx.
                        {
                            actctx = new CtxFlowVars();
                            contexts.Add(actctx);
                            contextfinished = false;
                            // now consume all labels
                            for (; (coui < me.fBodyCode.InstrLst.Count) && (me.fBodyCode.InstrLst[coui].InstrType == VMInstrType.itLabel); coui++)
                            {
                                actctx.InstrGroupLabels.Add(me.fBodyCode.InstrLst[coui].InstrName);
                                actctx.ContainedCode.Add(me.fBodyCode.InstrLst[coui]);
                            }

                            // Set the instruction to new value if there are some still available
                            if (coui < me.fBodyCode.InstrLst.Count)
                            {
                                // coui now points at the first non-label, which is handled below
                                // in this same pass; the loop's increment then moves past it. If
                                // the labels run to the end, curinstr is still a label and nothing
                                // more is done.
                                curinstr = me.fBodyCode.InstrLst[coui];
                            }
                        }
                        if (curinstr.InstrType == VMInstrType.itOperation) //Inside context, just register used variables.
                        {
                            // An operation after a jump or return, with no label between them,
                            // starts an unnamed context called <unit>.$UnnamedCtx.<index>.
                            if (contextfinished)
                            {
                                actctx = new CtxFlowVars();
                                contexts.Add(actctx);
                                contextfinished = false;
                                actctx.InstrGroupLabels.Add(string.Format("{1}.$UnnamedCtx.{0}", coui, me.PNazwa));
                            }
                            actctx.ContainedCode.Add(curinstr);

                            foreach (VMOperand maybevar in curinstr.Operands)
                            {
                                // Only ID operands that name a tracked variable count. A variable
                                // used twice in one instruction is recorded twice with the same
                                // index.
                                if ((maybevar.OperType == VMOperandType.ID) && localvar.TryGetValue(maybevar.OperName, out Var))
                                {
                                    actctx.UsedVars.Add(new CustomizedKeyValPair<STVariable, int>(Var, coui));
                                }
                            }
                            // The jump itself stays in the current context; the next operation
                            // starts a new one.
                            if (STUtils.IsInStringArray(curinstr.InstrName, flowinstr, StringComparison.OrdinalIgnoreCase))
                            {
                                contextfinished = true;
                            }
                        }
                    }
                }

                // go through each context and remove all used temporary allocated variables that you
                // find later in next context
                for (coui = 0; coui < contexts.Count; coui++)
                {
                    int chj;
                    bool Modified;
                    STVariable tempvar = null;
                    List<STVariable> shared = new List<STVariable>();
                    CtxFlowVars contA, contB;

                    // Compares context coui with each later one. Every use of a shared variable is
                    // removed from the later context and the variable is noted in shared. Example:
                    // x used in contexts 0 and 2 is removed from 2 here and from 0 below, so it
                    // stays in no context and never enters the map.
                    chj = coui + 1;
                    Modified = false;
                    contA = contexts[coui];
                    for (; chj < contexts.Count; chj++)
                    {
                        contB = contexts[chj];
                        for (int i = 0; i < contA.UsedVars.Count; i++)
                        {
                            tempvar = contA.UsedVars[i].Key;
                            int j = 0;

                            while (j < contB.UsedVars.Count)
                            {
                                if (tempvar == contB.UsedVars[j].Key)
                                {
                                    contB.UsedVars.RemoveAt(j);
                                    Modified = true;
                                    shared.Add(tempvar);
                                    continue;
                                }
                                j++;
                            }
                        }
                    }

                    // remove variable from previous context if it is not used in new context
                    if (Modified)
                    {
                        // shared holds every variable that was found in a later context, and each
                        // of them is removed from contA here.
                        chj = 0;
                        while (chj < contA.UsedVars.Count)
                        {
                            if (shared.Contains(contA.UsedVars[chj].Key))
                            {
                                contA.UsedVars.RemoveAt(chj);
                                continue;
                            }
                            chj++;
                        }
                    }
                }

                // Each context hangs its chain off this shared root. Every variable still listed
                // in a context is used in no other context.
                var overlaymaptree = VarOvrMappingNode<VarOvrMappingStub>.MakeVirtualRoot();
                for (coui = 0; coui < contexts.Count; coui++)
                {
                    CtxFlowVars ctx;
                    var temp = VarOvrMappingNode<VarOvrMappingStub>.MakeVirtualRoot();
                    var temp2 = overlaymaptree;
                    var used = new List<STVariable>();
                    ctx = contexts[coui];
                    // used keeps only the first occurrence of each variable. Repeated uses matter
                    // only to DetermineTempExclVar.
                    foreach (var item in ctx.UsedVars)
                    {
                        if (!used.Contains(item.Key))
                        {
                            used.Add(item.Key);
                            // filter variables that are local only, that is they do not overlay with any other in document
                            if (DetermineTempExclVar(ctx, item.Key))
                            {
                                // Exclusive variables become siblings under temp, because the
                                // result of temp.AddChild is not kept.
                                temp.AddChild(item.Key);
                            }
                            else
                            {
                                // Overlapping variables are chained: each AddChild result becomes
                                // the parent of the next, so the order follows first use in the
                                // context.
                                temp2 = temp2.AddChild(item.Key);
                            }
                        }
                    }
                    // Add excl vars also, before everything other
                    if (temp.Children.Count > 0)
                    {
                        // temp, holding the exclusive variables, is attached through AddRoot to
                        // the last node of this context's chain, or to the shared root when the
                        // chain is empty.
                        temp2 = temp2.AddRoot(temp);
                    }
                }

                // The map is stored even when no contexts or variables were found.
                MasterStub.SetOptOverlayMap(overlaymaptree);
                
            }
            return true;
        }

        /// <summary>
        /// Finds the lowest and highest instruction index at which vr is used in ctx. It returns
        /// false if any other variable is used at an index inside that span. Example: vr at 10 and
        /// 14 with y at 12 gives false; y at 15 gives true. If vr is absent from ctx, the span is
        /// empty and the result is true.
        /// </summary>
        public bool DetermineTempExclVar(CtxFlowVars ctx, STVariable vr)
        {
            int mind = int.MaxValue;
            int maxd = int.MinValue;
            CustomizedKeyValPair<STVariable, int> ils;
            
            for (int i = 0; i < ctx.UsedVars.Count; i++)
            {
                ils = ctx.UsedVars[i];
                if (ils.Key == vr)
                {
                    if (mind > ils.Value)
                    {
                        mind = ils.Value;
                    }
                    if (maxd < ils.Value)
                    {
                        maxd = ils.Value;
                    }
                }
            }
            for (int i = 0; i < ctx.UsedVars.Count; i++)
            {
                ils = ctx.UsedVars[i];
                if ((ils.Key != vr) && (ils.Value >= mind) && (ils.Value <= maxd))
                {
                    // good, variable is being used in overlaying context, exit
                    return false;
                }
            }
            // ok, no overlay detected, we can add variable as temporary and internal only
            return true;
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds without DEBUG.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void DumpContexts(List<CtxFlowVars> contexts)
        {
            foreach (CtxFlowVars cfv in contexts)
            {
                Console.WriteLine("Context labels: {0}\n------------------------------", string.Join("\n", cfv.InstrGroupLabels.ToArray()));
                Console.WriteLine("Containded code:");
                foreach (VMInstruction ins in cfv.ContainedCode)
                {
                    Console.WriteLine(ins.InstrToText);
                }
                Console.WriteLine("------------------------------\nUsed vars:");
                foreach (CustomizedKeyValPair<STVariable, int> curused in cfv.UsedVars)
                {
                    Console.WriteLine("\"{0}\" @ {1}", curused.Key.Nazwa, curused.Value);
                }
                Console.WriteLine("==============================");
            }
        }
        #endregion

        /// <summary>
        /// Test only
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void PrintTypeEntropy(STParser.ParserArguments arg)
        {
            // Prints each custom type's CRC as hex and flags types whose CRC is not calculated or
            // repeats one already seen. sorter keeps the first type seen with each CRC.
            List<STAbstractType> no = arg.GlobalRoot.GetTreeCustomTypes();
            Dictionary<string, string> sorter = new Dictionary<string, string>();
            STTypeDescriptor vb;
            string Temp, TmpName;
            foreach (STAbstractType item in no)
            {
                vb = item.GetTypeDescriptor();
                if (vb.status != AllocStatus.asCalculated)
                {
                    Console.WriteLine(string.Format("!!!Type {0} has not CRC calculated",item.PNazwa));
                }
                else
                {
                    Temp = STUtils.PrintCRCHex(vb.value);
                    if (sorter.TryGetValue(Temp, out TmpName))
                    {
                        Console.WriteLine(string.Format("!!!Type {0} already have CRC 0x{2} which is the same as for {1} type",TmpName,item.PNazwa,Temp));
                    }
                    else
                    {
                        sorter.Add(Temp, item.PNazwa);
                        Console.WriteLine(string.Format("Adding CRC 0x{0} for type {1}", Temp, item.PNazwa));
                    }
                }
            }

        }


    }
}
