/*
 * Holds an ordered list of VM instructions for the code generator and renders it. Entries are
 * plain instructions parsed from text by Add, comments, source-location markers from the begin and
 * end source-info methods, and embedded source lines that AddSourceText inserts right after a
 * begin marker. A begin marker gets its name only in FillBeginSourceCodeInfo, and
 * RemoveOrphanedSourceCodeInfo drops markers and source lines whose name is still empty, so that
 * pass belongs after the filling. The list is then written out as a column listing, an addressed
 * listing, library source or XML, using addresses and sizes supplied by each instruction.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace PelleRa.STComp05
{
    [Serializable]
    public class VMInstrList
    {
        /// <summary>
        /// Backing list. The order of entries is the emitted order, and AddSourceText and
        /// EliminateIdent rely on indexes into it.
        /// </summary>
        public List<VMInstruction> InstrLst;

        public VMInstrList()
        {
            InstrLst = new List<VMInstruction>();
        }
        public int Count
        {
            get { return InstrLst.Count; }
        }
        public void AddInstr(VMInstruction pInstr)
        {
            InstrLst.Add(pInstr);
        }
        public void Clear()
        {
            InstrLst.Clear();
        }
        public void AddComment(string strTekst)
        {
            VMInstruction insC = new VMInstruction();
            insC.InstrType = VMInstrType.itComment;
            insC.InstrName = strTekst;
            InstrLst.Add(insC);
        }
        /// <summary>
        /// Splits at spaces and commas. The token at position 0 names the instruction, and later
        /// non-empty tokens become operands, each split at '/' into name and code. Example: "MOV
        /// a/1, b" yields the tokens MOV, a/1, an empty token and b, so the name is MOV and the
        /// operands are (a, 1) and (b, empty). Because the name comes only from position 0, a
        /// leading separator leaves it unset, and any part after a second '/' is dropped.
        /// </summary>
        public void Add(string strTekst)
        {
            string strTemp = strTekst;
            string[] strTmpXcxTab = strTemp.Split(new char[] { ' ', ',' });
            VMInstruction insC = new VMInstruction();
            int CmdNr;
            for (CmdNr = 0; CmdNr < strTmpXcxTab.Length; CmdNr++)
            {
                string strInst = strTmpXcxTab[CmdNr].Trim();
                if (strInst.Length != 0)
                {
                    int pls = strInst.IndexOf('/');
                    string strInsXCD;
                    if (pls >= 0)
                    {
                        string[] vars = strInst.Split(new char[] { '/' });
                        strInst = vars[0];
                        strInsXCD = vars[1];
                    }
                    else
                    {
                        strInsXCD = string.Empty;
                    }
                    if (CmdNr == 0)
                    {
                        insC.InstrName = strInst;
                        insC.InstrCode = strInsXCD;
                    }
                    else
                    {
                        insC.Operands.Add(new VMOperand(strInst, strInsXCD));
                    }
                }
            }
            if (strTmpXcxTab.Length > 0)
            {
                AddInstr(insC);
            }
        }
        /// <summary>
        /// Adds a location marker that carries the token's position and line but no name. Keep the
        /// returned instance to pass to FillBeginSourceCodeInfo and AddSourceText later.
        /// </summary>
        public VMInstruction AddBeginSourceCodeInfo(BasicToken start, SrcCodeInfo info)
        {
            VMInstruction insC = new VMInstruction(false);
            insC.InstrType = VMInstrType.itLocationPtr;
            insC.Pozycja = start.Pozycja;
            insC.fSrcLineOffset = start.LiniaKodu;
            insC.fSourceCodeInfo = info;
            AddInstr(insC);
            return insC;
        }
        public void FillBeginSourceCodeInfo(VMInstruction ins, int kind)
        {
            ins.InstrName = string.Format("{{B:{0}!{1}!{2}}}",
                kind, ins.fSrcLineOffset, ins.Pozycja);
        }
        /// <summary>
        /// Unlike the begin marker, the end marker is named at once, in the form
        /// {E:kind!line!position}.
        /// </summary>
        public VMInstruction AddEndSourceCodeInfo(int kind, BasicToken endToken, SrcCodeInfo info)
        {
            VMInstruction insC = new VMInstruction(false);
            insC.InstrType = VMInstrType.itLocationPtr;
            insC.Pozycja = endToken.Pozycja;
            insC.fSrcLineOffset = endToken.LiniaKodu;
            insC.fSourceCodeInfo = info;
            insC.InstrName = string.Format("{{E:{0}!{1}!{2}}}",
                kind, insC.fSrcLineOffset, insC.Pozycja);
            AddInstr(insC);
            return insC;
        }

        /// <summary>
        /// Joins each instruction's DumpData with '\n' and adds no trailing newline; an empty list
        /// gives an empty string.
        /// </summary>
        public string DumpData()
        {
            int sPntr = 0;
            StringBuilder cStr = new StringBuilder();
            for (; sPntr < InstrLst.Count; sPntr++)
            {
                cStr.Append(InstrLst[sPntr].DumpData());
                if (sPntr < InstrLst.Count - 1)
                {
                    cStr.Append('\n');
                }
            }
            return cStr.ToString();
        }
        /// <summary>
        /// Joins entries the same way as DumpData, but uses each instruction's InstrToText.
        /// </summary>
        public string GetInstructions()
        {
            int sPntr = 0;
            StringBuilder cStr = new StringBuilder();
            for (; sPntr < InstrLst.Count; sPntr++)
            {
                cStr.Append(InstrLst[sPntr].InstrToText);
                if (sPntr < InstrLst.Count - 1)
                {
                    cStr.Append('\n');
                }
            }
            return cStr.ToString();
        }
        /// <summary>
        /// Keeps as many trailing dotted parts of master as dummy has parts: master a.b.c.d with
        /// dummy x.y gives c.d.
        /// </summary>
        [Obsolete]
        public string MergeNames(string master, string dummy)
        {
            int nCnt = 1;
            int i;
            for (i = 0; i < dummy.Length; i++)
            {
                if (dummy[i] == '.') nCnt++;
            }

            string[] WRez = master.Split(new char[] { '.' });

            return string.Join(".", WRez, WRez.Length - nCnt, nCnt);
        }

        /// <summary>
        /// Rebinds operands that refer to dummy by reference so they point to master, renames them
        /// through master.RNazwa with MasterId's PNazwa, and returns how many changed. An operand
        /// that matches dummy only by name, ignoring case, is also rebound, and then an exception
        /// with Generator_U001 is thrown, so no count is returned in that case and earlier rebinds
        /// remain.
        /// </summary>
        public int MergeIdents(STIdentifier master, STIdentifier dummy, STIdentifier MasterId)
        {
            int retCnt = 0;
            for (int i = 0; i < InstrLst.Count; i++)
            {
                VMInstruction cmd = InstrLst[i];
                if (cmd.Operands != null)
                {
                    foreach (VMOperand param in cmd.Operands)
                    {
                        if (param.RelIdent == dummy)
                        {
                            param.OperName = master.RNazwa(MasterId.PNazwa);
                            param.RelIdent = master;
                            retCnt++;
                        }
                        else if (param.OperName.Equals(dummy.PNazwa, StringComparison.InvariantCultureIgnoreCase))
                        {
                            param.OperName = master.RNazwa(MasterId.PNazwa);
                            param.RelIdent = master;
                            retCnt++;
                            throw new Exception(Messages.Generator_U001);
                        }
                    }
                }
            }
            return (retCnt);
        }
        /// <summary>
        /// Wraps every instruction's XML in one VMASM_LIST element. With no parent, that element
        /// becomes the document root, which requires doc to have no root element yet.
        /// </summary>
        public XmlElement SetDataToXmlSrc(XmlDocument doc, XmlElement parent)
        {
            XmlElement oel;
            oel = doc.CreateElement("VMASM_LIST");
            foreach (VMInstruction ins in InstrLst)
            {
                ins.SetDataToXmlSrc(doc, oel);
            }
            if (parent == null)
                doc.AppendChild(oel);
            else
                parent.AppendChild(oel);
            return oel;
        }

        /// <summary>
        /// Lays out one row per shown instruction in three columns: address or marker, instruction
        /// and operand codes, then names and operands. Widths are pointer_width + 1, 33 and 80, and
        /// an entry too wide for its column wraps onto extra rows. After the rows comes the end
        /// address of the last list entry, followed by a warning text if computing sizes recorded
        /// any location.
        /// </summary>
        public string ProduceClearVMASMCodeEx(int pointer_width, DebugContents swCont, bool compileModeARM)
        {
            LocationList WarnCodesToLastLabels = new LocationList();

            StringBuilder prc = new StringBuilder();
            StringBuilder rslt = new StringBuilder();

            int[] col_width = new int[] { pointer_width + 1, 33, 80 };

            // test for resizeble.
            foreach (int w in col_width)
            {
                // Only column 0 depends on the argument, so a pointer_width below 3 returns the
                // Generator_E04A text instead of a listing.
                if (w < 4)
                {
                    return Messages.Generator_E04A;
                }
            }

            prc.Remove(0, prc.Length);

            string[] columns = new string[col_width.Length];

            // These flags are true when the debug bit is clear. Without debugGraphData, location
            // markers and source lines are skipped; without debugInstrSrcEnabled, source lines are
            // skipped.
            bool flgData = !CPD_Objs.HasBitSet((int)swCont, (int)DebugContents.debugGraphData);
            bool flgSourceText = !CPD_Objs.HasBitSet((int)swCont, (int)DebugContents.debugInstrSrcEnabled);

            int nAllowedWidth;

            foreach (VMInstruction ins in InstrLst)
            {
                // Comments never appear in this listing.
                if (ins.InstrType == VMInstrType.itComment)
                {
                    continue;
                }
                else if (flgData && ((ins.InstrType == VMInstrType.itLocationPtr) || (ins.InstrType == VMInstrType.itSourceData)))
                {
                    continue;
                }
                else if (flgSourceText && (ins.InstrType == VMInstrType.itSourceData))
                {
                    continue;
                }
                else
                {
                    for (int i = 0; i < columns.Length; i++)
                    {
                        columns[i] = null;
                    }
                    // column[0].
                    switch (ins.InstrType)
                    {
                        // Location markers fill column 0 with ';', source lines use the
                        // embedded-source prefix padded with '!' to the column width, and
                        // everything else shows ':' plus the hex code address. With pointer_width
                        // 8, the width is 9, giving ";!!!!" plus four '!'.
                        case VMInstrType.itLocationPtr:
                            columns[0] = new string(';', col_width[0]);
                            break;

                        case VMInstrType.itSourceData:
                            if (InternalCompilerConstants.BeginLineOfEmbeddedSource.Length + 1
                                < col_width[0])
                            {
                                columns[0] = InternalCompilerConstants.BeginLineOfEmbeddedSource +
                                    new string('!', (col_width[0] -
                                        InternalCompilerConstants.BeginLineOfEmbeddedSource.Length));
                            }
                            else
                            {
                                columns[0] = InternalCompilerConstants.BeginLineOfEmbeddedSource;
                            }
                            break;

                        default:
                            columns[0] = string.Format(":{0}", STUtils.IntToHex(ins.CodeSeg, pointer_width));
                            break;
                    }

                    // column[1].
                    if (ins.InstrType == VMInstrType.itDirective)
                    {
                        // In column 1, directives show their name, labels a single space, and
                        // everything else the instruction code followed by each operand code after
                        // a space.
                        columns[1] = ins.InstrName;
                    }
                    else if (ins.InstrType == VMInstrType.itLabel)
                    {
                        columns[1] = " ";
                    }
                    else
                    {
                        prc.Remove(0, prc.Length);
                        prc.Append(ins.InstrCode);
                        if (ins.Operands != null)
                        {
                            for (int i = 0; i < ins.Operands.Count; i++)
                            {
                                VMOperand oper = ins.Operands[i];
                                prc.AppendFormat(" {0}", oper.OperCode);
                            }
                        }
                        columns[1] = prc.ToString();
                    }


                    // column[2]
                    prc.Remove(0, prc.Length);
                    // In column 2, immediate values show name/code, source lines drop the prefix's
                    // length of characters from the front, and directives show only their
                    // operands. Operands follow after a space and are separated by ", "; immediate
                    // operands show name and code run together, and others show the name with
                    // ".bias" when ExtraBias is non-zero.
                    if (ins.InstrType == VMInstrType.itImmediateValue)
                    {
                        prc.AppendFormat("{0}/{1}", ins.InstrName, ins.InstrCode);
                    }
                    else if (ins.InstrType == VMInstrType.itLabel)
                    {
                        prc.AppendFormat("{0}", ins.InstrName);
                    }
                    else if (ins.InstrType == VMInstrType.itSourceData)
                    {
                        prc.Append(ins.InstrName.Substring(InternalCompilerConstants.BeginLineOfEmbeddedSource.Length));
                    }
                    else if (ins.InstrType != VMInstrType.itDirective)
                    {
                        prc.AppendFormat("{0}", ins.InstrName);
                    }
                    if (ins.Operands != null)
                    {
                        for (int i = 0; i < ins.Operands.Count; i++)
                        {
                            VMOperand oper = ins.Operands[i];
                            if (i == 0)
                            { prc.Append(" "); }
                            else
                            {
                                prc.Append(", ");
                            }
                            if (oper.OperType == VMInstrType.itImmediateValue)
                            {
                                prc.AppendFormat("{0}{1}", oper.OperName, oper.OperCode);
                            }
                            else
                            {
                                prc.AppendFormat("{0}", oper.OperName);
                                if (oper.ExtraBias != 0)
                                {
                                    prc.AppendFormat(".{0}", oper.ExtraBias);
                                }
                            }
                        }
                    }
                    columns[2] = prc.ToString();

                    // Finds the last column that holds text so that no trailing separators are
                    // printed past it.
                    nAllowedWidth = columns.Length - 1;
                    for (; nAllowedWidth >= 0; nAllowedWidth--)
                    {
                        if (columns[nAllowedWidth] != null)
                        {
                            break;
                        }
                    }

                    // Each pass prints one physical row. A column longer than its width prints
                    // width - 1 characters and '…' and keeps the rest for the next row; with width
                    // 33, a 70-character entry prints 32, then 32, then the last 6. Columns 1 and
                    // 2 that fit are emptied after printing, so continuation rows are blank there,
                    // while column 0 is kept and repeats on every row.
                    bool isMoreData = true;
                    while (isMoreData)
                    {
                        isMoreData = false;
                        for (int i = 0; i <= nAllowedWidth; i++)
                        {
                            if (i != 0)
                            {
                                // line indicator
                                if (i == 1)
                                    rslt.Append("| ");
                                else rslt.Append(" | ");
                            }

                            if (columns[i].Length > col_width[i])
                            {
                                // overlap
                                rslt.Append(columns[i].Substring(0, col_width[i] - 1));
                                rslt.Append('…');
                                columns[i] = columns[i].Substring(col_width[i] - 1);

                                isMoreData = true;
                            }
                            else
                            {
                                rslt.Append(columns[i].PadRight(col_width[i]));
                                if (i != 0)
                                {
                                    columns[i] = String.Empty;
                                }
                            }
                        }
                        // Rows in this listing end with "\r\n", unlike the '\n' used by the other
                        // outputs.
                        rslt.Append("\r\n");
                    }
                }
            }

            // last label.
            int ProgramEnd = 0;
            // End address = the last entry's CodeSeg plus its size plus the sizes of its operands;
            // it stays 0 for an empty list. Size computations record problems in
            // WarnCodesToLastLabels.
            if (InstrLst.Count > 0)
            {
                VMInstruction kmd = InstrLst[InstrLst.Count - 1];
                ProgramEnd = kmd.CodeSeg + kmd.GetInstructionSize(WarnCodesToLastLabels, compileModeARM);

                if (kmd.Operands != null)
                {
                    foreach (VMOperand ops in kmd.Operands)
                    {
                        ProgramEnd += ops.GetInstructionSize(WarnCodesToLastLabels);
                    }
                }
            }
            rslt.AppendFormat(":{0}", STUtils.IntToHex(ProgramEnd, pointer_width).PadRight(col_width[0]));
            if (WarnCodesToLastLabels.Items.Count > 0)
            {
                rslt.Append(Messages.Generator_U003);
            }
            return rslt.ToString();
        }

        /// <summary>
        /// Writes every entry, comments included, as one line: {:address} name/code, or {:address}
        /// text for a comment. Each operand follows as {:address} name/code or {:address}
        /// name.bias/code, separated by commas. ProgramEnd is recomputed after each instruction and
        /// each operand, so it ends as the address after the last item written. Generator_U002 is
        /// appended if the size computations recorded errors.
        /// </summary>
        public string ProduceClearVMASMCode(int pointer_width, bool compileModeARM)
        {
            LocationList WarnCodesToLastLabels = new LocationList();

            StringBuilder rslt = new StringBuilder();
            int ProgramEnd = 0;

            foreach (VMInstruction ins in InstrLst)
            {
                if (ins.InstrType == VMInstrType.itComment)
                    rslt.AppendFormat("{{:{0}}} {1}", STUtils.IntToHex(ins.CodeSeg, pointer_width),
                            ins.InstrName);
                else
                    rslt.AppendFormat("{{:{0}}} {1}/{2}", STUtils.IntToHex(ins.CodeSeg, pointer_width),
                            ins.InstrName, ins.InstrCode);
                ProgramEnd = ins.CodeSeg + ins.GetInstructionSize(WarnCodesToLastLabels, compileModeARM);
                if (ins.Operands != null)
                {
                    for (int i = 0; i < ins.Operands.Count; i++)
                    {
                        VMOperand oper = ins.Operands[i];
                        if (i > 0)
                        {
                            rslt.Append(',');
                        }
                        if (oper.ExtraBias != 0)
                            rslt.AppendFormat(" {{:{0}}} {1}.{3}/{2}",
                                STUtils.IntToHex(oper.CodeSeg, pointer_width),
                                oper.OperName, oper.OperCode, oper.ExtraBias);
                        else
                            rslt.AppendFormat(" {{:{0}}} {1}/{2}",
                                STUtils.IntToHex(oper.CodeSeg, pointer_width),
                                oper.OperName, oper.OperCode);
                        ProgramEnd = oper.CodeSeg + oper.GetInstructionSize(WarnCodesToLastLabels);
                    }
                }
                rslt.Append('\n');
            }
            rslt.AppendFormat("{{:{0}}}", STUtils.IntToHex(ProgramEnd, pointer_width));
            if (WarnCodesToLastLabels.HasErrors())
            {
                rslt.Append(Messages.Generator_U002);
            }
            return rslt.ToString();
        }

        /// <summary>
        /// Writes one line per instruction: the name, a space, then the operands separated by ", ".
        /// Immediate operands are written as name/code and others get ".bias" when ExtraBias is
        /// non-zero, so each line has a trailing space even without operands.
        /// </summary>
        public string CreateLibSrc()
        {
            StringBuilder rslt = new StringBuilder();
            foreach (VMInstruction ins in InstrLst)
            {
                switch (ins.InstrType)
                {
                    case VMInstrType.itStandard:
                        // Only a standard instruction named MMV in the VM system namespace keeps
                        // its code as name/code; other standard instructions are written by name
                        // alone.
                        if (ins.InstrName.Equals(STParser.MakeNamespaceIdent(STParser.fVMSysNamespace,
                                "MMV"), StringComparison.CurrentCultureIgnoreCase))
                        {
                            rslt.AppendFormat("{0}/{1}", ins.InstrName, ins.InstrCode);
                        }
                        else
                        {
                            rslt.Append(ins.InstrName);
                        }
                        break;

                    case VMInstrType.itComment:
                    case VMInstrType.itLocationPtr:
                    case VMInstrType.itSourceData:
                        // continue leaves the whole loop iteration, so comments, markers and
                        // source lines write no text, space or newline.
                        continue;

                    default:
                        rslt.AppendFormat("{0}", ins.InstrName);
                        break;
                }
                rslt.Append(' ');
                if (ins.Operands != null && ins.Operands.Count > 0)
                {
                    for (int i = 0; i < ins.Operands.Count; i++)
                    {
                        VMOperand oper = ins.Operands[i];
                        if (i > 0)
                        {
                            rslt.Append(", ");
                        }
                        if (oper.OperType == VMInstrType.itImmediateValue)
                        {
                            rslt.AppendFormat("{0}/{1}", oper.OperName, oper.OperCode);
                        }
                        else if (oper.ExtraBias == 0)
                        {
                            rslt.Append(oper.OperName);
                        }
                        else
                        {
                            rslt.Append(oper.OperName);
                            rslt.Append('.');
                            rslt.Append(oper.ExtraBias);
                        }
                    }
                }
                rslt.Append('\n');
            }
            return rslt.ToString();
        }

        /// <summary>
        /// Adds Source's entries in order at the end; Source itself is not changed.
        /// </summary>
        public void Append(VMInstrList Source)
        {
            for (int i = 0; i < Source.Count; i++)
            {
                InstrLst.Add(Source.InstrLst[i]);
            }
        }

        /// <summary>
        /// Removes every instruction with an operand that refers to dummy and returns how many were
        /// removed. After a removal, i steps back so the entry that shifted into index i is
        /// checked, and the break stops scanning the operands of the removed instruction.
        /// </summary>
        public int EliminateIdent(STVariable dummy)
        {
            int retCnt = 0;
            for (int i = 0; i < InstrLst.Count; i++)
            {
                VMInstruction cmd = InstrLst[i];
                foreach (VMOperand oper in cmd.Operands)
                {
                    if (oper.RelIdent == dummy)
                    {
                        InstrLst.RemoveAt(i);
                        i--;
                        retCnt++;
                        break;
                    }
                }
            }
            return retCnt;
        }

        /// <summary>
        /// Overload that takes the end position from an end marker, such as the one
        /// AddEndSourceCodeInfo returns.
        /// </summary>
        public void AddSourceText(VMInstruction beginInstrInfo, VMInstruction endInfoSrc,
            TokenList InputTokens)
        {
            AddSourceText(beginInstrInfo, endInfoSrc.Pozycja, InputTokens);
        }

        /// <summary>
        /// Takes the source text between the begin marker's position and endInfoPos and turns each
        /// non-blank line into an itSourceData entry that copies the marker's position data. The
        /// lines go right after the begin marker in source order, because the insert index advances
        /// with each line. If the marker is not in the list or is its last entry, the lines are
        /// appended at the end.
        /// </summary>
        public void AddSourceText(VMInstruction beginInstrInfo, int endInfoPos, TokenList InputTokens)
        {
            string sourceText = InputTokens.GetSourceFromOffs(beginInstrInfo.Pozycja,
                endInfoPos, InternalCompilerConstants.BeginLineOfEmbeddedSource,
                InternalCompilerConstants.IndicatorCharacterTrans, true);
            int nInstrPointer = InstrLst.IndexOf(beginInstrInfo);

            // Splitting on both '\n' and '\r' leaves an empty piece for each CRLF pair, and the
            // blank check drops those.
            foreach (string oneLine in sourceText.Split('\n', '\r'))
            {
                if (string.IsNullOrEmpty(oneLine) || string.IsNullOrEmpty(oneLine.Trim()))
                {
                    continue;
                }
                VMInstruction cInstr = new VMInstruction(false);
                cInstr.Pozycja = beginInstrInfo.Pozycja;
                cInstr.fSrcLineOffset = beginInstrInfo.fSrcLineOffset;
                cInstr.fSourceCodeInfo = beginInstrInfo.fSourceCodeInfo;
                cInstr.InstrName = oneLine;
                // itSourceData - it's not a valid normal instruction!
                cInstr.InstrType = VMInstrType.itSourceData;
                if ((nInstrPointer != -1) && (nInstrPointer + 1 < InstrLst.Count))
                {
                    InstrLst.Insert(nInstrPointer + 1, cInstr);
                    nInstrPointer++;
                }
                else
                {
                    AddInstr(cInstr);
                }
            }
        }

        public void RemoveOrphanedSourceCodeInfo()
        {
            int iCurrentInstruction = 0;

            // The index advances only when an entry stays, so the entry that shifts into a removed
            // slot is still examined.
            while (iCurrentInstruction < InstrLst.Count)
            {
                VMInstruction instr = InstrLst[iCurrentInstruction];
                switch (instr.InstrType)
                {
                    case VMInstrType.itLocationPtr:
                    case VMInstrType.itSourceData:
                        // Only markers and source lines with a null or empty name are removed;
                        // other kinds are kept regardless of name.
                        if (string.IsNullOrEmpty(instr.InstrName))
                        {
                            InstrLst.RemoveAt(iCurrentInstruction);
                        }
                        else
                        {
                            iCurrentInstruction++;
                        }
                        break;

                    default:
                        iCurrentInstruction++;
                        break;
                }
            }
        }
    }
}
