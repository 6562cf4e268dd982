/*
 * Builds an XML debug description of a compiled program as one TARGET element, filled in a fixed
 * order: compiler version and option flags as attributes, then GLOBAL, VMACH, TASKS, code and data
 * MEMORY_MAP sections, and optionally MNEMONIC_MAP, DATA_MAP and FENIXILE. Its input comes from
 * the parser arguments (identifier tree, retain control, error list, flags) and from the
 * generator's own CodeAlloc, DataAlloc, CodeBlock and GlobalCodeInstr state. It reads offsets and
 * address ranges already stored there. The swContents flags decide which optional parts appear and
 * whether hidden variables are filtered out. Problems found along the way go into arg.Errors as
 * warnings or errors and do not stop the output.
 */
namespace PelleRa.STComp05
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Xml;
    //using PelleRa.Miscellaneous;
    using PelleRa.SADlg;

    public partial class VMCodeGenerator
    {
        /// <summary>
        /// Returns the new TARGET element after attaching it to parent, or to doc itself when
        /// parent is null. md5 is written only when swContents lets it through, and an empty
        /// CodeFileName yields a placeholder code file entry. Most sections are built from walks
        /// over arg.GlobalRoot, so the order of the emitted entries follows the order those tree
        /// queries return.
        /// </summary>
        public virtual XmlElement GenerateDebugFile(
            XmlDocument doc,
            XmlElement parent,
            STParser.ParserArguments arg,
            string CodeFileName,
            string md5,
            DebugContents swContents)
        {
            // Captured once here and used only when FILE_LOC has to be written as a path relative
            // to the working directory.
            string currentDir = Directory.GetCurrentDirectory();
            IdentRoot globalRoot = arg.GlobalRoot;
            LocationList errors = arg.Errors;
            XmlElement targetElement = doc.CreateElement("TARGET");
            // AddressSize is written only when a width has been chosen and it is not the 16-bit
            // one. Its value is the enum's integer value, the same number later passed as the
            // width argument to the address formatting calls.
            if ((arg.CompilerWidth != STParser.ParserArguments.PointerWidth.pwNotSet) && (arg.CompilerWidth != STParser.ParserArguments.PointerWidth.pw16bit))
            {
                XmlAttribute node = doc.CreateAttribute("AddressSize");
                node.Value = $"{(int) arg.CompilerWidth}";
                targetElement.Attributes.Append(node);
            }
            XmlAttribute targetAttr = doc.CreateAttribute("RawCompilerVersion");
            targetAttr.Value = STUtils.IntToHexEx(STParser.CompilerVersion, 8, false);
            targetElement.Attributes.Append(targetAttr);
            targetAttr = doc.CreateAttribute("StringCompilerVersion");
            targetAttr.Value = $"{(STParser.CompilerVersion >> 24) & 0xff}.{(STParser.CompilerVersion >> 0x10) & 0xff}.{(STParser.CompilerVersion >> 8) & 0xff}.{STParser.CompilerVersion & 0xff}";
            targetElement.Attributes.Append(targetAttr);
            // The source checksum is left out when dcExcludeMD5source is set. Every other TARGET
            // attribute is always written.
            if ((swContents & DebugContents.dcExcludeMD5source) == 0)
            {
                targetAttr = doc.CreateAttribute("srcChecksum");
                targetAttr.Value = md5;
                targetElement.Attributes.Append(targetAttr);
            }
            // CF, SF, OP, LF and DC record OtherFlags, TokenizerFlags, OptimizeLevel,
            // GeneratorFlags and swContents. Each goes through IntToHexEx with width argument 8,
            // so the debug file keeps the exact settings it was built with.
            XmlAttribute flagsAttr = doc.CreateAttribute("CF");
            flagsAttr.Value = STUtils.IntToHexEx(arg.OtherFlags, 8, false);
            targetElement.Attributes.Append(flagsAttr);
            flagsAttr = doc.CreateAttribute("SF");
            flagsAttr.Value = STUtils.IntToHexEx(arg.TokenizerFlags, 8, false);
            targetElement.Attributes.Append(flagsAttr);
            flagsAttr = doc.CreateAttribute("OP");
            flagsAttr.Value = STUtils.IntToHexEx(arg.OptimizeLevel, 8, false);
            targetElement.Attributes.Append(flagsAttr);
            flagsAttr = doc.CreateAttribute("LF");
            flagsAttr.Value = STUtils.IntToHexEx(arg.GeneratorFlags, 8, false);
            targetElement.Attributes.Append(flagsAttr);
            flagsAttr = doc.CreateAttribute("DC");
            flagsAttr.Value = STUtils.IntToHexEx((int) swContents, 8, false);
            targetElement.Attributes.Append(flagsAttr);
            XmlElement section = doc.CreateElement("GLOBAL");
            targetElement.AppendChild(section);
            // Collects the array and struct types of the emitted globals. The loop after the
            // variables uses it as a work queue for TYPE entries, and it grows while that loop
            // runs.
            List<STIdentifier> list = new List<STIdentifier>();
            foreach (STIdentifier identifier in globalRoot.GetTreeVars())
            {
                STVariable variable;
                XmlElement varElement;
                XmlAttribute varAttr;
                XmlElement paramElement;
                // Only identifiers whose category is tcVariable are considered. Types, functions
                // and other tree entries returned by GetTreeVars are skipped.
                if (identifier.TypeCat != STTypeCat.tcVariable)
                {
                    continue;
                }
                variable = identifier as STVariable;
                // Unless dcIgnoreHiddenVariables is set in swContents, the retain-control variables and
                // variables flagged vvHiddenNoReportVariable are left out of the GLOBAL section. A variable
                // skipped here also gets no FUN_BLOCK entry.
                if (!CPD_Objs.HasBitSet((int) swContents, (int) DebugContents.dcIgnoreHiddenVariables) && (variable != null) && (
                    (variable == arg.RetainCtrl.DecisionVariable) ||
                    (variable == arg.RetainCtrl.StatusMaskWord) ||
                    (variable == arg.RetainCtrl.StatusWordResult) ||
                    CPD_Objs.HasBitSet(variable.VarVisibility, STVariable.vvHiddenNoReportVariable)))
                {
                    continue;
                }
                // A VAR entry is written only for variables whose visibility has vvGlobal. The
                // FUN_BLOCK handling below does not depend on this test, so a non-global function
                // block instance can still produce FUN_BLOCK entries.
                if (CPD_Objs.HasBitSet(variable.VarVisibility, STVariable.vvGlobal))
                {
                    varElement = doc.CreateElement("VAR");
                    varAttr = doc.CreateAttribute("LName");
                    varAttr.Value = variable.Nazwa;
                    varElement.Attributes.Append(varAttr);
                    varAttr = doc.CreateAttribute("PName");
                    varAttr.Value = variable.PNazwa;
                    varElement.Attributes.Append(varAttr);
                    varAttr = doc.CreateAttribute("Addr");
                    // Addr is the variable's offset formatted as hex for the compiler's address
                    // width. It is the same offset later added to member offsets to form CAddr.
                    varAttr.Value = STUtils.IntToHex(variable.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                    varElement.Attributes.Append(varAttr);
                    varAttr = doc.CreateAttribute("AdrType");
                    varAttr.Value = ((variable.VarVisibility & STVariable.vvGlobal) == 0) ? "rdlabel" : "gdlabel";
                    varElement.Attributes.Append(varAttr);
                    varAttr = doc.CreateAttribute("Size");
                    varAttr.Value = $"{variable.fAllocSize}";
                    varElement.Attributes.Append(varAttr);
                    varAttr = doc.CreateAttribute("Type");
                    varAttr.Value = variable.VarType.Nazwa;
                    varElement.Attributes.Append(varAttr);
                    varAttr = doc.CreateAttribute("PType");
                    varAttr.Value = variable.VarType.PNazwa;
                    varElement.Attributes.Append(varAttr);
                    varAttr = doc.CreateAttribute("VarFlags");
                    varAttr.Value = STUtils.IntToHex(variable.VarVisibility, 8);
                    varElement.Attributes.Append(varAttr);
                    STTypeDescriptor typeDescriptor = variable.VarType.GetTypeDescriptor();
                    // TypeCRC is written only when status bit 1 of the type descriptor is set. The
                    // same test guards TypeCRC on the array and struct TYPE entries below.
                    if (CPD_Objs.HasBitSet((int) typeDescriptor.status, 1))
                    {
                        varAttr = doc.CreateAttribute("TypeCRC");
                        varAttr.Value = STUtils.PrintCRCHex(typeDescriptor.value);
                        varElement.Attributes.Append(varAttr);
                    }
                    // InitValue appears only when the declaration carried initializer tokens.
                    // Their text form is taken from ToTextStr(false).
                    if (variable.fInitTokens != null)
                    {
                        varAttr = doc.CreateAttribute("InitValue");
                        varAttr.Value = variable.fInitTokens.ToTextStr(false);
                        varElement.Attributes.Append(varAttr);
                    }
                    section.AppendChild(varElement);
                    // The IndexOf check stops a type shared by several variables from being queued
                    // twice. As a result each array or struct type gets at most one TYPE entry.
                    if (CPD_Objs.HasRequiedType(variable.VarType.TypeCat, STTypeCat.tcArrayType, STTypeCat.tcStructType) &&
                        (list.IndexOf(variable.VarType) == -1))
                    {
                        list.Add(variable.VarType);
                    }
                }
                // FUN_BLOCK entries are made only for variables whose type is a function block
                // with parameter flag 2 set in fbFunBlkParams.
                if ((variable.VarType is STFunctionBlock) &&
                    CPD_Objs.HasBitSet(((STFunctionBlock) variable.VarType).fbFunBlkParams, 2))
                {
                    // Without flag 8 in PrivateInstanceFunctionBlockFlags, a warning is reported.
                    // The FUN_BLOCK entry is still built.
                    if (!CPD_Objs.HasBitSet(variable.PrivateInstanceFunctionBlockFlags, 8))
                    {
                        arg.Errors.ReportWarning(variable.fSrcLineOffset, string.Format(Messages.Parser_W075, variable.PNazwa));
                    }
                    STFunctionBlock funBlock = (STFunctionBlock) variable.VarType;
                    XmlElement funBlockElement = doc.CreateElement("FUN_BLOCK");
                    varAttr = doc.CreateAttribute("LName");
                    varAttr.Value = funBlock.Nazwa;
                    funBlockElement.Attributes.Append(varAttr);
                    varAttr = doc.CreateAttribute("PName");
                    varAttr.Value = funBlock.PNazwa;
                    funBlockElement.Attributes.Append(varAttr);
                    varAttr = doc.CreateAttribute("Inst_LName");
                    varAttr.Value = variable.Nazwa;
                    funBlockElement.Attributes.Append(varAttr);
                    varAttr = doc.CreateAttribute("Inst_PName");
                    varAttr.Value = variable.PNazwa;
                    funBlockElement.Attributes.Append(varAttr);
                    // Walks the instance's members. A member flagged 0x10 becomes VAR_INPUT and
                    // one flagged 0x20 becomes VAR_OUTPUT. If both flags are set, input wins.
                    // Members with neither flag and non-variable members produce nothing.
                    foreach (STIdentifier member in variable.Members)
                    {
                        STVariable memberVar = member as STVariable;
                        if (memberVar == null)
                        {
                            continue;
                        }
                        if (CPD_Objs.HasBitSet(memberVar.VarVisibility, 0x10))
                        {
                            paramElement = doc.CreateElement("VAR_INPUT");
                        }
                        else if (CPD_Objs.HasBitSet(memberVar.VarVisibility, 0x20))
                        {
                            paramElement = doc.CreateElement("VAR_OUTPUT");
                        }
                        else
                        {
                            paramElement = null;
                        }
                        if (paramElement != null)
                        {
                            varAttr = doc.CreateAttribute("LName");
                            varAttr.Value = memberVar.Nazwa;
                            paramElement.Attributes.Append(varAttr);
                            varAttr = doc.CreateAttribute("Addr");
                            // The offset is taken from the function block type's own member of the
                            // same name, so Addr is relative to the block. CAddr adds the
                            // instance's offset. For example, an instance at 0x40 with a member at
                            // 0x08 gives Addr 0x08 and CAddr 0x48.
                            STVariable typeMember = funBlock.QueryMemberName(memberVar.Nazwa) as STVariable;
                            varAttr.Value = STUtils.IntToHex(typeMember.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                            paramElement.Attributes.Append(varAttr);
                            varAttr = doc.CreateAttribute("AdrType");
                            varAttr.Value = "rdlabel";
                            paramElement.Attributes.Append(varAttr);
                            varAttr = doc.CreateAttribute("CAddr");
                            varAttr.Value = STUtils.IntToHex(variable.fMemLocale.OffsetVaue + typeMember.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                            paramElement.Attributes.Append(varAttr);
                            varAttr = doc.CreateAttribute("CAdrType");
                            varAttr.Value = "gdlabel";
                            paramElement.Attributes.Append(varAttr);
                            varAttr = doc.CreateAttribute("Size");
                            varAttr.Value = $"{typeMember.fAllocSize}";
                            paramElement.Attributes.Append(varAttr);
                            varAttr = doc.CreateAttribute("Type");
                            varAttr.Value = memberVar.VarType.Nazwa;
                            paramElement.Attributes.Append(varAttr);
                            varAttr = doc.CreateAttribute("PType");
                            varAttr.Value = memberVar.VarType.PNazwa;
                            paramElement.Attributes.Append(varAttr);
                            // The Value attribute with the member's ConstValue is added only when
                            // HasAllBitSet reports every bit of mask 20 present in the member's
                            // visibility.
                            if (CPD_Objs.HasAllBitSet(memberVar.VarVisibility, 20))
                            {
                                varAttr = doc.CreateAttribute("Value");
                                varAttr.Value = memberVar.ConstValue;
                                paramElement.Attributes.Append(varAttr);
                            }
                            funBlockElement.AppendChild(paramElement);
                        }
                    }
                    // The instance's offset must be relative to a program for the addresses below
                    // to be computed. Otherwise an error is reported, and the task loop then finds
                    // no matching program instance for it.
                    if (!(variable.fMemLocale.OffsetRelTo is STProgram))
                    {
                        arg.Errors.ReportError(variable.fSrcLineOffset, string.Format(Messages.Generator_E03B, variable.PNazwa));
                    }
                    // Each task's called program instance whose type owns this function block
                    // instance gets its own copy of FUN_BLOCK. The absolute Addr is the instance
                    // offset plus the program instance's offset. For example, 0x10 inside a
                    // program placed at 0x200 gives 0x210. If no task calls that program, no
                    // FUN_BLOCK is appended.
                    foreach (STTask task in arg.GlobalRoot.GetTreeTasks())
                    {
                        foreach (STVariable calledPrg in task.CallPrgData)
                        {
                            if (variable.fMemLocale.OffsetRelTo == calledPrg.VarType)
                            {
                                // The clone is taken before Addr and AddrType are added. The next
                                // matching program instance therefore starts from a copy without
                                // them and gets its own address, instead of a second set of
                                // attributes on an element already in the section.
                                XmlElement nextFunBlock = (XmlElement) funBlockElement.CloneNode(true);
                                varAttr = doc.CreateAttribute("Addr");
                                varAttr.Value = STUtils.IntToHex(variable.fMemLocale.OffsetVaue + calledPrg.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                                funBlockElement.Attributes.Append(varAttr);
                                varAttr = doc.CreateAttribute("AddrType");
                                varAttr.Value = "gdlabel";
                                funBlockElement.Attributes.Append(varAttr);
                                section.AppendChild(funBlockElement);
                                funBlockElement = nextFunBlock;
                            }
                        }
                    }
                }
            }
            // The loop tests list.Count on every pass because array element types and struct field
            // types found here are appended to the list while it runs. The IndexOf guards keep
            // that bounded, since each type is added once at most.
            for (int i = 0; i < list.Count; i++)
            {
                // Each queued entry is tested as an array and then as a struct. An entry that is
                // neither produces no TYPE entry.
                STArrayType type = list[i] as STArrayType;
                if (type != null)
                {
                    XmlElement arrayTypeElement = doc.CreateElement("TYPE");
                    XmlAttribute arrayAttr = doc.CreateAttribute("Status");
                    arrayAttr.Value = STUtils.acTypeCatToString(type.TypeCat);
                    arrayTypeElement.Attributes.Append(arrayAttr);
                    arrayAttr = doc.CreateAttribute("LName");
                    arrayAttr.Value = type.Nazwa;
                    arrayTypeElement.Attributes.Append(arrayAttr);
                    arrayAttr = doc.CreateAttribute("PName");
                    arrayAttr.Value = type.PNazwa;
                    arrayTypeElement.Attributes.Append(arrayAttr);
                    arrayAttr = doc.CreateAttribute("Size");
                    arrayAttr.Value = $"{type.fAllocSize}";
                    arrayTypeElement.Attributes.Append(arrayAttr);
                    arrayAttr = doc.CreateAttribute("TypeOf");
                    arrayAttr.Value = type.TypeOf.Nazwa;
                    arrayTypeElement.Attributes.Append(arrayAttr);
                    arrayAttr = doc.CreateAttribute("PTypeOf");
                    arrayAttr.Value = type.TypeOf.PNazwa;
                    arrayTypeElement.Attributes.Append(arrayAttr);
                    arrayAttr = doc.CreateAttribute("PTypeOfStatus");
                    arrayAttr.Value = STUtils.acTypeCatToString(type.TypeOf.TypeCat);
                    arrayTypeElement.Attributes.Append(arrayAttr);
                    arrayAttr = doc.CreateAttribute("ArrFlags");
                    arrayAttr.Value = STUtils.IntToHex(type.fArrAttributes, 8);
                    arrayTypeElement.Attributes.Append(arrayAttr);
                    STTypeDescriptor arrayDescriptor = type.GetTypeDescriptor();
                    if (CPD_Objs.HasBitSet((int) arrayDescriptor.status, 1))
                    {
                        arrayAttr = doc.CreateAttribute("TypeCRC");
                        arrayAttr.Value = STUtils.PrintCRCHex(arrayDescriptor.value);
                        arrayTypeElement.Attributes.Append(arrayAttr);
                    }
                    // If the element type is itself an array or struct, it is queued so it also
                    // receives its own TYPE entry later in this loop.
                    if (CPD_Objs.HasRequiedType(type.TypeOf.TypeCat, STTypeCat.tcStructType, STTypeCat.tcArrayType) &&
                        (list.IndexOf(type.TypeOf) == -1))
                    {
                        list.Add(type.TypeOf);
                    }
                    XmlElement dimensions = doc.CreateElement("DIMENSIONS");
                    // One LEVEL per array dimension, with the level number and the lower and upper
                    // bounds as decimal integers.
                    for (int j = 0; j < type.Levels.Count; j++)
                    {
                        XmlElement level = doc.CreateElement("LEVEL");
                        XmlAttribute levelAttr = doc.CreateAttribute("No");
                        levelAttr.Value = $"{type.Levels[j].LevelNo}";
                        level.Attributes.Append(levelAttr);
                        levelAttr = doc.CreateAttribute("LoBound");
                        levelAttr.Value = $"{type.Levels[j].LowBoundAsInt}";
                        level.Attributes.Append(levelAttr);
                        levelAttr = doc.CreateAttribute("UpBound");
                        levelAttr.Value = $"{type.Levels[j].UprBoundAsInt}";
                        level.Attributes.Append(levelAttr);
                        dimensions.AppendChild(level);
                    }
                    arrayTypeElement.AppendChild(dimensions);
                    // For an element type that is an array, function block, struct or user
                    // function, a TYPE_DESCR child holds its memory layout.
                    // GenerateMemoryMapForObject produces it from offset 0, using a prefix derived
                    // from the element type's name.
                    if (CPD_Objs.HasRequiedType(type.TypeOf.TypeCat, STTypeCat.tcArrayType, STTypeCat.tcFunctionBlock, STTypeCat.tcStructType, STTypeCat.tcUserFunction))
                    {
                        XmlElement typeDescr = doc.CreateElement("TYPE_DESCR");
                        XmlAttribute typeDescrAttr = doc.CreateAttribute("Name");
                        typeDescrAttr.Value = type.TypeOf.Nazwa;
                        typeDescr.Attributes.Append(typeDescrAttr);
                        typeDescrAttr = doc.CreateAttribute("PName");
                        typeDescrAttr.Value = type.TypeOf.PNazwa;
                        typeDescr.Attributes.Append(typeDescrAttr);
                        GenerateMemoryMapForObject(doc, typeDescr, type.TypeOf, 0, true, STUtils.GetPrefixForName(typeDescrAttr.Value), arg, swContents);
                        arrayTypeElement.AppendChild(typeDescr);
                    }
                    section.AppendChild(arrayTypeElement);
                }
                STStructType structType = list[i] as STStructType;
                if (structType == null)
                {
                    continue;
                }
                XmlElement structTypeElement = doc.CreateElement("TYPE");
                XmlAttribute structAttr = doc.CreateAttribute("Status");
                structAttr.Value = STUtils.acTypeCatToString(structType.TypeCat);
                structTypeElement.Attributes.Append(structAttr);
                structAttr = doc.CreateAttribute("LName");
                structAttr.Value = structType.Nazwa;
                structTypeElement.Attributes.Append(structAttr);
                structAttr = doc.CreateAttribute("PName");
                structAttr.Value = structType.PNazwa;
                structTypeElement.Attributes.Append(structAttr);
                structAttr = doc.CreateAttribute("Size");
                structAttr.Value = $"{structType.fAllocSize}";
                structTypeElement.Attributes.Append(structAttr);
                STTypeDescriptor structDescriptor = structType.GetTypeDescriptor();
                if (CPD_Objs.HasBitSet((int) structDescriptor.status, 1))
                {
                    structAttr = doc.CreateAttribute("TypeCRC");
                    structAttr.Value = STUtils.PrintCRCHex(structDescriptor.value);
                    structTypeElement.Attributes.Append(structAttr);
                }
                XmlElement fields = doc.CreateElement("FIELDS");
                // FIELDS lists the struct members by index. Each field's nested struct or array
                // type is queued the same way as array element types.
                for (int k = 0; k < structType.MembersCount; k++)
                {
                    XmlElement field = doc.CreateElement("FIELD");
                    structAttr = doc.CreateAttribute("No");
                    // Only when the member is a variable does the No attribute created above get
                    // appended. For other members the FIELD holds just an XML comment, so No is
                    // omitted there.
                    STVariable variable = structType.GetMember(k) as STVariable;
                    if (variable != null)
                    {
                        structAttr.Value = $"{variable.OrderNumber}";
                        field.Attributes.Append(structAttr);
                        structAttr = doc.CreateAttribute("LName");
                        structAttr.Value = variable.Nazwa;
                        field.Attributes.Append(structAttr);
                        structAttr = doc.CreateAttribute("Size");
                        structAttr.Value = $"{variable.fAllocSize}";
                        field.Attributes.Append(structAttr);
                        if (CPD_Objs.HasRequiedType(variable.VarType.TypeCat, STTypeCat.tcStructType, STTypeCat.tcArrayType) &&
                            (list.IndexOf(variable.VarType) == -1))
                        {
                            list.Add(variable.VarType);
                        }
                        structAttr = doc.CreateAttribute("Type");
                        structAttr.Value = variable.VarType.Nazwa;
                        field.Attributes.Append(structAttr);
                        structAttr = doc.CreateAttribute("PType");
                        structAttr.Value = variable.VarType.PNazwa;
                        field.Attributes.Append(structAttr);
                        structAttr = doc.CreateAttribute("ParentOffset");
                        // ParentOffset is the field's offset inside the struct, printed in
                        // decimal. The Addr values elsewhere are hex.
                        structAttr.Value = $"{variable.fMemLocale.OffsetVaue}";
                        field.Attributes.Append(structAttr);
                    }
                    else
                    {
                        field.AppendChild(doc.CreateComment("Struct field is null"));
                    }
                    fields.AppendChild(field);
                }
                structTypeElement.AppendChild(fields);
                section.AppendChild(structTypeElement);
            }
            // FILE_LOC names the VM definition file. With no main VM file given, it is the first
            // function from GetTreeCustomFunctions for tcSysProc whose source file name ends in
            // ".xml", matched case-insensitively under the current culture. If none matches, it
            // stays empty.
            section = doc.CreateElement("VMACH");
            XmlElement fileLoc = doc.CreateElement("FILE_LOC");
            section.AppendChild(fileLoc);
            targetElement.AppendChild(section);
            if (arg.MainVMFileSpecification == null)
            {
                foreach (STFunction function in globalRoot.GetTreeCustomFunctions(new STTypeCat[] { STTypeCat.tcSysProc }))
                {
                    if ((function.fSourceCodeInfo != null) && function.fSourceCodeInfo.NazwaPliku.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
                    {
                        fileLoc.InnerText = function.fSourceCodeInfo.NazwaPliku;
                        break;
                    }
                }
            }
            else if (ConfigManager.ROM.ReadConfigInt("INSTALL.Behaviour", 0) == 2)
            {
                fileLoc.InnerText = GetRelativePath(arg.MainVMFileSpecification, currentDir);
            }
            else
            {
                fileLoc.InnerText = arg.MainVMFileSpecification;
            }
            section = doc.CreateElement("TASKS");
            targetElement.AppendChild(section);
            // Only entries whose category is tcTask become TASK elements. Each one records its
            // loop type, interval and flags.
            foreach (STIdentifier taskIdent in globalRoot.GetTreeTasks())
            {
                if (taskIdent.TypeCat == STTypeCat.tcTask)
                {
                    XmlElement taskElement = doc.CreateElement("TASK");
                    STTask task = taskIdent as STTask;
                    XmlAttribute taskAttr = doc.CreateAttribute("LName");
                    taskAttr.Value = task.Nazwa;
                    taskElement.Attributes.Append(taskAttr);
                    taskAttr = doc.CreateAttribute("PName");
                    taskAttr.Value = task.PNazwa;
                    taskElement.Attributes.Append(taskAttr);
                    taskAttr = doc.CreateAttribute("LoopType");
                    taskAttr.Value = task.TaskType.ToString();
                    taskElement.Attributes.Append(taskAttr);
                    taskAttr = doc.CreateAttribute("Cycle");
                    taskAttr.Value = task.TimeInterval.ToString();
                    taskElement.Attributes.Append(taskAttr);
                    taskAttr = doc.CreateAttribute("CycleUnit");
                    // CycleUnit is "ms" only for cyclic tasks. For any other task type it is
                    // "---", even though Cycle is still written from TimeInterval.
                    taskAttr.Value = (task.TaskType == TaskTypes.ttCyclic) ? "ms" : "---";
                    taskElement.Attributes.Append(taskAttr);
                    taskAttr = doc.CreateAttribute("BodyCodeAddres");
                    // BodyCodeAddres is the code segment of the first instruction in the task
                    // body. Tasks without body code simply lack the attribute.
                    if (task.fBodyCode != null)
                    {
                        VMInstruction instruction = task.fBodyCode.InstrLst[0];
                        taskAttr.Value = $"{STUtils.IntToHexEx(instruction.CodeSeg, (int) arg.CompilerWidth, false)}";
                        taskElement.Attributes.Append(taskAttr);
                    }
                    taskAttr = doc.CreateAttribute("TaskFlags");
                    taskAttr.Value = STUtils.IntToHex(task.TaskFlags, 8);
                    taskElement.Attributes.Append(taskAttr);
                    section.AppendChild(taskElement);
                }
            }
            section = doc.CreateElement("MEMORY_MAP");
            XmlAttribute mapAttr = doc.CreateAttribute("Type");
            mapAttr.Value = "code";
            section.Attributes.Append(mapAttr);
            targetElement.AppendChild(section);
            XmlElement fileElement = doc.CreateElement("file");
            section.AppendChild(fileElement);
            // With no code file name, the code map records "#dummy". Otherwise file holds just the
            // file name and a file_FullName sibling holds the full path.
            if (string.IsNullOrEmpty(CodeFileName))
            {
                fileElement.InnerText = "#dummy";
            }
            else
            {
                fileElement.InnerText = Path.GetFileName(CodeFileName);
                // AppendChild returns the text node, so ParentNode is used to get back the new
                // file_FullName element before appending it to the section.
                section.AppendChild(doc.CreateElement("file_FullName").AppendChild(doc.CreateTextNode(CodeFileName)).ParentNode);
            }
            mapAttr = doc.CreateAttribute("LoadAddr");
            int allocAddr = CodeAlloc.GetMinAllocAdress();
            mapAttr.Value = Convert.ToString(allocAddr);
            fileElement.Attributes.Append(mapAttr);
            // The allocator's maximum address is inclusive, hence the +1. For example, min 0x100
            // and max 0x1FF give LoadAddr 256 and Size 256.
            int endAddr = CodeAlloc.GetMaxAllocAdress() + 1;
            mapAttr = doc.CreateAttribute("Size");
            mapAttr.Value = Convert.ToString((int) (endAddr - allocAddr));
            fileElement.Attributes.Append(mapAttr);
            // The CRC element gets empty Value and Status attributes first. The branches below
            // fill Status and, on failure, add a Message, leaving Value empty.
            if (arg.CRCModuleXmlDef != null)
            {
                XmlElement crc = doc.CreateElement("CRC");
                section.AppendChild(crc);
                XmlAttribute crcAttr = doc.CreateAttribute("mode");
                crcAttr.Value = $"{arg.CRCModuleXmlDef.mode}";
                crc.Attributes.Append(crcAttr);
                crcAttr = doc.CreateAttribute("AlgName");
                crcAttr.Value = arg.CRCModuleXmlDef.AlgName;
                crc.Attributes.Append(crcAttr);
                crcAttr = doc.CreateAttribute("Value");
                XmlAttribute statusAttr = doc.CreateAttribute("Status");
                crc.Attributes.Append(crcAttr);
                crc.Attributes.Append(statusAttr);
                // Only mode 1 is handled. The assembly named in the CRC definition is looked up
                // next to the executing assembly and loaded from there.
                if (arg.CRCModuleXmlDef.mode == 1)
                {
                    try
                    {
                        string codeBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
                        string path = Path.Combine(new Uri(codeBase).LocalPath, arg.CRCModuleXmlDef.AssemblyName);
                        if (File.Exists(path))
                        {
                            Assembly assembly = Assembly.LoadFile(path);
                            Type crcClass = assembly.GetType(arg.CRCModuleXmlDef.ClassName, true);
                            // The named static method is called by reflection with the code memory
                            // map and the inclusive min and max code addresses. Its result must
                            // unbox as ushort; any other type throws InvalidCastException, which
                            // the catch below turns into an ERROR status. The value is written
                            // with IntToHexEx width argument 4.
                            ushort crcValue = (ushort) crcClass.InvokeMember(arg.CRCModuleXmlDef.MethodName, BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, null, new object[] { CodeBlock.MemMap, CodeAlloc.GetMinAllocAdress(), CodeAlloc.GetMaxAllocAdress() });
                            crcAttr.Value = STUtils.IntToHexEx(crcValue, 4, false);
                            statusAttr.Value = "OK";
                        }
                        else
                        {
                            statusAttr.Value = "ERROR";
                            statusAttr = doc.CreateAttribute("Message");
                            // A missing CRC assembly is recorded with this fixed message in place
                            // of an exception's text.
                            statusAttr.Value = "System.IO.FileNotFoundException";
                            crc.Attributes.Append(statusAttr);
                        }
                    }
                    catch (Exception exception)
                    {
                        statusAttr.Value = "ERROR";
                        statusAttr = doc.CreateAttribute("Message");
                        statusAttr.Value = exception.Message;
                        crc.Attributes.Append(statusAttr);
                    }
                }
                else
                {
                    statusAttr.Value = "ERROR";
                    statusAttr = doc.CreateAttribute("Message");
                    statusAttr.Value = "Unknown mode value";
                    crc.Attributes.Append(statusAttr);
                }
            }
            section = doc.CreateElement("MEMORY_MAP");
            mapAttr = doc.CreateAttribute("Type");
            mapAttr.Value = "data";
            section.Attributes.Append(mapAttr);
            targetElement.AppendChild(section);
            fileElement = doc.CreateElement("file");
            section.AppendChild(fileElement);
            // The data map always uses the "#dummy" file name. Its range comes from DataAlloc with
            // the same inclusive max +1 rule as the code map.
            fileElement.InnerText = "#dummy";
            mapAttr = doc.CreateAttribute("LoadAddr");
            allocAddr = DataAlloc.GetMinAllocAdress();
            mapAttr.Value = Convert.ToString(allocAddr);
            fileElement.Attributes.Append(mapAttr);
            endAddr = DataAlloc.GetMaxAllocAdress() + 1;
            mapAttr = doc.CreateAttribute("Size");
            mapAttr.Value = Convert.ToString((int) (endAddr - allocAddr));
            fileElement.Attributes.Append(mapAttr);
            // The VM assembly listing is included unless dcExcludeVMASM is set. For Fenixile
            // output it is written without the surrounding CRLF pair.
            if ((swContents & DebugContents.dcExcludeVMASM) == 0)
            {
                section = doc.CreateElement("MNEMONIC_MAP");
                mapAttr = doc.CreateAttribute("Type");
                mapAttr.Value = "code";
                section.Attributes.Append(mapAttr);
                if (!arg.EnableOutputForFenixile)
                {
                    section.InnerText = $"\r\n{GlobalCodeInstr.ProduceClearVMASMCodeEx((int) arg.CompilerWidth, swContents, arg.UseARM32modeModifications)}\r\n";
                }
                else
                {
                    section.InnerText = GlobalCodeInstr.ProduceClearVMASMCodeEx((int) arg.CompilerWidth, swContents, arg.UseARM32modeModifications);
                }
                targetElement.AppendChild(section);
            }
            // DATA_MAP is produced only when bit 32 of OtherFlags is set. It applies the same
            // vvHiddenNoReportVariable exclusion rule as the GLOBAL section.
            if (CPD_Objs.HasBitSet(arg.OtherFlags, 32))
            {
                section = doc.CreateElement("DATA_MAP");
                foreach (STVariable globalVar in globalRoot.GetGlobalVarList())
                {
                    if (!CPD_Objs.HasBitSet((int) swContents, (int) DebugContents.dcIgnoreHiddenVariables) && CPD_Objs.HasBitSet(globalVar.VarVisibility, STVariable.vvHiddenNoReportVariable))
                    {
                        continue;
                    }
                    // Each global's memory map is written from offset 0, using a prefix derived
                    // from its PName.
                    GenerateMemoryMapForObject(doc, section, globalVar, 0, true, STUtils.GetPrefixForName(globalVar.PNazwa), arg, swContents);
                }
                foreach (STTask task in globalRoot.GetTreeTasks())
                {
                    if (task != null)
                    {
                        // Members of each called program type are inherited into its instance
                        // before the task's memory map is written. A failure reports
                        // Generator_E03C at position -2, and the map is still written.
                        foreach (STVariable prgInstance in task.CallPrgData)
                        {
                            if (!arg.GlobalRoot.InheritMembersForInstanceEx(prgInstance.VarType, prgInstance, arg.Errors, -2, 1))
                            {
                                errors.ReportError(-2, string.Format(Messages.Generator_E03C, prgInstance.VarType.PNazwa));
                            }
                        }
                    }
                    if (task.fMemLocale != null)
                    {
                        // The task's memory map is based at the task's own offset, and only tasks
                        // with an assigned location get one.
                        GenerateMemoryMapForVar(doc, section, task, task.fMemLocale.OffsetVaue, arg, swContents);
                    }
                }
                targetElement.AppendChild(section);
            }
            // The Fenixile section lists code ranges (CSIP lo and hi) and variable addresses per
            // chunk: one #GLOBAL chunk, then one per user function, function block and program.
            if (arg.EnableOutputForFenixile)
            {
                XmlElement chunkVar;
                XmlAttribute chunkVarAttr;
                section = doc.CreateElement("FENIXILE");
                XmlAttribute versionAttr = doc.CreateAttribute("version");
                versionAttr.Value = "0.3.0.0";
                section.Attributes.Append(versionAttr);
                targetElement.AppendChild(section);
                XmlElement chunk = doc.CreateElement("CHUNK");
                XmlAttribute chunkAttr = doc.CreateAttribute("LType");
                chunkAttr.Value = "#GLOBAL";
                chunk.Attributes.Append(chunkAttr);
                XmlElement csip = doc.CreateElement("CSIP");
                chunk.AppendChild(csip);
                XmlAttribute loAttr = doc.CreateAttribute("lo");
                // The #GLOBAL chunk starts at code offset 0. Its hi is the code segment of the
                // TRML instruction in the VM system namespace, compared case-insensitively under
                // the current culture.
                loAttr.Value = STUtils.IntToHex(0, 4);
                csip.Attributes.Append(loAttr);
                XmlAttribute hiAttr = doc.CreateAttribute("hi");
                csip.Attributes.Append(hiAttr);
                string identif = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "TRML");
                // The loop does not stop at a match, so with several TRML instructions the last
                // one sets hi. With none, hi stays empty.
                foreach (VMInstruction instruction in GlobalCodeInstr.InstrLst)
                {
                    if (instruction.InstrName.Equals(identif, StringComparison.CurrentCultureIgnoreCase))
                    {
                        hiAttr.Value = STUtils.IntToHex(instruction.CodeSeg, 4);
                    }
                }
                // Unlike GLOBAL and DATA_MAP, this list does not filter hidden variables, so every
                // global appears here.
                foreach (STVariable globalVar in globalRoot.GetGlobalVarList())
                {
                    chunkVar = doc.CreateElement("VAR");
                    chunkVarAttr = doc.CreateAttribute("LName");
                    chunkVarAttr.Value = globalVar.Nazwa;
                    chunkVar.Attributes.Append(chunkVarAttr);
                    chunkVarAttr = doc.CreateAttribute("PName");
                    chunkVarAttr.Value = globalVar.PNazwa;
                    chunkVar.Attributes.Append(chunkVarAttr);
                    chunkVarAttr = doc.CreateAttribute("LType");
                    chunkVarAttr.Value = globalVar.VarType.Nazwa;
                    chunkVar.Attributes.Append(chunkVarAttr);
                    chunkVarAttr = doc.CreateAttribute("PType");
                    chunkVarAttr.Value = globalVar.VarType.PNazwa;
                    chunkVar.Attributes.Append(chunkVarAttr);
                    chunkVarAttr = doc.CreateAttribute("LAddr");
                    chunkVarAttr.Value = STUtils.IntToHex(globalVar.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                    chunkVar.Attributes.Append(chunkVarAttr);
                    chunk.AppendChild(chunkVar);
                }
                section.AppendChild(chunk);
                foreach (STFunction function in globalRoot.GetTreeUserFunctions())
                {
                    chunk = doc.CreateElement("CHUNK");
                    chunkAttr = doc.CreateAttribute("LType");
                    chunkAttr.Value = function.Nazwa;
                    chunk.Attributes.Append(chunkAttr);
                    chunkAttr = doc.CreateAttribute("PType");
                    chunkAttr.Value = function.PNazwa;
                    chunk.Attributes.Append(chunkAttr);
                    csip = doc.CreateElement("CSIP");
                    chunk.AppendChild(csip);
                    loAttr = doc.CreateAttribute("lo");
                    // A function's CSIP spans the minimum to maximum code offsets of its body
                    // code, as GetMinCodeOffs and GetMaxCodeOffs compute them.
                    loAttr.Value = STUtils.IntToHex(GetMinCodeOffs(function.fBodyCode), 4);
                    csip.Attributes.Append(loAttr);
                    hiAttr = doc.CreateAttribute("hi");
                    csip.Attributes.Append(hiAttr);
                    hiAttr.Value = STUtils.IntToHex(GetMaxCodeOffs(function.fBodyCode), 4);
                    foreach (STIdentifier member in function.Members)
                    {
                        STVariable memberVar = member as STVariable;
                        if (memberVar == null)
                        {
                            continue;
                        }
                        chunkVar = doc.CreateElement("VAR");
                        chunkVarAttr = doc.CreateAttribute("LName");
                        chunkVarAttr.Value = memberVar.Nazwa;
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunkVarAttr = doc.CreateAttribute("PName");
                        chunkVarAttr.Value = memberVar.PNazwa;
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunkVarAttr = doc.CreateAttribute("LType");
                        chunkVarAttr.Value = memberVar.VarType.Nazwa;
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunkVarAttr = doc.CreateAttribute("PType");
                        chunkVarAttr.Value = memberVar.VarType.PNazwa;
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunkVarAttr = doc.CreateAttribute("LAddr");
                        chunkVarAttr.Value = STUtils.IntToHex(memberVar.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunk.AppendChild(chunkVar);
                    }
                    section.AppendChild(chunk);
                }
                foreach (STFunctionBlock block in globalRoot.GetTreeFunBlocks())
                {
                    // Function blocks for which HasBitSet reports flag 5 in fbFunBlkParams get no
                    // chunk.
                    if (CPD_Objs.HasBitSet(block.fbFunBlkParams, 5))
                    {
                        continue;
                    }
                    chunk = doc.CreateElement("CHUNK");
                    chunkAttr = doc.CreateAttribute("LType");
                    chunkAttr.Value = block.Nazwa;
                    chunk.Attributes.Append(chunkAttr);
                    chunkAttr = doc.CreateAttribute("PType");
                    chunkAttr.Value = block.PNazwa;
                    chunk.Attributes.Append(chunkAttr);
                    // Init and body ranges are each written only when that code exists, so a
                    // function block chunk can hold zero, one or two CSIP elements. When both are
                    // present, the init range comes first.
                    if (block.fInitCode != null)
                    {
                        csip = doc.CreateElement("CSIP");
                        chunk.AppendChild(csip);
                        loAttr = doc.CreateAttribute("lo");
                        loAttr.Value = STUtils.IntToHex(GetMinCodeOffs(block.fInitCode), 4);
                        csip.Attributes.Append(loAttr);
                        hiAttr = doc.CreateAttribute("hi");
                        csip.Attributes.Append(hiAttr);
                        hiAttr.Value = STUtils.IntToHex(GetMaxCodeOffs(block.fInitCode), 4);
                    }
                    if (block.fBodyCode != null)
                    {
                        csip = doc.CreateElement("CSIP");
                        chunk.AppendChild(csip);
                        loAttr = doc.CreateAttribute("lo");
                        loAttr.Value = STUtils.IntToHex(GetMinCodeOffs(block.fBodyCode), 4);
                        csip.Attributes.Append(loAttr);
                        hiAttr = doc.CreateAttribute("hi");
                        csip.Attributes.Append(hiAttr);
                        hiAttr.Value = STUtils.IntToHex(GetMaxCodeOffs(block.fBodyCode), 4);
                    }
                    foreach (STIdentifier member in block.Members)
                    {
                        STVariable memberVar = member as STVariable;
                        if (memberVar == null)
                        {
                            continue;
                        }
                        chunkVar = doc.CreateElement("VAR");
                        chunkVarAttr = doc.CreateAttribute("LName");
                        chunkVarAttr.Value = memberVar.Nazwa;
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunkVarAttr = doc.CreateAttribute("PName");
                        chunkVarAttr.Value = memberVar.PNazwa;
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunkVarAttr = doc.CreateAttribute("LType");
                        chunkVarAttr.Value = memberVar.VarType.Nazwa;
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunkVarAttr = doc.CreateAttribute("PType");
                        chunkVarAttr.Value = memberVar.VarType.PNazwa;
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunkVarAttr = doc.CreateAttribute("LAddr");
                        chunkVarAttr.Value = STUtils.IntToHex(memberVar.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunk.AppendChild(chunkVar);
                    }
                    section.AppendChild(chunk);
                }
                // Every program chunk gets exactly two CSIP elements, first the init code range
                // and then the body code range.
                foreach (STProgram program in globalRoot.GetTreePrograms())
                {
                    chunk = doc.CreateElement("CHUNK");
                    chunkAttr = doc.CreateAttribute("LType");
                    chunkAttr.Value = program.Nazwa;
                    chunk.Attributes.Append(chunkAttr);
                    chunkAttr = doc.CreateAttribute("PType");
                    chunkAttr.Value = program.PNazwa;
                    chunk.Attributes.Append(chunkAttr);
                    csip = doc.CreateElement("CSIP");
                    chunk.AppendChild(csip);
                    loAttr = doc.CreateAttribute("lo");
                    loAttr.Value = STUtils.IntToHex(GetMinCodeOffs(program.fInitCode), 4);
                    csip.Attributes.Append(loAttr);
                    hiAttr = doc.CreateAttribute("hi");
                    csip.Attributes.Append(hiAttr);
                    hiAttr.Value = STUtils.IntToHex(GetMaxCodeOffs(program.fInitCode), 4);
                    csip = doc.CreateElement("CSIP");
                    chunk.AppendChild(csip);
                    loAttr = doc.CreateAttribute("lo");
                    loAttr.Value = STUtils.IntToHex(GetMinCodeOffs(program.fBodyCode), 4);
                    csip.Attributes.Append(loAttr);
                    hiAttr = doc.CreateAttribute("hi");
                    csip.Attributes.Append(hiAttr);
                    hiAttr.Value = STUtils.IntToHex(GetMaxCodeOffs(program.fBodyCode), 4);
                    foreach (STIdentifier member in program.Members)
                    {
                        STVariable memberVar = member as STVariable;
                        if (memberVar == null)
                        {
                            continue;
                        }
                        chunkVar = doc.CreateElement("VAR");
                        chunkVarAttr = doc.CreateAttribute("LName");
                        chunkVarAttr.Value = memberVar.Nazwa;
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunkVarAttr = doc.CreateAttribute("PName");
                        chunkVarAttr.Value = memberVar.PNazwa;
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunkVarAttr = doc.CreateAttribute("LType");
                        chunkVarAttr.Value = memberVar.VarType.Nazwa;
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunkVarAttr = doc.CreateAttribute("PType");
                        chunkVarAttr.Value = memberVar.VarType.PNazwa;
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunkVarAttr = doc.CreateAttribute("LAddr");
                        chunkVarAttr.Value = STUtils.IntToHex(memberVar.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                        chunkVar.Attributes.Append(chunkVarAttr);
                        chunk.AppendChild(chunkVar);
                    }
                    section.AppendChild(chunk);
                }
            }
            // With no parent the element becomes the document's root. XmlDocument throws
            // InvalidOperationException if doc already has a root element.
            if (parent == null)
            {
                doc.AppendChild(targetElement);
            }
            else
            {
                parent.AppendChild(targetElement);
            }
            return targetElement;
        }
    }
}
