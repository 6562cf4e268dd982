/*
 * Represents one ST library as a package of identifiers and moves it between three forms: an XML
 * library file read by LoadBrowseAppLibrary, a tree view built by UpdateNodes, and ST text or XML
 * elements written by WriteCSTFile and the SetDataToXmlLib overloads. All of them work over the
 * shared Members list, and each entry's TypeCat decides how it is read, shown or written.
 * LoadBrowseAppLibrary fills Members and the header fields. UpdateNodes then overwrites the
 * PhysCodeKbd of each shown variable, function, function block and program with a declaration
 * stub. WriteCSTFile emits that PhysCodeKbd text, so what it writes depends on whether UpdateNodes
 * ran first. GetMember and CreateSelectedIdentifiersList are lookups over the same list.
 */
using System;
using PelleRa.STComp05;

namespace PelleRa.STComp04
{
  #region STPackage class
  /// <summary>
  /// Address PNazwa is obtainable from the library root address.
  /// </summary>
  public class STPackage : STBinder
  {
    #region Public properties

    /// <summary>
    /// Copyright string.
    /// </summary>
    public String CopyrightString;

    /// <summary>
    /// Packege's compiler version stamp. 
    /// </summary>
    public Int32 MyVersionStamp;

    /// <summary>
    /// File creation timestamp.
    /// </summary>
    public System.DateTime CreatedStamp;

    /// <summary>
    /// Menu path for graphic functions and filter blocks.
    /// </summary>
    public String MenuPath;

    /// <summary>
    /// A name of the file on the disk containing the library.
    /// </summary>
    public String Lib_DiskFileName;

    /// <summary>
    /// Crypt algorithm name read from the library file.
    /// </summary>
    public String CryptAlgorithm;

    /// <summary>
    /// User input data.
    /// </summary>
    public String UserInputData;
    #endregion Public properties

    #region Constructor / destructor

    /// <summary>
    /// Default class constructor.
    /// </summary>
    public STPackage()
    {
      // Starts an empty package with no allocated bytes, a new empty member list and init code
      // list, and version stamp 0. The creation time is the moment of construction, and TypeCat is
      // set to the package category.
      AllocBytes = 0;
      CopyrightString = String.Empty;
      CreatedStamp = System.DateTime.Now;
      CrFrXMLSrc = false;
      InitCode = new VMInstrList();
      Members = new IdentifierList();
      MenuPath = String.Empty;
      MyVersionStamp = 0;
      TypeCat = STTypeCat.tcPackage;
    } // STPackage
    #endregion Constructor / destructor

    #region Public methods
    

    /// <summary>
    /// This function is used clean the lib instance.
    /// </summary>
    public void ResetInstance()
    {
      // Returns the instance to the constructor's state and also clears the disk file name and the
      // package name. Members and InitCode are replaced with new instances rather than emptied, so
      // another reference still holding the old lists keeps their contents. CreatedStamp becomes
      // the current time, so two resets give different stamps.
      Lib_DiskFileName = String.Empty;
      PNazwa = String.Empty;
      //---------------------------------
      AllocBytes = 0;
      CopyrightString = String.Empty;
      CreatedStamp = System.DateTime.Now;
      CrFrXMLSrc = false;
      InitCode = new VMInstrList();
      Members = new IdentifierList();
      MenuPath = String.Empty;
      MyVersionStamp = 0;
      TypeCat = STTypeCat.tcPackage;
    } // ResetInstance

    /// <summary>
    /// This function is used to save STPackage class into the text file. This text file can be compiled and used as a standard library.
    /// </summary>
    /// <param name="swr">An opened STREAMWRITER object.</param>
    /// <returns>True on successful save, false otherwise.</returns>
    public bool WriteCSTFile(System.IO.StreamWriter swr, ImportedPackages ImpLibs)
    {
      // Writes the library source in a fixed order: the LIBRARY directive, one IMPORT block per
      // imported package, then this package's own global variables, functions, function blocks and
      // programs, and finally the END_LIBRARY mark. Each member contributes its PhysCodeKbd text
      // as is, and members with CrFrXMLSrc set are skipped. The result is true only when every
      // write, the flush and the close succeed.
      bool rslt;
      System.Collections.Generic.List<String> NamesList;
      System.Collections.Generic.List<Public.MessageNotifier> Comments = new System.Collections.Generic.List<Public.MessageNotifier>(); // No comments for libs

      try
      {
        // The header directive carries only the package name; with an empty PNazwa the directive
        // is written with nothing after LIBRARY.
        swr.WriteLine("(*$LIBRARY {0}*)", PNazwa);
        // A null ImpLibs, as passed by the one-argument overload, skips the import blocks
        // entirely, and an empty ImpPkgList writes none either.
        if(ImpLibs != null)
          foreach (STPackage L in ImpLibs.ImpPkgList)
          {
            // Each IMPORT block stays open across several key: value lines and is closed by the
            // "*)" line written after the name lists.
            swr.WriteLine("(*$IMPORT {0}", L.PNazwa);
            swr.WriteLine("filename: '{0}'", L.Lib_DiskFileName);
            swr.WriteLine("version: '{0}.{1}.{2}.{3}'", (L.MyVersionStamp>>24)&255, (L.MyVersionStamp>>16)&255, (L.MyVersionStamp>>8)&255, L.MyVersionStamp&255);
            swr.WriteLine("timestamp: '{0}'", PelleRa.STComp05.STUtils.DateTimeToString(L.CreatedStamp));
            // A fresh list is made for each imported package. It is cleared after each nonempty
            // category line so the next category starts empty, and a category with no matches
            // writes no line at all.
            NamesList = new System.Collections.Generic.List<string>();
            //---- VARS: ---> Global vars
            foreach (STIdentificator I in L.Members.Lista)
              if (I.TypeCat == STTypeCat.tcVariable)
                NamesList.Add(I.LNazwa);
            // The four category passes scan the same member list in turn: variables, functions,
            // function blocks, then programs. An import with variables A and B and one function F
            // yields "vars: A, B" followed by "funs: F". Names are taken from LNazwa, and members
            // of any other category are not listed.
            if (NamesList.Count > 0)
            {
              swr.WriteLine("vars: {0}", String.Join(", ", NamesList.ToArray()));
              NamesList.Clear();
            }
            //---- FUNS: ---> User functions
            foreach (STIdentificator I in L.Members.Lista)
              if (I.TypeCat == STTypeCat.tcUserFunction)
                NamesList.Add(I.LNazwa);
            if (NamesList.Count > 0)
            {
              swr.WriteLine("funs: {0}", String.Join(", ", NamesList.ToArray()));
              NamesList.Clear();
            }
            //---- FBLKS: ---> User function blocks
            foreach (STIdentificator I in L.Members.Lista)
              if (I.TypeCat == STTypeCat.tcFunctionBlock)
                NamesList.Add(I.LNazwa);
            if (NamesList.Count > 0)
            {
              swr.WriteLine("fblks: {0}", String.Join(", ", NamesList.ToArray()));
              NamesList.Clear();
            }
            //---- PRGS ---> User programs
            foreach (STIdentificator I in L.Members.Lista)
              if (I.TypeCat == STTypeCat.tcProgram)
                NamesList.Add(I.LNazwa);
            if (NamesList.Count > 0)
            {
              swr.WriteLine("prgs: {0}", String.Join(", ", NamesList.ToArray()));
              NamesList.Clear();
            }
            //---- end
            swr.WriteLine("*)");
          }
        //------------------------------------------------------------
        //--- save all global variables ------------------------------
        swr.WriteLine("(* GLOBAL VARIABLES *)");
        // This package's own members are written grouped by category, not in list order: all
        // variables first, then functions, function blocks and programs. Each pass filters on
        // TypeCat and skips members whose CrFrXMLSrc is set.
        foreach (STIdentificator m in Members.Lista)
          if (m.TypeCat == STTypeCat.tcVariable && !m.CrFrXMLSrc)
          {
            // PhysCodeKbd is written verbatim. If UpdateNodes has run, it holds the stub built
            // there, with a " ... " placeholder body for functions, function blocks and programs.
            swr.Write(m.PhysCodeKbd);
            //---- 
            swr.WriteLine();
          }
        //------------------------------------------------------------
        //--- save all functions and function blocks into the lib ----
        swr.WriteLine("(* USER POUs *)");
        foreach (STIdentificator m in Members.Lista)
          if (m.TypeCat == STTypeCat.tcUserFunction && !m.CrFrXMLSrc)
          {
            swr.Write(m.PhysCodeKbd);
            //---- 
            swr.WriteLine();
          }
        //---
        foreach (STIdentificator m in Members.Lista)
          if (m.TypeCat == STTypeCat.tcFunctionBlock && !m.CrFrXMLSrc)
          {
            swr.Write(m.PhysCodeKbd);
            //---- 
            swr.WriteLine();

          }
        //---
        foreach (STIdentificator m in Members.Lista)
          if (m.TypeCat == STTypeCat.tcProgram && !m.CrFrXMLSrc)
          {
            swr.Write(m.PhysCodeKbd);
            //---- 
            swr.WriteLine();
          }
        // end-of-file mark
        swr.WriteLine("(*$END_LIBRARY*)");
        //------------------------------------------------------------
        swr.Flush();
        // Closing here closes the caller's writer along with its underlying stream, so the caller
        // cannot write to swr after a successful call.
        swr.Close();
        rslt = true;
      }
      catch (System.Exception)
      {
        // Any exception from writing, flushing or closing is swallowed and turned into false, so
        // the caller learns nothing about the cause. Text written before the failure stays in the
        // stream.
        rslt = false;
      }
      return rslt;
    } // WriteCSTFile

    /// <summary>
    /// This function is used to save STPackage class into the text file. This text file can be compiled and used as a standard library.
    /// </summary>
    /// <param name="swr">An opened STREAMWRITER object.</param>
    /// <returns>True on successful save, false otherwise.</returns>
    public bool WriteCSTFile(System.IO.StreamWriter swr)
    {
      // Delegates with no imported packages, so the output holds only the LIBRARY directive, this
      // package's own members and the end mark.
      return WriteCSTFile(swr, null);
    } // WriteCSTFile

    /// <summary>
    /// Loads an application library defintion from the XML file.
    /// </summary>
    /// <param name="FileName">File name for loading the definition</param>
    /// <returns>True of no errors, false otherwise. </returns>
    public Boolean LoadBrowseAppLibrary(String FileName)
    {
      // A fresh message list collects the load messages and is discarded after the call. With no
      // missing-file handler, an absent file ends the load at once, and the caller sees only the
      // Boolean result.
      LocationList _Comments = new LocationList();
      return LoadBrowseAppLibrary(FileName, _Comments, null);
    } // LoadBrowseAppLibrary

    /// <summary>
    /// Writes the library data into the XML file as a new node (if specified) or as a new XML document.
    /// </summary>
    /// <param name="SVar">An instance of STVariable class to be saved in the XML file.</param>
    /// <param name="doc">Target XML document.</param>
    /// <param name="Parent">Parent node to build upon. If no specified, then new XML document is to be created.</param>
    protected void SetDataToXmlLib(STVariable SVar, System.Xml.XmlDocument doc, System.Xml.XmlElement Parent)
    {
      // Builds a VAR element whose name attribute is the variable's Nazwa and whose content is its
      // full ST declaration (PhysCodeKbd) as CDATA. With a null Parent the element becomes the
      // document root. This works only once per XmlDocument, because a document holds a single
      // root element and a second root append throws.
      System.Xml.XmlElement Node = doc.CreateElement("VAR");
      System.Xml.XmlAttribute Attr;
      //---
      Attr = doc.CreateAttribute("name");
      Attr.Value = SVar.Nazwa;
      Node.Attributes.Append(Attr);
      //---
      System.Text.StringBuilder Sb = new System.Text.StringBuilder();
      //---
      // the full ST declaration is to be written here :
      Sb.Append(SVar.PhysCodeKbd);
      Node.AppendChild(PelleRa.CPD_Objects.CPD_Objs.CreateCDataSection(doc, Node, Sb.ToString()));
      //---
      if (Parent != null)
        Parent.AppendChild(Node);
      else
        doc.AppendChild(Node);
    } // SetDataToXmlLib

    /// <summary>
    /// Writes the library data into the XML file as a new node (if specified) or as a new XML document.
    /// </summary>
    /// <param name="SFun">An instance of STFunction class to be saved in the XML file.</param>
    /// <param name="doc">Target XML document.</param>
    /// <param name="Parent">Parent node to build upon. If no specified, then new XML document is to be created.</param>
    protected void SetDataToXmlLib(STFunction SFun, System.Xml.XmlDocument doc, System.Xml.XmlElement Parent)
    {
      // Writes a FUNCTION element with name and return-type attributes, followed by child entries.
      // There is one VAR_INPUT child per entry in Parametry and one VAR_MEM child per member
      // variable without the input bit. A CODE child holds the implementation's CreateLibSrc
      // output as CDATA. Inputs come from Parametry while memory entries come from Members, so the
      // two lists are read separately.
      System.Xml.XmlElement Node = doc.CreateElement("FUNCTION");
      System.Xml.XmlAttribute Attr;
      //---
      Attr = doc.CreateAttribute("name");
      Attr.Value = SFun.Nazwa;
      Node.Attributes.Append(Attr);
      //---
      Attr = doc.CreateAttribute("return");
      Attr.Value = SFun.ReturnTypeAsString;
      Node.Attributes.Append(Attr);
      //------------------------------------------------------
      // interface entries parsing :
      foreach (STVariable IfaceVar in SFun.Parametry)
      {
        System.Xml.XmlElement InterfaceEntry = doc.CreateElement("VAR_INPUT");
        System.Xml.XmlAttribute InterfaceEntryAttr;
        InterfaceEntryAttr = doc.CreateAttribute("name");
        InterfaceEntryAttr.Value = IfaceVar.Nazwa;
        InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
        //------
        InterfaceEntryAttr = doc.CreateAttribute("type");
        InterfaceEntryAttr.Value = IfaceVar.VarTypeAsString;
        InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
        //------
        InterfaceEntryAttr = doc.CreateAttribute("visibility");
        // The whole VarVisibility value is stored as hex text through IntToHex with width 8, so a
        // reader gets every flag bit, not only the one that chose this element.
        InterfaceEntryAttr.Value = STUtils.IntToHex(IfaceVar.VarVisibility, 8);
        InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
        //------
        if (CPD_Objects.CPD_Objs.HasBitSet(IfaceVar.VarVisibility, (int)STVariableVisibility.vvInitializedTrue))
        {
          // The init attribute is written only when the vvInitializedTrue bit is set; otherwise
          // the element has no init attribute and no initial value is carried.
          InterfaceEntryAttr = doc.CreateAttribute("init");
          InterfaceEntryAttr.Value = IfaceVar.InitValue;
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
        }
        //------------------------------------------------------
        Node.AppendChild(InterfaceEntry);
      }
      //---
      foreach (STIdentificator IIdent in SFun.Members.Lista)
      {
        STVariable IMem = IIdent as STVariable;
        // Members that are not STVariable (the as cast yields null) are skipped, as are variables
        // with the input bit set; every other member variable is written as VAR_MEM.
        if (IMem != null && !CPD_Objects.CPD_Objs.HasBitSet(IMem.VarVisibility, (int)STVariableVisibility.vvInput))
        {
          System.Xml.XmlElement InterfaceEntry = doc.CreateElement("VAR_MEM");
          System.Xml.XmlAttribute InterfaceEntryAttr;
          InterfaceEntryAttr = doc.CreateAttribute("name");
          InterfaceEntryAttr.Value = IMem.Nazwa;
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          InterfaceEntryAttr = doc.CreateAttribute("type");
          InterfaceEntryAttr.Value = IMem.VarTypeAsString;
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          InterfaceEntryAttr = doc.CreateAttribute("visibility");
          InterfaceEntryAttr.Value = STUtils.IntToHex(IMem.VarVisibility, 8);
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------------------------------------------------------
          Node.AppendChild(InterfaceEntry);
        }
      }
      //------------------------------------------------------
      {
        // The body is appended after all interface entries, so CODE is the last child of FUNCTION.
        // The finished element goes under Parent, or becomes the document root when Parent is
        // null.
        System.Xml.XmlElement BodyEntry = doc.CreateElement("CODE");
        BodyEntry.AppendChild(CPD_Objects.CPD_Objs.CreateCDataSection(doc, BodyEntry, SFun.CodeImplementation.CreateLibSrc()));
        //---
        Node.AppendChild(BodyEntry);
        //---
        if (Parent != null)
          Parent.AppendChild(Node);
        else
          doc.AppendChild(Node);
      }
    } // SetDataToXmlLib


    /// <summary>
    /// Writes the library data into the XML file as a new node (if specified) or as a new XML document.
    /// </summary>
    /// <param name="SFBlk">An instance of STFunctionBlock class to be saved in the XML file.</param>
    /// <param name="doc">Target XML document.</param>
    /// <param name="Parent">Parent node to build upon. If no specified, then new XML document is to be created.</param>
    protected void SetDataToXmlLib(STFunctionBlock SFBlk, System.Xml.XmlDocument doc, System.Xml.XmlElement Parent)
    {
      // Groups member variables into VAR_INPUT, VAR_IN_OUT, VAR_OUTPUT and VAR_MEM children by
      // scanning Members once per group. The XML is therefore ordered by kind rather than by
      // declaration order, and only VAR_INPUT entries can carry an init attribute.
      System.Xml.XmlElement Node = doc.CreateElement("FUNCTION_BLOCK");
      System.Xml.XmlAttribute Attr;
      //---
      Attr = doc.CreateAttribute("name");
      Attr.Value = SFBlk.Nazwa;
      Node.Attributes.Append(Attr);
      //------------------------------------------------------
      // interface entries parsing :
      // input variables:
      foreach (STIdentificator SIdent in SFBlk.Members.Lista)
      {
        STVariable SVar = SIdent as STVariable;
        if (SVar != null && CPD_Objects.CPD_Objs.HasBitSet(SVar.VarVisibility, (int)STVariableVisibility.vvInput))
        {
          System.Xml.XmlElement InterfaceEntry = doc.CreateElement("VAR_INPUT");
          System.Xml.XmlAttribute InterfaceEntryAttr;
          //------
          InterfaceEntryAttr = doc.CreateAttribute("name");
          InterfaceEntryAttr.Value = SVar.Nazwa;
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          InterfaceEntryAttr = doc.CreateAttribute("type");
          InterfaceEntryAttr.Value = SVar.VarTypeAsString;
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          InterfaceEntryAttr = doc.CreateAttribute("visibility");
          InterfaceEntryAttr.Value = STUtils.IntToHex(SVar.VarVisibility, 8);
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          if (CPD_Objects.CPD_Objs.HasBitSet(SVar.VarVisibility, (int)STVariableVisibility.vvInitializedTrue))
          {
            InterfaceEntryAttr = doc.CreateAttribute("init");
            InterfaceEntryAttr.Value = SVar.InitValue;
            InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          }
          //------
          Node.AppendChild(InterfaceEntry);
        }
      }
      //------------------------------------------------------
      // inp-out variables:
      foreach (STIdentificator SIdent in SFBlk.Members.Lista)
      {
        STVariable SVar = SIdent as STVariable;
        if (SVar != null && CPD_Objects.CPD_Objs.HasBitSet(SVar.VarVisibility, (int)STVariableVisibility.vvInputOutput))
        {
          System.Xml.XmlElement InterfaceEntry = doc.CreateElement("VAR_IN_OUT");
          System.Xml.XmlAttribute InterfaceEntryAttr;
          //------
          InterfaceEntryAttr = doc.CreateAttribute("name");
          InterfaceEntryAttr.Value = SVar.Nazwa;
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          InterfaceEntryAttr = doc.CreateAttribute("type");
          InterfaceEntryAttr.Value = SVar.VarTypeAsString;
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          InterfaceEntryAttr = doc.CreateAttribute("visibility");
          InterfaceEntryAttr.Value = STUtils.IntToHex(SVar.VarVisibility, 8);
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          Node.AppendChild(InterfaceEntry);
        }
      }
      //------------------------------------------------------
      // output variables:
      foreach (STIdentificator SIdent in SFBlk.Members.Lista)
      {
        STVariable SVar = SIdent as STVariable;
        if (SVar != null && CPD_Objects.CPD_Objs.HasBitSet(SVar.VarVisibility, (int)STVariableVisibility.vvOutput))
        {
          System.Xml.XmlElement InterfaceEntry = doc.CreateElement("VAR_OUTPUT");
          System.Xml.XmlAttribute InterfaceEntryAttr;
          //------
          InterfaceEntryAttr = doc.CreateAttribute("name");
          InterfaceEntryAttr.Value = SVar.Nazwa;
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          InterfaceEntryAttr = doc.CreateAttribute("type");
          InterfaceEntryAttr.Value = SVar.VarTypeAsString;
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          InterfaceEntryAttr = doc.CreateAttribute("visibility");
          InterfaceEntryAttr.Value = STUtils.IntToHex(SVar.VarVisibility, 8);
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          Node.AppendChild(InterfaceEntry);
        }
      }
      //------------------------------------------------------
      // memory variables:
      foreach (STIdentificator IMem in SFBlk.Members.Lista)
      {
        // A memory variable is one that HasBitSet rejects for the combined mask of the input,
        // output and in-out flags. The is check filters out non-variable members before the as
        // casts below are used.
        if (IMem is STVariable && !CPD_Objects.CPD_Objs.HasBitSet((IMem as STVariable).VarVisibility, 
                          (int)STVariableVisibility.vvInput | (int)STVariableVisibility.vvOutput | (int)STVariableVisibility.vvInputOutput))
        {
          System.Xml.XmlElement InterfaceEntry = doc.CreateElement("VAR_MEM");
          System.Xml.XmlAttribute InterfaceEntryAttr;
          //------
          InterfaceEntryAttr = doc.CreateAttribute("name");
          InterfaceEntryAttr.Value = IMem.Nazwa;
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          InterfaceEntryAttr = doc.CreateAttribute("type");
          InterfaceEntryAttr.Value = (IMem as STVariable).VarTypeAsString;
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          InterfaceEntryAttr = doc.CreateAttribute("visibility");
          InterfaceEntryAttr.Value = STUtils.IntToHex((IMem as STVariable).VarVisibility, 8);
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          Node.AppendChild(InterfaceEntry);
        }
      }
      //------------------------------------------------------
      {
        // INIT comes before CODE. Both hold CreateLibSrc text as CDATA, taken from InitCode and
        // CodeImplementation respectively.
        System.Xml.XmlElement BodyEntry = doc.CreateElement("INIT");
        BodyEntry.AppendChild(CPD_Objects.CPD_Objs.CreateCDataSection(doc, BodyEntry, SFBlk.InitCode.CreateLibSrc()));
        //---
        Node.AppendChild(BodyEntry);
        //------------------------------------------------------
        BodyEntry = doc.CreateElement("CODE");
        BodyEntry.AppendChild(CPD_Objects.CPD_Objs.CreateCDataSection(doc, BodyEntry, SFBlk.CodeImplementation.CreateLibSrc()));
        //---
        Node.AppendChild(BodyEntry);
        //---
        if (Parent != null)
          Parent.AppendChild(Node);
        else
          doc.AppendChild(Node);
      }
    } // SetDataToXmlLib


    /// <summary>
    /// Writes the library data into the XML file as a new node (if specified) or as a new XML document.
    /// </summary>
    /// <param name="SPrg">An instance of STProgram class to be saved in the XML file.</param>
    /// <param name="doc">Target XML document.</param>
    /// <param name="Parent">Parent node to build upon. If no specified, then new XML document is to be created.</param>
    protected void SetDataToXmlLib(STProgram SPrg, System.Xml.XmlDocument doc, System.Xml.XmlElement Parent)
    {
      // A PROGRAM element has no interface groups: it holds only memory variables, then INIT and
      // CODE bodies, in the same layout as a function block.
      System.Xml.XmlElement Node = doc.CreateElement("PROGRAM");
      System.Xml.XmlAttribute Attr;
      //---
      Attr = doc.CreateAttribute("name");
      Attr.Value = SPrg.Nazwa;
      Node.Attributes.Append(Attr);
      //------------------------------------------------------
      // memory variables:
      foreach (STIdentificator IMem in SPrg.Members.Lista)
      {
        STVariable Mem = IMem as STVariable;
        if (Mem != null && !CPD_Objects.CPD_Objs.HasBitSet(Mem.VarVisibility,
                        (int)STVariableVisibility.vvInput | (int)STVariableVisibility.vvOutput | (int)STVariableVisibility.vvInputOutput))
        {
          System.Xml.XmlElement InterfaceEntry = doc.CreateElement("VAR_MEM");
          System.Xml.XmlAttribute InterfaceEntryAttr;
          //------
          InterfaceEntryAttr = doc.CreateAttribute("name");
          InterfaceEntryAttr.Value = Mem.Nazwa;
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          InterfaceEntryAttr = doc.CreateAttribute("type");
          InterfaceEntryAttr.Value = Mem.VarTypeAsString;
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          InterfaceEntryAttr = doc.CreateAttribute("visibility");
          InterfaceEntryAttr.Value = STUtils.IntToHex(Mem.VarVisibility, 8);
          InterfaceEntry.Attributes.Append(InterfaceEntryAttr);
          //------
          Node.AppendChild(InterfaceEntry);
        }
      }
      //------------------------------------------------------
      {
        System.Xml.XmlElement BodyEntry = doc.CreateElement("INIT");
        BodyEntry.AppendChild(CPD_Objects.CPD_Objs.CreateCDataSection(doc, BodyEntry, SPrg.InitCode.CreateLibSrc()));
        //---
        Node.AppendChild(BodyEntry);
        //------------------------------------------------------
        BodyEntry = doc.CreateElement("CODE");
        BodyEntry.AppendChild(CPD_Objects.CPD_Objs.CreateCDataSection(doc, BodyEntry, SPrg.CodeImplementation.CreateLibSrc()));
        //---
        Node.AppendChild(BodyEntry);
        //---
        if (Parent != null)
          Parent.AppendChild(Node);
        else
          doc.AppendChild(Node);
      }
    } // SetDataToXmlLib
 
    /// <summary>
    /// Updated the node of the given library.
    /// </summary>
    /// <param name="Kolekcja">Collection of nodes.</param>
    /// <param name="Parent">Parent node which address need to be adjusted.</param>
    /// <param name="IsUpdate">Set to true if the node has been already added to the list.true.</param>
    public override void UpdateNodes(System.Windows.Forms.TreeNodeCollection Kolekcja, System.Windows.Forms.TreeNode Parent, bool IsUpdate)
    {
      // With IsUpdate, Parent itself is the library node: its text, icon, tag, menu and tooltip
      // are refreshed and its children dropped. Otherwise a new library node is added under
      // Parent. Either way the children are then rebuilt from Members. As a side effect, each
      // variable, function, function block and program gets its PhysCodeKbd overwritten with the
      // stub shown in its tooltip.
      System.Windows.Forms.TreeNode Root;
      if (IsUpdate)
      {
        Parent.Text = LNazwa;
        CPD_Objects.CPD_Objs.SetIconsForNode(Parent, (int)ts.tsAlertedFolderClosed);
        Parent.Tag = this;
        Parent.ContextMenuStrip = ReturnPopupMenu();
        Root = Parent;
        Root.Nodes.Clear(); // the library tree is rebuilt from scratch
        Root.ToolTipText = String.Format(PelleRa.PelleRaShared.TreeItemLibraryHint, Lib_DiskFileName, PelleRa.STComp05.STUtils.IntValToVerStrig(MyVersionStamp), CopyrightString, PelleRa.STComp05.STUtils.DateTimeToString(CreatedStamp));
      }
      else
      {
        Root = Parent.Nodes.Add(LNazwa);
        CPD_Objects.CPD_Objs.SetIconsForNode(Root, (int)ts.tsAlertedFolderClosed);
        Root.Tag = this;
        Root.ContextMenuStrip = ReturnPopupMenu();
        Root.ToolTipText = String.Format(PelleRa.PelleRaShared.TreeItemLibraryHint, Lib_DiskFileName, PelleRa.STComp05.STUtils.IntValToVerStrig(MyVersionStamp), CopyrightString, PelleRa.STComp05.STUtils.DateTimeToString(CreatedStamp));
      }
      // update the node contens
      foreach (STIdentificator ISub in Members.Lista)
      {
        Int32 IconSel;
        // Disabled members get IconSel -1 and enabled ones 1, so the product with an icon constant
        // passes a negated index for disabled items; how a negative index is shown is left to
        // SetIconsForNode. The input, in-out and output child nodes below use unmultiplied icons.
        if (ISub.DisabledItem)
          IconSel = -1;
        else
          IconSel = 1;
        //--------------------------------------
        switch (ISub.TypeCat)
        {
          //----------------------------------------
          // variable as a child
          case STTypeCat.tcVariable:
            {
              // Assumes a member with the variable category is an STVariable. The tooltip "name :
              // type" becomes the body of a VAR block: LNazwa Count of type INT gives tooltip
              // "Count : INT" and PhysCodeKbd "VAR \r\n Count : INT;\r\nEND_VAR".
              STVariable V = ISub as STVariable;
              System.Windows.Forms.TreeNode Child = Root.Nodes.Add(V.LNazwa);
              Child.Tag = V;
              CPD_Objects.CPD_Objs.SetIconsForNode(Child, (int)ts.tsVariable * IconSel);
              Child.ToolTipText = String.Format("{0} : {1}", V.LNazwa, V.VarTypeAsString);
              ISub.PhysCodeKbd = String.Format("VAR \r\n {0};\r\nEND_VAR", Child.ToolTipText);
            }
            break;
          //------------------------------------------------
          // user function as a child
          case STTypeCat.tcUserFunction:
            {
              STFunction F = ISub as STFunction;
              System.Windows.Forms.TreeNode Child = Root.Nodes.Add(F.LNazwa);
              Child.Tag = F;
              CPD_Objects.CPD_Objs.SetIconsForNode(Child, (int)ts.tsUserFunction * IconSel);
              //----
              System.Text.StringBuilder Sb = new System.Text.StringBuilder();
              // The header uses Nazwa while the node text uses LNazwa. Only input variables get
              // child nodes and a VAR_INPUT section, which is opened lazily so a function without
              // inputs has no empty section. Example: Add returning INT, inputs A and B of INT, no
              // comments, gives "FUNCTION Add : INT\r\nVAR_INPUT\r\n A : INT;\r\n B :
              // INT;\r\nEND_VAR\r\n ... \r\nEND_FUNCTION".
              Sb.AppendFormat("FUNCTION {0} : {1}\r\n", F.Nazwa, F.ReturnTypeAsString);
              if (!String.IsNullOrEmpty(F.UserComment))
                Sb.AppendFormat(" (*$COMMENT {0}*)\r\n", F.UserComment);
              //----
              System.Text.StringBuilder SbIn = null;
              foreach (STIdentificator I in F.Members.Lista)
              {
                STVariable V = I as STVariable;
                if (V != null && CPD_Objects.CPD_Objs.HasBitSet(V.VarVisibility, (int)STVariableVisibility.vvInput))
                {
                  if (SbIn == null)
                    SbIn = new System.Text.StringBuilder("VAR_INPUT\r\n");
                  System.Windows.Forms.TreeNode VarNode = Child.Nodes.Add(V.LNazwa);
                  if (String.IsNullOrEmpty(V.UserComment))
                    VarNode.ToolTipText = String.Format("{0} : {1};", V.Nazwa, V.VarTypeAsString);
                  else
                    VarNode.ToolTipText = String.Format("{0} (*$COMMENT {2}*) : {1};", V.Nazwa, V.VarTypeAsString, V.UserComment);

                  VarNode.Tag = V;
                  CPD_Objects.CPD_Objs.SetIconsForNode(VarNode, (int)ts.tsIOInput);
                  //---
                  SbIn.Append(' ');
                  SbIn.Append(VarNode.ToolTipText);
                  SbIn.Append("\r\n");
                }
              }
              if (SbIn != null)
              {
                SbIn.Append("END_VAR\r\n");
                Sb.Append(SbIn.ToString());
              }
              //---
              Sb.Append(" ... \r\nEND_FUNCTION");
              // Node tooltip and PhysCodeKbd receive the same string in one chained assignment, so
              // the hover text is exactly what WriteCSTFile later writes for this member.
              ISub.PhysCodeKbd = Child.ToolTipText = Sb.ToString();
            }
            break;
          //--------------------------------------------------------
          // function block as a child
          case STTypeCat.tcFunctionBlock:
            {
              STFunctionBlock F = ISub as STFunctionBlock;
              System.Windows.Forms.TreeNode Child = Root.Nodes.Add(F.LNazwa);
              Child.Tag = F;
              CPD_Objects.CPD_Objs.SetIconsForNode(Child, (int)ts.tsFunctionBlock * IconSel);
              //---
              System.Text.StringBuilder Sb = new System.Text.StringBuilder();
              // Builds VAR_INPUT, VAR_IN_OUT and VAR_OUTPUT sections in that order, with one scan
              // of Members each. Vars is set back to null after a section is appended, so the next
              // scan starts with its own header. A section with no matching variable is left out
              // entirely.
              Sb.AppendFormat("FUNCTION_BLOCK {0}\r\n", F.Nazwa);
              if (!String.IsNullOrEmpty(F.UserComment))
                Sb.AppendFormat(" (*$COMMENT {0}*)\r\n", F.UserComment);
              //---
              System.Text.StringBuilder Vars = null;
              foreach (STIdentificator I in F.Members.Lista)
              {
                STVariable V = I as STVariable;
                if (V != null && CPD_Objects.CPD_Objs.HasBitSet(V.VarVisibility, (int)STVariableVisibility.vvInput))
                {
                  if (Vars == null)
                    Vars = new System.Text.StringBuilder("VAR_INPUT\r\n");
                  System.Windows.Forms.TreeNode VarNode = Child.Nodes.Add(V.LNazwa);
                  if (String.IsNullOrEmpty(V.UserComment))
                    VarNode.ToolTipText = String.Format("{0} : {1};", V.Nazwa, V.VarTypeAsString);
                  else
                    VarNode.ToolTipText = String.Format("{0} (*$COMMENT {2}*): {1};", V.Nazwa, V.VarTypeAsString, V.UserComment);
                  VarNode.Tag = V;
                  CPD_Objects.CPD_Objs.SetIconsForNode(VarNode, (int)ts.tsIOInput);
                  //---
                  Vars.Append(' ');
                  Vars.Append(VarNode.ToolTipText);
                  Vars.Append("\r\n");
                }
              }
              if (Vars != null)
              {
                Vars.Append("END_VAR\r\n");
                Sb.Append(Vars.ToString());
                Vars = null;
              }
              foreach (STIdentificator I in F.Members.Lista)
              {
                STVariable V = I as STVariable;
                if (V != null && CPD_Objects.CPD_Objs.HasBitSet(V.VarVisibility, (int)STVariableVisibility.vvInputOutput))
                {
                  if (Vars == null)
                    Vars = new System.Text.StringBuilder("VAR_IN_OUT\r\n");
                  System.Windows.Forms.TreeNode VarNode = Child.Nodes.Add(V.LNazwa);
                  if (String.IsNullOrEmpty(V.UserComment))
                    VarNode.ToolTipText = String.Format("{0} : {1};", V.Nazwa, V.VarTypeAsString);
                  else
                    VarNode.ToolTipText = String.Format("{0} (*$COMMENT {2}*): {1};", V.Nazwa, V.VarTypeAsString, V.UserComment);
                  VarNode.Tag = V;
                  // Each direction group uses its own icon constant for its child nodes, so
                  // inputs, in-outs and outputs look different in the tree.
                  CPD_Objects.CPD_Objs.SetIconsForNode(VarNode, (int)ts.tsIOInputOutput);
                  //---
                  Vars.Append(' ');
                  Vars.Append(VarNode.ToolTipText);
                  Vars.Append("\r\n");
                }
              }
              if (Vars != null)
              {
                Vars.Append("END_VAR\r\n");
                Sb.Append(Vars.ToString());
                Vars = null;
              }
              foreach (STIdentificator I in F.Members.Lista)
              {
                STVariable V = I as STVariable;
                if (V != null && CPD_Objects.CPD_Objs.HasBitSet(V.VarVisibility, (int)STVariableVisibility.vvOutput))
                {
                  if (Vars == null)
                    Vars = new System.Text.StringBuilder("VAR_OUTPUT\r\n");
                  System.Windows.Forms.TreeNode VarNode = Child.Nodes.Add(V.LNazwa);
                  if (String.IsNullOrEmpty(V.UserComment))
                    VarNode.ToolTipText = String.Format("{0} : {1};", V.Nazwa, V.VarTypeAsString);
                  else
                    VarNode.ToolTipText = String.Format("{0} (*$COMMENT {2}*): {1};", V.Nazwa, V.VarTypeAsString, V.UserComment);
                  VarNode.Tag = V;
                  CPD_Objects.CPD_Objs.SetIconsForNode(VarNode, (int)ts.tsIOOutput);
                  //---
                  Vars.Append(' ');
                  Vars.Append(VarNode.ToolTipText);
                  Vars.Append("\r\n");
                }
              }
              if (Vars != null)
              {
                Vars.Append("END_VAR\r\n");
                Sb.Append(Vars.ToString());
              }
              // The body is only a " ... " placeholder; the stub declares the interface and
              // nothing else.
              Sb.Append(" ... \r\n");
              Sb.Append("END_FUNCTION_BLOCK");
              ISub.PhysCodeKbd = Child.ToolTipText = Sb.ToString();
            }
            break;
          //-----------------------------------------
          // ST program
          case STTypeCat.tcProgram:
            {
              STProgram T = ISub as STProgram;
              System.Windows.Forms.TreeNode Child = Root.Nodes.Add(T.LNazwa);
              Child.Tag = T;
              CPD_Objects.CPD_Objs.SetIconsForNode(Child, (int)ts.tsBlock * IconSel);
              // Programs get no child nodes. The stub is "PROGRAM name;" with an optional comment
              // line and a placeholder body; Main without a comment gives "PROGRAM Main;\r\n ...
              // \r\nEND_PROGRAM".
              if (String.IsNullOrEmpty(T.UserComment))
                ISub.PhysCodeKbd = Child.ToolTipText = String.Format("PROGRAM {0};\r\n ... \r\nEND_PROGRAM", T.LNazwa);
              else
                ISub.PhysCodeKbd = Child.ToolTipText = String.Format("PROGRAM {0};\r\n (*$COMMENT {1}*)\r\n ... \r\nEND_PROGRAM", T.LNazwa, T.UserComment);
            }
            break;
          //-------------------------------------
          default:
            {
              // Any category not handled above still gets a node tagged with its identifier. Its
              // PhysCodeKbd is left unchanged, and its tooltip names the category through
              // STTypeCatToString.
              System.Windows.Forms.TreeNode Child = Root.Nodes.Add(ISub.LNazwa);
              Child.Tag = ISub;
              Child.ToolTipText = String.Format("Unknown item: \"{0} : {1}", ISub.LNazwa, STUtils.STTypeCatToString(ISub.TypeCat));
              break;
            }
        }
      }
    } // UpdateNodes

    /// <summary>
    /// Loads an application library defintion from the XML file.
    /// </summary>
    /// <param name="FileName">File name for loading the definition</param>
    /// <param name="Infos">List of loading messages for user notification.</param>
    /// <param name="MissingHandle">Handler asked for another file name when the file is missing.</param>
    /// <returns>True of no errors, false otherwise. </returns>
    public Boolean LoadBrowseAppLibrary(String FileName, LocationList Infos, Public.OnMissingLibFile MissingHandle)
    {
      // Loads header fields and members from an XML library file, reporting into Infos. Fatal
      // problems end the load early, while per-item problems are reported as warnings and loading
      // goes on. Lib_DiskFileName is set here and again after the missing-file loop, because the
      // handler may replace FileName with another path through its ref parameter.
      Lib_DiskFileName = FileName;
      // handling missing library files that are defined as dependence:
      while (!System.IO.File.Exists(FileName))
      {
        // Loops until a file exists at FileName. Without a handler, the load ends with whatever
        // ReportError returns. With a handler, a false answer ends the load with a hint and false,
        // and a true answer retries with whatever FileName the handler set.
        if (MissingHandle == null)
          return Infos.ReportError(String.Format(PelleRa.PelleRaShared.msg_c277, FileName));
        else
          if (!MissingHandle(ref FileName))
          {
            Infos.ReportHint(0, PelleRa.PelleRaShared.msg_c278);
            return false;
          }
      }
      System.Xml.XmlDocument LibDocument = new System.Xml.XmlDocument();
      // A null XmlResolver stops the document from resolving external resources, such as external
      // DTDs or entities, while it loads.
      LibDocument.XmlResolver = null;
      Lib_DiskFileName = FileName;
      try
      {
        // Any load failure, such as malformed XML or an unreadable file, is reported with the
        // exception message and ends the load.
        LibDocument.Load(FileName);
      }
      catch (System.Exception E)
      {
        return Infos.ReportError(String.Format(PelleRa.PelleRaShared.msg_c279, FileName, E.Message));
      }
      //----
      System.Xml.XmlElement ConfigNode = LibDocument.SelectSingleNode(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst) as System.Xml.XmlElement;
      //---
      if (ConfigNode == null)
        return Infos.ReportError(String.Format(PelleRa.PelleRaShared.msg_c280, FileName, PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConstFriendlyName));
      //---
      String PelleRaVersion = ConfigNode.GetAttribute("version");
      //---
      if (PelleRaVersion == null || PelleRaVersion.Length == 0 || !PelleRaVersion.StartsWith("1."))
        return Infos.ReportError(String.Format(PelleRa.PelleRaShared.msg_c281, FileName));
      //--------------------------------------------- 
      // getting the "LIBRARY" node :
      ConfigNode = ConfigNode.SelectSingleNode("LIBRARY") as System.Xml.XmlElement;
      // LIBRARY is looked up as a direct child of the root element and holds the name, crypt and
      // version attributes. Before this point the root's version attribute must start with "1.":
      // for example "1.4" passes, while "2.0" or an empty attribute ends the load.
      if (ConfigNode == null)
        return Infos.ReportError(String.Format(PelleRa.PelleRaShared.msg_c282, FileName, PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConstFriendlyName));
      //---------------------------------------------
      // reading main library name from the LIBRARY node :
      PNazwa = ConfigNode.GetAttribute("name");
      // An empty name is only a warning and the load continues. Every member's PNazwa then starts
      // with a dot; for example, item Add becomes ".Add".
      if (String.IsNullOrEmpty(PNazwa))
        Infos.ReportWarning(PelleRa.PelleRaShared.msg_c283);
      //---------------------------------------------
      // reading crypt algorithm from the LIBRARY node :
      CryptAlgorithm = ConfigNode.GetAttribute("crypt");
      //--------------------------------------------- 
      if (!Int32.TryParse(ConfigNode.GetAttribute("version"), out MyVersionStamp))
        Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c284, ConfigNode.GetAttribute("version")));
      //--------------------------------------------- 
      // getting the "LIB_HDR/COMP_VER" node :
      System.Xml.XmlElement CompilVerNode = ConfigNode.SelectSingleNode("LIB_HDR/COMP_VER") as System.Xml.XmlElement;
      // A missing COMP_VER node gives a warning and a hint but does not stop the load. Just before
      // this, a version attribute that is not a decimal Int32 leaves MyVersionStamp at 0, because
      // TryParse assigns 0 on failure, and it only warns.
      if (CompilVerNode == null)
      {
        Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c285, PNazwa, Lib_DiskFileName));
        Infos.ReportHint(0, String.Format(PelleRa.PelleRaShared.msg_c286, PNazwa, Lib_DiskFileName));
      }
      else
      {
        String temp = CPD_Objects.CPD_Objs.ExtractTextContent(CompilVerNode);
        try
        {
          // COMP_VER text is parsed as hexadecimal, and only the upper three bytes are compared
          // with the compiler's version, so a difference in the lowest byte is accepted. For
          // example, "01020305" against a compiler value of 0x010203FF compares 0x01020300 with
          // 0x01020300 and passes. "01030000" against the same value gives a warning.
          Int32 Ver = System.Convert.ToInt32(temp, 16);
          if ((Ver & 0xFFFFFF00) != (PelleRa.STComp05.STParser.CompilerVersion & 0xFFFFFF00))
            Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c287, PNazwa, Lib_DiskFileName));
        }
        catch (System.FormatException)
        {
          // Text that is not valid hex raises FormatException and gets its own warning. Any other
          // exception, such as overflow from a value too large for Int32, falls to the general
          // catch with a different warning.
          Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c288, PNazwa, Lib_DiskFileName));
        }
        catch (System.Exception)
        {
          Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c289, PNazwa, Lib_DiskFileName));
        }
      }
      //---------------------------------------------
      // getting the "LIB_HDR/LIB_INFO" node :
      ConfigNode = ConfigNode.SelectSingleNode("LIB_HDR/LIB_INFO") as System.Xml.XmlElement;
      if (ConfigNode == null)
      {
        Infos.ReportError(String.Format(PelleRa.PelleRaShared.msg_c290, FileName));
        return false;
      }
      //---------------------------------------------
      // reading further library properties items from the LIB_INFO node :
      System.Xml.XmlElement InfoItemNode = ConfigNode.SelectSingleNode("COPYRIGHT") as System.Xml.XmlElement;
      // Each of the three info items is optional, and a missing node keeps the value already held
      // from the constructor, ResetInstance or an earlier load. CREATED is applied only when
      // DateTimeFromXml reports success, so an unparsable date also keeps the old stamp.
      if (InfoItemNode != null)
        CopyrightString = CPD_Objects.CPD_Objs.ExtractTextContent(InfoItemNode);
      //---
      InfoItemNode = ConfigNode.SelectSingleNode("CREATED") as System.Xml.XmlElement;
      System.DateTime dt;
      if (InfoItemNode != null && CPD_Objects.CPD_Objs.DateTimeFromXml(InfoItemNode, out dt))
        CreatedStamp = dt;
      //---
      InfoItemNode = ConfigNode.SelectSingleNode("MENU_PATH") as System.Xml.XmlElement;
      if (InfoItemNode != null)
        MenuPath = CPD_Objects.CPD_Objs.ExtractTextContent(InfoItemNode);
      //--------------------------------------------- 
      // getting the "CONTENT/ITEM" nodes : 
      System.Xml.XmlNodeList ContentNodes = ConfigNode.SelectNodes("CONTENT/ITEM");
      // The type attribute of each ITEM picks which identifier is built, and non-element nodes are
      // skipped. Each built identifier gets PnNazwa "library.name", is marked compiled and
      // user-defined with the default ST editor's GUID, and is registered into Members under
      // PNazwa. ARRAY, STRUCT and STRING items are registered only when their Nazwa has no '?'. A
      // registration that returns false only warns.
      foreach (System.Xml.XmlNode N in ContentNodes)
      {
        InfoItemNode = N as System.Xml.XmlElement;
        if (InfoItemNode != null)
        {
          switch (InfoItemNode.GetAttribute("type"))
          {
            case "FUN":
              { // building the function
                STFunction F = new STFunction();
                // With library MathLib and item name Add, PNazwa becomes "MathLib.Add", and a
                // parameter X becomes "MathLib.Add.X". The return type text goes through
                // FromSTComp05TypeCompability before it is stored.
                F.PNazwa = String.Format("{0}.{1}", PNazwa, InfoItemNode.GetAttribute("name"));
                F.ReturnTypeAsString = STUtils.FromSTComp05TypeCompability(InfoItemNode.GetAttribute("ret_type"));
                F.TypeCat = STTypeCat.tcUserFunction;
                F.SetParentCPD_Object(this);
                F.UserComment = STUtils.GetCommentValue(InfoItemNode);
                //----------------------------------------------------- 
                F.DefinedSourceLanguage = (int)STDefinedLanguages.STUserDefined;
                F.EditorCompilerGUID = PelleRa.Editors.ST.DefaultSTEditorProvider.GetEditorProvider().PelleRaEditorGUID;
                F.IsCompiled = true;
                //----------------------------------------------------- 
                System.Xml.XmlNodeList PARs = InfoItemNode.SelectNodes("PAR");
                foreach (System.Xml.XmlNode N1 in PARs)
                {
                  System.Xml.XmlElement PARNode = N1 as System.Xml.XmlElement;
                  if (PARNode != null)
                  {
                    STVariable V = new STVariable();
                    V.PNazwa = String.Format("{0}.{1}", F.PNazwa, PARNode.GetAttribute("name"));
                    V.VarTypeAsString = STUtils.FromSTComp05TypeCompability(PARNode.GetAttribute("type"));
                    V.SetParentCPD_Object(F);
                    V.UserComment = STUtils.GetCommentValue(PARNode);
                    // The kind attribute ORs in one direction bit. Any other value, including a
                    // missing attribute, only warns, and the parameter is still registered with no
                    // direction bit added.
                    switch (PARNode.GetAttribute("kind"))
                    {
                      case "INPUT": V.VarVisibility |= (int)STVariableVisibility.vvInput; break;
                      case "OUTPUT": V.VarVisibility |= (int)STVariableVisibility.vvOutput; break;
                      case "IN_OUT": V.VarVisibility |= (int)STVariableVisibility.vvInputOutput; break;
                      default: Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c291, PARNode.GetAttribute("kind"), F.PNazwa, FileName)); break;
                    }
                    // Parameters are registered into the function's own Members, scoped by the
                    // function's PNazwa, before the function itself is registered in the package.
                    if (!F.Members.RegisterIdentifier(V, F.PNazwa))
                      Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c292, V.Nazwa, F.PNazwa, FileName));
                  }
                }
                //----------------------------------------------------- 
                if (!Members.RegisterIdentifier(F, PNazwa))
                  Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c293, F.PNazwa, FileName));
                //----------------------------------------------------- 
                break;
              }
            case "FBLK":
              { // building the function block
                // Function blocks are built like functions, except that no return type or TypeCat
                // is assigned here.
                STFunctionBlock F = new STFunctionBlock();
                F.SetParentCPD_Object(this);
                F.PNazwa = String.Format("{0}.{1}", PNazwa, InfoItemNode.GetAttribute("name"));
                F.UserComment = STUtils.GetCommentValue(InfoItemNode);
                //----------------------------------------------------- 
                F.DefinedSourceLanguage = (int)STDefinedLanguages.STUserDefined;
                F.EditorCompilerGUID = PelleRa.Editors.ST.DefaultSTEditorProvider.GetEditorProvider().PelleRaEditorGUID;
                F.IsCompiled = true;
                //----------------------------------------------------- 
                System.Xml.XmlNodeList PARs = InfoItemNode.SelectNodes("PAR");
                foreach (System.Xml.XmlNode N2 in PARs)
                {
                  System.Xml.XmlElement PARNode = N2 as System.Xml.XmlElement;
                  if (PARNode != null)
                  {
                    STVariable V = new STVariable();
                    V.PNazwa = String.Format("{0}.{1}", F.PNazwa, PARNode.GetAttribute("name"));
                    V.VarTypeAsString = STUtils.FromSTComp05TypeCompability(PARNode.GetAttribute("type"));
                    V.SetParentCPD_Object(F);
                    V.UserComment = STUtils.GetCommentValue(PARNode);
                    switch (PARNode.GetAttribute("kind"))
                    {
                      case "INPUT": V.VarVisibility |= (int)STVariableVisibility.vvInput; break;
                      case "OUTPUT": V.VarVisibility |= (int)STVariableVisibility.vvOutput; break;
                      case "IN_OUT": V.VarVisibility |= (int)STVariableVisibility.vvInputOutput; break;
                      default: Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c294, PARNode.GetAttribute("kind"), F.PNazwa, FileName)); break;
                    }
                    //---
                    if (!F.Members.RegisterIdentifier(V, F.PNazwa))
                      Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c293, F.PNazwa, FileName));
                  }
                }
                //----------------------------------------------------- 
                if (!Members.RegisterIdentifier(F, PNazwa))
                  Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c293, F.PNazwa, FileName));
                //----------------------------------------------------- 
                break;
              }
            //-----------------------------------------------------     
            case "VAR":
              { // building the global variable
                STVariable V = new STVariable();
                // Global variables get the vvInit and vvGlobal bits and take their type from
                // var_type rather than type; no comment is read for them.
                V.VarVisibility |= (int)STVariableVisibility.vvInit | (int)STVariableVisibility.vvGlobal;
                V.PNazwa = String.Format("{0}.{1}", PNazwa, InfoItemNode.GetAttribute("name"));
                V.VarTypeAsString = STUtils.FromSTComp05TypeCompability(InfoItemNode.GetAttribute("var_type"));
                V.SetParentCPD_Object(this);
                //----------------------------------------------------- 
                V.DefinedSourceLanguage = (int)STDefinedLanguages.STUserDefined;
                V.EditorCompilerGUID = PelleRa.Editors.ST.DefaultSTEditorProvider.GetEditorProvider().PelleRaEditorGUID;
                V.IsCompiled = true;
                //----------------------------------------------------- 
                if (!Members.RegisterIdentifier(V, PNazwa))
                  Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c293, V.PNazwa, FileName));
                //----------------------------------------------------- 
                break;
              }
            //----------------------------------------------------- 
            case "PRG":
              { // building the ST program
                // Programs carry only a name and a comment; PAR children under a PRG item are not
                // read.
                STProgram P = new STProgram();
                P.SetParentCPD_Object(this);
                P.PNazwa = String.Format("{0}.{1}", PNazwa, InfoItemNode.GetAttribute("name"));
                P.UserComment = STUtils.GetCommentValue(InfoItemNode);
                //----------------------------------------------------- 
                P.DefinedSourceLanguage = (int)STDefinedLanguages.STUserDefined;
                P.EditorCompilerGUID = PelleRa.Editors.ST.DefaultSTEditorProvider.GetEditorProvider().PelleRaEditorGUID;
                P.IsCompiled = true;
                //----------------------------------------------------- 
                if (!Members.RegisterIdentifier(P, PNazwa))
                  Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c293, P.PNazwa, FileName));
                //----------------------------------------------------- 
                break;
              }
            case "ARRAY":
              { // building the array type
                // Array types are built from the name and comment only. The '?' test below on
                // Nazwa decides whether the type is kept: with a '?' it is neither parented nor
                // registered, and no warning is given.
                STArrayType At = new STArrayType();
                At.PNazwa = String.Format("{0}.{1}", PNazwa, InfoItemNode.GetAttribute("name"));
                At.UserComment = STUtils.GetCommentValue(InfoItemNode);
                //----------------------------------------------------- 
                At.DefinedSourceLanguage = (int)STDefinedLanguages.STUserDefined;
                At.EditorCompilerGUID = PelleRa.Editors.ST.DefaultSTEditorProvider.GetEditorProvider().PelleRaEditorGUID;
                At.IsCompiled = true;
                //----------------------------------------------------- 
                if (At.Nazwa.IndexOf('?') == -1)
                {
                  At.SetParentCPD_Object(this);
                  if (!Members.RegisterIdentifier(At, PNazwa))
                    Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c293, At.PNazwa, FileName));
                }
                break;
              }
            //-----------
            case "STRUCT":
              { // building the structure type
                string name = InfoItemNode.GetAttribute("name");
                // Struct types receive the bare name in their constructor and the qualified name
                // through PNazwa, then follow the same '?' rule as arrays.
                STStructType St = new STStructType(name);
                St.PNazwa = String.Format("{0}.{1}", PNazwa, name);
                St.UserComment = STUtils.GetCommentValue(InfoItemNode);
                //----------------------------------------------------- 
                St.DefinedSourceLanguage = (int)STDefinedLanguages.STUserDefined;
                St.EditorCompilerGUID = PelleRa.Editors.ST.DefaultSTEditorProvider.GetEditorProvider().PelleRaEditorGUID;
                St.IsCompiled = true;
                //----------------------------------------------------- 
                if (St.Nazwa.IndexOf('?') == -1)
                {
                  St.SetParentCPD_Object(this);
                  if (!Members.RegisterIdentifier(St, PNazwa))
                    Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c293, St.PNazwa, FileName));
                }
                break;
              }
            //---
            case "STRING":
              {
                string name = InfoItemNode.GetAttribute("name");
                // String types are created with the same fixed arguments 255 and "''" for every
                // item, then follow the same '?' rule as arrays.
                STBIStringType s = new STBIStringType(name, 255, "''");
                s.PNazwa = String.Format("{0}.{1}", PNazwa, name);
                s.UserComment = STUtils.GetCommentValue(InfoItemNode);
                //----------------------------------------------------- 
                s.DefinedSourceLanguage = (int)STDefinedLanguages.STUserDefined;
                s.EditorCompilerGUID = PelleRa.Editors.ST.DefaultSTEditorProvider.GetEditorProvider().PelleRaEditorGUID;
                s.IsCompiled = true;
                //----------------------------------------------------- 
                if (s.Nazwa.IndexOf('?') == -1)
                {
                  s.SetParentCPD_Object(this);
                  if (!Members.RegisterIdentifier(s, PNazwa))
                    Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c293, s.PNazwa, FileName));
                }
                break;
              }
            //-----------------------------------------------------    
            default:
              // An unknown type value, including a missing type attribute, only warns, and the
              // item is skipped.
              Infos.ReportWarning(String.Format(PelleRa.PelleRaShared.msg_c295, InfoItemNode.GetAttribute("type"), PNazwa, FileName));
              break;
          }
        }
      }
      // The result counts every error in Infos, including ones the caller added before this call;
      // warnings and hints never make it false. The early exits above return what ReportError
      // returns instead.
      return !Infos.HasErrors();
    } // LoadBrowseAppLibrary
    #endregion Public methods

    #region Public STIdentificator overrides

    /// <summary>
    /// Returns object's member based on it's local name.
    /// </summary>
    /// <param name="LName">Member's local name.</param>
    /// <param name="LinkLevel">Defines the way the object is searched for : true - within current and global namespace, false - direct search</param>
    /// <returns>Object's identifier or null in case the identidier has not been found</returns>
    public override STIdentificator GetMember(string LName, bool LinkLevel)
    {
      // Searches Members linearly, comparing LName with each LNazwa case-insensitively under the
      // current culture. The first match wins, so of two members differing only in case the
      // earlier is returned. Null comes back when nothing matches or the list is empty.
      Int32 i = 0;
      STIdentificator rslt = null;
      while (i < Members.Lista.Count && rslt == null)
      {
        STIdentificator tmp = Members.Lista[i];
        if (tmp.LNazwa.Equals(LName, StringComparison.CurrentCultureIgnoreCase))
          rslt = tmp;
        else
          ++i;
      }
      return rslt;
    } // GetMember
    #endregion Public STIdentificator overrides

    #region STTreeITem overrides

    /// <summary>
    /// This function is invoked when the properties page is to be displayed.
    /// </summary>
    /// <param name="parent">Parent window of the properties page</param>
    /// <returns>Returns dialogs result code</returns>
    public override System.Windows.Forms.DialogResult ShowPropPage(System.Windows.Forms.Form parent)
    {
      // Opens the library properties form modally over parent in show-content mode, using the main
      // form's message icons for its object list, and returns the form's dialog result.
      PelleRa.TreeItems.CPD_LibraryForm Cfg = new TreeItems.CPD_LibraryForm();
      Cfg.Item = this;
      Cfg.Text = "Właściwości biblioteki";
      Cfg.lvObjects.SmallImageList = Program.MainForm.MessageNotiferIcons;
      Cfg.WykOper = PelleRa.TreeItems.CPD_LibraryForm.CurrentOperation.coShowContentLib;
      return Cfg.ShowDialog(parent);
    } // ShowPropPage

    /// <summary>
    /// This function provides the context sensitive popup menu for the current project instruction.
    /// </summary>
    /// <returns></returns>
    public override System.Windows.Forms.ContextMenuStrip ReturnPopupMenu()
    {
      // Every library node shares the one context menu held by the main form rather than getting
      // its own instance.
      return Program.MainForm.pmLibraryPropertyCtx;
    } // ReturnPopupMenu
    #endregion STTreeITem overrides

    #region Public utility methods

    /// <summary>
    /// This function subsequently writes the items from the IdentifierList set into the string. This comma-separated string is being used by AddLibrary command line and compiler tree viewer.
    /// </summary>
    /// <returns>Comma-separated strings with names of the selected identifiers.</returns>
    public String CreateSelectedIdentifiersList()
    {
      // Joins the Nazwa of every member with commas and no spaces, adding the separator only when
      // another member follows. Members A, B and C give "A,B,C", a single member gives just its
      // name, and an empty list gives an empty string.
      System.Text.StringBuilder rslts = new System.Text.StringBuilder();
      for (int i = 0; i < Members.Lista.Count; )
      {
        STIdentificator id = Members.Lista[i];
        rslts.Append(id.Nazwa);
        if (++i < Members.Lista.Count)
          rslts.Append(',');
      }
      return rslts.ToString();
    } // CreateSelectedIdentifiersList
    #endregion Public utility methods helpers
  } // STPackage
  #endregion STPackage class
}
