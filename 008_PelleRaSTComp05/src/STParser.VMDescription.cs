/*
 * Reads one VM description XML file into the parser's global identifier tree and into the shared
 * ParserArguments, and returns a bool for success. It first checks the root element, the root
 * version attribute and the VM version. It then reads hardware data, CRC module settings, denied
 * types and compiler switch masks, and loads PRE include files recursively. After that come this
 * file's aliases, special types, functions, system procedures, inline and extra functions,
 * function blocks and conversion rules, then POST includes, and last the merge of the forced flag
 * masks. Every recursive call shares the same arg, GlobalRoot and Errors, so flags, regions and
 * errors build up across the whole include tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace PelleRa.STComp05
{
    //klasa reprezentuj¹ca gramatykê jÚzyka i wykonuj¹ca na jego podstawie analizÍ
    public partial class STParser
    {
        //------------------------------------------------------
        #region deserializacja XML

        //wczytuje wszystkie dane VM dostarczone przez poszczegůlne VM Server w plikach *.xml
        //zwraca TRUE jeli operacja prawebiegla, FALSE = bģd
        public bool LoadInitialDataEx2(String XmlDefFile, ParserArguments arg, string ReqVMVer, out string FndVMVer)
        {
            // Passed as the category argument of the STRING lookup in the $DPPTR branch; no other
            // lookup in this method passes a category.
            const STTypeCat asAnyBuildIn = STTypeCat.tcBuildInType;

            // GlobalRoot and Errors come from arg, so nested include loads that receive the same
            // arg register into the same tree and report into the same list. The final HasErrors
            // check therefore sees errors from every file loaded so far, not only this one.
            IdentRoot GlobalRoot = arg.GlobalRoot;
            LocationList Errors = arg.Errors;
            // FndVMVer stays null on every path that returns before the version element is read:
            // load failures and a wrong or unversioned root element.
            FndVMVer = null;

            // wczytanie i parsowanie DOM
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, the loader does not fetch external DTDs or entities that the
            // description file refers to; only the file's own text is parsed.
            xmldoc.XmlResolver = null;
            try
            {
                // A missing file, a missing directory, and any other load or XML syntax failure
                // each map to their own error code. In all three cases the method returns what
                // ReportErrorNUC gives back, before anything from the file reaches arg or
                // GlobalRoot.
                xmldoc.Load(XmlDefFile);
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                return Errors.ReportErrorNUC(MessageEWHCodes.ewhc0003,
                    string.Format(Messages.Parser_E011, XmlDefFile, fnfe.Message));
            }
            catch (System.IO.DirectoryNotFoundException dnfe)
            {
                return Errors.ReportErrorNUC(MessageEWHCodes.ewhc0004,
                    string.Format(Messages.Parser_E012, XmlDefFile, dnfe.Message));
            }
            catch (System.Exception xe)
            {
                return Errors.ReportErrorNUC(MessageEWHCodes.ewhc0005,
                    string.Format(Messages.Parser_E013, XmlDefFile, xe.Message));
            }
            // Only the first file that loads records itself as the main specification. Nested PRE
            // and POST loads reuse the same arg, find the field already set and leave it
            // unchanged.
            if (arg.MainVMFileSpecification == null)
            {
                arg.MainVMFileSpecification = XmlDefFile;
            }
            // The root is found by an absolute XPath on the configured root name. If it is
            // missing, the whole body is skipped and the final E01D error is returned.
            XmlElement xmlRoot = xmldoc.SelectSingleNode("/" +
                PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst) as XmlElement;
            // GetAttribute returns an empty string for a missing attribute, so a root without a
            // version fails the StartsWith test instead of throwing. For example, version="2.0" is
            // rejected, while "1.0" and "1.7" are accepted.
            if (xmlRoot != null && xmlRoot.Name.Equals(
                PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst, StringComparison.InvariantCultureIgnoreCase) &&
                xmlRoot.GetAttribute("version").StartsWith("1."))
            {
                // These locals are reused by every section below. nl in particular is reassigned
                // many times, including inside loops that are still iterating over an earlier
                // value of it.
                XmlNodeList nl;
                XmlNode node;
                XmlElement xmlE, xmlE2;
                SrcCodeInfo sci;
                int ptrWith;
                int no_of_processed;
                string ident, vmcode;

                // sprawdü wersjŕ VM
                node = xmldoc.SelectSingleNode("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/USER/version");
                // A missing or non-element version node is only a warning. The file is then
                // treated as VM version 1.0, both for the comparison below and for the value
                // returned through FndVMVer.
                if ((node == null) || !(node is XmlElement))
                {
                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc0006,
                        string.Format(Messages.Parser_W001, XmlDefFile));
                    FndVMVer = "1.0";
                }
                else
                {
                    FndVMVer = (node as XmlElement).InnerText;
                }
                // Loading stops with E014 when CompareVersions returns a positive result for the
                // found version against ReqVMVer. The same ReqVMVer is passed to every nested
                // include, so each file in the tree is checked against the caller's requirement.
                // Each nested file's own found version lands in a local that its caller does not
                // use further.
                if (InternalCompilerConstants.CompareVersions(FndVMVer, ReqVMVer) > 0)
                {
                    return Errors.ReportErrorNUC(MessageEWHCodes.ewhc0007,
                        string.Format(Messages.Parser_E014, XmlDefFile, FndVMVer, ReqVMVer));
                }

                //istotne informacje o metadanych
                sci = new SrcCodeInfo(SrcCodeInfo.SourceType.stLCFFile);
                // This single SrcCodeInfo is given to every type, function, variable and block
                // created below, so all of them record this description file as their source.
                sci.NazwaPliku = XmlDefFile;

                node = xmldoc.SelectSingleNode("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/HARDWARE/AddressSize");
                if (node != null)
                {
                    // An AddressSize of 0 leaves the compiler width untouched. A value that
                    // TryParseInteger cannot parse throws, and the catch turns that into E260 and
                    // ends the load at once.
                    ptrWith = 0;
                    try
                    {
                        // The parse result only matters when nonzero; the switch below either
                        // fixes the width or checks it against the width already set.
                        ptrWith = STUtils.TryParseInteger(node.InnerText);
                    }
                    catch (System.Exception e)
                    {
                        return Errors.ReportErrorNUC(MessageEWHCodes.ewhc0035,
                            string.Format(Messages.Parser_E260, e.Message));
                    }
                    if (ptrWith != 0)
                    {
                        // The first file in the tree with a nonzero AddressSize fixes
                        // arg.CompilerWidth by casting the number directly to the enum. Every
                        // later file, including nested includes sharing arg, must then agree with
                        // that choice.
                        switch (arg.CompilerWidth)
                        {
                            case ParserArguments.PointerWidth.pwNotSet:
                                arg.CompilerWidth = (ParserArguments.PointerWidth)ptrWith;
                                break;
                            case ParserArguments.PointerWidth.pw16bit:
                                // When pw16bit is already chosen, only an AddressSize of exactly 4
                                // is accepted. Any other nonzero value returns E261, with the mode
                                // text STUtils derives from the number and the number itself.
                                if (ptrWith != 4)
                                {
                                    return Errors.ReportErrorNUC(MessageEWHCodes.ewhc0036,
                                        string.Format(Messages.Parser_E261, XmlDefFile,
                                        STUtils.PtrCompilerModeToString(ptrWith), ptrWith));
                                }
                                break;
                            case ParserArguments.PointerWidth.pw32bit:
                                // When pw32bit is already chosen, only an AddressSize of exactly 8
                                // is accepted. For example, CompilerWidth already pw32bit with
                                // AddressSize 4 stops the load with E262.
                                if (ptrWith != 8)
                                {
                                    return Errors.ReportErrorNUC(MessageEWHCodes.ewhc0037,
                                        string.Format(Messages.Parser_E262, XmlDefFile,
                                        STUtils.PtrCompilerModeToString(ptrWith), ptrWith));
                                }
                                break;
                            // For any other enum value, the raw AddressSize must equal the enum's
                            // integer value. A width set earlier by the cast is therefore matched
                            // only by the same number again, and any other number returns E263.
                            default:
                                // niepoprawny kod
                                if (ptrWith != (int)arg.CompilerWidth)
                                {
                                    return Errors.ReportErrorNUC(MessageEWHCodes.ewhc0038,
                                        string.Format(Messages.Parser_E263, XmlDefFile,
                                        STUtils.PtrCompilerModeToString(ptrWith), ptrWith, arg.CompilerWidth));
                                }
                                break;
                        }
                    }
                }

                // odczytaj dane o rezerwowanych regionach we/wy
                nl = xmldoc.SelectNodes("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/HARDWARE/IORegion/region");
                // Each valid region element adds one entry to arg.ReservedRegions. The list is
                // created here only when at least one region node exists, even an invalid one; a
                // file without regions leaves the field as it was.
                foreach (XmlNode nd in nl)
                {
                    if (arg.ReservedRegions == null)
                    {
                        arg.ReservedRegions = new List<IOReservedRegion>();
                    }

                    xmlE = nd as XmlElement;
                    if (xmlE != null)
                    {
                        IOReservedRegion reg = new IOReservedRegion();
                        // A bad start, a bad stop and an inverted range all take the same path.
                        // The exception is caught, reported as warning W090 with its message, and
                        // only that region is skipped while the rest are still read. A start above
                        // stop, for instance, puts the E264 text inside W090.
                        try
                        {
                            reg.lowAddress = STUtils.TryParseInteger(xmlE.GetAttribute("start"));
                            reg.highAddress = STUtils.TryParseInteger(xmlE.GetAttribute("stop"));
                            if (reg.lowAddress > reg.highAddress)
                            {
                                throw new Exception(string.Format(Messages.Parser_E264,
                                    reg.lowAddress, reg.highAddress));
                            }
                            arg.ReservedRegions.Add(reg);
                        }
                        catch (Exception ee)
                        {
                            Errors.ReportWarningNUC(MessageEWHCodes.ewhc0039,
                                string.Format(Messages.Parser_W090, XmlDefFile, ee.Message));
                        }
                    }
                }

                // odczytaj dane o module CRC
                nl = xmldoc.SelectNodes("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/HARDWARE/CRCModule");
                foreach (XmlNode nd in nl)
                {
                    // Each CRCModule node replaces arg.CRCModuleXmlDef with a fresh object. When
                    // several appear in this file or in files loaded later, only the last one
                    // processed survives, with no merging of fields.
                    arg.CRCModuleXmlDef = new CRCModuleData();

                    // wczytaj tryc crcu
                    xmlE = nd as XmlElement;
                    // int.TryParse writes 0 into mode when the attribute is missing or not a
                    // number. The warning goes through ReportWarning with no message code, unlike
                    // the coded warnings elsewhere in this method.
                    if (xmlE != null && !int.TryParse(xmlE.GetAttribute("mode"), out arg.CRCModuleXmlDef.mode))
                    {
                        arg.Errors.ReportWarning(Messages.Parser_W09D);
                    }

                    // wczytaj ALG_NAME
                    arg.CRCModuleXmlDef.AlgName = CPD_Objs.ExtractTextContentEx(
                        nd.SelectSingleNode("./AlgName"));

                    // wczytaj ASM_NAME
                    arg.CRCModuleXmlDef.AssemblyName = CPD_Objs.ExtractTextContentEx(
                        nd.SelectSingleNode("./AssemblyName"));

                    // wczytaj CLS_NAME
                    arg.CRCModuleXmlDef.ClassName = CPD_Objs.ExtractTextContentEx(
                        nd.SelectSingleNode("./ClassName"));

                    // wczytaj MET_NAME
                    arg.CRCModuleXmlDef.MethodName = CPD_Objs.ExtractTextContentEx(
                        nd.SelectSingleNode("./MethodName"));
                }

                // odczytaj "deny-type" : type ma zostaã usunięte tak jakby nigdy nie istniaģ
                nl = xmldoc.SelectNodes("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/TYPES/deny-type");
                // deny-type runs before this file's PRE includes are loaded, so it only affects
                // types already present in GlobalRoot when this file is read. Types that a PRE
                // include of this same file brings in afterwards are not removed.
                foreach (XmlNode nd in nl)
                {
                    xmlE = nd as XmlElement;
                    // A missing name attribute gives an empty string here, which is then looked up
                    // like any other name.
                    ident = xmlE.GetAttribute("name");
                    // The lookup result must be an STAbstractType. A name that resolves to
                    // nothing, or to something that is not a type, gives W002; a type that cannot
                    // be detached from its parent gives W003. Neither stops the load.
                    STAbstractType type_d = GlobalRoot.QueryGlobalNameType(ident, out no_of_processed) as STAbstractType;
                    if (type_d == null)
                    {
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc0014,
                            string.Format(Messages.Parser_W002, ident, XmlDefFile));
                    }
                    else if (!GlobalRoot.RemoveMemberFromParent(type_d))
                    {
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc0015,
                            string.Format(Messages.Parser_W003, type_d.PNazwa));
                    }
                }

                #region flagi kompilatora

                // odczytaj flagi specyficzne dla kompilatora STE
                // SKADNIA: <COMPILER_SWITCH>
                //          <CompilerFlags enable=$## disable=$## />
                //          <TokenizerFlags enable=$## disable=$## />
                //          <GeneratorFlags enable=$## disable=$## />
                //          </COMPILER_SWITCH>
                XmlElement ssElem = xmldoc.SelectSingleNode("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/COMPILER_SWITCH") as XmlElement;
                // Each child element of COMPILER_SWITCH contributes an enable mask and a disable
                // mask. Masks from all files are OR-ed into arg and are only reconciled at the
                // very end of the method.
                if (ssElem != null)
                {
                    // Children that are not elements come through as null from the as cast
                    // and are skipped by the null check.
                    foreach (XmlNode x_n in ssElem.ChildNodes)
                    {
                        // Child nodes that are not elements, such as text or comments, fail the
                        // cast and are skipped without any warning.
                        XmlElement x_e = x_n as XmlElement;
                        if (x_e != null)
                        {
                            // Both masks start at 0, so an absent, empty or whitespace-only
                            // attribute adds no bits when OR-ed in below.
                            int flg_val = 0, flg_dis = 0;
                            string fconv = x_e.GetAttribute("enable");
                            // The value is tested for emptiness before and after Trim. A value
                            // made only of spaces is therefore treated like a missing one and
                            // raises no warning.
                            if (!string.IsNullOrEmpty(fconv))
                            {
                                fconv = fconv.Trim();
                                if (!string.IsNullOrEmpty(fconv))
                                {
                                    // A value that ParseUserInteger rejects is reported as W0A2.
                                    // Processing of this element still continues with whatever
                                    // flg_val holds afterwards.
                                    if (!STUtils.ParseUserInteger(fconv, out flg_val))
                                    {
                                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc003F,
                                            string.Format(Messages.Parser_W0A2, XmlDefFile, x_e.Name, fconv));
                                    }
                                }
                            }

                            fconv = x_e.GetAttribute("disable");
                            if (!string.IsNullOrEmpty(fconv))
                            {
                                fconv = fconv.Trim();
                                if (!string.IsNullOrEmpty(fconv))
                                {
                                    // The disable mask gets the same handling, reported as W0A3
                                    // when parsing fails.
                                    if (!STUtils.ParseUserInteger(fconv, out flg_dis))
                                    {
                                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc0040,
                                            string.Format(Messages.Parser_W0A3, XmlDefFile, x_e.Name, fconv));
                                    }
                                }
                            }

                            // zaklep flagi pod wskazane pola argumentu
                            switch (x_e.Name)
                            {
                                // Element names are matched case-sensitively. CompilerFlags masks
                                // later feed arg.OtherFlags, while TokenizerFlags and
                                // GeneratorFlags feed the fields of the same name. An unknown
                                // element such as compilerflags is reported as W0A4 and its masks
                                // are dropped.
                                case "CompilerFlags":
                                    arg.ForceEnableCompilerFlags |= flg_val;
                                    arg.ForceDisableCompilerFlags |= flg_dis;
                                    break;
                                case "TokenizerFlags":
                                    arg.ForceEnableTokenizerFlags |= flg_val;
                                    arg.ForceDisableTokenizerFlags |= flg_dis;
                                    break;
                                case "GeneratorFlags":
                                    arg.ForceEnableGeneratorFlags |= flg_val;
                                    arg.ForceDisableGeneratorFlags |= flg_dis;
                                    break;
                                default:
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc0041,
                                        string.Format(Messages.Parser_W0A4, XmlDefFile, x_e.Name));
                                    break;
                            }
                        }
                    }
                }

                #endregion flagi kompilatora

                // odczyt dostępnych obięć "include" poprzedzajācych plik
                // SKADNIA BEZ ATRYBUTŐW:
                //  <PRE>
                //  <dir ...>
                //  </PRE>
                nl = xmldoc.SelectNodes("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/INCLUDE/PRE");
                // Include paths are keyed by their order attribute, so the SortedDictionary gives
                // them back in ascending order, whatever their order in the document. For example,
                // a PRE with order="5" listed before one with order="2" is still loaded second.
                // The same dictionary is reused for POST entries after being cleared.
                SortedDictionary<int, string> x_collOfFiles = new SortedDictionary<int, string>();
                foreach (XmlNode nd in nl)
                {
                    xmlE = nd as XmlElement;
                    if (xmlE != null)
                    {
                        int x_incldOrder;
                        // An order value that does not parse as Int32 skips the entry with W072.
                        // The file name is the element's inner text joined to the directory of the
                        // current description file, so relative include names resolve next to the
                        // file that includes them.
                        if (Int32.TryParse(xmlE.GetAttribute("order"), out x_incldOrder))
                        {
                            try
                            {
                                // Add throws ArgumentException for a repeated order value, and
                                // Path.Combine can throw the same type for an invalid path. Both
                                // cases give W074 and drop the entry, so of two PRE entries with
                                // order 1, only the first one read is kept.
                                x_collOfFiles.Add(x_incldOrder, Path.Combine(
                                    Path.GetDirectoryName(XmlDefFile), xmlE.InnerText));
                            }
                            catch (ArgumentException e)
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc002B,
                                    string.Format(Messages.Parser_W074, XmlDefFile, e.Message, x_incldOrder));
                            }
                        }
                        else
                        {
                            Errors.ReportWarningNUC(MessageEWHCodes.ewhc002A,
                                string.Format(Messages.Parser_W072, XmlDefFile, "PRE", xmlE.GetAttribute("order")));
                        }
                    }
                    else
                    {
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc0029,
                            string.Format(Messages.Parser_W071, XmlDefFile, "PRE"));
                    }
                }

                // PRE files load recursively, with the same arg and ReqVMVer, before anything else
                // this file defines, so their types and functions are already in GlobalRoot for
                // the lookups below. A failed include only adds W073 here. The nested result is
                // itself !Errors.HasErrors(), so it is false whenever any error was recorded
                // earlier in the shared list.
                foreach (string it in x_collOfFiles.Values)
                {
                    string fndVMVer;
                    if (!LoadInitialDataEx2(it, arg, ReqVMVer, out fndVMVer))
                    {
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc002B,
                            string.Format(Messages.Parser_W073, it));
                    }
                }
                // Clearing lets the POST section reuse the dictionary without loading the PRE
                // files a second time.
                x_collOfFiles.Clear();

                // odczytaj typy złoģone
                // SKADNIA: <akcja name="" implement="alias" /> implement="..."
                nl = xmldoc.SelectNodes("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/TYPES/type");
                // Only implement="alias" is understood. The target is looked up by the name
                // attribute of the child alias element, and the new STAliasType copies its
                // parameters through CopyParamFrom before taking this element's own name and
                // comment.
                foreach (XmlNode nd in nl)
                {
                    xmlE = nd as XmlElement;
                    string type_name = xmlE.GetAttribute("name");
                    string type_impl = xmlE.GetAttribute("implement");
                    // Any other implement value, including the empty string from a missing
                    // attribute, is reported as W006 and nothing is registered for that element.
                    switch (type_impl)
                    {
                        case "alias":
                            // zwykły alias
                            xmlE2 = xmlE.SelectSingleNode("alias") as XmlElement;
                            STAbstractType type_base = GlobalRoot.QueryGlobalNameType(
                                xmlE2.GetAttribute("name"), out no_of_processed) as STAbstractType;
                            // An alias target that does not resolve to a type is only warned about
                            // as W004, and the alias name is simply not registered.
                            if (type_base == null)
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc0008,
                                    string.Format(Messages.Parser_W004, XmlDefFile, xmlE2.GetAttribute("name")));
                            }
                            else
                            {
                                // definicja aliasu
                                STAliasType typedsc = new STAliasType();
                                typedsc.fSourceCodeInfo = sci;
                                typedsc.Nazwa = type_name;
                                typedsc.CopyParamFrom(type_base);
                                typedsc.UserComment = CPD_Objs.ExtractTextContentEx(xmlE.SelectSingleNode("./comment"));

                                // Aliases go into fDefNamespace. A refusal from
                                // RegisterMemberInNamespace gives W005, and loading continues with
                                // the next type element.
                                if (!GlobalRoot.RegisterMemberInNamespace(fDefNamespace, typedsc))
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc0009,
                                        string.Format(Messages.Parser_W005, XmlDefFile, typedsc.PNazwa));
                                }
                            }
                            break;
                        default:
                            Errors.ReportWarningNUC(MessageEWHCodes.ewhc000A,
                                string.Format(Messages.Parser_W006, XmlDefFile, type_impl));
                            break;
                    }
                }

                // odczytaj typy specjalne STE
                // DEFAULT - REAL = double
                // $BYTEBLOCK - BYTE = uint8
                // $DPPTR - WORD = 2-adres dword/4-adr word
                nl = xmldoc.SelectNodes("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/TYPES/special-type");
                // special-type picks a fixed construction by the integer method attribute. Method
                // 1 derives a type from $DEFAULT.REAL, method 2 derives one from $DEFAULT.BYTE,
                // and method 3 builds $DPPTR from the compiler width.
                foreach (XmlNode nd in nl)
                {
                    xmlE = nd as XmlElement;
                    string type_name = xmlE.GetAttribute("name");
                    string type_special_name = xmlE.GetAttribute("method");

                    int switch_on_type;
                    // When method is not an integer, TryParse leaves switch_on_type at 0. The E24B
                    // text is then reported as a warning, the switch falls into the default
                    // branch, and W006 is reported as well.
                    if (!Int32.TryParse(type_special_name, out switch_on_type))
                    {
                        arg.Errors.ReportWarningNUC(MessageEWHCodes.ewhc0032,
                            string.Format(Messages.Parser_E24B, XmlDefFile, type_name, type_special_name));
                    }
                    switch (switch_on_type)
                    {
                        case 1:
                            string q1 = "$DEFAULT.REAL";
                            STAbstractType type_base = GlobalRoot.QueryGlobalNameType(
                                q1, out no_of_processed) as STAbstractType;
                            if (type_base == null)
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc0008,
                                    string.Format(Messages.Parser_W004, XmlDefFile, q1));
                            }
                            else
                            {
                                STTypeDescriptor desc;
                                // The descriptor is a struct filled field by field, with status
                                // set to calculated and a fixed value. The new type takes its
                                // allocation size and default init value from $DEFAULT.REAL, and
                                // its name from the element.
                                desc.status = AllocStatus.asCalculated;
                                desc.value = 0x1004000100000010L;

                                // definicja typu DEFAULT
                                STBuildInType typeded = new STBuildInType(type_name,
                                    type_base.fAllocSize, type_base.DefaultInitValue, desc);
                                typeded.fSourceCodeInfo = sci;
                                typeded.UserComment = CPD_Objs.ExtractTextContentEx(xmlE.SelectSingleNode("./comment"));
                                if (!GlobalRoot.RegisterMemberInNamespace(fDefNamespace, typeded))
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc0009,
                                        string.Format(Messages.Parser_W005, XmlDefFile, typeded.PNazwa));
                                }
                            }
                            break;
                        case 2:
                            string q2 = "$DEFAULT.BYTE";
                            STAbstractType type_base2 = GlobalRoot.QueryGlobalNameType(
                                q2, out no_of_processed) as STAbstractType;
                            if (type_base2 == null)
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc0008,
                                    string.Format(Messages.Parser_W004, XmlDefFile, q2));
                            }
                            else
                            {
                                STTypeDescriptor descByte;
                                descByte.status = AllocStatus.asCalculated;
                                descByte.value = 0x1001000100000011L;

                                // definicja typu BYTE
                                STBuildInType typebyte = new STBuildInType(type_name,
                                    type_base2.fAllocSize, "1", descByte);
                                typebyte.fSourceCodeInfo = sci;
                                typebyte.UserComment = CPD_Objs.ExtractTextContentEx(xmlE.SelectSingleNode("./comment"));
                                // Only the BYTE-derived type sets ATFlags to 1, and its init value
                                // is the literal "1" rather than the base type's default. It is
                                // registered in the "$" namespace built from fVMSysNamespace, not
                                // in fDefNamespace.
                                typebyte.ATFlags = 1;
                                if (!GlobalRoot.RegisterMemberInNamespace(
                                    MakeNamespaceIdent(fVMSysNamespace, "$"), typebyte))
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc0009,
                                        string.Format(Messages.Parser_W005, XmlDefFile, typebyte.PNazwa));
                                }
                            }
                            break;
                        case 3:
                            STBuildInType typesded = null;
                            // $DPPTR depends on arg.CompilerWidth, so an AddressSize must already
                            // have been read in this file or in an earlier file of the include
                            // tree. If the width is still unset, the whole load stops with E27C.
                            switch (arg.CompilerWidth)
                            {
                                case ParserArguments.PointerWidth.pwNotSet:
                                    return Errors.ReportErrorNUC(MessageEWHCodes.ewhc003A,
                                        string.Format(Messages.Parser_E27C,
                                        type_name, XmlDefFile));
                                case ParserArguments.PointerWidth.pw32bit:
                                    STTypeDescriptor desc32;
                                    desc32.status = AllocStatus.asCalculated;
                                    desc32.value = 0x2004000100000012L;
                                    // The type is always named $DPPTR, whatever the element's name
                                    // attribute says; that attribute appears only in messages. Its
                                    // size is 4 bytes in pw32bit mode and 2 bytes in pw16bit mode,
                                    // with init value "0".
                                    typesded = new STBuildInType("$DPPTR", 4, "0", desc32);
                                    break;
                                case ParserArguments.PointerWidth.pw16bit:
                                    STTypeDescriptor desc16;
                                    desc16.status = AllocStatus.asCalculated;
                                    desc16.value = 0x2002000100000012L;
                                    typesded = new STBuildInType("$DPPTR", 2, "0", desc16);
                                    break;
                            }
                            // typesded stays null for any width other than the two handled above,
                            // and that case also returns E27C at once.
                            if (typesded != null)
                            {
                                // definicja typu $DPPTR
                                typesded.fSourceCodeInfo = sci;
                                typesded.UserComment = CPD_Objs.ExtractTextContentEx(xmlE.SelectSingleNode("./comment"));
                                typesded.ATFlags = 0;
                                if (!GlobalRoot.RegisterMemberInNamespace(fDefNamespace, typesded))
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc0009,
                                        string.Format(Messages.Parser_W005, XmlDefFile, typesded.PNazwa));
                                }
                                // In pw32bit mode, the built-in STRING type found in GlobalRoot
                                // grows by 2 bytes. This runs once for every $DPPTR element
                                // processed, so two such elements across the include tree add 4
                                // bytes in total. If STRING is not found as an STBuildInType,
                                // nothing changes.
                                if (arg.CompilerWidth == ParserArguments.PointerWidth.pw32bit)
                                {
                                    STBuildInType bib = GlobalRoot.QueryGlobalNameType("STRING",
                                        out no_of_processed, asAnyBuildIn) as STBuildInType;
                                    if (bib != null)
                                    {
                                        bib.fAllocSize += 2;
                                    }
                                }
                            }
                            else
                            {
                                return Errors.ReportErrorNUC(MessageEWHCodes.ewhc003A,
                                    string.Format(Messages.Parser_E27C,
                                    type_name, XmlDefFile));
                            }
                            break;
                        default:
                            Errors.ReportWarningNUC(MessageEWHCodes.ewhc000A,
                                string.Format(Messages.Parser_W006, XmlDefFile, type_special_name));
                            break;
                    }
                }

                // odczytaj definicje funkcji wbudowanych (korzenie: function)
                // SKADNIA: <function name="" return="" vmcode="">
                //              <arg no="" type="" />
                nl = xmldoc.SelectNodes("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/FUNCTIONS/function");
                // Built-in functions are created in document order, and each needs a return type
                // that resolves. Arguments come from every descendant element named arg, because
                // GetElementsByTagName searches the whole subtree, not only direct children.
                foreach (XmlNode nd in nl)
                {
                    xmlE = nd as XmlElement;
                    STBuildInFunc stbif = new STBuildInFunc();
                    stbif.fSourceCodeInfo = sci;
                    stbif.Nazwa = xmlE.GetAttribute("name");
                    stbif.UserComment = CPD_Objs.ExtractTextContentEx(xmlE.SelectSingleNode("./comment"));
                    // Missing group information is only warned about as W08D; the function is
                    // still processed.
                    if (!STUtils.GetGroupInfo(xmlE, stbif))
                    {
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc0034,
                            string.Format(Messages.Parser_W08D,
                            stbif.PNazwa, XmlDefFile));
                    }

                    stbif.ReturnTypeAsString = xmlE.GetAttribute("return");
                    // Once resolved, the return type string is replaced by the canonical PNazwa.
                    // Any spelling the lookup accepts in the file is thus stored under a single
                    // name.
                    stbif.ReturnType = GlobalRoot.QueryGlobalNameType(
                        stbif.ReturnTypeAsString, out no_of_processed) as STAbstractType;
                    if (stbif.ReturnType != null)
                    {
                        vmcode = xmlE.GetAttribute("vmcode");
                        stbif.ReturnTypeAsString = stbif.ReturnType.PNazwa;
                        // A '*' anywhere in vmcode sets fMultiArg. The vmcode text itself is
                        // stored unchanged in BuildInVMCode.
                        stbif.fMultiArg = vmcode.IndexOf('*') >= 0;
                        stbif.BuildInVMCode = vmcode;

                        // ustaw parametry funkcji
                        XmlNodeList nl2 = xmlE.GetElementsByTagName("arg");
                        // The capacity is the raw count of arg elements. Each parameter's actual
                        // slot comes from its no attribute through SetParameterRef, and
                        // ReorderParameters sorts them once all are placed.
                        stbif.SetParameterCapacity(nl2.Count);

                        bool ok = true;
                        // ok is part of the loop condition. The first argument with an unknown
                        // type, or with a no value that SetParameterRef rejects, stops the scan
                        // and leaves the whole function unregistered.
                        for (int x = 0; ok && x < nl2.Count; x++)
                        {
                            if (nl2[x] is XmlElement)
                            {
                                XmlElement xl2 = (XmlElement)nl2[x];
                                string aname = xl2.GetAttribute("name");
                                if (String.IsNullOrEmpty(aname))
                                {
                                    // Unnamed arguments default to "in*", and every '*' is
                                    // replaced by the zero-based position in the node list. The
                                    // third unnamed argument becomes in2, and a name such as "p*"
                                    // at position 1 becomes p1.
                                    aname = "in*";
                                }
                                aname = aname.Replace("*", x.ToString());
                                STVariable targ = new STVariable();
                                // Every argument starts with optEnableAlignOfLocalVariables as its
                                // whole visibility value.
                                targ.VarVisibility = optEnableAlignOfLocalVariables;

                                // ustalenie na bieūco typu TYPE-ID
                                targ.VarTypeAsString = xl2.GetAttribute("type");
                                targ.VarType = GlobalRoot.QueryGlobalNameType(
                                    targ.VarTypeAsString, out no_of_processed) as STAbstractType;

                                targ.Nazwa = aname;
                                targ.fSourceCodeInfo = sci;
                                XmlNode lin = xl2.SelectSingleNode("comment");
                                if (lin != null)
                                {
                                    targ.UserComment = CPD_Objs.ExtractTextContentEx(lin);
                                }

                                if (targ.VarType == null)
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc000B,
                                        string.Format(Messages.Parser_W007,
                                        XmlDefFile, targ.VarTypeAsString));

                                    ok = false;
                                }
                                else
                                {
                                    // The stored type string is normalised to the resolved type's
                                    // canonical name before the parameter is placed.
                                    targ.VarTypeAsString = targ.VarType.PNazwa;
                                    if (!stbif.SetParameterRef(xl2.GetAttribute("no"), targ))
                                    {
                                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc000C,
                                            string.Format(Messages.Parser_W008,
                                            XmlDefFile, targ.PNazwa));
                                        ok = false;
                                    }
                                }
                            }
                        }
                        // A function is installed only when every argument was placed. On a name
                        // clash, RegisterFunctionInNamespace returns an identifier through ident,
                        // which W009 shows next to the signature.
                        if (ok)
                        {
                            // przesortuj na odpowiedniej zasadzie
                            stbif.ReorderParameters();

                            // zainstaluj funkcję
                            if (!GlobalRoot.RegisterFunctionInNamespace(fDefNamespace, stbif, out ident))
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc000D,
                                    string.Format(Messages.Parser_W009,
                                    XmlDefFile, stbif.CreateFunctionSignature(), ident));
                            }
                        }
                    }
                    else
                    {
                        // An unresolved return type drops the whole function with W00A, before any
                        // of its arguments are read.
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc000E,
                            string.Format(Messages.Parser_W00A, XmlDefFile,
                            stbif.ReturnTypeAsString, stbif.CreateFunctionSignature()));
                    }
                }

                // odczytaj definicje funkcji systemowych vmsys (korzenie: vmsysproc)
                // SKADNIA: <sysproc name="" vmcode="">
                //              <arg no="" type=":gclabel:rclabel:gdlabel:rdlabel:type:imm" />
                nl = xmldoc.SelectNodes("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/SYSTEM/sysproc");
                // System procedures go through the same argument loop as built-in functions, but
                // each argument's type attribute is a small selector. Label kinds set a visibility
                // bit and either use WORD or leave the type unset. The :imm., :gdlabel. and
                // :rdlabel. prefixes add a bit and are stripped before the rest is looked up as a
                // type name.
                foreach (XmlNode nd in nl)
                {
                    xmlE = nd as XmlElement;
                    STVMSysProc stvsp = new STVMSysProc();
                    stvsp.fSourceCodeInfo = sci;
                    stvsp.Nazwa = xmlE.GetAttribute("name");
                    stvsp.BuildInVMCode = xmlE.GetAttribute("vmcode");
                    stvsp.UserComment = CPD_Objs.ExtractTextContentEx(xmlE.SelectSingleNode("./comment"));

                    // ustaw parametry funkcji
                    XmlNodeList nl2 = xmlE.GetElementsByTagName("arg");
                    stvsp.SetParameterCapacity(nl2.Count);

                    bool ok = true;
                    for (int x = 0; ok && x < nl2.Count; x++)
                    {
                        if (nl2[x] is XmlElement)
                        {
                            XmlElement xl2 = (XmlElement)nl2[x];
                            string aname = xl2.GetAttribute("name");
                            if (String.IsNullOrEmpty(aname))
                            {
                                aname = "in*";
                            }
                            aname = aname.Replace("*", x.ToString());
                            STVariable targ = new STVariable();
                            targ.VarVisibility = optEnableAlignOfLocalVariables;

                            // ustalenie typu argumentu
                            string x_sysArg_type = xl2.GetAttribute("type");
                            // WORD is looked up once per argument and is used as the type of
                            // :gclabel and :rclabel arguments.
                            STAbstractType type_base = GlobalRoot.QueryGlobalNameType(
                                "WORD",
                                out no_of_processed)
                                as STAbstractType;
                            XmlNode lin = xl2.SelectSingleNode("comment");
                            if (lin != null)
                            {
                                targ.UserComment = CPD_Objs.ExtractTextContentEx(lin);
                            }

                            // When WORD is unknown, label arguments get an empty type string and a
                            // null type, so they must pass the mask test below to be accepted.
                            string predef_type_at_syscall = type_base == null ? String.Empty : type_base.PNazwa;

                            switch (x_sysArg_type)
                            {
                                // jest to etykieta do odczytu/zapisu zmiennych globalnych VAR_GLOBAL
                                case ":gclabel":
                                    // :gclabel and :rclabel differ only in the extra visibility
                                    // bit OR-ed onto the starting value.
                                    targ.VarVisibility |= optEnableMergingVariableWhenReadArray;
                                    targ.VarTypeAsString = predef_type_at_syscall;
                                    targ.VarType = type_base;
                                    break;
                                // jest to etykieta do odczytu/zapisu zmiennych lokalnych VAR_LOCAL
                                case ":rclabel":
                                    targ.VarVisibility |= optEnableVCParsing;
                                    targ.VarTypeAsString = predef_type_at_syscall;
                                    targ.VarType = type_base;
                                    break;
                                // jest to etykieta do odczytu/zapisu zmiennych w pamiļci
                                case ":gdlabel":
                                    // :gdlabel, :rdlabel and :imm.* add a bit but set no type, so
                                    // these arguments depend on the mask test below to be
                                    // accepted.
                                    targ.VarVisibility |= optAllowForVAR_GLOBALanywhere;
                                    break;
                                // jest to etykieta do predefiniowania w funkcji 
                                case ":rdlabel":
                                    targ.VarVisibility |= optIgnoreMissingNamesInFBCall;
                                    break;
                                case ":imm.*":
                                    targ.VarVisibility |= optAllowForTYPEanywhere;
                                    break;
                                default:
                                    // The prefix forms carry a type after the dot, and the prefix
                                    // length is removed. For example, ":imm.INT" loses 5
                                    // characters and ":gdlabel.WORD" loses 9, leaving INT and WORD
                                    // for the lookup. ":imm.*" itself is matched exactly above and
                                    // never reaches this branch.
                                    if (x_sysArg_type.StartsWith(":imm."))
                                    {
                                        targ.VarVisibility |= optAllowForBitAccess;
                                        x_sysArg_type = x_sysArg_type.Remove(0, 5);
                                    }
                                    else if (x_sysArg_type.StartsWith(":gdlabel."))
                                    {
                                        targ.VarVisibility |= optAllowForVAR_GLOBALanywhere;
                                        x_sysArg_type = x_sysArg_type.Remove(0, 9);
                                    }
                                    else if (x_sysArg_type.StartsWith(":rdlabel."))
                                    {
                                        targ.VarVisibility |= optIgnoreMissingNamesInFBCall;
                                        x_sysArg_type = x_sysArg_type.Remove(0, 9);
                                    }
                                    else if (x_sysArg_type.StartsWith(":"))
                                    {
                                        // Any other string that starts with ':' is warned about as
                                        // W00B but is still handed whole to the type lookup. A
                                        // plain type name skips every prefix test and is looked up
                                        // directly.
                                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc000F,
                                            string.Format(Messages.Parser_W00B, XmlDefFile, x_sysArg_type));
                                    }

                                    // ustalenie na bieūco typu TYPE-ID
                                    targ.VarTypeAsString = x_sysArg_type;
                                    targ.VarType = GlobalRoot.QueryGlobalNameType(
                                        targ.VarTypeAsString, out no_of_processed) as STAbstractType;
                                    // jeli typ jest dostępny, to zmień na nazwę kanoniczną
                                    if (targ.VarType != null)
                                    {
                                        targ.VarTypeAsString = targ.VarType.PNazwa;
                                    }
                                    break;
                            }

                            targ.Nazwa = aname;
                            targ.fSourceCodeInfo = sci;
                            // An argument without a resolved type is accepted only when its
                            // visibility has at least one bit of the 0x2F00 mask set. Otherwise
                            // W00C is reported with the raw type attribute and the procedure is
                            // dropped.
                            if (targ.VarType == null &&
                                (targ.VarVisibility & 0x2F00) == 0)
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc0010,
                                    string.Format(Messages.Parser_W00C,
                                    XmlDefFile, xl2.GetAttribute("type")));
                                ok = false;
                            }
                            else if (!stvsp.SetParameterRef(xl2.GetAttribute("no"), targ))
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc0011,
                                    string.Format(Messages.Parser_W00D,
                                    XmlDefFile, targ.PNazwa));
                                ok = false;
                            }
                        }
                    }

                    // Procedures are sorted and registered in fVMSysNamespace, while built-in,
                    // inline and extra functions go into fDefNamespace.
                    if (ok)
                    {
                        // przesortuj na odpowiedniej zasadzie
                        stvsp.ReorderParameters();

                        // zainstaluj funkcję
                        if (!GlobalRoot.RegisterFunctionInNamespace(fVMSysNamespace, stvsp, out ident))
                        {
                            Errors.ReportWarningNUC(MessageEWHCodes.ewhc0012,
                                string.Format(Messages.Parser_W00E,
                                XmlDefFile, stvsp.CreateFunctionSignature(), ident));
                        }
                    }
                }

                // odczytaj definicje funkcji rozszerzonych
                nl = xmldoc.SelectNodes("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/INLINE/function");
                // Inline functions also carry a return variable, optional internal variables and a
                // body written as VM assembly text. That text is translated into an instruction
                // list before registration.
                foreach (XmlNode nd in nl)
                {
                    xmlE = nd as XmlElement;

                    STInlineFunc inlf = new STInlineFunc();
                    inlf.fSourceCodeInfo = sci;
                    inlf.Nazwa = xmlE.GetAttribute("name");
                    inlf.UserComment = CPD_Objs.ExtractTextContentEx(xmlE.SelectSingleNode("./comment"));
                    if (!STUtils.GetGroupInfo(xmlE, inlf))
                    {
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc0034,
                            string.Format(Messages.Parser_W08D,
                            inlf.PNazwa, XmlDefFile));
                    }
                    inlf.ReturnTypeAsString = xmlE.GetAttribute("return");
                    inlf.ReturnType = GlobalRoot.QueryGlobalNameType(
                        inlf.ReturnTypeAsString, out no_of_processed) as STAbstractType;
                    if (inlf.ReturnType != null)
                    {
                        bool ok = true;
                        inlf.ReturnTypeAsString = inlf.ReturnType.PNazwa;
                        // The return value is a member variable named after the function itself,
                        // flagged vvFunctionReturnField and sized like the return type. It is
                        // registered first, so an internal variable that reuses the function's
                        // name is refused by RegisterMember later.
                        STVariable siur = new STVariable();
                        siur.fSourceCodeInfo = sci;
                        siur.fSrcLineOffset = inlf.fSrcLineOffset;
                        siur.Nazwa = inlf.Nazwa;
                        siur.VarType = inlf.ReturnType;
                        siur.VarTypeAsString = inlf.ReturnTypeAsString;
                        siur.fAllocSize = inlf.ReturnType.fAllocSize;
                        siur.fAllocated = inlf.ReturnType.fAllocated;
                        siur.VarVisibility = STVariable.vvFunctionReturnField;
                        // Reassigning nl here does not disturb the outer foreach, which already
                        // holds the enumerator of the INLINE node list. From here on, nl holds
                        // only this function's direct args/arg children.
                        nl = xmlE.SelectNodes("./args/arg");

                        // ustaw parametry funkcji i zmienną wyjściową
                        inlf.SetParameterCapacity(nl.Count);
                        // A clash on the return variable is reported through ReportStandardError
                        // at the function's line offset, not as a coded warning, and blocks
                        // installation.
                        if (!inlf.RegisterMember(siur))
                        {
                            Errors.ReportStandardError(inlf.fSrcLineOffset, STStandardErrors.seNameIdentifierAlreadyUsed, siur.PNazwa);
                            ok = false;
                        }

                        // Parameters are handled as in the built-in loop: default names in*, '*'
                        // replaced by position, type normalised, and slot taken from no. The first
                        // failure stops the scan.
                        for (int x = 0; ok && x < nl.Count; x++)
                        {
                            if (nl[x] is XmlElement)
                            {
                                XmlElement xl2 = (XmlElement)nl[x];
                                string aname = xl2.GetAttribute("name");
                                if (String.IsNullOrEmpty(aname))
                                {
                                    aname = "in*";
                                }
                                aname = aname.Replace("*", x.ToString());
                                STVariable targ = new STVariable();
                                targ.VarVisibility = optEnableAlignOfLocalVariables;

                                // ustalenie na bieūco typu TYPE-ID
                                targ.VarTypeAsString = xl2.GetAttribute("type");
                                targ.VarType = GlobalRoot.QueryGlobalNameType(
                                    targ.VarTypeAsString, out no_of_processed) as STAbstractType;

                                targ.Nazwa = aname;
                                targ.fSourceCodeInfo = sci;
                                XmlNode lin = xl2.SelectSingleNode("comment");
                                if (lin != null)
                                {
                                    targ.UserComment = CPD_Objs.ExtractTextContentEx(lin);
                                }

                                if (targ.VarType == null)
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc000B,
                                        string.Format(Messages.Parser_W00F,
                                        XmlDefFile, targ.VarTypeAsString));
                                    ok = false;
                                }
                                else
                                {
                                    targ.VarTypeAsString = targ.VarType.PNazwa;
                                    if (!inlf.SetParameterRef(xl2.GetAttribute("no"), targ))
                                    {
                                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc000C,
                                            string.Format(Messages.Parser_W010,
                                            XmlDefFile, targ.PNazwa));
                                        ok = false;
                                    }
                                }
                            }
                        }

                        // zmienne wewnętrzne
                        nl = xmlE.SelectNodes("./vars/var");
                        // Internal variables under ./vars/var need a name. An empty name gives
                        // W011 and sets ok to false, so the loop ends after this element. The
                        // element is still built, and still offered to RegisterMember if its type
                        // resolves, but the function is no longer installed.
                        for (int x = 0; ok && x < nl.Count; x++)
                        {
                            if (nl[x] is XmlElement)
                            {
                                XmlElement xl2 = (XmlElement)nl[x];
                                string aname = xl2.GetAttribute("name");
                                if (String.IsNullOrEmpty(aname))
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc001D,
                                        string.Format(Messages.Parser_W011,
                                        XmlDefFile, inlf.Nazwa));
                                    ok = false;
                                }
                                STVariable targ = new STVariable();

                                // ustalenie na bieūco typu TYPE-ID
                                targ.VarTypeAsString = xl2.GetAttribute("type");
                                targ.VarType = GlobalRoot.QueryGlobalNameType(
                                    targ.VarTypeAsString, out no_of_processed) as STAbstractType;

                                targ.Nazwa = aname;
                                targ.fSourceCodeInfo = sci;
                                if (targ.VarType == null)
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc000B,
                                        string.Format(Messages.Parser_W012,
                                        XmlDefFile, targ.VarTypeAsString));
                                    ok = false;
                                }
                                else
                                {
                                    targ.VarTypeAsString = targ.VarType.PNazwa;
                                    if (!inlf.RegisterMember(targ))
                                    {
                                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc001F,
                                            string.Format(Messages.Parser_W013,
                                            XmlDefFile, targ.PNazwa));
                                        ok = false;
                                    }
                                }
                            }
                        }

                        // tłumacz kod
                        inlf.fBodyCode = new VMInstrList();
                        // Translation always runs, even after ok became false, so assembly errors
                        // in the code child are still reported. A failed translation is reported
                        // with ReportErrorNUC, not as a warning, and blocks installation.
                        if (!STLangHelper.TranslateVMASM(inlf.fBodyCode,
                            CPD_Objs.ExtractTextContentEx(xmlE.SelectSingleNode("./code")),
                            Errors, 0, inlf))
                        {
                            Errors.ReportErrorNUC(MessageEWHCodes.ewhc001E,
                                string.Format(Messages.Parser_E015, XmlDefFile, inlf.CreateFunctionSignature()));
                            ok = false;
                        }

                        // Parameters are sorted only after every one has been placed, and W014
                        // prints the signature after that sort.
                        if (ok)
                        {
                            // przesortuj na odpowiedniej zasadzie
                            inlf.ReorderParameters();

                            // zainstaluj funkcję
                            if (!GlobalRoot.RegisterFunctionInNamespace(fDefNamespace, inlf, out ident))
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc000D,
                                    string.Format(Messages.Parser_W014,
                                    XmlDefFile, inlf.CreateFunctionSignature(), ident));
                            }
                        }
                    }
                    else
                    {
                        // An unresolved return type drops the inline function with W015, before
                        // arguments, variables or code are read.
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc000E,
                            string.Format(Messages.Parser_W015, XmlDefFile, inlf.ReturnTypeAsString, inlf.CreateFunctionSignature()));
                    }
                }

                // odczytaj definicje funkcji prostych
                nl = xmldoc.SelectNodes("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/EXTRA/function");
                // EXTRA functions are read exactly like INLINE ones, with the same messages and
                // the same order of steps, but are built as STFunction objects of category
                // tcUserFunction.
                foreach (XmlNode nd in nl)
                {
                    xmlE = nd as XmlElement;

                    // This stbif is a new local of another type that happens to reuse the built-in
                    // loop's variable name; the two are unrelated.
                    STFunction stbif = new STFunction(STTypeCat.tcUserFunction);
                    stbif.fSourceCodeInfo = sci;
                    stbif.Nazwa = xmlE.GetAttribute("name");
                    stbif.UserComment = CPD_Objs.ExtractTextContentEx(xmlE.SelectSingleNode("./comment"));
                    if (!STUtils.GetGroupInfo(xmlE, stbif))
                    {
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc0034,
                            string.Format(Messages.Parser_W08D,
                            stbif.PNazwa, XmlDefFile));
                    }
                    stbif.ReturnTypeAsString = xmlE.GetAttribute("return");
                    stbif.ReturnType = GlobalRoot.QueryGlobalNameType(
                        stbif.ReturnTypeAsString, out no_of_processed) as STAbstractType;
                    if (stbif.ReturnType != null)
                    {
                        bool ok = true;
                        stbif.ReturnTypeAsString = stbif.ReturnType.PNazwa;
                        STVariable siur = new STVariable();
                        siur.fSourceCodeInfo = sci;
                        siur.fSrcLineOffset = stbif.fSrcLineOffset;
                        siur.Nazwa = stbif.Nazwa;
                        siur.VarType = stbif.ReturnType;
                        siur.VarTypeAsString = stbif.ReturnTypeAsString;
                        siur.fAllocSize = stbif.ReturnType.fAllocSize;
                        siur.fAllocated = stbif.ReturnType.fAllocated;
                        siur.VarVisibility = STVariable.vvFunctionReturnField;
                        nl = xmlE.SelectNodes("./args/arg");

                        // ustaw parametry funkcji i zmienną wyjściową
                        stbif.SetParameterCapacity(nl.Count);
                        if (!stbif.RegisterMember(siur))
                        {
                            Errors.ReportStandardError(stbif.fSrcLineOffset, STStandardErrors.seNameIdentifierAlreadyUsed, siur.PNazwa);
                            ok = false;
                        }

                        for (int x = 0; ok && x < nl.Count; x++)
                        {
                            if (nl[x] is XmlElement)
                            {
                                XmlElement xl2 = (XmlElement)nl[x];
                                string aname = xl2.GetAttribute("name");
                                if (String.IsNullOrEmpty(aname))
                                {
                                    aname = "in*";
                                }
                                aname = aname.Replace("*", x.ToString());
                                STVariable targ = new STVariable();
                                targ.VarVisibility = optEnableAlignOfLocalVariables;

                                // ustalenie na bieūco typu TYPE-ID
                                targ.VarTypeAsString = xl2.GetAttribute("type");
                                targ.VarType = GlobalRoot.QueryGlobalNameType(
                                    targ.VarTypeAsString, out no_of_processed) as STAbstractType;

                                targ.Nazwa = aname;
                                targ.fSourceCodeInfo = sci;
                                XmlNode lin = xl2.SelectSingleNode("comment");
                                if (lin != null)
                                {
                                    targ.UserComment = CPD_Objs.ExtractTextContentEx(lin);
                                }

                                if (targ.VarType == null)
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc000B,
                                        string.Format(Messages.Parser_W00F,
                                        XmlDefFile, targ.VarTypeAsString));
                                    ok = false;
                                }
                                else
                                {
                                    targ.VarTypeAsString = targ.VarType.PNazwa;
                                    if (!stbif.SetParameterRef(xl2.GetAttribute("no"), targ))
                                    {
                                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc000C,
                                            string.Format(Messages.Parser_W010,
                                            XmlDefFile, targ.PNazwa));
                                        ok = false;
                                    }
                                }
                            }
                        }

                        // zmienne wewnętrzne
                        nl = xmlE.SelectNodes("./vars/var");
                        for (int x = 0; ok && x < nl.Count; x++)
                        {
                            if (nl[x] is XmlElement)
                            {
                                XmlElement xl2 = (XmlElement)nl[x];
                                string aname = xl2.GetAttribute("name");
                                if (String.IsNullOrEmpty(aname))
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc001D,
                                        string.Format(Messages.Parser_W011,
                                        XmlDefFile, stbif.Nazwa));
                                    ok = false;
                                }
                                STVariable targ = new STVariable();

                                // ustalenie na bieūco typu TYPE-ID
                                targ.VarTypeAsString = xl2.GetAttribute("type");
                                // Internal variable types resolve as for inline functions. An
                                // unresolved type gives W012 and stops the loop.
                                targ.VarType = GlobalRoot.QueryGlobalNameType(
                                    targ.VarTypeAsString, out no_of_processed) as STAbstractType;

                                targ.Nazwa = aname;
                                targ.fSourceCodeInfo = sci;
                                if (targ.VarType == null)
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc000B,
                                        string.Format(Messages.Parser_W012,
                                        XmlDefFile, targ.VarTypeAsString));
                                    ok = false;
                                }
                                else
                                {
                                    targ.VarTypeAsString = targ.VarType.PNazwa;
                                    if (!stbif.RegisterMember(targ))
                                    {
                                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc001F,
                                            string.Format(Messages.Parser_W013,
                                            XmlDefFile, targ.PNazwa));
                                        ok = false;
                                    }
                                }
                            }
                        }

                        // tłumacz kod
                        stbif.fBodyCode = new VMInstrList();
                        // As for inline functions, the body is translated whatever ok holds, with
                        // the function object passed as the context for TranslateVMASM.
                        if (!STLangHelper.TranslateVMASM(stbif.fBodyCode,
                            CPD_Objs.ExtractTextContentEx(xmlE.SelectSingleNode("./code")),
                            Errors, 0, stbif))
                        {
                            Errors.ReportErrorNUC(MessageEWHCodes.ewhc001E,
                                string.Format(Messages.Parser_E015, XmlDefFile, stbif.CreateFunctionSignature()));
                            ok = false;
                        }

                        if (ok)
                        {
                            // przesortuj na odpowiedniej zasadzie
                            stbif.ReorderParameters();

                            // zainstaluj funkcję
                            if (!GlobalRoot.RegisterFunctionInNamespace(fDefNamespace, stbif, out ident))
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc000D,
                                    string.Format(Messages.Parser_W014,
                                    XmlDefFile, stbif.CreateFunctionSignature(), ident));
                            }
                        }
                    }
                    else
                    {
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc000E,
                            string.Format(Messages.Parser_W015, XmlDefFile, stbif.ReturnTypeAsString, stbif.CreateFunctionSignature()));
                    }
                }

                // odczytaj definicje NOWYCH bloków funkcyjnych
                nl = xmldoc.SelectNodes("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/FUN_BLOCKS/funblock");
                // Function blocks are handled more leniently than functions. A variable whose type
                // does not resolve, or that RegisterMember refuses, is reported, but the block is
                // still registered. Only a malformed hardware attribute stops the whole load.
                foreach (XmlNode nd in nl)
                {
                    xmlE = nd as XmlElement;
                    STFunctionBlock stfb = new STFunctionBlock();
                    stfb.Nazwa = xmlE.GetAttribute("name");
                    if (xmlE.HasAttribute("flag"))
                    {
                        // flag is optional. A non-numeric value resets fbFunBlkParams to 0 through
                        // TryParse and gives W076.
                        if (!Int32.TryParse(xmlE.GetAttribute("flag"), out stfb.fbFunBlkParams))
                        {
                            Errors.ReportWarningNUC(MessageEWHCodes.ewhc002D,
                                string.Format(Messages.Parser_W076, stfb.PNazwa));
                        }
                    }

                    // Missing group information is only a warning, as for functions.
                    if (!STUtils.GetGroupInfo(xmlE, stfb))
                    {
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc0034,
                            string.Format(Messages.Parser_W08D,
                            stfb.PNazwa, XmlDefFile));
                    }
                    stfb.fSourceCodeInfo = sci;
                    //zczytywanie atrybutów bloku
                    if (CPD_Objs.HasBitSet(stfb.fbFunBlkParams, optShowUnusedVariables))
                    {
                        // Hardware parameters are read only when fbFunBlkParams has the
                        // optShowUnusedVariables bit. The selector attribute is then required: a
                        // FormatException from it returns E235 at once, leaving this block
                        // unregistered and the rest of this file unread.
                        stfb.hwParam = new FBHardwareParameters();
                        try
                        {
                            stfb.hwParam.HardwareCodeSelector = STUtils.TryParseInteger(xmlE.GetAttribute("selector"));
                        }
                        catch (FormatException) //nie podano selektora, ale ten jest wymagany
                        {
                            return Errors.ReportErrorNUC(MessageEWHCodes.ewhc002E,
                                string.Format(Messages.Parser_E235, XmlDefFile, stfb.PNazwa));
                        }
                        // align, extra and total are optional, with defaults of 1, 0 and 0. A
                        // value that is present but malformed returns an error at once, as for the
                        // selector.
                        if (xmlE.HasAttribute("align"))
                        {
                            try
                            {
                                stfb.hwParam.NamedVariablesAlign = STUtils.TryParseInteger(xmlE.GetAttribute("align"));
                            }
                            catch (FormatException)
                            {
                                return Errors.ReportErrorNUC(MessageEWHCodes.ewhc002F,
                                    string.Format(Messages.Parser_E239, XmlDefFile, stfb.PNazwa));
                            }
                        }
                        else
                        {
                            stfb.hwParam.NamedVariablesAlign = 1; //INT8_T
                        }
                        if (xmlE.HasAttribute("extra"))
                        {
                            try
                            {
                                stfb.hwParam.ExtraAllocBytes = STUtils.TryParseInteger(xmlE.GetAttribute("extra"));
                            }
                            catch (FormatException)
                            {
                                return Errors.ReportErrorNUC(MessageEWHCodes.ewhc0030,
                                    string.Format(Messages.Parser_E23A, XmlDefFile, stfb.PNazwa));
                            }
                        }
                        else
                        {
                            stfb.hwParam.ExtraAllocBytes = 0;
                        }
                        if (xmlE.HasAttribute("total"))
                        {
                            try
                            {
                                stfb.hwParam.WholeSizeAllocBytes = STUtils.TryParseInteger(xmlE.GetAttribute("total"));
                            }
                            catch (FormatException)
                            {
                                return Errors.ReportErrorNUC(MessageEWHCodes.ewhc0031,
                                    string.Format(Messages.Parser_E23B, XmlDefFile, stfb.PNazwa));
                            }
                        }
                        else
                        {
                            stfb.hwParam.WholeSizeAllocBytes = 0;
                        }
                    }

                    // wczytaj wejćcia zmiennych
                    nl = xmlE.SelectNodes("./vars/var_input");
                    // Input, output and in-out variables follow one pattern. Names default to in*,
                    // out* and in_out*, with '*' replaced by the zero-based index. The flag is
                    // parsed into VarVisibility, and a role bit is then OR-ed on.
                    for (int x = 0; x < nl.Count; x++)
                    {
                        if (nl[x] is XmlElement)
                        {
                            XmlElement xl2 = (XmlElement)nl[x];
                            STVariable idescriptor = new STVariable();
                            // nazwa zmiennej musi istnieį, inaczej przypisz losową
                            idescriptor.Nazwa = xl2.GetAttribute("name");
                            // An unnamed second input therefore becomes in1, and an input named
                            // "a*" at index 0 becomes a0.
                            if (String.IsNullOrEmpty(idescriptor.Nazwa))
                            {
                                idescriptor.Nazwa = "in*";
                            }
                            // podstaw wystepujācy indeks tablicy zmiennych wyj.
                            idescriptor.Nazwa = idescriptor.Nazwa.Replace("*", x.ToString());
                            idescriptor.fSourceCodeInfo = sci;
                            if (xl2.HasAttribute("flag"))
                            {
                                // TryParse overwrites VarVisibility completely, which is why the
                                // role bit is added afterwards. An invalid flag leaves 0 plus that
                                // bit, and gives W016.
                                if (!Int32.TryParse(xl2.GetAttribute("flag"), out idescriptor.VarVisibility))
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc0025,
                                        string.Format(Messages.Parser_W016,
                                        XmlDefFile, idescriptor.Nazwa, stfb.PNazwa));
                                }
                            }
                            // The role bit is added whether or not flag was present, so every
                            // input carries it.
                            idescriptor.VarVisibility |= optEnableAlignOfLocalVariables;
                            // Only inputs whose visibility, after the role bit is added, includes
                            // optStopParsingAfterScan keep initval as ConstValue. A missing
                            // initval gives the empty string.
                            if (CPD_Objs.HasBitSet(idescriptor.VarVisibility, optStopParsingAfterScan))
                            {
                                // jeśli zmienna posiada stałą, to pobierz stałą i zapisz
                                idescriptor.ConstValue = xl2.GetAttribute("initval");
                            }
                            XmlNode inNode = xl2.SelectSingleNode("comment");
                            if (inNode != null)
                            {
                                idescriptor.UserComment = CPD_Objs.ExtractTextContentEx(inNode);
                            }
                            // pobierz typ TYPE-ID
                            idescriptor.VarTypeAsString = xl2.GetAttribute("type");
                            idescriptor.VarType =
                                GlobalRoot.QueryGlobalNameType(idescriptor.VarTypeAsString,
                                out no_of_processed) as STAbstractType;
                            // Size and allocation state are copied from the resolved type. An
                            // unresolved type is a warning and the variable is skipped; a
                            // RegisterMember refusal is reported as error E016, which makes the
                            // final result false.
                            if (idescriptor.VarType != null)
                            {
                                idescriptor.fAllocSize = idescriptor.VarType.fAllocSize;
                                idescriptor.fAllocated = idescriptor.VarType.fAllocated;
                                if (!stfb.RegisterMember(idescriptor))
                                {
                                    Errors.ReportErrorNUC(MessageEWHCodes.ewhc0020,
                                        string.Format(Messages.Parser_E016, XmlDefFile, stfb.PNazwa));
                                }
                            }
                            else
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc0023,
                                    string.Format(Messages.Parser_W017,
                                    XmlDefFile, idescriptor.VarTypeAsString, stfb.PNazwa, idescriptor.Nazwa));
                            }
                        }
                    }

                    // wczytaj wyjścia
                    nl = xmlE.SelectNodes("./vars/var_output");
                    for (int x = 0; x < nl.Count; x++)
                    {
                        if (nl[x] is XmlElement)
                        {
                            XmlElement xl2 = (XmlElement)nl[x];
                            STVariable odescriptor = new STVariable();
                            // nazwa zmiennej musi istnieį, inaczej przypisz losową
                            odescriptor.Nazwa = xl2.GetAttribute("name");
                            if (String.IsNullOrEmpty(odescriptor.Nazwa))
                            {
                                // Unnamed outputs count from their own list, so the first unnamed
                                // output is out0 even if inputs exist.
                                odescriptor.Nazwa = "out*";
                            }
                            // podstaw wystepujācy indeks tablicy zmiennych wyj.
                            odescriptor.Nazwa = odescriptor.Nazwa.Replace("*", x.ToString());
                            XmlNode inNode = xl2.SelectSingleNode("comment");
                            if (inNode != null)
                            {
                                odescriptor.UserComment = CPD_Objs.ExtractTextContentEx(inNode);
                            }
                            // pobierz typ TYPE-ID
                            odescriptor.VarTypeAsString = xl2.GetAttribute("type");
                            odescriptor.fSourceCodeInfo = sci;
                            if (xl2.HasAttribute("flag"))
                            {
                                if (!Int32.TryParse(xl2.GetAttribute("flag"), out odescriptor.VarVisibility))
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc0025,
                                        string.Format(Messages.Parser_W016,
                                        XmlDefFile, odescriptor.Nazwa, stfb.PNazwa));
                                }
                            }
                            // Outputs get optIncludeOldObjectMap as their role bit. Here the
                            // comment and type string are read before the flag, which does not
                            // change the result.
                            odescriptor.VarVisibility |= optIncludeOldObjectMap;
                            odescriptor.VarType = GlobalRoot.QueryGlobalNameType(odescriptor.VarTypeAsString,
                                out no_of_processed) as STAbstractType;
                            if (odescriptor.VarType != null)
                            {
                                odescriptor.fAllocSize = odescriptor.VarType.fAllocSize;
                                odescriptor.fAllocated = odescriptor.VarType.fAllocated;
                                if (!stfb.RegisterMember(odescriptor))
                                {
                                    Errors.ReportErrorNUC(MessageEWHCodes.ewhc0021,
                                        string.Format(Messages.Parser_E017, XmlDefFile, stfb.PNazwa));
                                }
                            }
                            else
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc0023,
                                    string.Format(Messages.Parser_W018,
                                    XmlDefFile, odescriptor.VarTypeAsString, stfb.PNazwa, odescriptor.Nazwa));
                            }
                        }
                    }

                    // wczytaj zmienne wejśćiowo-wyjśćiowe BLOKI F.
                    nl = xmlE.SelectNodes("./vars/var_in_out");
                    for (int x = 0; x < nl.Count; x++)
                    {
                        if (nl[x] is XmlElement)
                        {
                            XmlElement xl2 = (XmlElement)nl[x];
                            STVariable odescriptor = new STVariable();
                            // nazwa zmiennej musi istnieį, inaczej przypisz losową
                            odescriptor.Nazwa = xl2.GetAttribute("name");
                            if (String.IsNullOrEmpty(odescriptor.Nazwa))
                            {
                                odescriptor.Nazwa = "in_out*";
                            }
                            // podstaw wystepujācy indeks tablicy zmiennych wejsć/wyjść
                            odescriptor.Nazwa = odescriptor.Nazwa.Replace("*", x.ToString());
                            XmlNode inNode = xl2.SelectSingleNode("comment");
                            if (inNode != null)
                            {
                                odescriptor.UserComment = CPD_Objs.ExtractTextContentEx(inNode);
                            }
                            // pobierz typ TYPE-ID
                            odescriptor.VarTypeAsString = xl2.GetAttribute("type");
                            odescriptor.fSourceCodeInfo = sci;
                            // In-out variables parse flag without first checking that it exists. A
                            // missing attribute reads as the empty string, fails TryParse and
                            // gives W016, with VarVisibility 0 before optShowUnusedVariables is
                            // added.
                            if (!Int32.TryParse(xl2.GetAttribute("flag"), out odescriptor.VarVisibility))
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc0025,
                                    string.Format(Messages.Parser_W016,
                                    XmlDefFile, odescriptor.Nazwa, stfb.PNazwa));
                            }
                            odescriptor.VarVisibility |= optShowUnusedVariables;
                            odescriptor.VarType = GlobalRoot.QueryGlobalNameType(odescriptor.VarTypeAsString,
                                out no_of_processed) as STAbstractType;
                            if (odescriptor.VarType != null)
                            {
                                odescriptor.fAllocSize = odescriptor.VarType.fAllocSize;
                                odescriptor.fAllocated = odescriptor.VarType.fAllocated;
                                if (!stfb.RegisterMember(odescriptor))
                                {
                                    Errors.ReportErrorNUC(MessageEWHCodes.ewhc0026,
                                        string.Format(Messages.Parser_E018, XmlDefFile, stfb.PNazwa));
                                }
                            }
                            else
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc0023,
                                        string.Format(Messages.Parser_W019,
                                        XmlDefFile, odescriptor.VarTypeAsString, stfb.PNazwa, odescriptor.Nazwa));
                            }
                        }
                    }

                    // wczytaj zmienne wewnętrzne
                    nl = xmlE.SelectNodes("./vars/var");
                    for (int x = 0; x < nl.Count; x++)
                    {
                        if (nl[x] is XmlElement)
                        {
                            XmlElement xl2 = (XmlElement)nl[x];
                            STVariable odescriptor = new STVariable();
                            // Internal variables have no default name: a missing name stays empty
                            // after the '*' replacement. Their flag is parsed as for in-out
                            // variables, and no role bit is added.
                            odescriptor.Nazwa = xl2.GetAttribute("name");
                            // podstaw wystepujācy indeks tablicy zmiennych wejśćiowo-wyjśćiowych
                            odescriptor.Nazwa = odescriptor.Nazwa.Replace("*", x.ToString());
                            // pobierz typ TYPE-ID
                            odescriptor.VarTypeAsString = xl2.GetAttribute("type");
                            odescriptor.fSourceCodeInfo = sci;
                            if (!Int32.TryParse(xl2.GetAttribute("flag"), out odescriptor.VarVisibility))
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc0025,
                                    string.Format(Messages.Parser_W016,
                                    XmlDefFile, odescriptor.Nazwa, stfb.PNazwa));
                            }
                            odescriptor.VarType = GlobalRoot.QueryGlobalNameType(odescriptor.VarTypeAsString,
                                out no_of_processed) as STAbstractType;
                            if (odescriptor.VarType != null)
                            {
                                odescriptor.fAllocSize = odescriptor.VarType.fAllocSize;
                                odescriptor.fAllocated = odescriptor.VarType.fAllocated;
                                if (!stfb.RegisterMember(odescriptor))
                                {
                                    Errors.ReportErrorNUC(MessageEWHCodes.ewhc0027,
                                        string.Format(Messages.Parser_E019, XmlDefFile, stfb.PNazwa));
                                }
                            }
                            else
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc0023,
                                        string.Format(Messages.Parser_W01A,
                                        XmlDefFile, odescriptor.VarTypeAsString, stfb.PNazwa, odescriptor.Nazwa));
                            }
                        }
                    }

                    // wczytaj komentarz
                    xmlE2 = xmlE.SelectSingleNode("comment") as XmlElement;
                    // Only the block's direct comment child is used as its comment.
                    if (xmlE2 != null)
                    {
                        stfb.UserComment = CPD_Objs.ExtractTextContentEx(xmlE2);
                    }

                    // zarejestrowanie bloku
                    if (!GlobalRoot.RegisterMemberInNamespace(fDefNamespace, stfb))
                    {
                        Errors.ReportErrorNUC(MessageEWHCodes.ewhc0022,
                            string.Format(Messages.Parser_E01A, XmlDefFile, stfb.PNazwa));
                    }

                    //wczytanie inicjalizacji bloku
                    xmlE2 = xmlE.SelectSingleNode("./init") as XmlElement;
                    // The block was registered just above, before its init and body code are
                    // translated, so a later translation error does not undo the registration. A
                    // registration clash is an error here, not a warning.
                    if (xmlE2 != null)
                    {
                        stfb.fInitCode = new VMInstrList();
                        if (!STLangHelper.TranslateVMASM(stfb.fInitCode,
                            CPD_Objs.ExtractTextContentEx(xmlE2), Errors, 0, stfb))
                        {
                            Errors.ReportErrorNUC(MessageEWHCodes.ewhc0024,
                                string.Format(Messages.Parser_E01B, stfb.PNazwa));

                        }

                        // oczyszczenie zbiorów z linii zawierających tylko komentarz
                        if (stfb.fInitCode.Count == 0)
                        {
                            // A list left empty, for example by init text holding only comments,
                            // is replaced by null, so null here means no init code.
                            stfb.fInitCode = null;
                        }
                    }

                    //wczytanie treści bloku
                    xmlE2 = xmlE.SelectSingleNode("./code") as XmlElement;
                    if (xmlE2 != null)
                    {
                        stfb.fBodyCode = new VMInstrList();
                        if (!STLangHelper.TranslateVMASM(stfb.fBodyCode,
                            CPD_Objs.ExtractTextContentEx(xmlE2), Errors, 0, stfb))
                        {
                            Errors.ReportErrorNUC(MessageEWHCodes.ewhc0024,
                                string.Format(Messages.Parser_E01C, stfb.PNazwa));
                        }

                        // oczyszczenie zbiorów z linii zawierających tylko komentarz
                        if (stfb.fBodyCode.Count == 0)
                        {
                            // The body list gets the same treatment: an empty translation becomes
                            // null.
                            stfb.fBodyCode = null;
                        }
                    }
                }

                // The default namespace is fetched after all functions and blocks are registered,
                // and is passed to both kinds of conversion rule. It is null when fDefNamespace
                // does not resolve to an STNamespace.
                STNamespace ns = GlobalRoot.QueryMemberName(fDefNamespace) as STNamespace;

                // odczytaj definicje automatycznych konwersji
                nl = xmldoc.SelectNodes("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/CONVERSIONS/conv");
                foreach (XmlNode nd in nl)
                {
                    xmlE = nd as XmlElement;
                    if (xmlE != null)
                    {
                        // method selects the rule kind. single builds one internal rule from the
                        // from and to attributes and the funcall child. multiple builds a chain
                        // from every funcall child in document order.
                        switch (xmlE.GetAttribute("method"))
                        {
                            case "single":
                                string src_m_id = xmlE.GetAttribute("from");
                                string dest_m_id = xmlE.GetAttribute("to");
                                // The single form passes funcall's InnerText as it is, while the
                                // multiple form trims each call name.
                                string fun_call = xmlE.SelectSingleNode("funcall").InnerText;
                                if (!GlobalRoot.CreateInternalRule(src_m_id, dest_m_id,
                                    fun_call, ns))
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc003B,
                                        string.Format(Messages.Parser_W096,
                                        XmlDefFile, src_m_id, dest_m_id, fun_call));
                                }
                                break;
                            case "multiple":
                                string src_m_id2 = xmlE.GetAttribute("from");
                                string dest_m_id2 = xmlE.GetAttribute("to");
                                List<string> fun_chain = new List<string>();
                                List<string> fun_chain_arg = new List<string>();
                                // fun_chain and fun_chain_arg stay index-aligned: each funcall
                                // adds its trimmed text and either its param attribute or null. A
                                // chain of three calls always gives two lists of length three.
                                foreach (XmlElement iel in xmlE.SelectNodes("funcall"))
                                {
                                    fun_chain.Add(iel.InnerText.Trim());
                                    if (iel.HasAttribute("param"))
                                        fun_chain_arg.Add(iel.GetAttribute("param"));
                                    else
                                        fun_chain_arg.Add(null);
                                }
                                if (!GlobalRoot.CreateChainRule(src_m_id2, dest_m_id2,
                                    fun_chain, fun_chain_arg, ns))
                                {
                                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc003C,
                                        string.Format(Messages.Parser_W097,
                                        XmlDefFile, src_m_id2, dest_m_id2, String.Join(", ", fun_chain.ToArray())));
                                }
                                break;
                            default:
                                // Any other method, including an absent one, gives W098 and the
                                // element is ignored.
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc003D,
                                    string.Format(Messages.Parser_W098,
                                    XmlDefFile, xmlE.GetAttribute("method")));
                                break;
                        }
                    }
                    else
                    {
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc0029,
                            string.Format(Messages.Parser_W071, XmlDefFile, "conv"));
                    }
                }

                // odczyt dostępnych obięć "include" następujācych po pliku
                // SKADNIA BEZ ATRYBUTŐW:
                //  <POST>
                //  <dir ...>
                //  </POST>
                nl = xmldoc.SelectNodes("/" +
                    PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/INCLUDE/POST");
                // POST entries are collected exactly like PRE entries into the now empty
                // dictionary, with the same order rules and warnings.
                foreach (XmlNode nd in nl)
                {
                    xmlE = nd as XmlElement;
                    if (xmlE != null)
                    {
                        int x_incldOrder;
                        if (Int32.TryParse(xmlE.GetAttribute("order"), out x_incldOrder))
                        {
                            try
                            {
                                x_collOfFiles.Add(x_incldOrder, Path.Combine(
                                    Path.GetDirectoryName(XmlDefFile), xmlE.InnerText));
                            }
                            catch (ArgumentException e)
                            {
                                Errors.ReportWarningNUC(MessageEWHCodes.ewhc002B,
                                    string.Format(Messages.Parser_W074, XmlDefFile, e.Message, x_incldOrder));
                            }
                        }
                        else
                        {
                            Errors.ReportWarningNUC(MessageEWHCodes.ewhc002A,
                                string.Format(Messages.Parser_W072, XmlDefFile, "POST", xmlE.GetAttribute("order")));
                        }
                    }
                    else
                    {
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc0029,
                            string.Format(Messages.Parser_W071, XmlDefFile, "POST"));
                    }
                }

                // POST files load after every definition in this file, so they can use this file's
                // types and functions. Each one runs its own final flag merge before control
                // returns here.
                foreach (string it in x_collOfFiles.Values)
                {
                    string fndVMVer;
                    if (!LoadInitialDataEx2(it, arg, ReqVMVer, out fndVMVer))
                    {
                        Errors.ReportWarningNUC(MessageEWHCodes.ewhc002B,
                            string.Format(Messages.Parser_W073, it));
                    }
                }

                // The forced masks build up across the whole include tree. Bits present in both an
                // enable mask and its disable mask are removed from both with W0A5, and the rest
                // is applied. For example, enable 0x5 and disable 0x4 collide on 0x4, leaving
                // enable 0x1 to be OR-ed into OtherFlags with nothing cleared.
                int x_collide;
                // sprawdzanie komponenowalnoci zmiennych wymuszajācych i zabraniajācych z pliku
                x_collide = arg.ForceEnableCompilerFlags & arg.ForceDisableCompilerFlags;
                if (x_collide != 0)
                {
                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc0042,
                        string.Format(Messages.Parser_W0A5, arg.ForceEnableCompilerFlags,
                        arg.ForceDisableCompilerFlags, "CompilerFlags"));
                    arg.ForceEnableCompilerFlags &= ~x_collide;
                    arg.ForceDisableCompilerFlags &= ~x_collide;
                }
                // After the collision step no bit is in both masks, so applying enable before
                // disable gives the same outcome either way. Nested loads already ran this merge,
                // and re-applying the same masks leaves the target fields unchanged.
                arg.OtherFlags |= arg.ForceEnableCompilerFlags;
                arg.OtherFlags &= ~arg.ForceDisableCompilerFlags;
                x_collide = arg.ForceEnableTokenizerFlags & arg.ForceDisableTokenizerFlags;
                if (x_collide != 0)
                {
                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc0042,
                        string.Format(Messages.Parser_W0A5, arg.ForceEnableTokenizerFlags,
                        arg.ForceDisableTokenizerFlags, "TokenizerFlags"));
                    arg.ForceEnableTokenizerFlags &= ~x_collide;
                    arg.ForceDisableTokenizerFlags &= ~x_collide;
                }
                arg.TokenizerFlags |= arg.ForceEnableTokenizerFlags;
                arg.TokenizerFlags &= ~arg.ForceDisableTokenizerFlags;
                x_collide = arg.ForceEnableGeneratorFlags & arg.ForceDisableGeneratorFlags;
                if (x_collide != 0)
                {
                    Errors.ReportWarningNUC(MessageEWHCodes.ewhc0042,
                        string.Format(Messages.Parser_W0A5, arg.ForceEnableGeneratorFlags,
                        arg.ForceDisableGeneratorFlags, "GeneratorFlags"));
                    arg.ForceEnableGeneratorFlags &= ~x_collide;
                    arg.ForceDisableGeneratorFlags &= ~x_collide;
                }
                arg.GeneratorFlags |= arg.ForceEnableGeneratorFlags;
                arg.GeneratorFlags &= ~arg.ForceDisableGeneratorFlags;

                // Success is judged on the shared error list. The result is false if any file in
                // this tree, or anything before this call, recorded an error.
                return !Errors.HasErrors();
            }
            // Reached when the root element is missing or its version attribute does not start
            // with "1.". The method returns whatever ReportErrorNUC gives back.
            return Errors.ReportErrorNUC(MessageEWHCodes.ewhc0013,
                string.Format(Messages.Parser_E01D, XmlDefFile));
        }
        #endregion deserializacja XML

    }
}
