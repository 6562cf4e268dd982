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

    /// <summary>
    /// Writes the debug description consumed by the debugger. Element and attribute names form the
    /// file format, so renaming or reordering them changes what readers see.
    /// </summary>
    public partial class VMCodeGenerator
    {
        /// <summary>
        /// Builds the TARGET element from the compiler state in arg and the code and data
        /// allocators. swContents selects optional sections. The element is attached to parent, or
        /// to doc when parent is null, and is returned.
        /// </summary>
        public virtual XmlElement GenerateDebugFile(
            XmlDocument doc,
            XmlElement parent,
            STParser.ParserArguments arg,
            string CodeFileName,
            string md5,
            DebugContents swContents)
        {
            // The current directory is read at entry and serves as the base for the relative VM
            // file path below.
            string str = Directory.GetCurrentDirectory();
            IdentRoot globalRoot = arg.GlobalRoot;
            LocationList errors = arg.Errors;
            XmlElement newChild = doc.CreateElement("TARGET");
            // AddressSize is written only when the width is neither zero nor 16-bit, so readers
            // must treat a missing attribute as 16-bit.
            if ((arg.CompilerWidth != STParser.ParserArguments.PointerWidth.pwNotSet) && (arg.CompilerWidth != STParser.ParserArguments.PointerWidth.pw16bit))
            {
                XmlAttribute node = doc.CreateAttribute("AddressSize");
                node.Value = $"{(int) arg.CompilerWidth}";
                newChild.Attributes.Append(node);
            }
            XmlAttribute attribute3 = doc.CreateAttribute("RawCompilerVersion");
            attribute3.Value = STUtils.IntToHexEx(STParser.CompilerVersion, 8, false);
            newChild.Attributes.Append(attribute3);
            attribute3 = doc.CreateAttribute("StringCompilerVersion");
            attribute3.Value = $"{(STParser.CompilerVersion >> 24) & 0xff}.{(STParser.CompilerVersion >> 0x10) & 0xff}.{(STParser.CompilerVersion >> 8) & 0xff}.{STParser.CompilerVersion & 0xff}";
            newChild.Attributes.Append(attribute3);
            // The source checksum is omitted when dcExcludeMD5source is requested.
            if ((swContents & DebugContents.dcExcludeMD5source) == 0)
            {
                attribute3 = doc.CreateAttribute("srcChecksum");
                attribute3.Value = md5;
                newChild.Attributes.Append(attribute3);
            }
            XmlAttribute attribute5 = doc.CreateAttribute("CF");
            attribute5.Value = STUtils.IntToHexEx(arg.OtherFlags, 8, false);
            newChild.Attributes.Append(attribute5);
            attribute5 = doc.CreateAttribute("SF");
            attribute5.Value = STUtils.IntToHexEx(arg.TokenizerFlags, 8, false);
            newChild.Attributes.Append(attribute5);
            attribute5 = doc.CreateAttribute("OP");
            attribute5.Value = STUtils.IntToHexEx(arg.OptimizeLevel, 8, false);
            newChild.Attributes.Append(attribute5);
            attribute5 = doc.CreateAttribute("LF");
            attribute5.Value = STUtils.IntToHexEx(arg.GeneratorFlags, 8, false);
            newChild.Attributes.Append(attribute5);
            attribute5 = doc.CreateAttribute("DC");
            // The DebugContents switches are recorded as given, so a reader can tell which
            // optional sections were excluded.
            attribute5.Value = STUtils.IntToHexEx((int) swContents, 8, false);
            newChild.Attributes.Append(attribute5);
            XmlElement element6 = doc.CreateElement("GLOBAL");
            newChild.AppendChild(element6);
            List<STIdentifier> list = new List<STIdentifier>();
            foreach (STIdentifier identifier in globalRoot.GetTreeVars())
            {
                STVariable variable;
                XmlElement element8;
                XmlAttribute attribute7;
                XmlElement element11;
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
                // Only variables with visibility bit 0x4000 are listed as VAR. The function-block
                // check below runs whether or not this bit is set.
                if (CPD_Objs.HasBitSet(variable.VarVisibility, 0x4000))
                {
                    element8 = doc.CreateElement("VAR");
                    attribute7 = doc.CreateAttribute("LName");
                    attribute7.Value = variable.Nazwa;
                    element8.Attributes.Append(attribute7);
                    attribute7 = doc.CreateAttribute("PName");
                    attribute7.Value = variable.PNazwa;
                    element8.Attributes.Append(attribute7);
                    attribute7 = doc.CreateAttribute("Addr");
                    attribute7.Value = STUtils.IntToHex(variable.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                    element8.Attributes.Append(attribute7);
                    attribute7 = doc.CreateAttribute("AdrType");
                    // The branch above is only entered with bit 0x4000 set, so this expression
                    // yields "gdlabel" here.
                    attribute7.Value = ((variable.VarVisibility & 0x4000) == 0) ? "rdlabel" : "gdlabel";
                    element8.Attributes.Append(attribute7);
                    attribute7 = doc.CreateAttribute("Size");
                    attribute7.Value = $"{variable.fAllocSize}";
                    element8.Attributes.Append(attribute7);
                    attribute7 = doc.CreateAttribute("Type");
                    attribute7.Value = variable.VarType.Nazwa;
                    element8.Attributes.Append(attribute7);
                    attribute7 = doc.CreateAttribute("PType");
                    attribute7.Value = variable.VarType.PNazwa;
                    element8.Attributes.Append(attribute7);
                    attribute7 = doc.CreateAttribute("VarFlags");
                    attribute7.Value = STUtils.IntToHex(variable.VarVisibility, 8);
                    element8.Attributes.Append(attribute7);
                    STTypeDescriptor typeDescriptor = variable.VarType.GetTypeDescriptor();
                    if (CPD_Objs.HasBitSet((int) typeDescriptor.status, 1))
                    {
                        attribute7 = doc.CreateAttribute("TypeCRC");
                        attribute7.Value = STUtils.PrintCRCHex(typeDescriptor.value);
                        element8.Attributes.Append(attribute7);
                    }
                    if (variable.fInitTokens != null)
                    {
                        attribute7 = doc.CreateAttribute("InitValue");
                        attribute7.Value = variable.fInitTokens.ToTextStr(false);
                        element8.Attributes.Append(attribute7);
                    }
                    element6.AppendChild(element8);
                    // Only array and struct types are queued for TYPE output, and each type only
                    // once, however many variables use it.
                    if (CPD_Objs.HasRequiedType(variable.VarType.TypeCat, STTypeCat.tcArrayType, STTypeCat.tcStructType) &&
                        (list.IndexOf(variable.VarType) == -1))
                    {
                        list.Add(variable.VarType);
                    }
                }
                // Instances get a FUN_BLOCK entry only when their block type has bit 2 set in
                // fbFunBlkParams.
                if ((variable.VarType is STFunctionBlock) &&
                    CPD_Objs.HasBitSet(((STFunctionBlock) variable.VarType).fbFunBlkParams, 2))
                {
                    // The entry is still written when bit 8 of the instance flags is missing. That
                    // case only produces a warning.
                    if (!CPD_Objs.HasBitSet(variable.PrivateInstanceFunctionBlockFlags, 8))
                    {
                        arg.Errors.ReportWarning(variable.fSrcLineOffset, string.Format(Messages.Parser_W075, variable.PNazwa));
                    }
                    STFunctionBlock funBlock = (STFunctionBlock) variable.VarType;
                    XmlElement element10 = doc.CreateElement("FUN_BLOCK");
                    attribute7 = doc.CreateAttribute("LName");
                    attribute7.Value = funBlock.Nazwa;
                    element10.Attributes.Append(attribute7);
                    attribute7 = doc.CreateAttribute("PName");
                    attribute7.Value = funBlock.PNazwa;
                    element10.Attributes.Append(attribute7);
                    attribute7 = doc.CreateAttribute("Inst_LName");
                    attribute7.Value = variable.Nazwa;
                    element10.Attributes.Append(attribute7);
                    attribute7 = doc.CreateAttribute("Inst_PName");
                    attribute7.Value = variable.PNazwa;
                    element10.Attributes.Append(attribute7);
                    foreach (STIdentifier identifier2 in variable.Members)
                    {
                        STVariable variable2 = identifier2 as STVariable;
                        if (variable2 == null)
                        {
                            continue;
                        }
                        if (CPD_Objs.HasBitSet(variable2.VarVisibility, 0x10))
                        {
                            element11 = doc.CreateElement("VAR_INPUT");
                        }
                        else if (CPD_Objs.HasBitSet(variable2.VarVisibility, 0x20))
                        {
                            element11 = doc.CreateElement("VAR_OUTPUT");
                        }
                        else
                        {
                            element11 = null;
                        }
                        if (element11 != null)
                        {
                            attribute7 = doc.CreateAttribute("LName");
                            attribute7.Value = variable2.Nazwa;
                            element11.Attributes.Append(attribute7);
                            attribute7 = doc.CreateAttribute("Addr");
                            // The member's offset is looked up on the function block type rather
                            // than on the instance member, so Addr is relative to the start of the
                            // block.
                            STVariable variable4 = funBlock.QueryMemberName(variable2.Nazwa) as STVariable;
                            attribute7.Value = STUtils.IntToHex(variable4.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                            element11.Attributes.Append(attribute7);
                            attribute7 = doc.CreateAttribute("AdrType");
                            attribute7.Value = "rdlabel";
                            element11.Attributes.Append(attribute7);
                            attribute7 = doc.CreateAttribute("CAddr");
                            // CAddr adds the instance offset to the member offset. For example, an
                            // instance at 0x40 with a member at 0x06 gives 0x46.
                            attribute7.Value = STUtils.IntToHex(variable.fMemLocale.OffsetVaue + variable4.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                            element11.Attributes.Append(attribute7);
                            attribute7 = doc.CreateAttribute("CAdrType");
                            attribute7.Value = "gdlabel";
                            element11.Attributes.Append(attribute7);
                            attribute7 = doc.CreateAttribute("Size");
                            attribute7.Value = $"{variable4.fAllocSize}";
                            element11.Attributes.Append(attribute7);
                            attribute7 = doc.CreateAttribute("Type");
                            attribute7.Value = variable2.VarType.Nazwa;
                            element11.Attributes.Append(attribute7);
                            attribute7 = doc.CreateAttribute("PType");
                            attribute7.Value = variable2.VarType.PNazwa;
                            element11.Attributes.Append(attribute7);
                            // 20 is 0x14, so both bits 0x10 and 0x04 must be set before the
                            // constant value is written.
                            if (CPD_Objs.HasAllBitSet(variable2.VarVisibility, 20))
                            {
                                attribute7 = doc.CreateAttribute("Value");
                                attribute7.Value = variable2.ConstValue;
                                element11.Attributes.Append(attribute7);
                            }
                            element10.AppendChild(element11);
                        }
                    }
                    // An instance whose memory is not relative to a program only reports an error.
                    // The task loop below can then find no match for it.
                    if (!(variable.fMemLocale.OffsetRelTo is STProgram))
                    {
                        arg.Errors.ReportError(variable.fSrcLineOffset, string.Format(Messages.Generator_E03B, variable.PNazwa));
                    }
                    foreach (STTask task in arg.GlobalRoot.GetTreeTasks())
                    {
                        foreach (STVariable variable5 in task.CallPrgData)
                        {
                            if (variable.fMemLocale.OffsetRelTo == variable5.VarType)
                            {
                                // Each task that calls the program owning this instance receives
                                // its own FUN_BLOCK element. The current element gets that task's
                                // absolute address and is appended, then a deep copy taken
                                // beforehand becomes the template for the next match. If no task
                                // matches, the element is never appended.
                                XmlElement element12 = (XmlElement) element10.CloneNode(true);
                                attribute7 = doc.CreateAttribute("Addr");
                                // The absolute address is the instance offset inside its program
                                // plus the offset of that program's data inside the task. For
                                // example, 0x10 + 0x200 gives 0x210.
                                attribute7.Value = STUtils.IntToHex(variable.fMemLocale.OffsetVaue + variable5.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                                element10.Attributes.Append(attribute7);
                                attribute7 = doc.CreateAttribute("AddrType");
                                attribute7.Value = "gdlabel";
                                element10.Attributes.Append(attribute7);
                                element6.AppendChild(element10);
                                element10 = element12;
                            }
                        }
                    }
                }
            }
            // list.Count is read again on every pass, so types appended during the loop (array
            // element types and struct field types) are also emitted. The IndexOf checks before
            // each Add keep a type from being queued twice, which stops mutually nested types from
            // looping forever.
            for (int i = 0; i < list.Count; i++)
            {
                STArrayType type = list[i] as STArrayType;
                if (type != null)
                {
                    XmlElement element13 = doc.CreateElement("TYPE");
                    XmlAttribute attribute8 = doc.CreateAttribute("Status");
                    attribute8.Value = STUtils.acTypeCatToString(type.TypeCat);
                    element13.Attributes.Append(attribute8);
                    attribute8 = doc.CreateAttribute("LName");
                    attribute8.Value = type.Nazwa;
                    element13.Attributes.Append(attribute8);
                    attribute8 = doc.CreateAttribute("PName");
                    attribute8.Value = type.PNazwa;
                    element13.Attributes.Append(attribute8);
                    attribute8 = doc.CreateAttribute("Size");
                    attribute8.Value = $"{type.fAllocSize}";
                    element13.Attributes.Append(attribute8);
                    attribute8 = doc.CreateAttribute("TypeOf");
                    attribute8.Value = type.TypeOf.Nazwa;
                    element13.Attributes.Append(attribute8);
                    attribute8 = doc.CreateAttribute("PTypeOf");
                    attribute8.Value = type.TypeOf.PNazwa;
                    element13.Attributes.Append(attribute8);
                    attribute8 = doc.CreateAttribute("PTypeOfStatus");
                    attribute8.Value = STUtils.acTypeCatToString(type.TypeOf.TypeCat);
                    element13.Attributes.Append(attribute8);
                    attribute8 = doc.CreateAttribute("ArrFlags");
                    attribute8.Value = STUtils.IntToHex(type.fArrAttributes, 8);
                    element13.Attributes.Append(attribute8);
                    STTypeDescriptor descriptor2 = type.GetTypeDescriptor();
                    if (CPD_Objs.HasBitSet((int) descriptor2.status, 1))
                    {
                        attribute8 = doc.CreateAttribute("TypeCRC");
                        attribute8.Value = STUtils.PrintCRCHex(descriptor2.value);
                        element13.Attributes.Append(attribute8);
                    }
                    if (CPD_Objs.HasRequiedType(type.TypeOf.TypeCat, STTypeCat.tcStructType, STTypeCat.tcArrayType) &&
                        (list.IndexOf(type.TypeOf) == -1))
                    {
                        list.Add(type.TypeOf);
                    }
                    XmlElement element11 = doc.CreateElement("DIMENSIONS");
                    for (int j = 0; j < type.Levels.Count; j++)
                    {
                        XmlElement element15 = doc.CreateElement("LEVEL");
                        XmlAttribute attribute9 = doc.CreateAttribute("No");
                        attribute9.Value = $"{type.Levels[j].LevelNo}";
                        element15.Attributes.Append(attribute9);
                        attribute9 = doc.CreateAttribute("LoBound");
                        attribute9.Value = $"{type.Levels[j].LowBoundAsInt}";
                        element15.Attributes.Append(attribute9);
                        attribute9 = doc.CreateAttribute("UpBound");
                        attribute9.Value = $"{type.Levels[j].UprBoundAsInt}";
                        element15.Attributes.Append(attribute9);
                        element11.AppendChild(element15);
                    }
                    element13.AppendChild(element11);
                    if (CPD_Objs.HasRequiedType(type.TypeOf.TypeCat, STTypeCat.tcArrayType, STTypeCat.tcFunctionBlock, STTypeCat.tcStructType, STTypeCat.tcUserFunction))
                    {
                        XmlElement element15 = doc.CreateElement("TYPE_DESCR");
                        XmlAttribute attribute10 = doc.CreateAttribute("Name");
                        attribute10.Value = type.TypeOf.Nazwa;
                        element15.Attributes.Append(attribute10);
                        attribute10 = doc.CreateAttribute("PName");
                        attribute10.Value = type.TypeOf.PNazwa;
                        element15.Attributes.Append(attribute10);
                        GenerateMemoryMapForObject(doc, element15, type.TypeOf, 0, true, STUtils.GetPrefixForName(attribute10.Value), arg, swContents);
                        element13.AppendChild(element15);
                    }
                    element6.AppendChild(element13);
                }
                STStructType type2 = list[i] as STStructType;
                if (type2 == null)
                {
                    continue;
                }
                XmlElement element9 = doc.CreateElement("TYPE");
                XmlAttribute attribute7 = doc.CreateAttribute("Status");
                attribute7.Value = STUtils.acTypeCatToString(type2.TypeCat);
                element9.Attributes.Append(attribute7);
                attribute7 = doc.CreateAttribute("LName");
                attribute7.Value = type2.Nazwa;
                element9.Attributes.Append(attribute7);
                attribute7 = doc.CreateAttribute("PName");
                attribute7.Value = type2.PNazwa;
                element9.Attributes.Append(attribute7);
                attribute7 = doc.CreateAttribute("Size");
                attribute7.Value = $"{type2.fAllocSize}";
                element9.Attributes.Append(attribute7);
                STTypeDescriptor descriptor3 = type2.GetTypeDescriptor();
                if (CPD_Objs.HasBitSet((int) descriptor3.status, 1))
                {
                    attribute7 = doc.CreateAttribute("TypeCRC");
                    attribute7.Value = STUtils.PrintCRCHex(descriptor3.value);
                    element9.Attributes.Append(attribute7);
                }
                XmlElement element14 = doc.CreateElement("FIELDS");
                for (int k = 0; k < type2.MembersCount; k++)
                {
                    XmlElement element16 = doc.CreateElement("FIELD");
                    attribute7 = doc.CreateAttribute("No");
                    STVariable variable = type2.GetMember(k) as STVariable;
                    if (variable != null)
                    {
                        attribute7.Value = $"{variable.OrderNumber}";
                        element16.Attributes.Append(attribute7);
                        attribute7 = doc.CreateAttribute("LName");
                        attribute7.Value = variable.Nazwa;
                        element16.Attributes.Append(attribute7);
                        attribute7 = doc.CreateAttribute("Size");
                        attribute7.Value = $"{variable.fAllocSize}";
                        element16.Attributes.Append(attribute7);
                        if (CPD_Objs.HasRequiedType(variable.VarType.TypeCat, STTypeCat.tcStructType, STTypeCat.tcArrayType) &&
                            (list.IndexOf(variable.VarType) == -1))
                        {
                            list.Add(variable.VarType);
                        }
                        attribute7 = doc.CreateAttribute("Type");
                        attribute7.Value = variable.VarType.Nazwa;
                        element16.Attributes.Append(attribute7);
                        attribute7 = doc.CreateAttribute("PType");
                        attribute7.Value = variable.VarType.PNazwa;
                        element16.Attributes.Append(attribute7);
                        attribute7 = doc.CreateAttribute("ParentOffset");
                        attribute7.Value = $"{variable.fMemLocale.OffsetVaue}";
                        element16.Attributes.Append(attribute7);
                    }
                    else
                    {
                        element16.AppendChild(doc.CreateComment("Struct field is null"));
                    }
                    element14.AppendChild(element16);
                }
                element9.AppendChild(element14);
                element6.AppendChild(element9);
            }
            element6 = doc.CreateElement("VMACH");
            XmlElement element20 = doc.CreateElement("FILE_LOC");
            element6.AppendChild(element20);
            newChild.AppendChild(element6);
            // Without a main VM file, the first system-procedure source ending in ".xml" is used.
            // If none exists, FILE_LOC stays empty.
            if (arg.MainVMFileSpecification == null)
            {
                foreach (STFunction function in globalRoot.GetTreeCustomFunctions(new STTypeCat[] { STTypeCat.tcSysProc }))
                {
                    if ((function.fSourceCodeInfo != null) && function.fSourceCodeInfo.NazwaPliku.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
                    {
                        element20.InnerText = function.fSourceCodeInfo.NazwaPliku;
                        break;
                    }
                }
            }
            else if (ConfigManager.ROM.ReadConfigInt("INSTALL.Behaviour", 0) == 2)
            {
                // With install behaviour 2, the path is stored relative to the working directory
                // captured at entry. Otherwise it is stored as given.
                element20.InnerText = GetRelativePath(arg.MainVMFileSpecification, str);
            }
            else
            {
                element20.InnerText = arg.MainVMFileSpecification;
            }
            element6 = doc.CreateElement("TASKS");
            newChild.AppendChild(element6);
            foreach (STIdentifier identifier3 in globalRoot.GetTreeTasks())
            {
                if (identifier3.TypeCat == STTypeCat.tcTask)
                {
                    XmlElement element21 = doc.CreateElement("TASK");
                    STTask task2 = identifier3 as STTask;
                    XmlAttribute attribute11 = doc.CreateAttribute("LName");
                    attribute11.Value = task2.Nazwa;
                    element21.Attributes.Append(attribute11);
                    attribute11 = doc.CreateAttribute("PName");
                    attribute11.Value = task2.PNazwa;
                    element21.Attributes.Append(attribute11);
                    attribute11 = doc.CreateAttribute("LoopType");
                    attribute11.Value = task2.TaskType.ToString();
                    element21.Attributes.Append(attribute11);
                    attribute11 = doc.CreateAttribute("Cycle");
                    attribute11.Value = task2.TimeInterval.ToString();
                    element21.Attributes.Append(attribute11);
                    attribute11 = doc.CreateAttribute("CycleUnit");
                    // Only cyclic tasks have a time unit. Other task types show "---" next to
                    // their Cycle value.
                    attribute11.Value = (task2.TaskType == TaskTypes.ttCyclic) ? "ms" : "---";
                    element21.Attributes.Append(attribute11);
                    attribute11 = doc.CreateAttribute("BodyCodeAddres");
                    // BodyCodeAddres is created in every case but only attached when body code
                    // exists. It takes the segment of the first instruction, so an empty
                    // instruction list would throw here.
                    if (task2.fBodyCode != null)
                    {
                        VMInstruction instruction = task2.fBodyCode.InstrLst[0];
                        attribute11.Value = $"{STUtils.IntToHexEx(instruction.CodeSeg, (int) arg.CompilerWidth, false)}";
                        element21.Attributes.Append(attribute11);
                    }
                    attribute11 = doc.CreateAttribute("TaskFlags");
                    attribute11.Value = STUtils.IntToHex(task2.TaskFlags, 8);
                    element21.Attributes.Append(attribute11);
                    element6.AppendChild(element21);
                }
            }
            element6 = doc.CreateElement("MEMORY_MAP");
            XmlAttribute attribute12 = doc.CreateAttribute("Type");
            attribute12.Value = "code";
            element6.Attributes.Append(attribute12);
            newChild.AppendChild(element6);
            XmlElement element22 = doc.CreateElement("file");
            element6.AppendChild(element22);
            if (string.IsNullOrEmpty(CodeFileName))
            {
                // "#dummy" stands in when there is no code file name, and no file_FullName element
                // is written then.
                element22.InnerText = "#dummy";
            }
            else
            {
                element22.InnerText = Path.GetFileName(CodeFileName);
                // AppendChild returns the text node it adds, so ParentNode is the new
                // file_FullName element that holds the full path.
                element6.AppendChild(doc.CreateElement("file_FullName").AppendChild(doc.CreateTextNode(CodeFileName)).ParentNode);
            }
            attribute12 = doc.CreateAttribute("LoadAddr");
            int allocAddr = CodeAlloc.GetMinAllocAdress();
            attribute12.Value = Convert.ToString(allocAddr);
            element22.Attributes.Append(attribute12);
            // The allocator's maximum address is inclusive, so one is added before taking the
            // size. For example, min 0x100 and max 0x1FF give a size of 0x100 (256).
            int num6 = CodeAlloc.GetMaxAllocAdress() + 1;
            attribute12 = doc.CreateAttribute("Size");
            attribute12.Value = Convert.ToString((int) (num6 - allocAddr));
            element22.Attributes.Append(attribute12);
            if (arg.CRCModuleXmlDef != null)
            {
                XmlElement element18 = doc.CreateElement("CRC");
                element6.AppendChild(element18);
                XmlAttribute attribute17 = doc.CreateAttribute("mode");
                attribute17.Value = $"{arg.CRCModuleXmlDef.mode}";
                element18.Attributes.Append(attribute17);
                attribute17 = doc.CreateAttribute("AlgName");
                attribute17.Value = arg.CRCModuleXmlDef.AlgName;
                element18.Attributes.Append(attribute17);
                attribute17 = doc.CreateAttribute("Value");
                // Value and Status are attached before the outcome is known, so both are always
                // present. On any failure, Value stays empty and Status is set to "ERROR".
                XmlAttribute element19 = doc.CreateAttribute("Status");
                element18.Attributes.Append(attribute17);
                element18.Attributes.Append(element19);
                if (arg.CRCModuleXmlDef.mode == 1)
                {
                    try
                    {
                        // CodeBase is a URI string, so it is turned back into a local path before
                        // the plug-in file name is combined with it.
                        string codeBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
                        string path = Path.Combine(new Uri(codeBase).LocalPath, arg.CRCModuleXmlDef.AssemblyName);
                        if (File.Exists(path))
                        {
                            Assembly assembly = Assembly.LoadFile(path);
                            Type type4 = assembly.GetType(arg.CRCModuleXmlDef.ClassName, true);
                            // The method is found by name and called with the code memory map and
                            // the inclusive code address range. Its result is unboxed as ushort,
                            // so a different return type throws, and the catch below records that
                            // as an error message.
                            ushort num7 = (ushort) type4.InvokeMember(arg.CRCModuleXmlDef.MethodName, BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, null, new object[] { CodeBlock.MemMap, CodeAlloc.GetMinAllocAdress(), CodeAlloc.GetMaxAllocAdress() });
                            // The checksum is written as four hex digits, for example 0x1A2B gives
                            // "1A2B" in the format IntToHexEx produces.
                            attribute17.Value = STUtils.IntToHexEx(num7, 4, false);
                            element19.Value = "OK";
                        }
                        else
                        {
                            element19.Value = "ERROR";
                            // The Status attribute is already attached, so reusing the variable
                            // here only adds a separate Message attribute.
                            element19 = doc.CreateAttribute("Message");
                            element19.Value = "System.IO.FileNotFoundException";
                            element18.Attributes.Append(element19);
                        }
                    }
                    catch (Exception exception)
                    {
                        element19.Value = "ERROR";
                        element19 = doc.CreateAttribute("Message");
                        element19.Value = exception.Message;
                        element18.Attributes.Append(element19);
                    }
                }
                else
                {
                    element19.Value = "ERROR";
                    element19 = doc.CreateAttribute("Message");
                    element19.Value = "Unknown mode value";
                    element18.Attributes.Append(element19);
                }
            }
            element6 = doc.CreateElement("MEMORY_MAP");
            attribute12 = doc.CreateAttribute("Type");
            attribute12.Value = "data";
            element6.Attributes.Append(attribute12);
            newChild.AppendChild(element6);
            element22 = doc.CreateElement("file");
            element6.AppendChild(element22);
            // The data map has no file, so it always uses "#dummy". LoadAddr and Size come from
            // the data allocator and use the same inclusive-max rule as the code map.
            element22.InnerText = "#dummy";
            attribute12 = doc.CreateAttribute("LoadAddr");
            allocAddr = DataAlloc.GetMinAllocAdress();
            attribute12.Value = Convert.ToString(allocAddr);
            element22.Attributes.Append(attribute12);
            num6 = DataAlloc.GetMaxAllocAdress() + 1;
            attribute12 = doc.CreateAttribute("Size");
            attribute12.Value = Convert.ToString((int) (num6 - allocAddr));
            element22.Attributes.Append(attribute12);
            if ((swContents & DebugContents.dcExcludeVMASM) == 0)
            {
                element6 = doc.CreateElement("MNEMONIC_MAP");
                attribute12 = doc.CreateAttribute("Type");
                attribute12.Value = "code";
                element6.Attributes.Append(attribute12);
                // The listing is wrapped in CR/LF only when Fenixile output is off. With Fenixile
                // output on, the text is stored without the extra line breaks.
                if (!arg.EnableOutputForFenixile)
                {
                    element6.InnerText = $"\r\n{GlobalCodeInstr.ProduceClearVMASMCodeEx((int) arg.CompilerWidth, swContents, arg.UseARM32modeModifications)}\r\n";
                }
                else
                {
                    element6.InnerText = GlobalCodeInstr.ProduceClearVMASMCodeEx((int) arg.CompilerWidth, swContents, arg.UseARM32modeModifications);
                }
                newChild.AppendChild(element6);
            }
            // DATA_MAP is produced only when bit 32 of OtherFlags is set. It applies the same
            // vvHiddenNoReportVariable exclusion rule as the GLOBAL section.
            if (CPD_Objs.HasBitSet(arg.OtherFlags, 32))
            {
                element6 = doc.CreateElement("DATA_MAP");
                foreach (STVariable variable6 in globalRoot.GetGlobalVarList())
                {
                    if (!CPD_Objs.HasBitSet((int) swContents, (int) DebugContents.dcIgnoreHiddenVariables) && CPD_Objs.HasBitSet(variable6.VarVisibility, STVariable.vvHiddenNoReportVariable))
                    {
                        continue;
                    }
                    GenerateMemoryMapForObject(doc, element6, variable6, 0, true, STUtils.GetPrefixForName(variable6.PNazwa), arg, swContents);
                }
                foreach (STTask task3 in globalRoot.GetTreeTasks())
                {
                    if (task3 != null)
                    {
                        foreach (STVariable variable7 in task3.CallPrgData)
                        {
                            // Members are inherited into each program instance a task calls before
                            // that task's memory is mapped. If this fails, an error is reported
                            // and mapping still continues.
                            if (!arg.GlobalRoot.InheritMembersForInstanceEx(variable7.VarType, variable7, arg.Errors, -2, 1))
                            {
                                errors.ReportError(-2, string.Format(Messages.Generator_E03C, variable7.VarType.PNazwa));
                            }
                        }
                    }
                    if (task3.fMemLocale != null)
                    {
                        GenerateMemoryMapForVar(doc, element6, task3, task3.fMemLocale.OffsetVaue, arg, swContents);
                    }
                }
                newChild.AppendChild(element6);
            }
            if (arg.EnableOutputForFenixile)
            {
                XmlElement element23;
                XmlAttribute attribute18;
                element6 = doc.CreateElement("FENIXILE");
                XmlAttribute attribute13 = doc.CreateAttribute("version");
                attribute13.Value = "0.3.0.0";
                element6.Attributes.Append(attribute13);
                newChild.AppendChild(element6);
                XmlElement element24 = doc.CreateElement("CHUNK");
                XmlAttribute attribute14 = doc.CreateAttribute("LType");
                attribute14.Value = "#GLOBAL";
                element24.Attributes.Append(attribute14);
                XmlElement element25 = doc.CreateElement("CSIP");
                element24.AppendChild(element25);
                XmlAttribute attribute15 = doc.CreateAttribute("lo");
                // The global chunk always starts at code offset 0.
                attribute15.Value = STUtils.IntToHex(0, 4);
                element25.Attributes.Append(attribute15);
                XmlAttribute attribute16 = doc.CreateAttribute("hi");
                element25.Attributes.Append(attribute16);
                // The "hi" bound of the global chunk is the code address of the TRML instruction
                // in the VM system namespace. If it occurs several times, the last one wins. If it
                // is absent, "hi" stays empty.
                string identif = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "TRML");
                foreach (VMInstruction instruction2 in GlobalCodeInstr.InstrLst)
                {
                    if (instruction2.InstrName.Equals(identif, StringComparison.CurrentCultureIgnoreCase))
                    {
                        attribute16.Value = STUtils.IntToHex(instruction2.CodeSeg, 4);
                    }
                }
                foreach (STVariable variable8 in globalRoot.GetGlobalVarList())
                {
                    element23 = doc.CreateElement("VAR");
                    attribute18 = doc.CreateAttribute("LName");
                    attribute18.Value = variable8.Nazwa;
                    element23.Attributes.Append(attribute18);
                    attribute18 = doc.CreateAttribute("PName");
                    attribute18.Value = variable8.PNazwa;
                    element23.Attributes.Append(attribute18);
                    attribute18 = doc.CreateAttribute("LType");
                    attribute18.Value = variable8.VarType.Nazwa;
                    element23.Attributes.Append(attribute18);
                    attribute18 = doc.CreateAttribute("PType");
                    attribute18.Value = variable8.VarType.PNazwa;
                    element23.Attributes.Append(attribute18);
                    attribute18 = doc.CreateAttribute("LAddr");
                    attribute18.Value = STUtils.IntToHex(variable8.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                    element23.Attributes.Append(attribute18);
                    element24.AppendChild(element23);
                }
                element6.AppendChild(element24);
                foreach (STFunction function2 in globalRoot.GetTreeUserFunctions())
                {
                    element24 = doc.CreateElement("CHUNK");
                    attribute14 = doc.CreateAttribute("LType");
                    attribute14.Value = function2.Nazwa;
                    element24.Attributes.Append(attribute14);
                    attribute14 = doc.CreateAttribute("PType");
                    attribute14.Value = function2.PNazwa;
                    element24.Attributes.Append(attribute14);
                    element25 = doc.CreateElement("CSIP");
                    element24.AppendChild(element25);
                    attribute15 = doc.CreateAttribute("lo");
                    attribute15.Value = STUtils.IntToHex(GetMinCodeOffs(function2.fBodyCode), 4);
                    element25.Attributes.Append(attribute15);
                    attribute16 = doc.CreateAttribute("hi");
                    element25.Attributes.Append(attribute16);
                    attribute16.Value = STUtils.IntToHex(GetMaxCodeOffs(function2.fBodyCode), 4);
                    foreach (STIdentifier identifier4 in function2.Members)
                    {
                        STVariable variable9 = identifier4 as STVariable;
                        if (variable9 == null)
                        {
                            continue;
                        }
                        element23 = doc.CreateElement("VAR");
                        attribute18 = doc.CreateAttribute("LName");
                        attribute18.Value = variable9.Nazwa;
                        element23.Attributes.Append(attribute18);
                        attribute18 = doc.CreateAttribute("PName");
                        attribute18.Value = variable9.PNazwa;
                        element23.Attributes.Append(attribute18);
                        attribute18 = doc.CreateAttribute("LType");
                        attribute18.Value = variable9.VarType.Nazwa;
                        element23.Attributes.Append(attribute18);
                        attribute18 = doc.CreateAttribute("PType");
                        attribute18.Value = variable9.VarType.PNazwa;
                        element23.Attributes.Append(attribute18);
                        attribute18 = doc.CreateAttribute("LAddr");
                        attribute18.Value = STUtils.IntToHex(variable9.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                        element23.Attributes.Append(attribute18);
                        element24.AppendChild(element23);
                    }
                    element6.AppendChild(element24);
                }
                foreach (STFunctionBlock block in globalRoot.GetTreeFunBlocks())
                {
                    // Function blocks with the bits tested here in fbFunBlkParams get no chunk at
                    // all.
                    if (CPD_Objs.HasBitSet(block.fbFunBlkParams, 5))
                    {
                        continue;
                    }
                    element24 = doc.CreateElement("CHUNK");
                    attribute14 = doc.CreateAttribute("LType");
                    attribute14.Value = block.Nazwa;
                    element24.Attributes.Append(attribute14);
                    attribute14 = doc.CreateAttribute("PType");
                    attribute14.Value = block.PNazwa;
                    element24.Attributes.Append(attribute14);
                    // A function block's init and body ranges are each optional. A program always
                    // gets two CSIP ranges, init first and then body.
                    if (block.fInitCode != null)
                    {
                        element25 = doc.CreateElement("CSIP");
                        element24.AppendChild(element25);
                        attribute15 = doc.CreateAttribute("lo");
                        attribute15.Value = STUtils.IntToHex(GetMinCodeOffs(block.fInitCode), 4);
                        element25.Attributes.Append(attribute15);
                        attribute16 = doc.CreateAttribute("hi");
                        element25.Attributes.Append(attribute16);
                        attribute16.Value = STUtils.IntToHex(GetMaxCodeOffs(block.fInitCode), 4);
                    }
                    if (block.fBodyCode != null)
                    {
                        element25 = doc.CreateElement("CSIP");
                        element24.AppendChild(element25);
                        attribute15 = doc.CreateAttribute("lo");
                        attribute15.Value = STUtils.IntToHex(GetMinCodeOffs(block.fBodyCode), 4);
                        element25.Attributes.Append(attribute15);
                        attribute16 = doc.CreateAttribute("hi");
                        element25.Attributes.Append(attribute16);
                        attribute16.Value = STUtils.IntToHex(GetMaxCodeOffs(block.fBodyCode), 4);
                    }
                    foreach (STIdentifier identifier5 in block.Members)
                    {
                        STVariable variable10 = identifier5 as STVariable;
                        if (variable10 == null)
                        {
                            continue;
                        }
                        element23 = doc.CreateElement("VAR");
                        attribute18 = doc.CreateAttribute("LName");
                        attribute18.Value = variable10.Nazwa;
                        element23.Attributes.Append(attribute18);
                        attribute18 = doc.CreateAttribute("PName");
                        attribute18.Value = variable10.PNazwa;
                        element23.Attributes.Append(attribute18);
                        attribute18 = doc.CreateAttribute("LType");
                        attribute18.Value = variable10.VarType.Nazwa;
                        element23.Attributes.Append(attribute18);
                        attribute18 = doc.CreateAttribute("PType");
                        attribute18.Value = variable10.VarType.PNazwa;
                        element23.Attributes.Append(attribute18);
                        attribute18 = doc.CreateAttribute("LAddr");
                        attribute18.Value = STUtils.IntToHex(variable10.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                        element23.Attributes.Append(attribute18);
                        element24.AppendChild(element23);
                    }
                    element6.AppendChild(element24);
                }
                foreach (STProgram program in globalRoot.GetTreePrograms())
                {
                    element24 = doc.CreateElement("CHUNK");
                    attribute14 = doc.CreateAttribute("LType");
                    attribute14.Value = program.Nazwa;
                    element24.Attributes.Append(attribute14);
                    attribute14 = doc.CreateAttribute("PType");
                    attribute14.Value = program.PNazwa;
                    element24.Attributes.Append(attribute14);
                    element25 = doc.CreateElement("CSIP");
                    element24.AppendChild(element25);
                    attribute15 = doc.CreateAttribute("lo");
                    attribute15.Value = STUtils.IntToHex(GetMinCodeOffs(program.fInitCode), 4);
                    element25.Attributes.Append(attribute15);
                    attribute16 = doc.CreateAttribute("hi");
                    element25.Attributes.Append(attribute16);
                    attribute16.Value = STUtils.IntToHex(GetMaxCodeOffs(program.fInitCode), 4);
                    element25 = doc.CreateElement("CSIP");
                    element24.AppendChild(element25);
                    attribute15 = doc.CreateAttribute("lo");
                    attribute15.Value = STUtils.IntToHex(GetMinCodeOffs(program.fBodyCode), 4);
                    element25.Attributes.Append(attribute15);
                    attribute16 = doc.CreateAttribute("hi");
                    element25.Attributes.Append(attribute16);
                    attribute16.Value = STUtils.IntToHex(GetMaxCodeOffs(program.fBodyCode), 4);
                    foreach (STIdentifier identifier6 in program.Members)
                    {
                        STVariable variable11 = identifier6 as STVariable;
                        if (variable11 == null)
                        {
                            continue;
                        }
                        element23 = doc.CreateElement("VAR");
                        attribute18 = doc.CreateAttribute("LName");
                        attribute18.Value = variable11.Nazwa;
                        element23.Attributes.Append(attribute18);
                        attribute18 = doc.CreateAttribute("PName");
                        attribute18.Value = variable11.PNazwa;
                        element23.Attributes.Append(attribute18);
                        attribute18 = doc.CreateAttribute("LType");
                        attribute18.Value = variable11.VarType.Nazwa;
                        element23.Attributes.Append(attribute18);
                        attribute18 = doc.CreateAttribute("PType");
                        attribute18.Value = variable11.VarType.PNazwa;
                        element23.Attributes.Append(attribute18);
                        attribute18 = doc.CreateAttribute("LAddr");
                        attribute18.Value = STUtils.IntToHex(variable11.fMemLocale.OffsetVaue, (int) arg.CompilerWidth);
                        element23.Attributes.Append(attribute18);
                        element24.AppendChild(element23);
                    }
                    element6.AppendChild(element24);
                }
            }
            // Without a parent, TARGET becomes the document root. An XmlDocument accepts only one
            // root element, so this path needs a document that does not have one yet.
            if (parent == null)
            {
                doc.AppendChild(newChild);
            }
            else
            {
                parent.AppendChild(newChild);
            }
            return newChild;
        }
    }
}
