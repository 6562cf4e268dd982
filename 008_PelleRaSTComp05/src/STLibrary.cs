/*
 * Converts a library of ST identifiers to and from an XML LIBRARY element, and gathers the
 * identifiers that go into it. GrabNeededData moves chosen programs, function blocks, arrays,
 * structs, flagged variables and functions from the global tree into this object. It then marks
 * the types they use through ImportDependencies, and either moves those types in as well or
 * records them in Deps. SaveAppLibrary writes a LIB_HDR with compiler version, capability code, a
 * summary CONTENT and DEPENDENCIES, then a LIB_BODY built by the SetDataToXmlLib overloads, which
 * all stamp the capabilityCodeString that SaveAppLibrary sets first. Loading runs in two passes:
 * LoadBrowseAppLibrary reads the header into empty members, Deps, CryptAlgorithm and
 * Lib_DiskFileName, and LoadAppLibrary then fills the members already in fMemberList from matching
 * LIB_BODY elements, matched by name without regard to case and filtered by their cap attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PelleRa.Public;
using static PelleRa.SADlg.ConfigManager;
using System.Windows.Forms;
using System.Xml;
using System.Text;

namespace PelleRa.STComp05
{
    /// <summary>
    /// Holds library metadata plus, through the inherited member list, the identifiers the library
    /// exports. Members keep their own category, so every save, load and gathering step below
    /// dispatches on TypeCat to decide how each member is written, filled or walked.
    /// </summary>
    [Serializable]
    public class STLibrary : STNamespace
    {
        /// <summary>
        /// Copyright information.
        /// </summary>
        public String CopyrightString;
        /// <summary>
        /// Library version.
        /// </summary>
        public Int32 MyVersionStamp;
        /// <summary>
        /// Created time stamp.
        /// </summary>
        public DateTime CreatedStamp;
        /// <summary>
        /// path of library.
        /// </summary>
        public string MenuPath;
        /// <summary>
        /// Path of the library file on disk. LoadBrowseAppLibrary stores the path it finally opened
        /// here, and LoadAppLibrary loads the file again from this path when it is called without a
        /// library node.
        /// </summary>
        public String Lib_DiskFileName;
        /// <summary>
        /// Value of the crypt attribute of the LIBRARY element, stored by LoadBrowseAppLibrary.
        /// LoadAppLibrary goes on to read the body only while this is null or empty; with a
        /// non-empty value and no crypto object passed, it reports an error and returns.
        /// </summary>
        public String CryptAlgorithm;
        /// <summary>
        /// This string is used to transfer user input data between compiler and
        /// library object during loading. It sholud be used only by hosting environment.
        /// </summary>
        public String UserInputData;

        /// <summary>
        /// Dependencies on identifiers owned outside this library. GrabNeededData appends one for
        /// each used type that comes from another source, LoadBrowseAppLibrary appends one per DEP
        /// element it reads, and SaveAppLibrary writes each entry back out as a DEP element.
        /// </summary>
        public List<LibraryDependencies> Deps;

        /// <summary>
        /// Contains capability code which is hex and which was used during exporting.
        /// </summary>
        public string capabilityCodeString;

        /// <summary>
        /// Constructor
        /// </summary>
        public STLibrary()
            : base()
        {
            CopyrightString = String.Empty;
            // Creation stamp is the local time of construction; SaveAppLibrary writes it as
            // CREATED, and LoadBrowseAppLibrary replaces it only when that element is present and
            // parses.
            CreatedStamp = DateTime.Now;
            fMemberList = new List<STIdentifier>();
            MenuPath = String.Empty;
            MyVersionStamp = 0;
            // The package category is what ImportDependencies matches in order to walk into a
            // library's own members, and it is the category a dependency on this library carries
            // into its FromType attribute.
            fTypeCat = STTypeCat.tcPackage;
            Deps = new List<LibraryDependencies>();
        }
        /// <summary>
        /// Resets instance to default values.
        /// Name is reseted to string.empty.
        /// </summary>
        public void ResetInstance()
        {
            // Puts the name, file path, metadata and member list back to constructor values. Deps,
            // CryptAlgorithm, UserInputData and capabilityCodeString are not touched, so
            // dependencies and the crypt marker read earlier are still present after a reset.
            Lib_DiskFileName = String.Empty;
            Nazwa = String.Empty;
            CopyrightString = String.Empty;
            CreatedStamp = DateTime.Now;
            fMemberList = new List<STIdentifier>();
            MenuPath = String.Empty;
            MyVersionStamp = 0;
            fTypeCat = STTypeCat.tcPackage;
        }
        /// <summary>
        /// Builds one LIBRARY element with name, crypt and version attributes, a LIB_HDR and a
        /// LIB_BODY, and attaches it to parent, or to doc as its root when parent is null. The
        /// header summary lists every member with a kind code and its visible parameters, which is
        /// all LoadBrowseAppLibrary needs to create placeholder members; the body holds the full
        /// definitions that LoadAppLibrary reads later. With Crypt null the crypt attribute is
        /// written empty.
        /// </summary>
        public void SaveAppLibrary(XmlDocument doc, XmlElement parent,
                             ICPDev_CryptoString Crypt, STParser.ParserArguments arg)
        {
            // locTmp is reused for each header block in turn: COMP_VER, CAPABILITIES, LIB_INFO and
            // finally DEPENDENCIES, each appended to hdrloc before the variable is reassigned.
            XmlElement locTmp = null, XmlLibrary = doc.CreateElement("LIBRARY");
            XmlAttribute xmlAttribute = doc.CreateAttribute("name");
            xmlAttribute.Value = Nazwa;
            XmlLibrary.Attributes.Append(xmlAttribute);
            xmlAttribute = doc.CreateAttribute("crypt");
            if (Crypt != null)
            {
                // hdr is never ecrypted
                xmlAttribute.Value = Crypt.GetCryptoName();
                throw new Exception("Saving library with cryptographing is not implemented");
            }
            else
                xmlAttribute.Value = String.Empty;
            XmlLibrary.Attributes.Append(xmlAttribute);

            // The version stamp is written as a plain decimal number; LoadBrowseAppLibrary parses
            // it back with Int32.TryParse into MyVersionStamp and only warns when that fails.
            xmlAttribute = doc.CreateAttribute("version");
            xmlAttribute.Value = Convert.ToString(MyVersionStamp);
            XmlLibrary.Attributes.Append(xmlAttribute);

            XmlElement hdrloc = doc.CreateElement("LIB_HDR");

            // compiler version
            locTmp = doc.CreateElement("COMP_VER");
            // Compiler version as eight hex digits. When loading, LoadBrowseAppLibrary compares it
            // with its own compiler version with the lowest eight bits masked off, and warns on a
            // mismatch.
            locTmp.AppendChild(doc.CreateTextNode(STUtils.IntToHex(STParser.CompilerVersion, 8)));
            hdrloc.AppendChild(locTmp);

            // SPECIAL: temporary capabilities code.
            locTmp = doc.CreateElement("CAPABILITIES");
            XmlElement capsub = doc.CreateElement("CAPABILITY");
            xmlAttribute = doc.CreateAttribute("code");
            // The assignment also stores the code in capabilityCodeString, which every
            // SetDataToXmlLib overload writes as the cap attribute, so it has to run before the
            // body is built. The X format gives uppercase hex without padding, for example code 26
            // becomes 1A; LoadAppLibrary parses cap with base 16 and skips body elements whose
            // value differs from its currentCapCode.
            xmlAttribute.Value = (capabilityCodeString = arg.GetCapabilityCode().ToString("X"));
            capsub.Attributes.Append(xmlAttribute);
            locTmp.AppendChild(capsub);
            hdrloc.AppendChild(locTmp);

            locTmp = doc.CreateElement("LIB_INFO");
            XmlElement copyright = doc.CreateElement("COPYRIGHT");
            copyright.AppendChild(CPD_Objs.CreateCDataSection(doc, copyright, CopyrightString));
            locTmp.AppendChild(copyright);

            locTmp.AppendChild(CPD_Objs.DateTimeToXml(doc, "CREATED", CreatedStamp));

            XmlElement menuLoc = doc.CreateElement("MENU_PATH");
            menuLoc.AppendChild(doc.CreateTextNode(MenuPath));
            locTmp.AppendChild(menuLoc);

            // CONTENT gets one ITEM per member, giving its name, a kind code in the type attribute
            // and, for functions and function blocks, their parameters; LoadBrowseAppLibrary
            // switches on these codes to build empty members of the matching class.
            XmlElement contentLoc = doc.CreateElement("CONTENT");
            foreach (STIdentifier id in Members)
            {
                XmlElement strzLoc = doc.CreateElement("ITEM");
                xmlAttribute = doc.CreateAttribute("name");
                // The summary name comes from RNazwa with this library's PNazwa, while the body
                // elements use Nazwa; LoadBrowseAppLibrary stores this attribute as the
                // placeholder's Nazwa, which LoadAppLibrary then compares with the body name.
                xmlAttribute.Value = id.RNazwa(PNazwa);
                strzLoc.Attributes.Append(xmlAttribute);
                // The type attribute is appended before its value is known; each branch below sets
                // its value before xmlAttribute is reused for the next attribute, so that
                // assignment has to come first in every branch.
                xmlAttribute = doc.CreateAttribute("type");
                strzLoc.Attributes.Append(xmlAttribute);
                if (id.TypeCat == STTypeCat.tcVariable)
                {
                    xmlAttribute.Value = "VAR";
                    xmlAttribute = doc.CreateAttribute("var_type");
                    // Variable items add var_type, which LoadBrowseAppLibrary stores as the
                    // placeholder's VarTypeAsString for later resolution.
                    xmlAttribute.Value = (id as STVariable).VarType.PNazwa;
                    strzLoc.Attributes.Append(xmlAttribute);
                }
                else if (id.TypeCat == STTypeCat.tcUserFunction)
                {
                    // Only members of the function that carry the input flag are listed as PAR;
                    // other local variables of the function appear only in the body, as VAR_MEM.
                    STFunction fun = id as STFunction;
                    xmlAttribute.Value = "FUN";
                    xmlAttribute = doc.CreateAttribute("ret_type");
                    xmlAttribute.Value = fun.ReturnTypeAsString;
                    strzLoc.Attributes.Append(xmlAttribute);
                    // find and export parameters and memeber variables
                    foreach (STIdentifier postmp in fun.Members)
                    {
                        if (postmp.TypeCat == STTypeCat.tcVariable)
                        {
                            STVariable vartmp = postmp as STVariable;
                            if (CPD_Objs.HasBitSet(vartmp.VarVisibility, (int)STVarOptions.voInput))
                            {
                                XmlElement parloc = doc.CreateElement("PAR");
                                // Mode of param always as input. Others are "illegal"
                                xmlAttribute = doc.CreateAttribute("kind");
                                xmlAttribute.Value = "INPUT";
                                parloc.Attributes.Append(xmlAttribute);
                                xmlAttribute = doc.CreateAttribute("name");
                                xmlAttribute.Value = vartmp.Nazwa;
                                parloc.Attributes.Append(xmlAttribute);
                                xmlAttribute = doc.CreateAttribute("type");
                                xmlAttribute.Value = vartmp.VarType.PNazwa;
                                parloc.Attributes.Append(xmlAttribute);
                                // A parameter comment is written only when it is non-empty; it
                                // becomes a COMMENT child inside PAR, and LoadBrowseAppLibrary
                                // reads it from the PAR element rather than from the ITEM.
                                if (!String.IsNullOrEmpty(vartmp.UserComment))
                                {
                                    XmlElement commentElament = doc.CreateElement("COMMENT");
                                    commentElament.AppendChild(CPD_Objs.CreateCDataSection(doc, commentElament, vartmp.UserComment));
                                    parloc.AppendChild(commentElament);
                                }
                                strzLoc.AppendChild(parloc);
                            }
                        }
                    }
                }
                else if (id.TypeCat == STTypeCat.tcFunctionBlock)
                {
                    // Function blocks list every member variable that is an input, in-out or
                    // output as PAR; purely local variables are left to the body.
                    STFunctionBlock fun = id as STFunctionBlock;
                    xmlAttribute.Value = "FBLK";
                    // find and export IN_OUT parameters and OUTPUTS
                    foreach (STIdentifier postmp in fun.Members)
                    {
                        if (postmp.TypeCat == STTypeCat.tcVariable)
                        {
                            STVariable vartmp = postmp as STVariable;
                            if (CPD_Objs.HasBitSet(vartmp.VarVisibility, (int)STVarOptions.voInput | (int)STVarOptions.voOutput | (int)STVarOptions.voInOut))
                            {
                                XmlElement parloc = doc.CreateElement("PAR");
                                xmlAttribute = doc.CreateAttribute("kind");
                                // When several direction flags are set, the first test wins, in
                                // the order input, in-out, output; for example a member flagged
                                // both input and output is written as INPUT. OTHER is the fallback
                                // when none of the three single-flag tests succeeds.
                                if (CPD_Objs.HasBitSet(vartmp.VarVisibility, (int)STVarOptions.voInput))
                                {
                                    xmlAttribute.Value = "INPUT";
                                }
                                else if (CPD_Objs.HasBitSet(vartmp.VarVisibility, (int)STVarOptions.voInOut))
                                {
                                    xmlAttribute.Value = "IN_OUT";
                                }
                                else if (CPD_Objs.HasBitSet(vartmp.VarVisibility, (int)STVarOptions.voOutput))
                                {
                                    xmlAttribute.Value = "OUTPUT";
                                }
                                else
                                {
                                    xmlAttribute.Value = "OTHER";
                                }
                                parloc.Attributes.Append(xmlAttribute);
                                xmlAttribute = doc.CreateAttribute("name");
                                xmlAttribute.Value = vartmp.Nazwa;
                                parloc.Attributes.Append(xmlAttribute);
                                xmlAttribute = doc.CreateAttribute("type");
                                xmlAttribute.Value = vartmp.VarType.PNazwa;
                                parloc.Attributes.Append(xmlAttribute);
                                if (!String.IsNullOrEmpty(vartmp.UserComment))
                                {
                                    XmlElement commentElament = doc.CreateElement("COMMENT");
                                    commentElament.AppendChild(CPD_Objs.CreateCDataSection(doc, commentElament, vartmp.UserComment));
                                    parloc.AppendChild(commentElament);
                                }
                                strzLoc.AppendChild(parloc);
                            }
                        }
                    }
                }
                else if (id.TypeCat == STTypeCat.tcProgram)
                {
                    // Programs, arrays and structs carry only their name, kind and comment in the
                    // summary; all their details are written in the body.
                    xmlAttribute.Value = "PRG";
                }
                else if (id.TypeCat == STTypeCat.tcArrayType)
                {
                    xmlAttribute.Value = "ARRAY";
                }
                else if (id.TypeCat == STTypeCat.tcStructType)
                {
                    xmlAttribute.Value = "STRUCT";
                }
                else if (id.TypeCat == STTypeCat.tcStringType)
                {
                    STBIStringType strz = id as STBIStringType;
                    // Wide and narrow strings share one category and are told apart by the
                    // btfIsWchar flag, giving WSTRING or STRING here and the same element name in
                    // the body.
                    if (CPD_Objs.HasBitSet(strz.stFlags, (int)BITypesFlags.btfIsWchar))
                        xmlAttribute.Value = "WSTRING";
                    else
                        xmlAttribute.Value = "STRING";
                }
                else
                    xmlAttribute.Value = "UNKNOWN";
                // Any other category has been labelled UNKNOWN, which LoadBrowseAppLibrary skips
                // with a warning. The item's own comment is appended after any PAR children and is
                // read back as the first direct COMMENT child of ITEM.
                if (!String.IsNullOrEmpty(id.UserComment))
                {
                    XmlElement commentElament = doc.CreateElement("COMMENT");
                    commentElament.AppendChild(CPD_Objs.CreateCDataSection(doc, commentElament, id.UserComment));
                    strzLoc.AppendChild(commentElament);
                }
                contentLoc.AppendChild(strzLoc);
            }
            locTmp.AppendChild(contentLoc);
            hdrloc.AppendChild(locTmp);

            // DEPENDENCIES first gets one DEP per entry in Deps, then one LIBRARY element per
            // distinct referenced library, so the loader can look up that library's version and
            // time stamp by name.
            locTmp = doc.CreateElement("DEPENDENCIES");
            // Collects each referenced library object once; for example three dependencies on
            // identifiers of the same library give three DEP elements but a single LIBRARY entry.
            List<STLibrary> referenced = new List<STLibrary>();
            foreach (LibraryDependencies ldtmp in Deps)
            {
                XmlElement depLoc = doc.CreateElement("DEP");
                // PName and FromName are passed back into a new LibraryDependencies by
                // LoadBrowseAppLibrary.
                xmlAttribute = doc.CreateAttribute("PName");
                xmlAttribute.Value = ldtmp.ObjDepName;
                depLoc.Attributes.Append(xmlAttribute);
                xmlAttribute = doc.CreateAttribute("FromName");
                xmlAttribute.Value = ldtmp.ObjLibName;
                depLoc.Attributes.Append(xmlAttribute);
                // FromType is written only when the dependency holds a reference to its owning
                // object; without it the loader meets an empty FromType and reports a warning for
                // that DEP.
                if (ldtmp.ObjLibRef != null)
                {
                    xmlAttribute = doc.CreateAttribute("FromType");
                    xmlAttribute.Value = STUtils.acTypeCatToString(ldtmp.ObjLibRef.TypeCat);
                    depLoc.Attributes.Append(xmlAttribute);
                    // IndexOf uses the default equality of the list, so the same library object
                    // referenced by several dependencies is added only once.
                    if (ldtmp.ObjLibRef is STLibrary && referenced.IndexOf(ldtmp.ObjLibRef as STLibrary) == -1)
                        referenced.Add(ldtmp.ObjLibRef as STLibrary);
                }
                locTmp.AppendChild(depLoc);
            }
            // deps completed
            foreach (STLibrary ltmp in referenced)
            {
                // The loader finds this entry by comparing its name attribute with a DEP's
                // FromName, using a LIBRARY[@name] path under DEPENDENCIES.
                XmlElement libData = doc.CreateElement("LIBRARY");
                xmlAttribute = doc.CreateAttribute("name");
                xmlAttribute.Value = ltmp.PNazwa;
                libData.Attributes.Append(xmlAttribute);

                XmlElement versionLoc = doc.CreateElement("VERSION");
                xmlAttribute = doc.CreateAttribute("Format");
                // Format is fixed to decimal; the loader understands only that value and warns on
                // any other.
                xmlAttribute.Value = "decimal";
                versionLoc.Attributes.Append(xmlAttribute);
                versionLoc.InnerText = String.Format("{0}", ltmp.MyVersionStamp);
                libData.AppendChild(versionLoc);

                libData.AppendChild(CPD_Objs.DateTimeToXml(doc, "TIME_STAMP", ltmp.CreatedStamp));
                locTmp.AppendChild(libData);
            }
            // librarie statstory completed
            hdrloc.AppendChild(locTmp);
            XmlLibrary.AppendChild(hdrloc);
            // Body sections are built in a fixed order, VARS, FUNCTIONS, FUNCTION_BLOCKS,
            // PROGRAMS, ARRAYS, STRUCTS, STRINGS, each by its own pass over Members; the loader
            // selects them by path, so it does not depend on this order.
            XmlElement bodyloc = doc.CreateElement("LIB_BODY");
            // now fetch variables.
            XmlElement varsloc = null;
            foreach (STIdentifier id in Members)
            {
                if (id.TypeCat == STTypeCat.tcVariable)
                {
                    if (varsloc == null)
                        varsloc = doc.CreateElement("VARS");
                    // The cast picks the SetDataToXmlLib overload at compile time, so each
                    // category reaches its own writer.
                    SetDataToXmlLib(id as STVariable, doc, varsloc);
                }

            }
            if (varsloc != null)
                bodyloc.AppendChild(varsloc);
            // fetch functions
            varsloc = null;
            foreach (STIdentifier id in Members)
            {
                if (id.TypeCat == STTypeCat.tcUserFunction)
                {
                    if (varsloc == null)
                        varsloc = doc.CreateElement("FUNCTIONS");
                    // Functions reach this pass only as STFunction objects; a member of function
                    // category that is a different class becomes null after the cast.
                    SetDataToXmlLib(id as STFunction, doc, varsloc);
                }
            }
            if (varsloc != null)
                bodyloc.AppendChild(varsloc);
            // fetch functions blocks
            varsloc = null;
            foreach (STIdentifier id in Members)
            {
                if (id.TypeCat == STTypeCat.tcFunctionBlock)
                {
                    if (varsloc == null)
                        varsloc = doc.CreateElement("FUNCTION_BLOCKS");
                    SetDataToXmlLib(id as STFunctionBlock, doc, varsloc);
                }
            }
            if (varsloc != null)
                bodyloc.AppendChild(varsloc);
            // fetch tasks
            varsloc = null;
            foreach (STIdentifier id in Members)
            {
                if (id.TypeCat == STTypeCat.tcProgram)
                {
                    if (varsloc == null)
                        varsloc = doc.CreateElement("PROGRAMS");
                    SetDataToXmlLib(id as STProgram, doc, varsloc);
                }
            }
            if (varsloc != null)
                bodyloc.AppendChild(varsloc);
            // fetch arrays
            varsloc = null;
            foreach (STIdentifier id in Members)
            {
                if (id.TypeCat == STTypeCat.tcArrayType)
                {
                    if (varsloc == null)
                        varsloc = doc.CreateElement("ARRAYS");
                    SetDataToXmlLib(id as STArrayType, doc, varsloc);
                }
            }
            if (varsloc != null)
                bodyloc.AppendChild(varsloc);
            // fetch structs.
            varsloc = null;
            foreach (STIdentifier id in Members)
            {
                if (id.TypeCat == STTypeCat.tcStructType)
                {
                    if (varsloc == null)
                        varsloc = doc.CreateElement("STRUCTS");
                    SetDataToXmlLib(id as STStructType, doc, varsloc);
                }
            }
            if (varsloc != null)
                bodyloc.AppendChild(varsloc);

            // find strings
            varsloc = null;

            foreach (STIdentifier id in Members)
            {
                if (id.TypeCat == STTypeCat.tcStringType)
                {
                    STBIStringType strTyp = id as STBIStringType;
                    if (varsloc == null)
                        varsloc = doc.CreateElement("STRINGS");
                    SetDataToXmlLib(strTyp, doc, varsloc);
                }
            }
            if (varsloc != null)
                bodyloc.AppendChild(varsloc);

            if (Crypt != null)
            {
                string rawLibStr = bodyloc.InnerXml;
                string pswd = Crypt.GenerateCryptString();
                string rawLibStrCrypt = Crypt.MakeCryptedString(rawLibStr, pswd);
                bodyloc = doc.CreateElement("LIB_BODY");
                XmlElement mess = doc.CreateElement("A");
                mess.AppendChild(CPD_Objs.CreateCDataSection(doc, mess, rawLibStrCrypt));
                bodyloc.AppendChild(mess);
                mess = doc.CreateElement("B");
                mess.AppendChild(CPD_Objs.CreateCDataSection(doc, mess, pswd));
                bodyloc.AppendChild(mess);
            }
            XmlLibrary.AppendChild(bodyloc);

            // With no parent the LIBRARY element becomes the document root; XmlDocument accepts
            // only one root element, so in that case doc must not have one yet.
            if (parent == null)
                doc.AppendChild(XmlLibrary);
            else
                parent.AppendChild(XmlLibrary);
        }
        /// <summary>
        /// Loads library from Sharp-ActiveDocx project data into the object.
        /// If library is impossible to load function returns false and error info is reported.
        /// This function works only when variables STLibrary.CryptAlgorithm and STLibrary.UserInputData were filled
        /// by outsider procedures that are before calling this function.
        /// </summary>
        /// <returns>False when error occured. Errors may be reported to <param name="ErrorInfo"/>.</returns>
        public bool LoadAppLibrary(XmlElement LibNode, ICPDev_CryptoString Crypt, LocationList ErrorInfo, Int32 currentCapCode)
        {
            // Opens an error scope on ErrorInfo; the value returned at the end of the method is
            // the negation of PopErrorFlag, which closes this scope.
            ErrorInfo.PushErrorFlag();
            // A library marked as encrypted is not read further; with no crypto object this
            // reports an error and returns its result.
            if (!String.IsNullOrEmpty(CryptAlgorithm))
            {
                if (Crypt == null)
                    return ErrorInfo.ReportError(Messages.Parser_E1DB);
                throw new Exception(Messages.Parser_U017);
            }
            // library not crypted.
            if (LibNode == null)
            {
                // With no node given, the library is read again from Lib_DiskFileName, so that
                // field must already hold a path, as LoadBrowseAppLibrary leaves it.
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.Load(Lib_DiskFileName);
                }
                catch (FileNotFoundException err)
                {
                    // A missing file gets its own message; any other load failure, such as
                    // malformed XML or an access problem, goes to the general message below.
                    return ErrorInfo.ReportError(String.Format(Messages.Parser_E1DC, Lib_DiskFileName, err.Message));
                }
                catch (Exception err)
                {
                    return ErrorInfo.ReportError(String.Format(Messages.Parser_E1DD, Lib_DiskFileName, err.Message));
                }
                // look fo Code Structured Text.
                XmlElement main = doc.SelectSingleNode(ROM.gPelleRaRootConst) as XmlElement;
                if (main == null)
                    return ErrorInfo.ReportError(String.Format(Messages.Parser_E1DE, Lib_DiskFileName, ROM.gPelleRaRootConstFriendlyName));
                // verirfy version.
                string ver = main.GetAttribute("version");
                // Only root versions starting with 1. pass; for example 1.3 loads, while 2.0 or a
                // missing attribute is reported as an error.
                if (ver == null || ver.Length == 0 || !ver.StartsWith("1."))
                    return ErrorInfo.ReportError(String.Format(Messages.Parser_E1DF, Lib_DiskFileName));
                // look for lib map.
                LibNode = main.SelectSingleNode("LIBRARY") as XmlElement;
                if (LibNode == null)
                    return ErrorInfo.ReportError(String.Format(Messages.Parser_E1E0, Lib_DiskFileName, ROM.gPelleRaRootConstFriendlyName));
            }
            // LibNode is valid library node
            if (!LibNode.Name.Equals("LIBRARY"))
                return ErrorInfo.ReportError(Messages.Parser_E1E1);
            // Walks the members already registered, such as the placeholders made by
            // LoadBrowseAppLibrary, and fills each one from the body. A member with no matching
            // body element ends the load with an error, while body elements with no member are
            // ignored.
            foreach (STIdentifier id in fMemberList)
            {
                switch (id.TypeCat)
                {
                    case STTypeCat.tcArrayType:
                        {
                            // Each array member scans all ARRAY elements of the body; the search
                            // stops at the first element that passes the capability filter and
                            // matches by name.
                            XmlNodeList nodsall = LibNode.SelectNodes("LIB_BODY/ARRAYS/ARRAY");
                            STArrayType scurtype = id as STArrayType;
                            bool found = false;
                            XmlElement elem = null;
                            foreach (XmlNode ntmp in nodsall)
                            {
                                elem = ntmp as XmlElement;
                                if (elem != null)
                                {
                                    // check capability.
                                    XmlAttribute cap = elem.GetAttributeNode("cap");
                                    // An element without cap is accepted for any capability code;
                                    // with cap, its base-16 value must equal currentCapCode, so
                                    // cap 1A is 26 and is skipped unless currentCapCode is 26. A
                                    // cap that is not valid hex makes Convert.ToInt32 throw
                                    // FormatException out of this method.
                                    if (cap != null)
                                    {
                                        Int32 mycap = Convert.ToInt32(cap.Value, 16);
                                        if (mycap != currentCapCode)
                                            continue;
                                    }
                                    // query lib
                                    if (scurtype.Nazwa.Equals(elem.GetAttribute("name"), StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        scurtype.Nazwa = elem.GetAttribute("name");
                                        // The element type is kept as text here;
                                        // ImportDependencies later resolves TypeOfAsString through
                                        // QueryGlobalNameType when TypeOf is still unset.
                                        scurtype.TypeOfAsString = elem.GetAttribute("ElementType");
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            // elem still points at the matched element because the loop left
                            // through break; when nothing matched, found stays false and elem is
                            // not used.
                            if (found)
                            {
                                // read member details
                                nodsall = elem.SelectNodes("LEVEL");
                                foreach (XmlNode ntmp in nodsall)
                                {
                                    XmlElement elmMem = ntmp as XmlElement;
                                    Int32 lvlNo;
                                    if (!Int32.TryParse(elmMem.GetAttribute("no"), out lvlNo))
                                        return ErrorInfo.ReportError(String.Format(Messages.Parser_E1E2, scurtype.PNazwa));
                                    // Each LEVEL becomes an STArrayLevel whose bounds are
                                    // STVariables of type $DEFAULT.INT with visibility 4; the
                                    // bound text is kept as ConstValue and also parsed into the
                                    // integer field.
                                    STArrayLevel lrl = new STArrayLevel(lvlNo);
                                    lrl.LowBound = new STVariable();
                                    lrl.LowBound.Nazwa = elmMem.GetAttribute("LowBoundName");
                                    lrl.LowBound.VarTypeAsString = "$DEFAULT.INT";
                                    lrl.LowBound.VarVisibility = 4;
                                    // the following is is somethig wrong in future conversion
                                    lrl.LowBound.ConstValue = elmMem.GetAttribute("LowBound");
                                    // The bound must be a plain integer: LowBound -3 gives
                                    // ConstValue -3 and LowBoundAsInt -3, while an empty or
                                    // symbolic value ends the load with an error naming the array.
                                    if (!Int32.TryParse(lrl.LowBound.ConstValue, out lrl.LowBoundAsInt))
                                        return ErrorInfo.ReportError(String.Format(Messages.Parser_E1E3, scurtype.PNazwa));
                                    lrl.UprBound = new STVariable();
                                    lrl.UprBound.Nazwa = elmMem.GetAttribute("UprBoundName");
                                    lrl.UprBound.VarTypeAsString = "$DEFAULT.INT";
                                    lrl.UprBound.VarVisibility = 4;
                                    // the following is is somethig wrong in future conversion
                                    lrl.UprBound.ConstValue = elmMem.GetAttribute("UprBound");
                                    if (!Int32.TryParse(lrl.UprBound.ConstValue, out lrl.UprBoundAsInt))
                                        return ErrorInfo.ReportError(String.Format(Messages.Parser_E1E4, scurtype.PNazwa));
                                    // Levels are appended to whatever the array's Levels list
                                    // already holds.
                                    scurtype.Levels.Add(lrl);
                                }
                                // read init
                                nodsall = elem.SelectNodes("INIT");
                                // Only the first INIT element is used as the default initial
                                // value; with none, DefaultInitValue keeps its previous value.
                                if (nodsall.Count > 0)
                                    scurtype.DefaultInitValue = CPD_Objs.ExtractTextContentEx(nodsall[0]);
                                // All set.
                            }
                            else
                                return ErrorInfo.ReportError(String.Format(Messages.Parser_E1E5, scurtype.Nazwa, PNazwa));
                        }
                        break;
                    case STTypeCat.tcStringType:
                        {
                            STBIStringType strTyp = id as STBIStringType;
                            XmlNodeList nodsall;
                            // The wide-char flag decides whether WSTRING or STRING elements are
                            // searched, matching how SetDataToXmlLib names them when saving.
                            if (CPD_Objs.HasBitSet(strTyp.stFlags, (int)BITypesFlags.btfIsWchar))
                                nodsall = LibNode.SelectNodes("LIB_BODY/STRINGS/WSTRING");
                            else
                                nodsall = LibNode.SelectNodes("LIB_BODY/STRINGS/STRING");
                            bool found = false;
                            XmlElement elem = null;
                            foreach (XmlNode ntmp in nodsall)
                            {
                                elem = ntmp as XmlElement;
                                if (elem != null)
                                {
                                    // check capability
                                    XmlAttribute cap = elem.GetAttributeNode("cap");
                                    if (cap != null)
                                    {
                                        Int32 mycap = Convert.ToInt32(cap.Value, 16);
                                        if (mycap != currentCapCode)
                                            continue;
                                    }
                                    if (strTyp.Nazwa.Equals(elem.GetAttribute("name"), StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        strTyp.Nazwa = elem.GetAttribute("name");
                                        // Bad size or fixed values are only warnings;
                                        // Int32.TryParse then leaves the field at 0, so size abc
                                        // loads with SpaceSize 0 and the load goes on.
                                        if (!Int32.TryParse(elem.GetAttribute("size"), out strTyp.SpaceSize))
                                            ErrorInfo.ReportWarning(String.Format(Messages.Parser_W09B, PNazwa));
                                        if (!Int32.TryParse(elem.GetAttribute("fixed"), out strTyp.FixedStatus))
                                            ErrorInfo.ReportWarning(String.Format(Messages.Parser_W09C, PNazwa));
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            if (found)
                            {
                                // INIT is handled as for arrays: the first element only, otherwise
                                // the default initial value is unchanged.
                                nodsall = elem.SelectNodes("INIT");
                                if (nodsall.Count > 0)
                                    strTyp.DefaultInitValue = CPD_Objs.ExtractTextContentEx(nodsall[0]);
                            }
                            else
                                return ErrorInfo.ReportError(String.Format(Messages.Parser_E2A1, strTyp.Nazwa, PNazwa));
                        }
                        break;
                    case STTypeCat.tcStructType:
                        {
                            XmlNodeList nodsall = LibNode.SelectNodes("LIB_BODY/STRUCTS/STRUCT");
                            STStructType scurtype = id as STStructType;
                            bool found = false;
                            XmlElement elem = null;
                            foreach (XmlNode ntmp in nodsall)
                            {
                                elem = ntmp as XmlElement;
                                if (elem != null)
                                {
                                    // check capability
                                    XmlAttribute cap = elem.GetAttributeNode("cap");
                                    if (cap != null)
                                    {
                                        Int32 mycap = Convert.ToInt32(cap.Value, 16);
                                        if (mycap != currentCapCode)
                                            continue;
                                    }
                                    // query lib
                                    if (scurtype.Nazwa.Equals(elem.GetAttribute("name"), StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        scurtype.Nazwa = elem.GetAttribute("name");
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            if (found)
                            {
                                // read member details
                                nodsall = elem.SelectNodes("FIELD");
                                foreach (XmlNode ntmp in nodsall)
                                {
                                    XmlElement elmMem = ntmp as XmlElement;
                                    Int32 naPosTmp;
                                    if (!Int32.TryParse(elmMem.GetAttribute("no"), out naPosTmp))
                                        return ErrorInfo.ReportError(String.Format(Messages.Parser_E22D, scurtype.PNazwa));
                                    STVariable varPosal = new STVariable();
                                    varPosal.OrderNumber = naPosTmp;
                                    varPosal.Nazwa = elmMem.GetAttribute("name");
                                    varPosal.VarTypeAsString = elmMem.GetAttribute("type");
                                    if (elmMem.HasAttribute("InitVal"))
                                        varPosal.ConstValue = elmMem.GetAttribute("InitVal");
                                    XmlNode comm = elmMem.SelectSingleNode("COMMENT");
                                    if (comm != null)
                                        varPosal.UserComment = CPD_Objs.ExtractTextContentEx(comm);
                                    // A field that RegisterMember refuses is reported as a
                                    // duplicate name and ends the load; fields registered before
                                    // it stay on the struct.
                                    if (!scurtype.RegisterMember(varPosal))
                                        return ErrorInfo.ReportStandardError(0, STStandardErrors.seDuplicateName, varPosal.PNazwa);
                                }
                                // read init
                                nodsall = elem.SelectNodes("INIT");
                                if (nodsall.Count > 0)
                                    scurtype.DefaultInitValue = CPD_Objs.ExtractTextContentEx(nodsall[0]);
                                // All set.
                            }
                            else
                                return ErrorInfo.ReportError(String.Format(Messages.Parser_E1E5, scurtype.Nazwa, PNazwa));
                        }
                        break;
                    case STTypeCat.tcVariable:
                        {
                            // Variables are matched against VAR elements with the same capability
                            // filter and name rule as the other categories, and take their type
                            // text and flags from the element.
                            XmlNodeList nodsall = LibNode.SelectNodes("LIB_BODY/VARS/VAR");
                            STVariable setvar = id as STVariable;
                            bool found = false;
                            foreach (XmlNode ntmp in nodsall)
                            {
                                XmlElement elem = ntmp as XmlElement;
                                if (elem != null)
                                {
                                    // check capability
                                    XmlAttribute cap = elem.GetAttributeNode("cap");
                                    if (cap != null)
                                    {
                                        Int32 mycap = Convert.ToInt32(cap.Value, 16);
                                        if (mycap != currentCapCode)
                                            continue;
                                    }
                                    // query lib
                                    if (setvar.Nazwa.Equals(elem.GetAttribute("name"), StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        setvar.Nazwa = elem.GetAttribute("name");
                                        setvar.VarTypeAsString = elem.GetAttribute("type");
                                        // flags holds the visibility as hex, as SetDataToXmlLib
                                        // writes it with {0:X08}; for example 00000005 gives 5,
                                        // and a non-hex value throws FormatException.
                                        setvar.VarVisibility = Convert.ToInt32(elem.GetAttribute("flags"), 16);
                                        // get memory location datails if occured
                                        XmlElement locMem = elem.SelectSingleNode("./MEMLOC") as XmlElement;
                                        if (locMem != null)
                                        {
                                            setvar.fMemLocale = new STVarLocale();
                                            setvar.fMemLocale.CodeDeclare = locMem.GetAttribute("usercode");
                                            // The TryParse result is ignored, so a missing or
                                            // non-numeric value leaves OffsetVaue at 0.
                                            Int32.TryParse(locMem.GetAttribute("value"), out setvar.fMemLocale.OffsetVaue);
                                            String relId = locMem.GetAttribute("relID");
                                            // #null is the marker SetDataToXmlLib writes when
                                            // OffsetRelTo is null, and it is turned back into null
                                            // here.
                                            if (relId.Equals("#null", StringComparison.Ordinal))
                                                setvar.fMemLocale.OffsetRelTo = null;
                                            else
                                                throw new System.NotImplementedException(Messages.Utils_H042);
                                        }
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            if (!found)
                                return ErrorInfo.ReportError(String.Format(Messages.Parser_E1E6, setvar.Nazwa, PNazwa));
                        }
                        break;
                    case STTypeCat.tcUserFunction:
                        {
                            XmlNodeList nodsall = LibNode.SelectNodes("LIB_BODY/FUNCTIONS/FUNCTION");
                            // Function names sit in the member list as STFunNames wrappers, as
                            // LoadBrowseAppLibrary registers them; the wrapper must hold exactly
                            // one function, and zero or several functions end the load with
                            // separate errors.
                            STFunNames setnames = id as STFunNames;
                            if (setnames == null)
                                return ErrorInfo.ReportError(String.Format(Messages.Parser_E1E7, id.PNazwa));
                            if (setnames.MembersCount == 0)
                                return ErrorInfo.ReportError(String.Format(Messages.Parser_E1E8, setnames.PNazwa));
                            if (setnames.MembersCount != 1)
                                return ErrorInfo.ReportError(String.Format(Messages.Parser_E1E9, setnames.PNazwa));
                            STFunction setfun = setnames.ReturnFirstUserFunction();
                            bool found = false;
                            foreach (XmlNode ntmp in nodsall)
                            {
                                XmlElement elem = ntmp as XmlElement;
                                if (elem != null)
                                {
                                    // check capability
                                    XmlAttribute cap = elem.GetAttributeNode("cap");
                                    if (cap != null)
                                    {
                                        Int32 mycap = Convert.ToInt32(cap.Value, 16);
                                        if (mycap != currentCapCode)
                                            continue;
                                    }
                                    // query lib
                                    if (setfun.Nazwa.Equals(elem.GetAttribute("name"), StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        found = true;
                                        // The old members are copied before MembersClear so that
                                        // comments of the placeholder parameters, which came from
                                        // the header PAR items, can be carried over to the
                                        // parameters read from the body by matching names.
                                        List<STIdentifier> tmpList = new List<STIdentifier>(setfun.Members);
                                        setfun.MembersClear();
                                        XmlNodeList nds2 = elem.SelectNodes("VAR_INPUT");
                                        Int32 paramOrderCounter = 0;
                                        // The foreach casts each selected node to XmlElement;
                                        // VAR_INPUT selects element nodes, so each item is an
                                        // element.
                                        foreach (XmlElement tmp in nds2)
                                        {
                                            if (tmp != null)
                                            {
                                                STVariable varPosal = new STVariable();
                                                varPosal.Nazwa = tmp.GetAttribute("name");
                                                // Parameters get OrderNumber 0, 1, 2 in the order
                                                // their VAR_INPUT elements appear in the file.
                                                varPosal.OrderNumber = paramOrderCounter++;
                                                STIdentifier old = STUtils.LocateMemberName(tmpList, varPosal.Nazwa);
                                                if (old != null)
                                                    varPosal.UserComment = old.UserComment;
                                                varPosal.VarTypeAsString = tmp.GetAttribute("type");
                                                // The input flag is ORed in whatever the stored
                                                // visibility says; for example visibility 00000000
                                                // becomes exactly the input flag.
                                                varPosal.VarVisibility = Convert.ToInt32(tmp.GetAttribute("visibility"), 16) | (Int32)STVarOptions.voInput;
                                                // A duplicate name is reported and reading continues
                                                // with the next element instead of returning.
                                                if (!setfun.RegisterMember(varPosal))
                                                    ErrorInfo.ReportError(String.Format(Messages.Parser_E1EA, varPosal.PNazwa));
                                            }
                                        }
                                        // VAR_MEM holds the function's non-input variables and
                                        // keeps their visibility exactly as stored, with no flag
                                        // added.
                                        nds2 = elem.SelectNodes("VAR_MEM");
                                        foreach (XmlElement tmp in nds2)
                                        {
                                            if (tmp != null)
                                            {
                                                STVariable varPosal = new STVariable();
                                                varPosal.Nazwa = tmp.GetAttribute("name");
                                                varPosal.VarTypeAsString = tmp.GetAttribute("type");
                                                varPosal.VarVisibility = Convert.ToInt32(tmp.GetAttribute("visibility"), 16);
                                                if (!setfun.RegisterMember(varPosal))
                                                    ErrorInfo.ReportError(String.Format(Messages.Parser_E1EA, varPosal.PNazwa));
                                            }
                                        }
                                        nds2 = elem.SelectNodes("CODE");
                                        foreach (XmlElement tmp in nds2)
                                        {
                                            if (tmp != null)
                                            {
                                                // Each CODE element replaces fBodyCode with a new
                                                // list translated from its text by TranslateVMASM,
                                                // so if several are present the last one wins.
                                                setfun.fBodyCode = new VMInstrList();
                                                STLangHelper.TranslateVMASM(setfun.fBodyCode, CPD_Objs.ExtractTextContent(tmp), ErrorInfo, 0, setfun);
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                            if (!found)
                                return ErrorInfo.ReportError(String.Format(Messages.Parser_E1EB, setfun.Nazwa, PNazwa));
                        }
                        break;
                    case STTypeCat.tcFunctionBlock:
                        {
                            XmlNodeList nodsall = LibNode.SelectNodes("LIB_BODY/FUNCTION_BLOCKS/FUNCTION_BLOCK");
                            STFunctionBlock setfbla = id as STFunctionBlock;
                            bool found = false;
                            foreach (XmlNode ntmp in nodsall)
                            {
                                XmlElement elem = ntmp as XmlElement;
                                if (elem != null)
                                {
                                    // check capability
                                    XmlAttribute cap = elem.GetAttributeNode("cap");
                                    if (cap != null)
                                    {
                                        Int32 mycap = Convert.ToInt32(cap.Value, 16);
                                        if (mycap != currentCapCode)
                                            continue;
                                    }
                                    // query lib
                                    if (setfbla.Nazwa.Equals(elem.GetAttribute("name"), StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        found = true;
                                        // Function block flags are decimal, matching the {0}
                                        // format the saver uses, while member visibility is hex; a
                                        // bad value is ignored and TryParse leaves 0.
                                        Int32.TryParse(elem.GetAttribute("flags"), out setfbla.fbFunBlkParams);
                                        // As for functions, the old members are kept aside so
                                        // comments can be carried over by name after the list is
                                        // cleared.
                                        List<STIdentifier> tmpList = new List<STIdentifier>(setfbla.Members);
                                        setfbla.MembersClear();
                                        // input vars.
                                        XmlNodeList nds2 = elem.SelectNodes("VAR_INPUT");
                                        foreach (XmlElement tmp in nds2)
                                        {
                                            if (tmp != null)
                                            {
                                                STVariable varPosal = new STVariable();
                                                varPosal.Nazwa = tmp.GetAttribute("name");
                                                STIdentifier oldVar = STUtils.LocateMemberName(tmpList, varPosal.Nazwa);
                                                if (oldVar != null)
                                                    varPosal.UserComment = oldVar.UserComment;
                                                varPosal.VarTypeAsString = tmp.GetAttribute("type");
                                                // Each parameter section ORs its own direction flag
                                                // into the stored visibility, so the section the
                                                // element sits in decides its direction even if the
                                                // stored visibility lacks it.
                                                varPosal.VarVisibility = Convert.ToInt32(tmp.GetAttribute("visibility"), 16) | (Int32)STVarOptions.voInput;
                                                // Constant inputs take their value from the init
                                                // attribute, which SetDataToXmlLib writes only for
                                                // members flagged constant.
                                                if (CPD_Objs.HasBitSet(varPosal.VarVisibility, (int)STVarOptions.voConstant))
                                                    varPosal.ConstValue = tmp.GetAttribute("init");
                                                if (!setfbla.RegisterMember(varPosal))
                                                    ErrorInfo.ReportError(String.Format(Messages.Parser_E1EA, varPosal.PNazwa));
                                            }
                                        }
                                        // in_out vars.
                                        nds2 = elem.SelectNodes("VAR_IN_OUT");
                                        foreach (XmlElement tmp in nds2)
                                        {
                                            if (tmp != null)
                                            {
                                                STVariable varPosal = new STVariable();
                                                varPosal.Nazwa = tmp.GetAttribute("name");
                                                STIdentifier oldVar = STUtils.LocateMemberName(tmpList, varPosal.Nazwa);
                                                if (oldVar != null)
                                                    varPosal.UserComment = oldVar.UserComment;
                                                varPosal.VarTypeAsString = tmp.GetAttribute("type");
                                                // In-out parameters get the in-out flag added the
                                                // same way, and their comments are also carried over
                                                // from the old member list.
                                                varPosal.VarVisibility = Convert.ToInt32(tmp.GetAttribute("visibility"), 16) | (Int32)STVarOptions.voInOut;
                                                if (!setfbla.RegisterMember(varPosal))
                                                    ErrorInfo.ReportError(String.Format(Messages.Parser_E1EA, varPosal.PNazwa));
                                            }
                                        }
                                        // output vars.
                                        nds2 = elem.SelectNodes("VAR_OUTPUT");
                                        foreach (XmlElement tmp in nds2)
                                        {
                                            if (tmp != null)
                                            {
                                                STVariable varPosal = new STVariable();
                                                varPosal.Nazwa = tmp.GetAttribute("name");
                                                STIdentifier oldVar = STUtils.LocateMemberName(tmpList, varPosal.Nazwa);
                                                if (oldVar != null)
                                                    varPosal.UserComment = oldVar.UserComment;
                                                varPosal.VarTypeAsString = tmp.GetAttribute("type");
                                                // Output parameters get the output flag added; like
                                                // the other sections, a duplicate is reported and
                                                // reading continues.
                                                varPosal.VarVisibility = Convert.ToInt32(tmp.GetAttribute("visibility"), 16) | (Int32)STVarOptions.voOutput;
                                                if (!setfbla.RegisterMember(varPosal))
                                                    ErrorInfo.ReportError(String.Format(Messages.Parser_E1EA, varPosal.PNazwa));
                                            }
                                        }
                                        // variables of member class
                                        nds2 = elem.SelectNodes("VAR_MEM");
                                        foreach (XmlElement tmp in nds2)
                                        {
                                            if (tmp != null)
                                            {
                                                STVariable varPosal = new STVariable();
                                                varPosal.Nazwa = tmp.GetAttribute("name");
                                                varPosal.VarTypeAsString = tmp.GetAttribute("type");
                                                varPosal.VarVisibility = Convert.ToInt32(tmp.GetAttribute("visibility"), 16);
                                                if (!setfbla.RegisterMember(varPosal))
                                                    return ErrorInfo.ReportError(String.Format(Messages.Parser_E1EA, varPosal.PNazwa));
                                            }
                                        }
                                        // Hardware parameters are read only when the block's flags
                                        // carry the hardware bit, and a fresh FBHardwareParameters
                                        // is created first so no values remain from an earlier
                                        // state.
                                        if (CPD_Objs.HasBitSet(setfbla.fbFunBlkParams, (int)STVarOptions.voHardware))
                                        {
                                            setfbla.hwParam = new FBHardwareParameters();
                                            nds2 = elem.SelectNodes("HARDWARE");
                                            foreach (XmlElement tmp in nds2)
                                            {
                                                if (tmp != null)
                                                {
                                                    try
                                                    {
                                                        // id is hex, written by the saver as four digits; an
                                                        // unparsable value, like a bad align, extra or total
                                                        // below, is reported with its own message and ends
                                                        // the load.
                                                        setfbla.hwParam.HardwareCodeSelector = Convert.ToInt32(tmp.GetAttribute("id"), 16);
                                                    }
                                                    catch (FormatException)
                                                    {
                                                        return ErrorInfo.ReportError(string.Format(Messages.Parser_E23F, setfbla.PNazwa));
                                                    }
                                                    try
                                                    {
                                                        setfbla.hwParam.NamedVariablesAlign = STUtils.TryParseInteger(tmp.GetAttribute("align"));
                                                    }
                                                    catch (FormatException)
                                                    {
                                                        return ErrorInfo.ReportError(string.Format(Messages.Parser_E240, setfbla.PNazwa));
                                                    }
                                                    try
                                                    {
                                                        setfbla.hwParam.ExtraAllocBytes = STUtils.TryParseInteger(tmp.GetAttribute("extra"));
                                                    }
                                                    catch (FormatException)
                                                    {
                                                        return ErrorInfo.ReportError(string.Format(Messages.Parser_E241, setfbla.PNazwa));
                                                    }
                                                    try
                                                    {
                                                        setfbla.hwParam.WholeSizeAllocBytes = STUtils.TryParseInteger(tmp.GetAttribute("total"));
                                                    }
                                                    catch (FormatException)
                                                    {
                                                        return ErrorInfo.ReportError(string.Format(Messages.Parser_E242, setfbla.PNazwa));
                                                    }
                                                }
                                            }
                                        }
                                        // INIT and CODE are each translated into a new instruction
                                        // list by TranslateVMASM; a repeated element replaces the
                                        // list built from the earlier one.
                                        nds2 = elem.SelectNodes("INIT");
                                        foreach (XmlElement tmp in nds2)
                                        {
                                            if (tmp != null)
                                            {
                                                setfbla.fInitCode = new VMInstrList();
                                                STLangHelper.TranslateVMASM(setfbla.fInitCode, CPD_Objs.ExtractTextContent(tmp), ErrorInfo, 0, setfbla);
                                            }
                                        }
                                        nds2 = elem.SelectNodes("CODE");
                                        foreach (XmlElement tmp in nds2)
                                        {
                                            if (tmp != null)
                                            {
                                                setfbla.fBodyCode = new VMInstrList();
                                                STLangHelper.TranslateVMASM(setfbla.fBodyCode, CPD_Objs.ExtractTextContent(tmp), ErrorInfo, 0, setfbla);
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                            if (!found)
                                return ErrorInfo.ReportError(String.Format(Messages.Parser_E1EC, setfbla.Nazwa, PNazwa));
                        }
                        break;
                    case STTypeCat.tcProgram:
                        {
                            XmlNodeList nodsall = LibNode.SelectNodes("LIB_BODY/PROGRAMS/PROGRAM");
                            STProgram setfbla = id as STProgram;
                            bool found = false;
                            foreach (XmlNode ntmp in nodsall)
                            {
                                XmlElement elem = ntmp as XmlElement;
                                if (elem != null)
                                {
                                    // check capability
                                    XmlAttribute cap = elem.GetAttributeNode("cap");
                                    if (cap != null)
                                    {
                                        Int32 mycap = Convert.ToInt32(cap.Value, 16);
                                        if (mycap != currentCapCode)
                                            continue;
                                    }
                                    // query lib
                                    if (setfbla.Nazwa.Equals(elem.GetAttribute("name"), StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        found = true;
                                        // Unlike functions and function blocks, program members
                                        // are cleared without keeping the old list, so no comments
                                        // are carried over to the variables read here.
                                        setfbla.MembersClear();
                                        XmlNodeList nds2 = elem.SelectNodes("VAR_MEM");
                                        foreach (XmlElement tmp in nds2)
                                        {
                                            if (tmp != null)
                                            {
                                                STVariable varPosal = new STVariable();
                                                varPosal.Nazwa = tmp.GetAttribute("name");
                                                varPosal.VarTypeAsString = tmp.GetAttribute("type");
                                                varPosal.VarVisibility = Convert.ToInt32(tmp.GetAttribute("visibility"), 16);
                                                if (!setfbla.RegisterMember(varPosal))
                                                    return ErrorInfo.ReportError(String.Format(Messages.Parser_E1EA, varPosal.PNazwa));
                                            }
                                        }
                                        nds2 = elem.SelectNodes("INIT");
                                        foreach (XmlElement tmp in nds2)
                                        {
                                            if (tmp != null)
                                            {
                                                setfbla.fInitCode = new VMInstrList();
                                                STLangHelper.TranslateVMASM(setfbla.fInitCode, CPD_Objs.ExtractTextContent(tmp), ErrorInfo, 0, setfbla);
                                            }
                                        }
                                        nds2 = elem.SelectNodes("CODE");
                                        foreach (XmlElement tmp in nds2)
                                        {
                                            if (tmp != null)
                                            {
                                                setfbla.fBodyCode = new VMInstrList();
                                                STLangHelper.TranslateVMASM(setfbla.fBodyCode, CPD_Objs.ExtractTextContent(tmp), ErrorInfo, 0, setfbla);
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                            if (!found)
                                return ErrorInfo.ReportError(String.Format(Messages.Parser_E1ED, setfbla.Nazwa, PNazwa));
                        }
                        break;
                    default:
                        // Any other category, for example an alias type, is not filled from a
                        // library and ends the load with an error naming the member, its category
                        // and the library.
                        return ErrorInfo.ReportError(String.Format(Messages.Parser_E1EE, id.PNazwa, STUtils.STTypeCatToString(id.TypeCat), PNazwa));
                }
            }
            // The outcome is the negation of PopErrorFlag, which closes the scope opened at the
            // start of the method.
            return !ErrorInfo.PopErrorFlag();
        }
        /// <summary>
        /// Reads only the header of a library file: name, crypt marker, version, compiler version,
        /// metadata, the CONTENT summary turned into empty members, and the dependency list.
        /// Members created here carry names, kinds, parameters and comments; LoadAppLibrary fills
        /// in their definitions later. Returns false on a file or structure error, and otherwise
        /// the negation of Infos.HasErrors.
        /// </summary>
        public bool LoadBrowseAppLibrary(string FileName, LocationList Infos, OnMissingLibFile MissingHandle)
        {
            // Lib_DiskFileName gets the requested name first, so it is set even when the file
            // turns out to be missing.
            Lib_DiskFileName = FileName;
            // While the file is missing, MissingHandle may supply another path through its ref
            // argument; the loop checks again until a path exists or the handler returns false,
            // which ends with a hint and false. With no handler a missing file is an error.
            while (!File.Exists(FileName))
            {
                if (MissingHandle == null)
                    return Infos.ReportError(string.Format(Messages.Parser_E1EF, FileName));
                if (!MissingHandle(ref FileName))
                {
                    Infos.ReportHint(0, Messages.Parser_H005);
                    return false;
                }
            }
            XmlDocument doc = new XmlDocument();
            // Stored again because the handler may have replaced FileName.
            Lib_DiskFileName = FileName;
            try
            {
                doc.Load(FileName);
            }
            catch (Exception err)
            {
                return Infos.ReportError(String.Format(Messages.Parser_E1F0, FileName, err.Message));
            }
            XmlElement main = doc.SelectSingleNode(ROM.gPelleRaRootConst) as XmlElement;
            if (main == null)
                return Infos.ReportError(string.Format(Messages.Parser_E1DE, FileName, ROM.gPelleRaRootConstFriendlyName));
            // verirfy version.
            string ver = main.GetAttribute("version");
            if (ver == null || ver.Length == 0 || !ver.StartsWith("1."))
                return Infos.ReportError(String.Format(Messages.Parser_E1DF, FileName));

            main = main.SelectSingleNode("LIBRARY") as XmlElement;
            if (main == null)
                return Infos.ReportError(string.Format(Messages.Parser_E1E0, FileName, ROM.gPelleRaRootConstFriendlyName));

            // The name read here becomes the library's Nazwa; an empty PNazwa after that raises
            // only a warning.
            Nazwa = main.GetAttribute("name");
            if (string.IsNullOrEmpty(PNazwa))
                Infos.ReportWarning(Messages.Parser_W058);
            // Kept for LoadAppLibrary, which stops reading the body when this is non-empty.
            CryptAlgorithm = main.GetAttribute("crypt");
            // The LIBRARY version attribute is the decimal MyVersionStamp written by
            // SaveAppLibrary; when it does not parse, TryParse leaves 0 and a warning is raised.
            if (!Int32.TryParse(main.GetAttribute("version"), out MyVersionStamp))
                Infos.ReportWarning(String.Format(Messages.Parser_W059, main.GetAttribute("version")));

            XmlElement strLoc = main.SelectSingleNode("LIB_HDR/COMP_VER") as XmlElement;
            if (strLoc == null)
            {
                Infos.ReportWarning(String.Format(Messages.Parser_W05A, PNazwa, Lib_DiskFileName));
                Infos.ReportHint(0, String.Format(Messages.Parser_H006, PNazwa, Lib_DiskFileName));
            }
            else
            {
                string compilerVerTxt = CPD_Objs.ExtractTextContent(strLoc);
                try
                {
                    Int32 compilerVer = Convert.ToInt32(compilerVerTxt, 16);
                    // Versions are compared with the lowest eight bits masked off. For example
                    // 0x01020304 and 0x010203FF both become 0x01020300 and match, while 0x01020404
                    // differs and warns; a mismatch is never more than a warning.
                    if ((compilerVer & ~0xff) != (STParser.CompilerVersion & ~0xff))
                        Infos.ReportWarning(string.Format(Messages.Parser_W05B, PNazwa, Lib_DiskFileName));
                }
                catch (FormatException)
                {
                    Infos.ReportWarning(string.Format(Messages.Parser_W05C, PNazwa, Lib_DiskFileName));
                }
                catch (Exception)
                {
                    Infos.ReportWarning(string.Format(Messages.Parser_W05D, PNazwa, Lib_DiskFileName));
                }
            }
            // main moves down to LIB_INFO; a missing LIB_INFO is an error, and the CONTENT items
            // below are looked up relative to it.
            main = main.SelectSingleNode("LIB_HDR/LIB_INFO") as XmlElement;
            if (main == null)
            {
                Infos.ReportError(string.Format(Messages.Parser_E1F1, FileName));
                return false;
            }
            strLoc = main.SelectSingleNode("COPYRIGHT") as XmlElement;
            if (strLoc != null)
                CopyrightString = CPD_Objs.ExtractTextContent(strLoc);
            strLoc = main.SelectSingleNode("CREATED") as XmlElement;
            DateTime timeTmp;
            if (strLoc != null && CPD_Objs.DateTimeFromXml(strLoc, out timeTmp))
                CreatedStamp = timeTmp;
            strLoc = main.SelectSingleNode("MENU_PATH") as XmlElement;
            if (strLoc != null)
                MenuPath = CPD_Objs.ExtractTextContent(strLoc);

            // One SrcCodeInfo marking the library file is shared by every member created from this
            // file.
            SrcCodeInfo locSrc = new SrcCodeInfo(SrcCodeInfo.SourceType.stLCPLibrary);
            locSrc.NazwaPliku = FileName;

            XmlNodeList lst = main.SelectNodes("CONTENT/ITEM");
            // Each ITEM's type attribute selects what kind of placeholder is created; an
            // unrecognised code gives a warning and no member.
            foreach (XmlNode node in lst)
            {
                strLoc = node as XmlElement;
                if (strLoc != null)
                {
                    string typ = strLoc.GetAttribute("type");
                    switch (typ)
                    {
                        case "FUN":
                            {
                                // A function item becomes an STFunction holding its PAR
                                // parameters, wrapped in an STFunNames named after it; the
                                // wrapper, not the function, is registered here, which is the
                                // shape LoadAppLibrary checks for.
                                STFunction fnc = new STFunction(STTypeCat.tcUserFunction);
                                fnc.fSourceCodeInfo = locSrc;
                                fnc.Nazwa = strLoc.GetAttribute("name");
                                fnc.ReturnTypeAsString = strLoc.GetAttribute("ret_type");
                                XmlNodeList prms = strLoc.SelectNodes("PAR");
                                Int32 numOfParam = 0;
                                foreach (XmlNode node2 in prms)
                                {
                                    XmlElement param = node2 as XmlElement;
                                    if (param != null)
                                    {
                                        STVariable parNeew = new STVariable();
                                        parNeew.Nazwa = param.GetAttribute("name");
                                        parNeew.VarTypeAsString = param.GetAttribute("type");
                                        // Parameters get OrderNumber 0, 1, 2 in the order of their
                                        // PAR elements.
                                        parNeew.OrderNumber = numOfParam++;
                                        // kind maps to one direction flag ORed into the
                                        // visibility; any other value is warned about and the
                                        // parameter is kept with no direction flag.
                                        switch (param.GetAttribute("kind"))
                                        {
                                            case "INPUT":
                                                parNeew.VarVisibility |= (int)STVarOptions.voInput; break;
                                            case "OUTPUT":
                                                parNeew.VarVisibility |= (int)STVarOptions.voOutput; break;
                                            case "IN_OUT":
                                                parNeew.VarVisibility |= (int)STVarOptions.voInOut; break;
                                            default:
                                                Infos.ReportWarning(String.Format(Messages.Parser_W05E, param.GetAttribute("kind"), fnc.PNazwa, FileName));
                                                break;
                                        }
                                        XmlElement commentLoc = param.SelectSingleNode("COMMENT") as XmlElement;
                                        if (commentLoc != null)
                                            parNeew.UserComment = CPD_Objs.ExtractTextContentEx(commentLoc);
                                        // A parameter that cannot be registered, such as one with
                                        // a repeated name, only raises a warning here.
                                        if (!fnc.RegisterMember(parNeew))
                                            Infos.ReportWarning(String.Format(Messages.Parser_W05F, parNeew.Nazwa, fnc.PNazwa, FileName));
                                    }
                                }
                                //EndOf FUN item ------------------------------
                                Int32 numbOfFuns;
                                STFunNames names = new STFunNames(fnc.Nazwa);
                                if (!names.RegisterFunction(fnc, out numbOfFuns))
                                    Infos.ReportWarning(String.Format(Messages.Parser_W060, fnc.PNazwa, FileName));
                                // The parent is set on the function itself, while the STFunNames
                                // wrapper is what sits in this library's member list.
                                fnc.ParentObject = this;
                                if (!RegisterMember(names))
                                    Infos.ReportWarning(String.Format(Messages.Parser_W061, fnc.PNazwa, FileName));
                                // COMMENT is taken relative to ITEM, so only direct children match
                                // and comments nested inside PAR are not taken for the function.
                                prms = strLoc.SelectNodes("COMMENT");
                                if (prms.Count > 0)
                                    fnc.UserComment = CPD_Objs.ExtractTextContentEx(prms[0]);
                                break;
                            }
                        case "FBLK":
                            {
                                STFunctionBlock fblk = new STFunctionBlock();
                                fblk.fSourceCodeInfo = locSrc;
                                fblk.Nazwa = strLoc.GetAttribute("name");

                                // Function block parameters are read like function parameters,
                                // except that no OrderNumber is assigned.
                                XmlNodeList prms = strLoc.SelectNodes("PAR");
                                foreach (XmlNode node2 in prms)
                                {
                                    XmlElement param = node2 as XmlElement;
                                    if (param != null)
                                    {
                                        STVariable parNeew = new STVariable();
                                        parNeew.Nazwa = param.GetAttribute("name");
                                        parNeew.VarTypeAsString = param.GetAttribute("type");
                                        switch (param.GetAttribute("kind"))
                                        {
                                            case "INPUT":
                                                parNeew.VarVisibility |= (int)STVarOptions.voInput; break;
                                            case "OUTPUT":
                                                parNeew.VarVisibility |= (int)STVarOptions.voOutput; break;
                                            case "IN_OUT":
                                                parNeew.VarVisibility |= (int)STVarOptions.voInOut; break;
                                            default:
                                                Infos.ReportWarning(String.Format(Messages.Parser_W062, param.GetAttribute("kind"), fblk.PNazwa, FileName));
                                                break;
                                        }
                                        XmlElement commentLoc = param.SelectSingleNode("COMMENT") as XmlElement;
                                        if (commentLoc != null)
                                            parNeew.UserComment = CPD_Objs.ExtractTextContentEx(commentLoc);
                                        if (!fblk.RegisterMember(parNeew))
                                            Infos.ReportWarning(String.Format(Messages.Parser_W063, fblk.PNazwa, FileName));
                                    }
                                }
                                //EndOf FBLK item ------------------------------
                                if (!RegisterMember(fblk))
                                    Infos.ReportWarning(String.Format(Messages.Parser_W061, fblk.PNazwa, FileName));
                                prms = strLoc.SelectNodes("COMMENT");
                                if (prms.Count > 0)
                                    fblk.UserComment = CPD_Objs.ExtractTextContentEx(prms[0]);
                                break;
                            }
                        case "VAR":
                            {
                                STVariable prg = new STVariable();
                                prg.fSourceCodeInfo = locSrc;
                                // Variables read from a library are flagged voLibraVar;
                                // GrabNeededData moves a variable into a library only when it
                                // carries this flag.
                                prg.VarVisibility |= (int)STVarOptions.voLibraVar;
                                prg.Nazwa = strLoc.GetAttribute("name");
                                prg.VarTypeAsString = strLoc.GetAttribute("var_type");
                                // The member is registered before its comment is set; the same
                                // object is updated either way, so the comment still reaches the
                                // registered member.
                                if (!RegisterMember(prg))
                                    Infos.ReportWarning(String.Format(Messages.Parser_W061, prg.PNazwa, FileName));
                                XmlNodeList prms = strLoc.SelectNodes("COMMENT");
                                if (prms.Count > 0)
                                    prg.UserComment = CPD_Objs.ExtractTextContentEx(prms[0]);
                                break;
                            }
                        case "PRG":
                            {
                                STProgram prg = new STProgram();
                                prg.fSourceCodeInfo = locSrc;
                                prg.Nazwa = strLoc.GetAttribute("name");
                                if (!RegisterMember(prg))
                                    Infos.ReportWarning(String.Format(Messages.Parser_W061, prg.PNazwa, FileName));
                                XmlNodeList prms = strLoc.SelectNodes("COMMENT");
                                if (prms.Count > 0)
                                    prg.UserComment = CPD_Objs.ExtractTextContentEx(prms[0]);
                                break;
                            }
                        case "ARRAY":
                            {
                                STArrayType arr = new STArrayType();
                                arr.fSourceCodeInfo = locSrc;
                                arr.Nazwa = strLoc.GetAttribute("name");
                                if (!RegisterMember(arr))
                                    Infos.ReportWarning(String.Format(Messages.Parser_W061, arr.PNazwa, FileName));
                                XmlNodeList prms = strLoc.SelectNodes("COMMENT");
                                if (prms.Count > 0)
                                    arr.UserComment = CPD_Objs.ExtractTextContentEx(prms[0]);
                                break;
                            }
                        case "STRUCT":
                            {
                                STStructType strct = new STStructType();
                                strct.fSourceCodeInfo = locSrc;
                                strct.Nazwa = strLoc.GetAttribute("name");
                                if (!RegisterMember(strct))
                                    Infos.ReportWarning(String.Format(Messages.Parser_W061, strct.PNazwa, FileName));
                                XmlNodeList prms = strLoc.SelectNodes("COMMENT");
                                if (prms.Count > 0)
                                    strct.UserComment = CPD_Objs.ExtractTextContentEx(prms[0]);

                                break;
                            }
                        case "STRING":
                            {
                                // Narrow and wide strings differ here only in the constructor
                                // argument, 0 for STRING and 1 for WSTRING.
                                STBIStringType strString = new STBIStringType(0);
                                strString.fSourceCodeInfo = locSrc;
                                strString.Nazwa = strLoc.GetAttribute("name");
                                if (!RegisterMember(strString))
                                    Infos.ReportWarning(String.Format(Messages.Parser_W061, strString.PNazwa, FileName));
                                XmlNodeList prms = strLoc.SelectNodes("COMMENT");
                                if (prms.Count > 0)
                                    strString.UserComment = CPD_Objs.ExtractTextContentEx(prms[0]);
                            }
                            break;
                        case "WSTRING":
                            {
                                STBIStringType strString = new STBIStringType(1);
                                strString.fSourceCodeInfo = locSrc;
                                strString.Nazwa = strLoc.GetAttribute("name");
                                if (!RegisterMember(strString))
                                    Infos.ReportWarning(String.Format(Messages.Parser_W061, strString.PNazwa, FileName));
                                XmlNodeList prms = strLoc.SelectNodes("COMMENT");
                                if (prms.Count > 0)
                                    strString.UserComment = CPD_Objs.ExtractTextContentEx(prms[0]);
                            }
                            break;
                        // Unrecognised kinds, including the UNKNOWN code the saver gives to other
                        // categories, are skipped with a warning.
                        default:
                            Infos.ReportWarning(String.Format(Messages.Parser_W064, strLoc.GetAttribute("type"), PNazwa, FileName));
                            break;
                    }
                }
            }
            // Dependencies are selected by an absolute path from the document root, not from main,
            // which by now points at LIB_INFO.
            lst = doc.SelectNodes(String.Format("/{0}/LIBRARY/LIB_HDR/DEPENDENCIES/DEP", ROM.gPelleRaRootConst));
            foreach (XmlElement nod in lst)
            {
                // PName and FromName go into the constructor; the FromType value decides what else
                // is read for the entry.
                LibraryDependencies dmp = new LibraryDependencies(nod.GetAttribute("PName"), nod.GetAttribute("FromName"));
                switch (nod.GetAttribute("FromType"))
                {
                    case "library":
                        dmp.LibLibRefType = STTypeCat.tcPackage;
                        // For a library dependency the matching LIBRARY entry under DEPENDENCIES
                        // is found by its name attribute; a missing entry, version or time stamp
                        // is only a warning.
                        XmlElement libNew = doc.SelectSingleNode(String.Format("/{0}/LIBRARY/LIB_HDR/DEPENDENCIES/LIBRARY[@name=\"{1}\"]", ROM.gPelleRaRootConst, dmp.ObjLibName)) as XmlElement;
                        if (libNew != null)
                        {
                            // get version.
                            XmlElement vers = libNew.SelectSingleNode("VERSION") as XmlElement;
                            if (vers != null)
                            {
                                switch (vers.GetAttribute("Format"))
                                {
                                    case "decimal":
                                        // Only the decimal format is understood; VERSION text 12
                                        // gives LibLibVersion 12, and text that does not parse
                                        // gives a warning.
                                        if (!Int32.TryParse(vers.InnerText, out dmp.LibLibVersion))
                                            Infos.ReportWarning(fSrcLineOffset, String.Format(Messages.Parser_W086, vers.GetAttribute("Format"), PNazwa));
                                        break;
                                    default:
                                        Infos.ReportWarning(fSrcLineOffset, String.Format(Messages.Parser_W085, vers.GetAttribute("Format"), PNazwa));
                                        break;
                                }
                            }
                            else
                                Infos.ReportWarning(fSrcLineOffset, String.Format(Messages.Parser_W083, dmp.ObjLibName));
                            // get time stamp.
                            vers = libNew.SelectSingleNode("TIME_STAMP") as XmlElement;
                            if (vers != null)
                            {
                                // The time stamp goes straight into the dependency's
                                // LibLibTimeStamp; a value DateTimeFromXml cannot read is reported
                                // as a warning.
                                if (!CPD_Objs.DateTimeFromXml(vers, out dmp.LibLibTimeStamp))
                                    Infos.ReportWarning(fSrcLineOffset, String.Format(Messages.Parser_W087, PNazwa));
                            }
                            else
                                Infos.ReportWarning(fSrcLineOffset, String.Format(Messages.Parser_W088, PNazwa));
                        }
                        else
                            Infos.ReportWarning(fSrcLineOffset, String.Format(Messages.Parser_W082, dmp.ObjLibName));
                        break;
                    case "namespace":
                        // A namespace dependency needs nothing beyond its category.
                        dmp.LibLibRefType = STTypeCat.tcNamespace;
                        break;
                    default:
                        Infos.ReportWarning(fSrcLineOffset, String.Format(Messages.Parser_W084, nod.GetAttribute("FromType"), PNazwa));
                        break;
                }
                // Every DEP is added to Deps, including those whose FromType was empty or unknown.
                Deps.Add(dmp);
            }
            // The result is the negation of Infos.HasErrors.
            return !Infos.HasErrors();
        }
        #region IMPORTING
        /// <summary>
        /// Writes one VAR element with name, type, hex flags and cap, plus an optional MEMLOC
        /// child, into Parent, or as the document root when Parent is null.
        /// </summary>
        protected void SetDataToXmlLib(STVariable SVar, XmlDocument doc, XmlElement Parent)
        {
            XmlElement parent = doc.CreateElement("VAR");
            XmlAttribute xatrVar = doc.CreateAttribute("name");
            xatrVar.Value = SVar.Nazwa;
            parent.Attributes.Append(xatrVar);

            xatrVar = doc.CreateAttribute("type");
            xatrVar.Value = SVar.VarType.PNazwa;
            parent.Attributes.Append(xatrVar);
            xatrVar = doc.CreateAttribute("flags");
            // Visibility is written as eight uppercase hex digits, for example 5 becomes 00000005,
            // which LoadAppLibrary parses with base 16.
            xatrVar.Value = String.Format("{0:X08}", SVar.VarVisibility);
            parent.Attributes.Append(xatrVar);
            xatrVar = doc.CreateAttribute("cap");
            // cap comes from capabilityCodeString, which SaveAppLibrary sets before any body
            // element is written; outside that path the attribute carries whatever value the field
            // last held.
            xatrVar.Value = capabilityCodeString;
            parent.Attributes.Append(xatrVar);

            if (SVar.fMemLocale != null)
            {
                XmlElement subLoc = doc.CreateElement("MEMLOC");
                xatrVar = doc.CreateAttribute("usercode");
                xatrVar.Value = SVar.fMemLocale.CodeDeclare;
                subLoc.Attributes.Append(xatrVar);
                xatrVar = doc.CreateAttribute("value");
                // The offset is written as decimal text; LoadAppLibrary reads it back with
                // Int32.TryParse.
                xatrVar.Value = String.Format("{0}", SVar.fMemLocale.OffsetVaue);
                subLoc.Attributes.Append(xatrVar);
                xatrVar = doc.CreateAttribute("relID");
                // A null OffsetRelTo is written as the marker #null, the relID value
                // LoadAppLibrary turns back into null.
                if (SVar.fMemLocale.OffsetRelTo != null)
                    xatrVar.Value = SVar.fMemLocale.OffsetRelTo.PNazwa;
                else
                    xatrVar.Value = "#null";
                subLoc.Attributes.Append(xatrVar);
                parent.AppendChild(subLoc);
            }

            if (Parent != null)
                Parent.AppendChild(parent);
            else
            {
                doc.AppendChild(parent);
            }
        }

        /// <summary>
        /// Writes a FUNCTION element with name and cap, each parameter from GetAllParameters as
        /// VAR_INPUT, each other member variable without the input flag as VAR_MEM, and the body
        /// code as CODE.
        /// </summary>
        protected void SetDataToXmlLib(STFunction SFun, XmlDocument doc, XmlElement Parent)
        {
            XmlElement fun = doc.CreateElement("FUNCTION");
            XmlAttribute fAtr = doc.CreateAttribute("name");
            fAtr.Value = SFun.Nazwa;
            fun.Attributes.Append(fAtr);
            fAtr = doc.CreateAttribute("return");
            fAtr.Value = SFun.ReturnTypeAsString;
            fAtr = doc.CreateAttribute("cap");
            fAtr.Value = capabilityCodeString;
            fun.Attributes.Append(fAtr);

            // save parametters
            foreach (STVariable par in SFun.GetAllParameters())
            {
                XmlElement parNode = doc.CreateElement("VAR_INPUT");
                XmlAttribute xatrVar = doc.CreateAttribute("name");
                xatrVar.Value = par.Nazwa;
                parNode.Attributes.Append(xatrVar);

                xatrVar = doc.CreateAttribute("type");
                xatrVar.Value = par.VarType.PNazwa;
                parNode.Attributes.Append(xatrVar);
                xatrVar = doc.CreateAttribute("visibility");
                xatrVar.Value = STUtils.IntToHex(par.VarVisibility, 8);
                parNode.Attributes.Append(xatrVar);

                // init is written only for parameters flagged constant; LoadAppLibrary reads init
                // for function-block inputs, and its function branch does not read it.
                if (CPD_Objs.HasBitSet(par.VarVisibility, (int)STVarOptions.voConstant))
                {
                    xatrVar = doc.CreateAttribute("init");
                    xatrVar.Value = par.ConstValue;
                    parNode.Attributes.Append(xatrVar);
                }
                fun.AppendChild(parNode);
            }
            // save members
            foreach (STIdentifier mbr in SFun.Members)
            {
                STVariable par = mbr as STVariable;
                if (par != null)
                {
                    // The input test keeps parameters, already written as VAR_INPUT above, from
                    // appearing a second time as locals.
                    if (!CPD_Objs.HasBitSet(par.VarVisibility, (int)STVarOptions.voInput))
                    {
                        XmlElement parNode = doc.CreateElement("VAR_MEM");
                        XmlAttribute xatrVar = doc.CreateAttribute("name");
                        xatrVar.Value = par.Nazwa;
                        parNode.Attributes.Append(xatrVar);

                        xatrVar = doc.CreateAttribute("type");
                        xatrVar.Value = par.VarType.PNazwa;
                        parNode.Attributes.Append(xatrVar);
                        xatrVar = doc.CreateAttribute("visibility");
                        xatrVar.Value = STUtils.IntToHex(par.VarVisibility, 8);
                        parNode.Attributes.Append(xatrVar);
                        fun.AppendChild(parNode);
                    }
                }
            }
            // save member data
            XmlElement bodyloc = doc.CreateElement("CODE");
            // fBodyCode is turned back into text by CreateLibSrc; LoadAppLibrary translates this
            // text again with TranslateVMASM, so fBodyCode must be set when a function is saved.
            bodyloc.AppendChild(CPD_Objs.CreateCDataSection(doc, bodyloc, SFun.fBodyCode.CreateLibSrc()));
            fun.AppendChild(bodyloc);
            if (Parent != null)
                Parent.AppendChild(fun);
            else
                doc.AppendChild(fun);
        }

        /// <summary>
        /// Writes a FUNCTION_BLOCK element with decimal flags and cap, then four passes over
        /// Members: inputs, in-outs, outputs, and finally variables with none of those flags as
        /// VAR_MEM, followed by optional HARDWARE, INIT and CODE children.
        /// </summary>
        protected void SetDataToXmlLib(STFunctionBlock SFBlk, XmlDocument doc, XmlElement Parent)
        {
            XmlElement fun = doc.CreateElement("FUNCTION_BLOCK");
            XmlAttribute fAtr = doc.CreateAttribute("name");
            fAtr.Value = SFBlk.Nazwa;
            fun.Attributes.Append(fAtr);
            fAtr = doc.CreateAttribute("flags");
            // flags is decimal, unlike member visibility; LoadAppLibrary reads it with
            // Int32.TryParse and tests the hardware bit in it.
            fAtr.Value = String.Format("{0}", SFBlk.fbFunBlkParams);
            fun.Attributes.Append(fAtr);
            fAtr = doc.CreateAttribute("cap");
            fAtr.Value = capabilityCodeString;
            fun.Attributes.Append(fAtr);

            // save input parametters
            foreach (STIdentifier mbr in SFBlk.Members)
            {
                STVariable par = mbr as STVariable;
                if (par != null)
                {
                    // Each pass tests one direction flag on its own, so the output is grouped by
                    // section even when Members interleaves inputs, outputs and locals.
                    if (CPD_Objs.HasBitSet(par.VarVisibility, (int)STVarOptions.voInput))
                    {
                        XmlElement parNode = doc.CreateElement("VAR_INPUT");
                        XmlAttribute xatrVar = doc.CreateAttribute("name");
                        xatrVar.Value = par.Nazwa;
                        parNode.Attributes.Append(xatrVar);

                        xatrVar = doc.CreateAttribute("type");
                        xatrVar.Value = par.VarType.PNazwa;
                        parNode.Attributes.Append(xatrVar);
                        xatrVar = doc.CreateAttribute("visibility");
                        xatrVar.Value = STUtils.IntToHex(par.VarVisibility, 8);
                        parNode.Attributes.Append(xatrVar);

                        if (CPD_Objs.HasBitSet(par.VarVisibility, (int)STVarOptions.voConstant))
                        {
                            xatrVar = doc.CreateAttribute("init");
                            xatrVar.Value = par.ConstValue;
                            parNode.Attributes.Append(xatrVar);
                        }
                        fun.AppendChild(parNode);
                    }
                }
            }
            // in_out
            foreach (STIdentifier mbr in SFBlk.Members)
            {
                STVariable par = mbr as STVariable;
                if (par != null)
                {
                    if (CPD_Objs.HasBitSet(par.VarVisibility, (int)STVarOptions.voInOut))
                    {
                        XmlElement parNode = doc.CreateElement("VAR_IN_OUT");
                        XmlAttribute xatrVar = doc.CreateAttribute("name");
                        xatrVar.Value = par.Nazwa;
                        parNode.Attributes.Append(xatrVar);

                        xatrVar = doc.CreateAttribute("type");
                        xatrVar.Value = par.VarType.PNazwa;
                        parNode.Attributes.Append(xatrVar);
                        xatrVar = doc.CreateAttribute("visibility");
                        xatrVar.Value = STUtils.IntToHex(par.VarVisibility, 8);
                        parNode.Attributes.Append(xatrVar);
                        fun.AppendChild(parNode);
                    }
                }
            }
            // save output parametters
            foreach (STIdentifier mbr in SFBlk.Members)
            {
                STVariable par = mbr as STVariable;
                if (par != null)
                {
                    if (CPD_Objs.HasBitSet(par.VarVisibility, (int)STVarOptions.voOutput))
                    {
                        XmlElement parNode = doc.CreateElement("VAR_OUTPUT");
                        XmlAttribute xatrVar = doc.CreateAttribute("name");
                        xatrVar.Value = par.Nazwa;
                        parNode.Attributes.Append(xatrVar);

                        xatrVar = doc.CreateAttribute("type");
                        xatrVar.Value = par.VarType.PNazwa;
                        parNode.Attributes.Append(xatrVar);
                        xatrVar = doc.CreateAttribute("visibility");
                        xatrVar.Value = STUtils.IntToHex(par.VarVisibility, 8);
                        parNode.Attributes.Append(xatrVar);
                        fun.AppendChild(parNode);
                    }
                }
            }
            // save member details
            foreach (STIdentifier mbr in SFBlk.Members)
            {
                STVariable par = mbr as STVariable;
                if (par != null)
                {
                    // Locals are the member variables carrying none of the three direction flags;
                    // the program writer uses the same test.
                    if (!CPD_Objs.HasBitSet(par.VarVisibility,
                        (Int32)(STVarOptions.voInput | STVarOptions.voInOut | STVarOptions.voOutput)))
                    {
                        XmlElement parNode = doc.CreateElement("VAR_MEM");
                        XmlAttribute xatrVar = doc.CreateAttribute("name");
                        xatrVar.Value = par.Nazwa;
                        parNode.Attributes.Append(xatrVar);

                        xatrVar = doc.CreateAttribute("type");
                        xatrVar.Value = par.VarType.PNazwa;
                        parNode.Attributes.Append(xatrVar);
                        xatrVar = doc.CreateAttribute("visibility");
                        xatrVar.Value = STUtils.IntToHex(par.VarVisibility, 8);
                        parNode.Attributes.Append(xatrVar);
                        fun.AppendChild(parNode);
                    }
                }
            }
            XmlElement locNode;
            // HARDWARE is written only when the block's flags have the hardware bit, and then
            // hwParam must be set; id is four hex digits and align, extra and total are decimal.
            if (CPD_Objs.HasBitSet(SFBlk.fbFunBlkParams, (Int32)STVarOptions.voHardware))
            {
                locNode = doc.CreateElement("HARDWARE");
                fAtr = doc.CreateAttribute("id");
                fAtr.Value = STUtils.IntToHexEx(SFBlk.hwParam.HardwareCodeSelector, 4, false);
                locNode.Attributes.Append(fAtr);
                fAtr = doc.CreateAttribute("align");
                fAtr.Value = SFBlk.hwParam.NamedVariablesAlign.ToString();
                locNode.Attributes.Append(fAtr);
                fAtr = doc.CreateAttribute("extra");
                fAtr.Value = SFBlk.hwParam.ExtraAllocBytes.ToString();
                locNode.Attributes.Append(fAtr);
                fAtr = doc.CreateAttribute("total");
                fAtr.Value = SFBlk.hwParam.WholeSizeAllocBytes.ToString();
                locNode.Attributes.Append(fAtr);
                fun.AppendChild(locNode);
            }
            // INIT and CODE are optional here; when a list is null its element is left out, and
            // the loader then simply finds no element to translate.
            if (SFBlk.fInitCode != null)
            {
                // save member data
                locNode = doc.CreateElement("INIT");
                locNode.AppendChild(CPD_Objs.CreateCDataSection(doc, locNode, SFBlk.fInitCode.CreateLibSrc()));
                fun.AppendChild(locNode);
            }
            if (SFBlk.fBodyCode != null)
            {
                // save member data
                locNode = doc.CreateElement("CODE");
                locNode.AppendChild(CPD_Objs.CreateCDataSection(doc, locNode, SFBlk.fBodyCode.CreateLibSrc()));
                fun.AppendChild(locNode);
            }
            if (Parent != null)
                Parent.AppendChild(fun);
            else
                doc.AppendChild(fun);
        }

        /// <summary>
        /// Writes a PROGRAM element with cap, its non-parameter variables as VAR_MEM, and both init
        /// and body code; fInitCode and fBodyCode must both be set when a program is saved.
        /// </summary>
        protected void SetDataToXmlLib(STProgram SPrg, XmlDocument doc, XmlElement Parent)
        {
            XmlElement fun = doc.CreateElement("PROGRAM");
            XmlAttribute fAtr = doc.CreateAttribute("name");
            fAtr.Value = SPrg.Nazwa;
            fun.Attributes.Append(fAtr);
            fAtr = doc.CreateAttribute("cap");
            fAtr.Value = capabilityCodeString;
            fun.Attributes.Append(fAtr);

            // save member details
            foreach (STIdentifier mbr in SPrg.Members)
            {
                STVariable par = mbr as STVariable;
                if (par != null)
                {
                    if (!CPD_Objs.HasBitSet(par.VarVisibility,
                        (Int32)(STVarOptions.voInput | STVarOptions.voInOut | STVarOptions.voOutput)))
                    {
                        XmlElement parNode = doc.CreateElement("VAR_MEM");
                        XmlAttribute xatrVar = doc.CreateAttribute("name");
                        xatrVar.Value = par.Nazwa;
                        parNode.Attributes.Append(xatrVar);

                        xatrVar = doc.CreateAttribute("type");
                        xatrVar.Value = par.VarType.PNazwa;
                        parNode.Attributes.Append(xatrVar);
                        xatrVar = doc.CreateAttribute("visibility");
                        xatrVar.Value = STUtils.IntToHex(par.VarVisibility, 8);
                        parNode.Attributes.Append(xatrVar);
                        fun.AppendChild(parNode);
                    }
                }
            }
            // save member data
            XmlElement bodyloc = doc.CreateElement("INIT");
            bodyloc.AppendChild(CPD_Objs.CreateCDataSection(doc, bodyloc, SPrg.fInitCode.CreateLibSrc()));
            fun.AppendChild(bodyloc);
            bodyloc = doc.CreateElement("CODE");
            bodyloc.AppendChild(CPD_Objs.CreateCDataSection(doc, bodyloc, SPrg.fBodyCode.CreateLibSrc()));
            fun.AppendChild(bodyloc);
            if (Parent != null)
                Parent.AppendChild(fun);
            else
                doc.AppendChild(fun);
        }

        /// <summary>
        /// Writes an ARRAY element with cap, one LEVEL per dimension with numeric and named bounds,
        /// the element type name, and the default initial value as INIT.
        /// </summary>
        protected void SetDataToXmlLib(STArrayType SArrTyp, XmlDocument doc, XmlElement Parent)
        {
            XmlElement fun = doc.CreateElement("ARRAY");
            XmlAttribute fAtr = doc.CreateAttribute("name");
            fAtr.Value = SArrTyp.Nazwa;
            fun.Attributes.Append(fAtr);
            fAtr = doc.CreateAttribute("cap");
            fAtr.Value = capabilityCodeString;
            fun.Attributes.Append(fAtr);
            //saveMemebers
            foreach (STArrayLevel daLev in SArrTyp.Levels)
            {
                XmlElement levTmp = doc.CreateElement("LEVEL");
                fAtr = doc.CreateAttribute("no");
                fAtr.Value = daLev.LevelNo.ToString();
                levTmp.Attributes.Append(fAtr);
                fAtr = doc.CreateAttribute("LowBound");
                // Bounds are written from the integer fields rather than from the bound variables'
                // ConstValue; the loader restores both ConstValue and the integer from this
                // number.
                fAtr.Value = daLev.LowBoundAsInt.ToString();
                levTmp.Attributes.Append(fAtr);
                fAtr = doc.CreateAttribute("LowBoundName");
                fAtr.Value = daLev.LowBound.Nazwa;
                levTmp.Attributes.Append(fAtr);
                fAtr = doc.CreateAttribute("UprBound");
                fAtr.Value = daLev.UprBoundAsInt.ToString();
                levTmp.Attributes.Append(fAtr);
                fAtr = doc.CreateAttribute("UprBoundName");
                fAtr.Value = daLev.UprBound.Nazwa;
                levTmp.Attributes.Append(fAtr);
                fun.AppendChild(levTmp);
            }
            fAtr = doc.CreateAttribute("ElementType");
            // ElementType is appended after the LEVEL children; attribute and child order are
            // independent in XML, and the loader reads the attribute by name.
            fAtr.Value = SArrTyp.TypeOf.PNazwa;
            fun.Attributes.Append(fAtr);
            // save member data.
            XmlElement bodyloc = doc.CreateElement("INIT");
            bodyloc.AppendChild(CPD_Objs.CreateCDataSection(doc, bodyloc, SArrTyp.DefaultInitValue));
            fun.AppendChild(bodyloc);
            if (Parent != null)
                Parent.AppendChild(fun);
            else
                doc.AppendChild(fun);
        }

        /// <summary>
        /// Writes a STRING or WSTRING element, chosen by the wide-char flag, with size, fixed, cap
        /// and the default initial value as INIT.
        /// </summary>
        protected void SetDataToXmlLib(STBIStringType strType, XmlDocument doc, XmlElement Parent)
        {
            XmlElement fun;
            if (CPD_Objs.HasBitSet(strType.stFlags, (int)BITypesFlags.btfIsWchar))
                fun = doc.CreateElement("WSTRING");
            else
                fun = doc.CreateElement("STRING");
            XmlAttribute fAtr = doc.CreateAttribute("name");
            fAtr.Value = strType.Nazwa;
            fun.Attributes.Append(fAtr);
            fAtr = doc.CreateAttribute("size");
            // size and fixed are decimal; when they do not parse on loading, they read back as 0
            // with a warning.
            fAtr.Value = strType.SpaceSize.ToString();
            fun.Attributes.Append(fAtr);
            fAtr = doc.CreateAttribute("fixed");
            fAtr.Value = strType.FixedStatus.ToString();
            fun.Attributes.Append(fAtr);
            fAtr = doc.CreateAttribute("cap");
            fAtr.Value = capabilityCodeString;
            fun.Attributes.Append(fAtr);

            // save member data.
            XmlElement bodyloc = doc.CreateElement("INIT");
            bodyloc.AppendChild(CPD_Objs.CreateCDataSection(doc, bodyloc, strType.DefaultInitValue));
            fun.AppendChild(bodyloc);
            if (Parent != null)
                Parent.AppendChild(fun);
            else
                doc.AppendChild(fun);
        }

        /// <summary>
        /// Writes a STRUCT element with cap, one FIELD per member, and the default initial value as
        /// INIT.
        /// </summary>
        protected void SetDataToXmlLib(STStructType SStructType, XmlDocument doc, XmlElement Parent)
        {
            XmlElement mainStructElem = doc.CreateElement("STRUCT");
            XmlAttribute strAtt = doc.CreateAttribute("name");
            strAtt.Value = SStructType.Nazwa;
            mainStructElem.Attributes.Append(strAtt);
            strAtt = doc.CreateAttribute("cap");
            strAtt.Value = capabilityCodeString;
            mainStructElem.Attributes.Append(strAtt);

            //saveMemebers
            foreach (STVariable varSpace in SStructType.Members)
            {
                // The foreach casts every member to STVariable, so every member of the struct must
                // be a variable for this loop to complete.
                XmlElement elem = doc.CreateElement("FIELD");
                strAtt = doc.CreateAttribute("no");
                // no carries OrderNumber, which the loader requires to parse as an integer.
                strAtt.Value = varSpace.OrderNumber.ToString();
                elem.Attributes.Append(strAtt);
                strAtt = doc.CreateAttribute("name");
                strAtt.Value = varSpace.Nazwa;
                elem.Attributes.Append(strAtt);
                strAtt = doc.CreateAttribute("type");
                strAtt.Value = varSpace.VarType.PNazwa;
                elem.Attributes.Append(strAtt);
                // InitVal and COMMENT are written only when non-empty, and the loader treats both
                // as optional.
                if (!String.IsNullOrEmpty(varSpace.ConstValue))
                {
                    strAtt = doc.CreateAttribute("InitVal");
                    strAtt.Value = varSpace.ConstValue;
                    elem.Attributes.Append(strAtt);
                }
                if (!String.IsNullOrEmpty(varSpace.UserComment))
                {
                    XmlElement commentElament = doc.CreateElement("COMMENT");
                    commentElament.AppendChild(CPD_Objs.CreateCDataSection(doc, commentElament, varSpace.UserComment));
                    elem.AppendChild(commentElament);
                }

                mainStructElem.AppendChild(elem);
            }
            //saveMemberInit.
            XmlElement bodyloc = doc.CreateElement("INIT");
            bodyloc.AppendChild(CPD_Objs.CreateCDataSection(doc, bodyloc, SStructType.DefaultInitValue));
            mainStructElem.AppendChild(bodyloc);

            if (Parent != null)
                Parent.AppendChild(mainStructElem);
            else
                doc.AppendChild(mainStructElem);
        }
        /// <summary>
        /// Imports necesary indetifiers and their dependencies to library.
        /// All needed data members and their dependency in case of structures and arrays
        /// is ended here.
        /// </summary>
        /// <param name="IdsToExport">Asterix to import all or id names separated by coma (no white spaces!)</param>
        /// <param name="arg">Current parser arguments.</param>
        /// <returns>When false then error reported to arg.Errors.</returns>
        public bool GrabNeededData(String IdsToExport, STParser.ParserArguments arg)
        {
            // Candidates are the direct members of the namespaces found in arg.GlobalRoot.Lista.
            var treep = arg.GlobalRoot.Lista;
            // A leading @ names a file whose trimmed text replaces the id list; for example
            // @ids.txt reads the names from ids.txt using the default encoding.
            if (IdsToExport.StartsWith("@"))
            {
                StreamReader str = new StreamReader(IdsToExport.Substring(1), Encoding.Default);
                IdsToExport = str.ReadToEnd();
                IdsToExport = IdsToExport.Trim();
                str.Close();
            }
            string idString = IdsToExport;
            // Names are split on commas without trimming, so Pump,Valve gives Pump and Valve,
            // while Pump, Valve gives a second entry with a leading space that matches no member.
            List<string> list = new List<string>(idString.Split(','));
            // A bare * moves every candidate; otherwise a member moves only if its name is in the
            // list.
            bool allIdsToMove = IdsToExport.Equals("*", StringComparison.InvariantCulture);
            int index;
            // find all friendlies.
            foreach (STIdentifier idTmp in treep)
            {
                // Only namespaces whose name contains no $ are searched for members to move.
                if (idTmp.TypeCat == STTypeCat.tcNamespace && !idTmp.Nazwa.Contains("$"))
                {
                    // The member list is copied because members are removed from the namespace
                    // inside the loop.
                    List<STIdentifier> namespaceMembers = new List<STIdentifier>(idTmp.Members);
                    foreach (STIdentifier mbr in namespaceMembers)
                    {
                        // Programs, function blocks, arrays and structs from the source being
                        // compiled move when selected.
                        if (mbr.fSourceCodeInfo == arg.SourceInfo &&
                            CPD_Objs.HasRequiedType(mbr.TypeCat,
                            STTypeCat.tcProgram, STTypeCat.tcFunctionBlock,
                            STTypeCat.tcArrayType, STTypeCat.tcStructType))
                        {
                            index = -1;
                            // The index of the matching name is kept so it can be removed from the
                            // list after the move, which consumes each listed name once; with *
                            // the index stays -1 and nothing is removed.
                            if (!allIdsToMove && (index = STUtils.GetIndexOfStringArray(
                                    mbr.Nazwa, list.ToArray(), StringComparison.CurrentCultureIgnoreCase)) == -1)
                                continue;
                            // The member is detached from its old parent before being registered
                            // here; a failure of either step ends the method with an error.
                            if (!arg.GlobalRoot.RemoveMemberFromParent(mbr))
                                return arg.Errors.ReportError(String.Format(Messages.Parser_E1F2, mbr.PNazwa));
                            if (!RegisterMember(mbr))
                                return arg.Errors.ReportError(String.Format(Messages.Parser_E1F3, idTmp.PNazwa, Nazwa));
                            if (index != -1)
                                list.RemoveAt(index);
                        }
                        else if (mbr.fSourceCodeInfo == arg.SourceInfo &&
                            CPD_Objs.HasRequiedType(mbr.TypeCat, STTypeCat.tcVariable))
                        {
                            // special case: import only variabes that are libra (they were loaded this way).
                            index = -1;
                            // Variables move only if flagged voLibraVar, the flag
                            // LoadBrowseAppLibrary sets on variables it reads from a library.
                            STVariable mbrVar = mbr as STVariable;
                            if (mbrVar == null || !CPD_Objs.HasBitSet(mbrVar.VarVisibility, (Int32)STVarOptions.voLibraVar))
                                continue;
                            if (!allIdsToMove && (index = STUtils.GetIndexOfStringArray(
                                    mbr.Nazwa, list.ToArray(), StringComparison.CurrentCultureIgnoreCase)) == -1)
                                continue;
                            if (!arg.GlobalRoot.RemoveMemberFromParent(mbr))
                                return arg.Errors.ReportError(String.Format(Messages.Parser_E1F2, mbr.PNazwa));
                            if (!RegisterMember(mbr))
                                return arg.Errors.ReportError(String.Format(Messages.Parser_E1F3, idTmp.PNazwa, Nazwa));
                            if (index != -1)
                                list.RemoveAt(index);
                        }
                        else if (mbr.TypeCat == STTypeCat.tcUserFunction && !(mbr is STFunction))
                        {
                            // a bit complicated because of funnames...
                            index = -1;
                            if (!allIdsToMove && (index = STUtils.GetIndexOfStringArray(
                                mbr.Nazwa, list.ToArray(), StringComparison.CurrentCultureIgnoreCase)) == -1)
                                continue;
                            // remove original function name, because this object would be disposed and
                            // referenced to Deps
                            if (!arg.GlobalRoot.RemoveMemberFromParent(mbr))
                                return arg.Errors.ReportError(String.Format(Messages.Parser_E1F2, mbr.PNazwa));
                            if (!RegisterMember((mbr as STFunNames).ReturnFirstUserFunction()))
                                return arg.Errors.ReportError(String.Format(Messages.Parser_E1F3, idTmp.PNazwa, Nazwa));
                            if (index != -1)
                                list.RemoveAt(index);
                        }
                    }
                }
            }
            // Find all dependecies for vars, structures and arrays.
            List<STAbstractType> types = arg.GlobalRoot.GetTreeTypes();
            IncludeNestedTypes(Members, types);
            // now create vector of used fields
            foreach (STAbstractType styp in types)
                styp.UsedInProject = false;
            if (!ImportDependencies(Members, arg, this))
                return arg.Errors.ReportError(String.Format(Messages.Parser_E1F4, PNazwa));

            // now take all dependecies and move to  modules
            bool suc = true;
            List<STVariable> events = new List<STVariable>();
            foreach (STAbstractType styp in types)
            {
                // Each used, non-built-in type is handled one of three ways: an unnamed type, with
                // ? in its name, is moved in; a named type from the same source and not already
                // here is moved in with a hint; a named type from another source becomes a
                // dependency with a warning.
                if (styp.UsedInProject && styp.TypeCat != STTypeCat.tcBuildInType)
                {
                    if (styp.Nazwa.IndexOf('?') != -1)
                    {
                        // special case. unnamed type
                        events.Clear();
                        // find all variables that contain this kind of data.
                        foreach (STIdentifier myIde in styp.ParentObject.Members)
                        {
                            // Variables in the type's old parent that use it are collected before
                            // the move, so their type text can be rewritten to the type's new name
                            // afterwards.
                            STVariable myVars = myIde as STVariable;
                            if (myVars != null && myVars.VarType == styp)
                                events.Add(myVars);
                        }
                        // move data type to library
                        if (!RegisterMember(styp))
                            return arg.Errors.ReportError(string.Format(Messages.Parser_E1F5, PNazwa, Nazwa));
                        // restore variable names in variable fields.
                        string newName = styp.RNazwa(PNazwa);
                        foreach (STVariable evt in events)
                            evt.VarTypeAsString = newName;
                    }
                    else if (styp.ParentObject != this)
                    {
                        //move to library
                        if (styp.fSourceCodeInfo == arg.SourceInfo)
                        {
                            events.Clear();
                            // find all variables that contain this kind of data.
                            foreach (STIdentifier myIde in styp.ParentObject.Members)
                            {
                                STVariable myVars = myIde as STVariable;
                                if (myVars != null && myVars.VarType == styp)
                                    events.Add(myVars);
                            }
                            // A hint reports each named type pulled into the library because a
                            // moved member uses it.
                            arg.Errors.ReportHint(0, String.Format(Messages.Parser_H008, styp.PNazwa));
                            // move data type to library
                            if (!RegisterMember(styp))
                                return arg.Errors.ReportError(string.Format(Messages.Parser_E1F5, PNazwa, Nazwa));
                            // restore variable names in variable fields.
                            string newName = styp.RNazwa(PNazwa);
                            foreach (STVariable evt in events)
                                evt.VarTypeAsString = newName;
                        }
                        else
                        {
                            // Types owned by another source stay where they are and are recorded
                            // together with their owner, which SaveAppLibrary later writes as a
                            // DEP.
                            Deps.Add(new LibraryDependencies(styp, styp.ParentObject));
                            arg.Errors.ReportWarning(string.Format(Messages.Parser_W065, styp.PNazwa));
                        }
                    }
                }
            }
            // Returns true once all moves have succeeded; each failure above returns early with
            // the result of ReportError.
            return suc;
        }
        /// <summary>
        /// Recursively walks a member tree and appends each STAbstractType it meets to ltyp unless
        /// it is already present; members whose Members list is null are not descended into.
        /// </summary>
        private void IncludeNestedTypes(List<STIdentifier> list, List<STAbstractType> ltyp)
        {
            foreach (STIdentifier ide in list)
            {
                STAbstractType not = ide as STAbstractType;
                if (not != null && ltyp.IndexOf(not) == -1)
                    ltyp.Add(not);
                if (ide.Members != null)
                    IncludeNestedTypes(ide.Members, ltyp);
            }
        }
        /// <summary>
        /// Marks UsedInProject on each type the given identifiers use, descending into functions,
        /// function blocks, programs, libraries, structs and namespaces. Variable types and array
        /// element types known only by name are resolved with QueryGlobalNameType after a warning
        /// and stored back; an empty name or a failed lookup ends with an error. Other categories
        /// are passed over.
        /// </summary>
        public bool ImportDependencies(List<STIdentifier> ilst, STParser.ParserArguments arg, STIdentifier topObject)
        {
            foreach (STIdentifier ide in ilst)
            {
                switch (ide.TypeCat)
                {
                    case STTypeCat.tcVariable:
                        {
                            STVariable tmpo = ide as STVariable;
                            if (tmpo != null)
                            {
                                Int32 dummy;
                                // A resolved VarType is marked directly; otherwise the type name
                                // must be non-empty and must resolve, and the found type is stored
                                // in VarType.
                                if (tmpo.VarType != null)
                                    tmpo.VarType.UsedInProject = true;
                                else if (String.IsNullOrEmpty(tmpo.VarTypeAsString))
                                    return arg.Errors.ReportError(String.Format(Messages.Parser_E1F7, ide.PNazwa));
                                else
                                {
                                    arg.Errors.ReportWarning(String.Format(Messages.Parser_W066, ide.PNazwa));
                                    STAbstractType typ = arg.GlobalRoot.QueryGlobalNameType(tmpo.VarTypeAsString,
                                        out dummy) as STAbstractType;
                                    if (typ == null)
                                        return arg.Errors.ReportError(String.Format(Messages.Parser_E1F8, tmpo.VarTypeAsString));
                                    tmpo.VarType = typ;
                                    typ.UsedInProject = true;
                                }
                                // The variable's own members are walked before its type, whenever
                                // its type is an array or struct.
                                bool suc = ImportDependencies(tmpo.Members, arg, topObject);
                                if (!suc)
                                    return false;
                                // Is variable a array or struct?
                                if (tmpo.VarType.TypeCat == STTypeCat.tcArrayType || tmpo.VarType.TypeCat == STTypeCat.tcStructType)
                                {
                                    List<STIdentifier> lstTmp = new List<STIdentifier>();
                                    lstTmp.Add(tmpo.VarType);
                                    suc = ImportDependencies(lstTmp, arg, topObject);
                                    if (!suc)
                                        return false;
                                }
                            }
                        }
                        break;
                    case STTypeCat.tcUserFunction:
                        {
                            // A function name wrapper is walked through each function it holds,
                            // and a plain STFunction is walked directly.
                            STFunNames nam = ide as STFunNames;
                            if (nam != null)
                            {
                                foreach (STIdentifier fncs in nam.Members)
                                {
                                    bool suc = ImportDependencies(fncs.Members, arg, topObject);
                                    if (!suc)
                                        return false;
                                }
                            }
                            STFunction fun = ide as STFunction;
                            if (fun != null)
                            {
                                bool suc = ImportDependencies(fun.Members, arg, topObject);
                                if (!suc)
                                    return false;
                            }
                        }
                        break;
                    case STTypeCat.tcFunctionBlock:
                        {
                            STFunctionBlock fBlk = ide as STFunctionBlock;
                            if (fBlk != null)
                            {
                                bool suc = ImportDependencies(fBlk.Members, arg, topObject);
                                if (!suc)
                                    return false;
                            }
                        }
                        break;
                    case STTypeCat.tcProgram:
                        {
                            STProgram fPrg = ide as STProgram;
                            if (fPrg != null)
                            {
                                bool suc = ImportDependencies(fPrg.Members, arg, topObject);
                                if (!suc)
                                    return false;
                            }
                        }
                        break;
                    case STTypeCat.tcPackage:
                        {
                            // A nested library is walked through its members like any other
                            // container.
                            STLibrary fPrg = ide as STLibrary;
                            if (fPrg != null)
                            {
                                bool suc = ImportDependencies(fPrg.Members, arg, topObject);
                                if (!suc)
                                    return false;
                            }
                        }
                        break;
                    case STTypeCat.tcStructType:
                        {
                            STStructType tmpo = ide as STStructType;
                            if (tmpo != null)
                            {
                                bool suc = ImportDependencies(tmpo.Members, arg, topObject);
                                if (!suc)
                                    return false;
                            }
                        }
                        break;
                    case STTypeCat.tcArrayType:
                        {
                            // An array type marks its element type, resolving TypeOfAsString the
                            // same way as a variable's type when TypeOf is unset.
                            STArrayType tmpo = ide as STArrayType;
                            if (tmpo.TypeOf != null)
                                tmpo.TypeOf.UsedInProject = true;
                            else if (String.IsNullOrEmpty(tmpo.TypeOfAsString))
                                return arg.Errors.ReportError(String.Format(Messages.Parser_E243, ide.PNazwa));
                            else
                            {
                                arg.Errors.ReportWarning(String.Format(Messages.Parser_W07A, ide.PNazwa));
                                Int32 dummy;
                                STAbstractType typ = arg.GlobalRoot.QueryGlobalNameType(tmpo.TypeOfAsString,
                                    out dummy) as STAbstractType;
                                if (typ == null)
                                    return arg.Errors.ReportError(String.Format(Messages.Parser_E1F8, tmpo.TypeOfAsString));
                                tmpo.TypeOf = typ;
                                typ.UsedInProject = true;
                            }
                        }
                        break;
                    case STTypeCat.tcAliasType:
                        {
                            // An alias marks the type named by BasicName; a failed lookup ends
                            // with an error that includes the value QueryGlobalNameType returned
                            // in dummy.
                            STAliasType atmp = ide as STAliasType;
                            if (atmp != null)
                            {
                                Int32 dummy;
                                STAbstractType typ = arg.GlobalRoot.QueryGlobalNameType(atmp.BasicName,
                                out dummy) as STAbstractType;
                                if (typ != null)
                                    typ.UsedInProject = true;
                                else
                                    return arg.Errors.ReportError(String.Format(Messages.Parser_E1F9, atmp.PNazwa, atmp.BasicName, dummy));
                            }
                        }
                        break;
                    case STTypeCat.tcNamespace:
                        {
                            if (ide.Members != null)
                            {
                                bool suc = ImportDependencies(ide.Members, arg, topObject);
                                if (!suc)
                                    return false;
                            }
                        }
                        break;
                }
            }
            // Reaching the end means every identifier in the list was walked without an error.
            return true;
        }
        #endregion
    }
}
