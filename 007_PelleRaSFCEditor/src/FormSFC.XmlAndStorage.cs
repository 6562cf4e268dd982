/*
 * Keeps an SFC editor form's diagram, variables and actions in step with the host application by
 * turning them into XML and back. StoreDataToMaster generates ST code and saves an SFCPOU document
 * built by CreateXmlSfcTreeDocument, which writes CONFIG, VARIABLES, ACTIONS and a DIAGRAM tree
 * through the recursive WriteXmlNode. LoadDataFromMaster either starts an empty diagram or parses
 * the stored text with ReadXMLSFCData, which rebuilds the POU properties, brushes, variable lists
 * and grids, the action list and the tree through the recursive ReadXmlNode, and then records the
 * first undo state. The form state these methods share includes propPOU, the six variable lists,
 * extActions, tree, selBox and the step, transition and jump counters, and the undo and redo
 * helpers swap tree and extActions in place.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Media;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Globalization;
using PelleRa;
using PelleRa.STComp04;
using PelleRa.CPD_Objects;
using PelleRa.Public;
using PelleRa.STComp05;
using Message = PelleRa.Public.MessageNotifier;
using STAbstractType = PelleRa.STComp05.STAbstractType;
using STTypeCat = PelleRa.STComp05.STTypeCat;
using CPD_Objs = PelleRa.STComp05.CPD_Objs;
using PelleRa.SFCEditor.SubForms;

namespace PelleRa.SFCEditor
{
  public partial class FormSFC
  {
    /// <summary>
    /// Puts text into the {0} slot of msg and reports the result as a warning, but only when the
    /// MDI parent implements ICPDevAppMainWindow; with any other parent, or none, nothing is shown.
    /// </summary>
    protected void DisplayError (string msg, string text)
    {
      ICPDevAppMainWindow MDIParent = MdiParent as ICPDevAppMainWindow;
      if (MDIParent != null)
      {
        MDIParent.ReportMessage (
          new Message (Message.mnType.WARNING, string.Format (msg, text)));
      }
    }

    /// <summary>
    /// Ignores both arguments and does nothing, so it can be attached to any EventHandler slot.
    /// </summary>
    public void pustaNiezapisujacaFunkcja (object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Builds a complete PELLERA project document around the given ST code: one ST program item
    /// named SFC_Diagram that holds the code, one library package with fixed attributes, and one
    /// task whose text names that program. Only the PROJECT name (taken from ContentName) and the
    /// code vary between calls; every other value is written as a constant.
    /// </summary>
    public XmlDocument CreateXmlPelleRaDocument (string code)
    {
      XmlDocument xDoc = new XmlDocument ();

      XmlElement root = xDoc.CreateElement ("PELLERA");

      // InsertBefore with a null reference node appends at the end, so the declaration must be
      // inserted before the root to come first in the output.
      XmlDeclaration xmldecl = xDoc.CreateXmlDeclaration ("1.0", "utf-8", "yes");
      xDoc.InsertBefore (xmldecl, null);
      xDoc.InsertBefore (root, null);

      // One variable is reused for every attribute; each CreateAttribute call returns a new node,
      // so earlier attributes are not changed when it is reassigned.
      XmlAttribute version;
      version = xDoc.CreateAttribute ("version");
      version.Value = "1.0";
      root.Attributes.Append (version);
      XmlElement project = xDoc.CreateElement ("PROJECT");
      version = xDoc.CreateAttribute ("name");
      version.Value = ContentName;
      project.Attributes.Append (version);
      root.AppendChild (project);
      XmlElement metric = xDoc.CreateElement ("METRIC");
      project.AppendChild (metric);
      XmlElement options = xDoc.CreateElement ("OPTIONS");
      project.AppendChild (options);
      XmlElement library = xDoc.CreateElement ("LIBRARY");
      project.AppendChild (library);

      XmlElement pkg = xDoc.CreateElement ("PKG");
      version = xDoc.CreateAttribute ("name");
      version.Value = "IEC_61131";
      pkg.Attributes.Append (version);
      version = xDoc.CreateAttribute ("version");
      version.Value = "131072";
      pkg.Attributes.Append (version);
      version = xDoc.CreateAttribute ("filename");
      version.Value = @"C:\Program Files\PelleRaFBD\Biblioteki\IEC 61131-3.lcp";
      pkg.Attributes.Append (version);
      library.AppendChild (pkg);

      XmlElement created = xDoc.CreateElement ("CREATED");
      version = xDoc.CreateAttribute ("year");
      version.Value = "2015";
      created.Attributes.Append (version);
      version = xDoc.CreateAttribute ("month");
      version.Value = "10";
      created.Attributes.Append (version);
      version = xDoc.CreateAttribute ("day");
      version.Value = "14";
      created.Attributes.Append (version);
      version = xDoc.CreateAttribute ("hour");
      version.Value = "13";
      created.Attributes.Append (version);
      version = xDoc.CreateAttribute ("minutes");
      version.Value = "0";
      created.Attributes.Append (version);
      version = xDoc.CreateAttribute ("seconds");
      version.Value = "9";
      created.Attributes.Append (version);
      version = xDoc.CreateAttribute ("milisec");
      version.Value = "969";
      created.Attributes.Append (version);
      pkg.AppendChild (created);
      XmlElement appvars = xDoc.CreateElement ("APPVARS");
      pkg.AppendChild (appvars);
      XmlElement envvars = xDoc.CreateElement ("ENVVARS");
      pkg.AppendChild (envvars);
      XmlElement imp = xDoc.CreateElement ("IMP");
      version = xDoc.CreateAttribute ("name");
      version.Value = "CTD";
      imp.Attributes.Append (version);
      version = xDoc.CreateAttribute ("type");
      version.Value = "FBLK";
      imp.Attributes.Append (version);
      pkg.AppendChild (imp);

      XmlElement pou = xDoc.CreateElement ("POU");
      project.AppendChild (pou);
      XmlElement item = xDoc.CreateElement ("ITEM");
      version = xDoc.CreateAttribute ("lang");
      version.Value = "ST";
      item.Attributes.Append (version);
      version = xDoc.CreateAttribute ("type");
      version.Value = "PRG";
      item.Attributes.Append (version);
      version = xDoc.CreateAttribute ("name");
      version.Value = "SFC_Diagram";
      item.Attributes.Append (version);
      version = xDoc.CreateAttribute ("editor");
      version.Value = "PelleRa.ST";
      item.Attributes.Append (version);
      pou.AppendChild (item);
      // The code goes into a CDATA child of the program ITEM, placed ahead of the EDITOR element
      // appended next.
      XmlCDataSection code_text = CPD_Objs.CreateCDataSection (xDoc, item, code);
      item.AppendChild (code_text);
      XmlElement editor = xDoc.CreateElement ("EDITOR");
      item.AppendChild (editor);
      XmlCDataSection editor_text = xDoc.CreateCDataSection ("Drzewo diagramu FormSFC");
      editor.AppendChild (editor_text);

      XmlElement global = xDoc.CreateElement ("GLOBAL");
      project.AppendChild (global);
      XmlElement task = xDoc.CreateElement ("TASK");
      project.AppendChild (task);

      XmlElement item1 = xDoc.CreateElement ("ITEM");
      version = xDoc.CreateAttribute ("type");
      version.Value = "TSK";
      item1.Attributes.Append (version);
      version = xDoc.CreateAttribute ("name");
      version.Value = "TASK";
      item1.Attributes.Append (version);
      version = xDoc.CreateAttribute ("loop_kind");
      version.Value = "0";
      item1.Attributes.Append (version);
      version = xDoc.CreateAttribute ("interval");
      version.Value = "200";
      item1.Attributes.Append (version);
      task.AppendChild (item1);
      // The task body names the program, so this text has to match the ITEM name set above for the
      // task to refer to it.
      XmlCDataSection task_text = xDoc.CreateCDataSection ("SFC_Diagram");
      item1.AppendChild (task_text);

      return xDoc;
    }

    /// <summary>
    /// Produces the SFCPOU document that ReadXMLSFCData reads back: version attribute, CONFIG from
    /// propPOU, one flat VARIABLES list, ACTIONS, and the diagram tree under DIAGRAM.
    /// </summary>
    public XmlDocument CreateXmlSfcTreeDocument ()
    {
      XmlDocument xDoc = new XmlDocument ();

      XmlElement root = xDoc.CreateElement ("SFCPOU");

      XmlDeclaration xmldecl = xDoc.CreateXmlDeclaration ("1.0", "utf-8", "yes");
      xDoc.InsertBefore (xmldecl, null);
      xDoc.InsertBefore (root, null);
      XmlAttribute version;
      version = xDoc.CreateAttribute ("version");
      version.Value = "1.0";
      root.Attributes.Append (version);
      root.AppendChild (propPOU.WriteXml (xDoc, "CONFIG"));

      // All six variable lists go into the same VARIABLES element; ReadXmlVariables later splits
      // them again by each entry's section and qual values alone.
      XmlElement vars = xDoc.CreateElement ("VARIABLES");
      for (int i = 0; i < var.Count; i++)
        vars.AppendChild (var[i].WriteXml (xDoc, "VAR"));

      // section and qual are changed on the live objects before writing, so the lists themselves
      // keep these markers after a save. Inputs get section 1, outputs 2 and in-outs 3.
      for (int i = 0; i < var_input.Count; i++)
      {
        var_input[i].section = 1;
        vars.AppendChild (var_input[i].WriteXml (xDoc, "VAR"));
      }
      for (int i = 0; i < var_output.Count; i++)
      {
        var_output[i].section = 2;
        vars.AppendChild (var_output[i].WriteXml (xDoc, "VAR"));
      }
      for (int i = 0; i < var_inout.Count; i++)
      {
        var_inout[i].section = 3;
        vars.AppendChild (var_inout[i].WriteXml (xDoc, "VAR"));
      }
      // Constants get qual 64 and retain variables qual 1, replacing any earlier qual bits. Their
      // section is left as it is, so on reading they go back to var_const or var_retain only when
      // section is 0.
      for (int i = 0; i < var_const.Count; i++)
      {
        var_const[i].qual = 64;
        vars.AppendChild (var_const[i].WriteXml (xDoc, "VAR"));
      }
      for (int i = 0; i < var_retain.Count; i++)
      {
        var_retain[i].qual = 1;
        vars.AppendChild (var_retain[i].WriteXml (xDoc, "VAR"));
      }

      root.AppendChild (vars);

      XmlElement actions = xDoc.CreateElement ("ACTIONS");
      for (int i = 0; i < extActions.Count; i++)
      {
        actions.AppendChild (extActions[i].WriteXml (xDoc, "ACTION"));
      }
      root.AppendChild (actions);

      XmlElement node = xDoc.CreateElement ("DIAGRAM");
      // WriteXmlNode returns the same DIAGRAM element it was given, with the whole tree nested
      // under it, so this reassignment keeps the element.
      node = WriteXmlNode (tree, xDoc, node);
      root.AppendChild (node);

      return xDoc;
    }
    /// <summary>
    /// Rebuilds one XML element and its descendants as tree nodes. The first child element holds
    /// the item's own data; every later child is another item, read recursively. A recognised type
    /// other than Root adds a new child under Node and rebinds Node to it, so descendants attach to
    /// the new node; Root fills the passed node itself. With an empty or unknown Type no node is
    /// added and the children attach to the current Node. The return value is the node for this
    /// element, not the tree root.
    /// </summary>
    public SimpleTreeNode<Item> ReadXmlNode (XmlNode xNode, SimpleTreeNode<Item> Node)
    {
      XmlElement xElm = xNode as XmlElement;

      string name = xElm.GetAttribute ("Name");
      string type = xElm.GetAttribute ("Type");
      string posx = xElm.GetAttribute ("PosX");
      string posy = xElm.GetAttribute ("PosY");
      string sizex = xElm.GetAttribute ("SizeX");
      string sizey = xElm.GetAttribute ("SizeY");

      bool invalidType = string.IsNullOrEmpty (type);

      XmlNodeList childNodes = xNode.ChildNodes;

      // The type-specific data is always the first child. If the element has no children, or the
      // first child is not an element, this is null and is passed on to the ReadXml calls as such.
      XmlElement typeNode = childNodes[0] as XmlElement;

      if (type == "Root")
      {
        Node.Data.name = name;
        Node.Data.posX = int.Parse (posx);
        Node.Data.posY = int.Parse (posx);
        Node.Data.root.ReadXml (typeNode);
      }

      else if (type == "Init")
      {
        // Init and Step are handled the same way apart from the item type: the step takes the
        // element's Name, and stepNum counts every step read. A stored step number below 1 is
        // replaced by the counter. For example, with the counter at 0 and stored numbers 0, 0, 5,
        // the steps end up numbered 1, 2 and 5.
        Node = Node.Nodes.Add (new Item (itemType.Init));

        Node.Data.name = name;
        Node.Data.step.ReadXml (typeNode);
        Node.Data.step.name = name;
        stepNum++;
        if (Node.Data.step.stepNum < 1)
          Node.Data.step.stepNum = stepNum;
      }

      else if (type == "Step")
      {
        Node = Node.Nodes.Add (new Item (itemType.Step));

        Node.Data.name = name;
        Node.Data.step.ReadXml (typeNode);
        Node.Data.step.name = name;
        stepNum++;
        if (Node.Data.step.stepNum < 1)
          Node.Data.step.stepNum = stepNum;
      }

      else if (type == "Tran")
      {
        Node = Node.Nodes.Add (new Item (itemType.Tran));

        Node.Data.name = name;
        Node.Data.tran.ReadXml (typeNode);

        // Transitions and jumps only advance their counters; unlike steps, none of their data is
        // renumbered.
        tranNum++;
      }

      else if (type == "Jump")
      {
        Node = Node.Nodes.Add (new Item (itemType.Jump));

        Node.Data.name = name;
        Node.Data.jump.ReadXml (typeNode);

        jumpNum++;
      }

      else if (type == "SeqSelect")
      {
        Node = Node.Nodes.Add (new Item (itemType.SelectSeq));

        Node.Data.name = name;
        Node.Data.selectSeq.ReadXml (typeNode);
      }

      else if (type == "SimultSeq")
      {
        Node = Node.Nodes.Add (new Item (itemType.SimultSeq));

        Node.Data.name = name;
        Node.Data.simultSeq.ReadXml (typeNode);
      }

      else if (type == "SeqSelectBranch")
      {
        Node = Node.Nodes.Add (new Item (itemType.SelectSeqRung));

        Node.Data.name = name;
        Node.Data.selectSeqRung.ReadXml (typeNode);
      }

      else if (type == "SimultSeqBranch")
      {
        Node = Node.Nodes.Add (new Item (itemType.SimultSeqRung));

        Node.Data.name = name;
        Node.Data.simultSeqRung.ReadXml (typeNode);
      }

      // The loop starts at 1 because index 0 holds the item's own data, read above.
      for (int i = 1; i < childNodes.Count; i++)
      {
        ReadXmlNode (childNodes[i], Node);
      }
      return Node;
    }

    /// <summary>
    /// Node is replaced with a fresh Root before loading, so the caller's reference is reset even
    /// when the file cannot be loaded. A load exception returns false, and its text goes only into
    /// the local message parameter.
    /// </summary>
    public bool ReadXmlSfcDocument (string FileName, ref SimpleTreeNode<Item> Node, string message)
    {
      Node = new SimpleTreeNode<Item> (new Item (itemType.Root));
      message = "";
      XmlDocument xDoc = new XmlDocument ();
      try
      {
        xDoc.Load (FileName);
      }
      catch (Exception e)
      {
        message = e.Message;
        return false;
      }
      return ReadXMLSFCData (ref Node, xDoc);
    }
    /// <summary>
    /// Reads an SFCPOU document into form state in a fixed order: version, properties and brushes,
    /// variables and their grids, actions and their grid, then the tree. A missing root or version
    /// returns false before anything is changed. A missing CONFIG or ACTIONS section returns false
    /// after the earlier sections have already replaced form state.
    /// </summary>
    private bool ReadXMLSFCData (ref SimpleTreeNode<Item> Node, XmlDocument th_doc)
    {
      // read file version
      string ver;
      // Without a leading slash the path is relative to the document node, so this matches only
      // when the document element itself is SFCPOU.
      XmlElement root = th_doc.SelectSingleNode ("SFCPOU") as XmlElement;
      if (root == null)
      {
        ICPDevAppMainWindow MDIParent = MdiParent as ICPDevAppMainWindow;
        MDIParent.ReportMessage (new Message (Message.mnType.WARNING,
                                      string.Format ("XML file is not a valid PelleRa document", "")));
        return false;
      }
      ver = root.GetAttribute ("version");
      if (string.IsNullOrEmpty (ver))
      {
        ICPDevAppMainWindow MDIParent = MdiParent as ICPDevAppMainWindow;
        MDIParent.ReportMessage (new Message (Message.mnType.WARNING,
                                        string.Format ("XML file does not have verion number.", "")));
        return false;
      }
      // The invariant culture makes "1.0" read as 1.0 even where the system culture uses a decimal
      // comma. Text that does not parse throws.
      sfcVerion = double.Parse (ver, NumberStyles.Any, CultureInfo.InvariantCulture);
      // config node - main POU properties
      XmlElement pouProperties = th_doc.SelectSingleNode (".//CONFIG") as XmlElement; // first element only 
      if (pouProperties == null)
      {
        return false;
      }

      PouProperties temp = new PouProperties ();
      temp.ReadXml (pouProperties);
      // When bit 0x10 of the editor-wide checkboxes is set and bit 0x20 of the loaded checkboxes
      // is clear, the loaded properties are discarded: propPOU keeps its current object and only
      // takes the editor-wide sizes, colours, scale, gaps and display flags. In every other case
      // the loaded object replaces propPOU completely.
      if ((propSFC.ToCheckBoxes () & 0x10) != 0 && (temp.WriteXmlCheckBoxes () & 0x20) == 0)
      {
        propPOU.stepBoxSizeX = propSFC.stepBoxSizeX;
        propPOU.stepBoxSizeY = propSFC.stepBoxSizeY;
        propPOU.normalStepColor = propSFC.normalStepColor;
        propPOU.activeStepColor = propSFC.activeStepColor;
        propPOU.errorStepColor = propSFC.errorStepColor;

        propPOU.actionQualSizeX = propSFC.actionQualSizeX;
        propPOU.actionNameSizeX = propSFC.actionNameSizeX;
        propPOU.actionSizeY = propSFC.actionSizeY;
        propPOU.actionLang = propSFC.actionLang;
        propPOU.actionQual = propSFC.actionQual;
        propPOU.normalActionColor = propSFC.normalActionColor;
        propPOU.activeActionColor = propSFC.activeActionColor;
        propPOU.errorActionColor = propSFC.errorActionColor;

        propPOU.diagramScale = propSFC.diagramScale;

        propPOU.stepActionGap1 = propSFC.stepActionGap1;
        propPOU.stepActionGap2 = propSFC.stepActionGap2;

        propPOU.tranBoxSizeX = propSFC.tranBoxSizeX;
        propPOU.tranBoxSizeY = propSFC.tranBoxSizeY;

        propPOU.showStepComment = propSFC.showStepComment;
        propPOU.showTranName = propSFC.showTranName;
        propPOU.showTranComment = propSFC.showTranComment;
        propPOU.showJumpName = propSFC.showJumpName;
      }
      else
      {
        propPOU = temp;
      }
      // Brushes are always rebuilt from whichever propPOU resulted. The jump brush reuses the
      // normal step colour.
      normalStepBrush = new SolidBrush (propPOU.normalStepColor);
      activeStepBrush = new SolidBrush (propPOU.activeStepColor);
      errorStepBrush = new SolidBrush (propPOU.errorStepColor);

      normalActionBrush = new SolidBrush (propPOU.normalActionColor);
      activeActionBrush = new SolidBrush (propPOU.activeActionColor);
      errorActionBrush = new SolidBrush (propPOU.errorActionColor);

      jumpBrush = new SolidBrush (propPOU.normalStepColor);
      gdScale = propPOU.diagramScale;
      // variables section
      ReadXmlVariables (th_doc.SelectSingleNode (".//VARIABLES"));
      varsToGridView (ref dataGridViewVar, ref var);
      if (dataGridViewVarInput != null)
        varsToGridView (ref dataGridViewVarInput, ref var_input);
      if (dataGridViewVarOutput != null)
        varsToGridView (ref dataGridViewVarOutput, ref var_output);
      if (dataGridViewVarInOut != null)
        varsToGridView (ref dataGridViewVarInOut, ref var_inout);
      varsToGridView (ref dataGridViewVarConstant, ref var_const);
      varsToGridView (ref dataGridViewVarRetain, ref var_retain);
      // actions section
      XmlNode xActions = th_doc.SelectSingleNode (".//ACTIONS");
      if (xActions == null)
      {
        return false;
      }
      // The action list is emptied and rebuilt from each child of ACTIONS in document order,
      // keeping whatever object ExtAction.ReadXml returns.
      extActions.Clear ();
      for (int i = 0; i < xActions.ChildNodes.Count; ++i)
      {
        XmlElement act = xActions.ChildNodes[i] as XmlElement;
        ExtAction tmp = new ExtAction ("");
        extActions.Add (tmp.ReadXml (act));
      }
      // true numbers the index column by list position, 0 to Count-1.
      actionsToGridView (true);
      // diagram section
      XmlNode diagram = th_doc.SelectSingleNode (".//NODE");
      Node = ReadXmlNode (diagram, Node);

      return true;
    }

    /// <summary>
    /// Replaces the contents of one given list with the variables read from xVars; a null node
    /// returns false and leaves the list unchanged.
    /// </summary>
    private bool ReadXmlVars (XmlNode xVars, ref List<Variable> var)
    {
      if (xVars == null)
      {
        return false;
      }
      var.Clear ();
      for (int i = 0; i < xVars.ChildNodes.Count; ++i)
      {
        XmlElement vr = xVars.ChildNodes[i] as XmlElement;
        Variable tmp = new Variable ();
        var.Add (tmp.ReadXml (vr));
      }
      return true;
    }
    /// <summary>
    /// Sorts each variable read into one of six lists. Only var is cleared first; the other five
    /// lists are appended to and keep whatever they already held. Returns false only when the node
    /// is null.
    /// </summary>
    private bool ReadXmlVariables (XmlNode xVars)
    {
      if (xVars == null)
      {
        return false;
      }
      var.Clear ();
      for (int i = 0; i < xVars.ChildNodes.Count; ++i)
      {
        XmlElement vr = xVars.ChildNodes[i] as XmlElement;
        Variable tmp = new Variable ();
        tmp.ReadXml (vr);

        // A section outside 0 to 3 matches no case, and that variable is not added to any list.
        switch (tmp.section)
        {
          case 0: // var 
            // The constant bit is tested before the retain bit, so a plain variable with qual 65
            // goes to var_const, one with qual 1 goes to var_retain, and one with qual 0 goes to
            // var.
            if ((tmp.qual & 64) == 64) // const
            {
              var_const.Add (tmp);
            }
            else if ((tmp.qual & 1) == 1) // retain
            {
              var_retain.Add (tmp);
            }
            else
            {
              var.Add (tmp);
            }
            break;
          case 1: // var input
            var_input.Add (tmp);
            break;
          case 2: // var output
            var_output.Add (tmp);
            break;
          case 3: // var input output
            var_inout.Add (tmp);
            break;
        }
      }
      return true;
    }
    /// <summary>
    /// Rebuilds the grid from the list: it adds Count empty rows in one call, then fills columns 0
    /// to 3 with name, type, initial value and comment. An empty list leaves the grid empty, and
    /// the grid needs at least four columns.
    /// </summary>
    private void varsToGridView (ref DataGridView dataGridView1, ref List<Variable> var)
    {
      dataGridView1.Rows.Clear ();
      if (var.Count > 0)
      {
        dataGridView1.Rows.Add (var.Count);
        for (int i = 0; i < var.Count; ++i)
        {
          dataGridView1.Rows[i].Cells[0].Value = var[i].name;
          dataGridView1.Rows[i].Cells[1].Value = var[i].type;
          dataGridView1.Rows[i].Cells[2].Value = var[i].initVal;
          dataGridView1.Rows[i].Cells[3].Value = var[i].comment;
        }
      }
    }
    /// <summary>
    /// The grid is emptied first, so an empty action list leaves no rows. sort numbers column 5
    /// by list position; otherwise it shows each action's stored index, as used after undo.
    /// </summary>
    private void actionsToGridView (bool sort)
    {
      dataGridViewActions.Rows.Clear ();
      if (extActions.Count > 0)
      {
        dataGridViewActions.Rows.Add (extActions.Count);
        for (int i = 0; i < extActions.Count; ++i)
        {
          dataGridViewActions.Rows[i].Cells[0].Value = extActions[i].name;
          // The language column always shows ST. Column 2 is not set here.
          dataGridViewActions.Rows[i].Cells[1].Value = "ST";
          dataGridViewActions.Rows[i].Cells[3].Value = extActions[i].comment;
          dataGridViewActions.Rows[i].Cells[4].Value = extActions[i].code;
          // The row's Tag holds the action object itself, so a row can be traced back to its entry
          // in extActions.
          dataGridViewActions.Rows[i].Tag = extActions[i];
          if (sort)
          {
            dataGridViewActions.Rows[i].Cells[5].Value = i;
          }
          else
          {
            dataGridViewActions.Rows[i].Cells[5].Value = extActions[i].index;
          }
        }
      }
    }
    /// <summary>
    /// Walks the tree depth-first: each item's element is appended to its parent's element and its
    /// children are nested inside it, so the XML mirrors the tree. The return value is the
    /// container passed in, not the element created for node.
    /// </summary>
    public XmlElement WriteXmlNode (SimpleTreeNode<Item> node, XmlDocument xDoc, XmlElement xElem)
    {
      XmlElement child = node.Data.WriteXml (xDoc);
      xElem.AppendChild (child);
      for (int i = 0; i < node.Nodes.Count; ++i)
      {
        WriteXmlNode (node.Nodes[i], xDoc, child);
      }
      return xElem;
    }
    /// <summary>
    /// Fills the Column2 drop-down with the project's structure types. It reads the non-public
    /// field fProjectArg by reflection to reach the parsed global root, sorts the custom types with
    /// sortowanie, skips any whose name contains a character from zakaz, and adds each remaining
    /// one under its shortest unique name. Items are added to whatever the column already holds.
    /// </summary>
    private void varTypeList ()
    {
      ICPDevAppMainWindow MDIParent = MdiParent as ICPDevAppMainWindow;
      ICPDev_CurrentProjectInfo projectInfo = MDIParent.GetProjectInfo (MasterProject);

      System.Type tp = projectInfo.GetType ();
      STParser.ParserArguments ppa = (tp.InvokeMember ("fProjectArg",
        System.Reflection.BindingFlags.Instance |
        System.Reflection.BindingFlags.NonPublic |
        System.Reflection.BindingFlags.GetField, null, projectInfo, null) as STParser.ParserArguments);

      if (ppa.GlobalRoot != null)
      {
        List<STAbstractType> identList = ppa.GlobalRoot.GetTreeCustomTypes ();
        identList.Sort (sortowanie);
        int foo;
        char[] zakaz = { '?', '$' };
        string typename;
        foreach (STAbstractType id in identList)
        {
          if (id.Nazwa.IndexOfAny (zakaz) == -1 && id.TypeCat == STTypeCat.tcStructType)
          {
            typename = ppa.GlobalRoot.ShortestUniqueTypeName (id, out foo);
            Column2.Items.Add (typename);
          }
        }
      }
    }
    /// <summary>
    /// Reads the project's parser from the non-public field fProjectParser and the public field
    /// VMachineFileDescription by reflection, parses a fixed ST program text, and when init comes
    /// back true, looks up the global type of INT. Nothing it computes is stored or shown.
    /// </summary>
    private void toolStripButton1_Click_1 (object sender, EventArgs e)
    {
      ICPDevAppMainWindow MDIParent = MdiParent as ICPDevAppMainWindow;
      ICPDev_CurrentProjectInfo projectInfo = MDIParent.GetProjectInfo (MasterProject);

      System.Type tp = projectInfo.GetType ();
      int twyn;
      STParser p = (tp.InvokeMember ("fProjectParser",
        System.Reflection.BindingFlags.Instance |
        System.Reflection.BindingFlags.NonPublic |
        System.Reflection.BindingFlags.GetField, null, projectInfo, null) as STParser);
      string VMachineFileDescription = (MasterProject.GetType ().InvokeMember ("VMachineFileDescription",
        System.Reflection.BindingFlags.Instance |
        System.Reflection.BindingFlags.Public |
        System.Reflection.BindingFlags.GetField, null, MasterProject, null) as string);
      bool init;
      STParser.ParserArguments tmpArgs = p.AutoParseSingleString ("PROGRAM X  asd END_PROGRAM",
                                    VMachineFileDescription, out init, "NazwaPlikuŹr");
      if (init)
        tmpArgs.GlobalRoot.QueryGlobalNameType ("INT", out twyn);
    }
    /// <summary>
    /// Comparison for List.Sort: a function block against a function block, or a structure type
    /// against a structure type, gives 0; a function block against anything else gives -1, so it
    /// sorts first; a structure type against anything else gives 1, so it sorts later; any other
    /// category gives 0. For example (tcFunctionBlock, tcStructType) gives -1 and (tcStructType,
    /// tcFunctionBlock) gives 1.
    /// </summary>
    private int sortowanie (STAbstractType a, STAbstractType b)
    {
      switch (a.TypeCat)
      {
        case STTypeCat.tcFunctionBlock:
          if (b.TypeCat == STTypeCat.tcFunctionBlock)
            return 0;
          else
            return -1;
        case STTypeCat.tcStructType:
          if (b.TypeCat == STTypeCat.tcStructType)
            return 0;
          else
            return 1;
        default:
          return 0;
      }
    }
    private void PouProperties ()
    {
      FormProperties dlg = new FormProperties ();
      // The dialog receives the same propPOU object, not a copy.
      dlg.prop = propPOU; // carefull!

      // Show test dialog as a modal dialog and determine if DialogResult = OK.
      if (dlg.ShowDialog () == DialogResult.OK)
      {
        // Brushes are rebuilt only when the dialog returns OK, but the layout is recalculated and
        // redrawn in every case.
        stepBrush = new SolidBrush (propPOU.normalStepColor);
        normalStepBrush = new SolidBrush (propPOU.normalStepColor);
        activeStepBrush = new SolidBrush (propPOU.activeStepColor);
        errorStepBrush = new SolidBrush (propPOU.errorStepColor);

        normalActionBrush = new SolidBrush (propPOU.normalActionColor);
        activeActionBrush = new SolidBrush (propPOU.activeActionColor);
        errorActionBrush = new SolidBrush (propPOU.errorActionColor);

        jumpBrush = new SolidBrush (propPOU.normalStepColor);
      }
      // redraw diagram
      RecalculateNodeSize (tree);
      RecalcDiagram (tree);
      pictureBox1.Refresh ();
    }

    private void propertiesToolStripMenuItem_Click (object sender, EventArgs e)
    {
      PouProperties ();
    }
    // redo undo
    private void AddToUndo ()
    {
      // Marks the form modified and runs ActionsFromGridView2 before the snapshot, so undo records
      // extActions as they stand after that call, together with the tree and the selection.
      isModified = true;
      Modified = true;
      ActionsFromGridView2 ();
      undo.AddToLists (tree, selBox, extActions);
    }
    /// <summary>
    /// MakeUndo2 swaps tree and extActions through ref. The selection is then rebuilt from the
    /// stored corner points, and the grid is refilled with stored indices (sort false). Any
    /// exception during this is caught and shown as a message with a beep.
    /// </summary>
    private void WykonajUndo ()
    {
      try
      {
        // wykonaj undo jesli mozna
        if (undo.MakeUndo2 (ref tree, ref extActions))
        {
          int index = undo.index;

          SelectedNode1 = selBox.Begin (tree, undo.x1, undo.y1);
          SelectedNode1 = selBox.End (SelectedNode1, undo.x2, undo.y2);

          pictureBox1.Refresh ();
          actionsToGridView (false);
        }
        else
          MessageBox.Show (Resources.Strings.UndoUnavailable);
      }
      catch
      {
        SystemSounds.Beep.Play ();
        MessageBox.Show (Resources.Strings.UnavailableOperation, Resources.Strings.Undo,
                         MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      }
    }
    /// <summary>
    /// Mirrors WykonajUndo with MakeRedo: tree and extActions are replaced through ref, then the
    /// selection and the actions grid are restored the same way; any exception gives a beep and a
    /// message.
    /// </summary>
    private void WykonajRedo ()
    {
      try
      {
        // wykonaj redo jesli mozna
        if (undo.MakeRedo (ref tree, ref extActions))
        {
          int index = undo.index;
          int count = undo.list.Count - 1;

          SelectedNode1 = selBox.Begin (tree, undo.x1, undo.y1);
          SelectedNode1 = selBox.End (SelectedNode1, undo.x2, undo.y2);

          pictureBox1.Refresh ();
          actionsToGridView (false);
        }
        else
          MessageBox.Show (string.Format (Resources.Strings.Unavailable, Resources.Strings.Redo));
      }
      catch
      {
        SystemSounds.Beep.Play ();
        MessageBox.Show (Resources.Strings.UnavailableOperation, Resources.Strings.Redo,
                         MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      }
    }
    #region PelleRa interface
    /// <summary>
    /// Locking saves the current diagram to the host after the base class has handled the lock.
    /// Unlocking saves nothing.
    /// </summary>
    public override void LockContents (bool Lock_Unlock)
    {
      base.LockContents (Lock_Unlock);
      if (Lock_Unlock)
      {
        StoreDataToMaster ();
      }
    }

    /// <summary>
    /// Loads the editor from the host's stored data. With no DisplayElement it warns, customData
    /// stays null, and an empty diagram is created. Stored text is parsed with LoadXml, which
    /// throws on malformed XML, and the result of ReadXMLSFCData is not checked. Afterwards it
    /// makes sure the SFC_blocks library is imported, fills the type list, and marks only new
    /// elements as modified. It always returns true.
    /// </summary>
    public override bool LoadDataFromMaster ()
    {
      ICPDevAppMainWindow MDIParent = MdiParent as ICPDevAppMainWindow;
      string customData = null;
      if (DisplayElement == null)
      {
        MDIParent.ReportMessage (new Message (Message.mnType.WARNING, "<Internal> Editor without item"));
      }
      else
      {
        customData = MDIParent.GetCustomEditorData (DisplayElement);
      }

      UpdateTitle ();

      if (fNewElement || string.IsNullOrEmpty (customData))
      {
        LoadEmptyDiagram ();
        RecalculateNodeSize (tree);
      }
      else
      {
        XmlDocument newXML = new XmlDocument ();
        newXML.LoadXml (customData);

        // odczytaj drzewo
        ReadXMLSFCData (ref tree, newXML);
        // zaktualizuj referencje
        StepActionCrossRefNode (tree);
        // update data
        RecalculateNodeSize (tree);
        // dodaj pierwszy stan do undo
        selBox = new SelBox (tree);
        // The first selection uses tree.Nodes[0] for both ends, so the loaded tree must have at
        // least one child under the root.
        selBox.boxNode = tree;
        selBox.Node1 = tree.Nodes[0];
        selBox.Node2 = tree.Nodes[0];
        RecalcDiagram (tree);
        // Recording the loaded state also sets isModified and Modified; Modified is set again at
        // the end of the method.
        AddToUndo ();
        pictureBox1.Refresh ();
      }

      CPD_Project prj = MasterProject as CPD_Project;
      bool packageFound = false;
      // Looks for the library by name among the imported packages; it is loaded and added only
      // when it is absent, so repeated loads do not add it again.
      for (int i = 0; i < prj.ImpLibs.ImpPkgList.Count; ++i)
      {
        if (prj.ImpLibs.ImpPkgList[i].Nazwa == "SFC_blocks")
        {
          packageFound = true;
          break;
        }
      }
      if (!packageFound)
      {
        STPackage tmpLib = new STPackage ();
        if (tmpLib.LoadBrowseAppLibrary
          (PelleRaBridge.MDIParent.UnfoldApplicationVariable
          ("$LibDir" + Path.DirectorySeparatorChar + "SFC_blocks.lcp")) &&
          prj.AddOrUpdateLib (tmpLib))
        {
          // The project is flagged modified and the window tree is notified only when both loading
          // and adding the library succeed.
          prj.SetModifiedFlag (true);
          PelleRaBridge.MDIParent.NotifyWindowTreeProjectChange (prj); // force update
        }
      }
      varTypeList ();
      Modified = fNewElement;
      return true;
    }

    /// <summary>
    /// Sets the window title from fContentType. For a program (1) it also removes tabPage2 to
    /// tabPage4 from their tab control. The Parent checks make repeat calls harmless, because a
    /// removed page no longer has a parent. Any other value leaves the title unchanged.
    /// </summary>
    private void UpdateTitle ()
    {
      switch (fContentType)
      {
        case 1:
          Text = string.Format ("{0}.{1} :: program (SFC)", fProjectName, ContentName);
          TabControl tab = tabPage2.Parent as TabControl;
          if (tab != null)
          {
            tab.TabPages.Remove (tabPage2);
          }
          tab = tabPage3.Parent as TabControl;
          if (tab != null)
          {
            tab.TabPages.Remove (tabPage3);
          }
          tab = tabPage4.Parent as TabControl;
          if (tab != null)
          {
            tab.TabPages.Remove (tabPage4);
          }
          break;
        case 2:
          Text = string.Format ("{0}.{1} :: function (SFC)", fProjectName, ContentName);
          break;
        case 3:
          Text = string.Format ("{0}.{1} :: function block (SFC)", fProjectName, ContentName);
          break;
      }
    }

    /// <summary>
    /// Saves in this order: CodeGen fills outputCode and mr, the tree document is serialised to a
    /// string and stored as the element's custom data, the modified flags are cleared, and then the
    /// generated ST text is handed to the host before the base class finishes.
    /// </summary>
    public override bool StoreDataToMaster ()
    {
      ICPDevAppMainWindow MDIParent = MdiParent as ICPDevAppMainWindow;

      CodeGen (tree, out outputCode, out mr);

      // store data in xml format - class version
      XmlDocument newXML = CreateXmlSfcTreeDocument ();
      using (StringWriter sw = new StringWriter ())
      using (XmlWriter xw = XmlWriter.Create (sw))
      {
        // Write and load XML
        newXML.Save (xw);
        MDIParent.SetCustomEditorData (DisplayElement, sw.ToString ());
      }

      isModified = false;
      Modified = false;
      MDIParent.SetSTTextForObject (DisplayElement, outputCode);

      return base.StoreDataToMaster ();
    }

    /// <summary>
    /// Stores the project name, content name, content type and new-element flag, then refreshes the
    /// title even when the content is not accepted. It returns true only for LanguageCode 5 with
    /// ContentType 1 or 3, so type 2 returns false.
    /// </summary>
    public override bool SetupContent (int LanguageCode, string ProjectName, string ContentName,
                                   int ContentType, bool NewElement)
    {
      fProjectName = ProjectName;
      base.ContentName = ContentName;
      fContentType = ContentType;
      fNewElement = NewElement;
      // also when set up again on a renamed item
      UpdateTitle ();
      return (LanguageCode == 5) && (ContentType == 3 || ContentType == 1);
    }

    #endregion
  }
}
