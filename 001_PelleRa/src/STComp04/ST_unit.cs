/*
 * Defines the program, function block and variable objects of a Structured Text project tree, plus
 * an abstract base for types. Each can copy itself from a source of the same class, build a debug
 * string, write its own XML element and read one back, open a modal property dialog, and add or
 * refresh its node in a Windows Forms tree view. In each writer and reader, LName is written from
 * Nazwa and read back into LNazwa. When the inherited CrFrXMLSrc flag is set, both the writer and
 * the reader do nothing. A variable's VarVisibility bit set drives its declaration text, whether a
 * function block treats it as a parameter, and how its address rows appear in the tree.
 */
namespace PelleRa.STComp04 {
    using PelleRa.CPD_Objects;
    using PelleRa.Public;
    using PelleRa.SADlg;
    using PelleRa.TreeItems;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// Program unit built on STBinder. It keeps a members list, an init instruction list and an
    /// implementation instruction list. Its XML element carries the name, the source text, an INFO
    /// child, and the serialized members and implementation.
    /// </summary>
    public class STProgram : STBinder
    {
        /// <summary>
        /// Implementation instruction list. DumpData dumps it after the init code, and
        /// SetDataToXmlSrc writes it after the members.
        /// </summary>
        public VMInstrList CodeImplementation;

        /// <summary>
        /// Creates every list up front, because DumpData, GetMember and SetDataToXmlSrc use
        /// Members, InitCode and CodeImplementation without null tests.
        /// </summary>
        public STProgram()
        {
            this.InitCode = new VMInstrList();
            this.Members = new IdentifierList();
            this.Members.InternalListName = "Identyfikatory lokalne";
            // Marks the category as program; SelectParameterList in STFunctionBlock shows TypeCat
            // being used to tell member kinds apart.
            this.TypeCat = STTypeCat.tcProgram;
            this.CodeImplementation = new VMInstrList();
            // Source text starts empty rather than null.
            this.PhysCodeKbd = string.Empty;
        }

        /// <summary>
        /// The class check runs before base.Assign, so a source of another class throws and leaves
        /// this object untouched. The base copies the common fields and Flags goes only to it;
        /// CodeImplementation is the one field taken here.
        /// </summary>
        public override void Assign(CPD_Objs src, int Flags)
        {
            STProgram program = src as STProgram;
            if (program == null)
            {
                throw new Exception("Try to assign non STProgram to STProgram");
            }
            base.Assign(src, Flags);
            this.CodeImplementation = program.CodeImplementation;
        }

        /// <summary>
        /// Debug text: the name, each member's DumpData between &lt;*&gt; markers, then the init
        /// code and implementation dumps, each also wrapped. With no members the member section is
        /// empty, giving "P : program; members: ; init code: &lt;*&gt;\n…".
        /// </summary>
        public override string DumpData()
        {
            StringBuilder builder = new StringBuilder(this.Nazwa);
            builder.Append(" : program; members: ");
            foreach (STIdentificator identificator in this.Members.Lista)
            {
                builder.Append("<*>");
                builder.Append(identificator.DumpData());
                builder.Append("<*>\n");
            }
            builder.Append("; init code: <*>\n");
            builder.Append(this.InitCode.DumpData());
            builder.Append("<*>; implement: <*>\n");
            builder.Append(this.CodeImplementation.DumpData());
            builder.Append("<*>;");
            return builder.ToString();
        }

        /// <summary>
        /// Linear search of Members by LNazwa, case-insensitive under the current culture. The
        /// first match wins, so with duplicate names later entries are never returned, and null
        /// means no match. LinkLevel has no effect here, unlike STFunctionBlock.GetMember.
        /// </summary>
        public override STIdentificator GetMember(string LName, bool LinkLevel)
        {
            for (int index = 0; index < this.Members.Lista.Count; index++)
            {
                STIdentificator identificator = this.Members.Lista[index];
                if (identificator.LNazwa.Equals(LName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return identificator;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false and changes nothing when CrFrXMLSrc is set or the element is not named
        /// PROGRAM; the name comparison is case-sensitive. Otherwise only the LName attribute and
        /// the SRC_CODE text are taken from the element.
        /// </summary>
        public override bool GetDataFromXmlSrc(XmlDocument doc, XmlElement elm, int Flags)
        {
            if (base.CrFrXMLSrc)
            {
                return false;
            }
            if (elm.Name.Equals("PROGRAM"))
            {
                // XmlElement.GetAttribute returns an empty string, not null, when the attribute is
                // missing.
                this.LNazwa = elm.GetAttribute("LName");
                // Only direct children are scanned, and text or comment nodes fail the cast. If
                // several SRC_CODE elements exist, the last one's text is kept.
                foreach (XmlNode node in elm.ChildNodes)
                {
                    XmlElement element = node as XmlElement;
                    if ((element != null) && (element.Name == "SRC_CODE"))
                    {
                        this.PhysCodeKbd = CPD_Objs.ExtractTextContent(element);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Class identifier 3, the same number UpdateNodes passes as this node's icon index.
        /// </summary>
        public override int ReturnClassID() => 
            3;

        /// <summary>
        /// Same main-form context menu that STFunctionBlock returns.
        /// </summary>
        public override ContextMenuStrip ReturnPopupMenu() => 
            Program.MainForm.pmPropertyCtx;

        /// <summary>
        /// Opens the program dialog modally on this object and returns how the dialog was closed.
        /// </summary>
        public override DialogResult ShowPropPage(Form parent) => 
            new CPD_ProgramForm { Item = this }.ShowDialog(parent);

        /// <summary>
        /// Writes a PROGRAM element with LName and PName attributes and an SRC_CODE child holding
        /// the source as CDATA. It then adds an INFO child, followed by the members and the
        /// implementation list as further children. It returns null without writing anything when
        /// CrFrXMLSrc is set.
        /// </summary>
        public override XmlElement SetDataToXmlSrc(XmlDocument doc, XmlElement parent)
        {
            if (base.CrFrXMLSrc)
            {
                return null;
            }
            XmlElement newChild = doc.CreateElement("PROGRAM");
            XmlAttribute node = doc.CreateAttribute("LName");
            // Taken from Nazwa, while GetDataFromXmlSrc reads this attribute back into LNazwa.
            node.Value = this.Nazwa;
            newChild.Attributes.Append(node);
            node = doc.CreateAttribute("PName");
            node.Value = base.PNazwa;
            newChild.Attributes.Append(node);
            XmlElement elm = doc.CreateElement("SRC_CODE");
            XmlCDataSection section1 = CPD_Objs.CreateCDataSection(doc, elm, this.PhysCodeKbd);
            elm.AppendChild(section1);
            newChild.AppendChild(elm);
            elm = doc.CreateElement("INFO");
            node = doc.CreateAttribute("AllocBytes");
            // AllocBytes is stored as its ToString text.
            node.Value = this.AllocBytes.ToString();
            elm.Attributes.Append(node);
            node = doc.CreateAttribute("DotSep");
            elm.Attributes.Append(node);
            node = doc.CreateAttribute("AllowSqrBrk");
            elm.Attributes.Append(node);
            newChild.AppendChild(elm);
            // Members are written before the implementation list, so the child order is SRC_CODE,
            // INFO, members, then implementation.
            this.Members.SetDataToXmlSrc(doc, newChild);
            this.CodeImplementation.SetDataToXmlSrc(doc, newChild);
            // With no parent the element becomes the document root. XmlDocument accepts only one
            // root element, so this path works only on a document that has none yet.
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

        /// <summary>
        /// With IsUpdate, the given node itself is rewritten: text, icon, tag and context menu.
        /// Otherwise a new child node is added under Parent with the same settings. Disabled items
        /// get the negated icon index, -3 instead of 3. Kolekcja is not used.
        /// </summary>
        public override void UpdateNodes(TreeNodeCollection Kolekcja, TreeNode Parent, bool IsUpdate)
        {
            if (IsUpdate)
            {
                Parent.Text = this.LNazwa;
                if (this.DisabledItem)
                {
                    CPD_Objs.SetIconsForNode(Parent, -3);
                }
                else
                {
                    CPD_Objs.SetIconsForNode(Parent, 3);
                }
                Parent.Tag = this;
                Parent.ContextMenuStrip = this.ReturnPopupMenu();
            }
            else
            {
                TreeNode node = Parent.Nodes.Add(this.LNazwa);
                if (this.DisabledItem)
                {
                    CPD_Objs.SetIconsForNode(node, -3);
                }
                else
                {
                    CPD_Objs.SetIconsForNode(node, 3);
                }
                node.Tag = this;
                node.ContextMenuStrip = this.ReturnPopupMenu();
            }
        }
    }

    /// <summary>
    /// Abstract base for type identifiers. In this code it adds three public fields and fixes the
    /// class identifier at 7.
    /// </summary>
    public abstract class STAbstractType : STIdentificator
    {
        public bool Constrained;
        public string InitVal;
        public bool IsUsedInProject;

        protected STAbstractType()
        {
        }

        public override int ReturnClassID() => 
            7;
    }

    /// <summary>
    /// A single variable. Its VarVisibility bits decide the declaration keywords, whether a
    /// function block counts it as a parameter, and whether its address comes from the project's
    /// hardware map.
    /// </summary>
    public class STVariable : STIdentificator
    {
        /// <summary>
        /// Bits of VarVisibility. This code tests them through literal masks: 1, 4, 8 and 0x4000 in
        /// CreateSTDeclaration, 8 in IsLocated, and 0x70 and 0x8070 in STFunctionBlock.
        /// </summary>
        public const int vvRetain = 1;
        public const int vvAbsolute = 2;
        public const int vvConstant = 4;
        public const int vvHardware = 8;
        public const int vvInpFunPar = 0x10;
        public const int vvOutFunPar = 0x20;
        public const int vvInOutFunPar = 0x40;
        public const int vvVarProcs = 0x80;
        public const int vvImmgcLabel = 0x100;
        public const int vvImmrcLabel = 0x200;
        public const int vvImmgdLabel = 0x400;
        public const int vvImmrdLabel = 0x800;
        public const int vvImmSized = 0x1000;
        public const int vvImmAnySize = 0x2000;
        public const int vvGlobal = 0x4000;
        public const int vvOptionalInputParam = 0x8000;
        public const int vvFunctionReturnField = 0x10000;
        public const int vvGlobalShadow = 0x20000;
        public const int vvShadowOnlyRead = 0x40000;
        public const int vvShadowOnlyWrite = 0x80000;
        public const int vvChannelVariable = 0x800000;
        /// <summary>
        /// Type name as text. Declarations, XML and the tree show this string; VarType is read only
        /// by DumpData and Assign.
        /// </summary>
        public string VarTypeAsString;
        public STAbstractType VarType;
        public bool HasInitValue;
        public string InitValue;
        /// <summary>
        /// Combination of the vv bits above, stored in XML as eight hex digits.
        /// </summary>
        public int VarVisibility;
        /// <summary>
        /// Location text passed to the hardware map lookup. It is also shown in the user address
        /// row when the variable is located.
        /// </summary>
        public string VarLocDescr;
        public int Reserved1;

        /// <summary>
        /// Throws before any copying when the source is not an STVariable. After the copy, VarType
        /// refers to the same type object as the source's.
        /// </summary>
        public override void Assign(CPD_Objs src, int Flags)
        {
            STVariable variable = src as STVariable;
            if (variable == null)
            {
                throw new Exception("Try to assign non STVariable to STVariable");
            }
            base.Assign(src, Flags);
            this.InitValue = variable.InitValue;
            this.HasInitValue = variable.HasInitValue;
            this.VarLocDescr = variable.VarLocDescr;
            this.Reserved1 = variable.Reserved1;
            this.VarType = variable.VarType;
            this.VarTypeAsString = variable.VarTypeAsString;
            this.VarVisibility = variable.VarVisibility;
        }

        /// <summary>
        /// Builds a one-variable declaration block. For example, VarVisibility 0x4005 with Nazwa x,
        /// type INT, HasInitValue true and InitValue 5 goes through three tests: 0x4000 gives
        /// VAR_GLOBAL, 4 gives CONSTANT, and 8 is clear, so there is no AT. The result is
        /// "VAR_GLOBAL CONSTANT \r\nx : INT := 5;\r\nEND_VAR\r\n".
        /// </summary>
        public override string CreateSTDeclaration()
        {
            StringBuilder builder = new StringBuilder();
            if ((this.VarVisibility & 0x4000) != 0)
            {
                builder.Append("VAR_GLOBAL ");
            }
            else
            {
                builder.Append("VAR ");
            }
            // CONSTANT takes precedence over RETAIN: with both bits set (value 5), only CONSTANT
            // is written.
            if ((this.VarVisibility & 4) != 0)
            {
                builder.Append("CONSTANT ");
            }
            else if ((this.VarVisibility & 1) != 0)
            {
                builder.Append("RETAIN ");
            }
            builder.Append("\r\n");
            builder.Append(this.Nazwa);
            // Bit 8 adds an AT clause from MemLocCalc.CodeDeclare, so MemLocCalc must be non-null
            // whenever that bit is set, or this access throws.
            if ((this.VarVisibility & 8) != 0)
            {
                builder.Append(" AT ");
                builder.Append(base.MemLocCalc.CodeDeclare);
            }
            builder.Append(" : ");
            builder.Append(this.VarTypeAsString);
            // The init part appears only when HasInitValue is true, and InitValue is appended
            // verbatim.
            builder.Append(this.HasInitValue ? " := " + this.InitValue : string.Empty);
            builder.Append(";");
            builder.Append("\r\nEND_VAR\r\n");
            return builder.ToString();
        }

        /// <summary>
        /// Debug text. VarVisibility is shown as eight hex digits, so 0x4005 prints as 00004005.
        /// The location part appears only when MemLocCalc is set.
        /// </summary>
        public override string DumpData()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(base.PNazwa);
            builder.Append(": zmienna; typ: ");
            if (this.VarType != null)
            {
                builder.Append(this.VarType.PNazwa);
            }
            else
            {
                builder.Append("null");
            }
            builder.Append("; Alok.pam: ");
            builder.Append(base.AllocBytes);
            builder.Append("; XML-Src: ");
            builder.Append(base.CrFrXMLSrc);
            builder.Append("; InitVal: <*>");
            builder.Append(this.InitValue);
            builder.Append("<*>; Widoczność: ");
            builder.AppendFormat("{0:X08}", this.VarVisibility);
            builder.Append("; ");
            if (base.MemLocCalc != null)
            {
                builder.Append("Lokalizacja: <*> L.Offset: ");
                builder.Append(base.MemLocCalc.OffsetVaue);
                builder.Append("; <*>;");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes a VARIABLE element with LName, PName, Flags and Type attributes and a CODE child
        /// holding the source as CDATA. It returns null without writing when CrFrXMLSrc is set.
        /// </summary>
        public override XmlElement SetDataToXmlSrc(XmlDocument doc, XmlElement parent)
        {
            if (base.CrFrXMLSrc)
            {
                return null;
            }
            XmlElement newChild = doc.CreateElement("VARIABLE");
            XmlAttribute node = doc.CreateAttribute("LName");
            node.Value = this.Nazwa;
            newChild.Attributes.Append(node);
            node = doc.CreateAttribute("PName");
            node.Value = base.PNazwa;
            newChild.Attributes.Append(node);
            node = doc.CreateAttribute("Flags");
            // Eight uppercase hex digits, which GetDataFromXmlSrc parses back in base 16. For
            // example, 0x4005 goes out as 00004005 and comes back as 16389.
            node.Value = string.Format("{0:X08}", this.VarVisibility);
            newChild.Attributes.Append(node);
            node = doc.CreateAttribute("Type");
            node.Value = this.VarTypeAsString;
            newChild.Attributes.Append(node);
            XmlElement elm = doc.CreateElement("CODE");
            elm.AppendChild(CPD_Objs.CreateCDataSection(doc, elm, this.PhysCodeKbd));
            newChild.AppendChild(elm);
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

        /// <summary>
        /// Returns false and changes nothing when CrFrXMLSrc is set or the element is not named
        /// VARIABLE. Otherwise it restores the name, flags, type text and source.
        /// </summary>
        public override bool GetDataFromXmlSrc(XmlDocument doc, XmlElement elm, int Flags)
        {
            if (base.CrFrXMLSrc)
            {
                return false;
            }
            if (elm.Name.Equals("VARIABLE"))
            {
                this.LNazwa = elm.GetAttribute("LName");
                // Base-16 parse that matches the writer's hex format for Flags.
                this.VarVisibility = Convert.ToInt32(elm.GetAttribute("Flags"), 0x10);
                this.VarTypeAsString = elm.GetAttribute("Type");
                // Direct children only; if several CODE elements exist, the last one's text is
                // kept.
                foreach (XmlNode node in elm.ChildNodes)
                {
                    XmlElement element = node as XmlElement;
                    if ((element != null) && (element.Name == "CODE"))
                    {
                        base.PhysCodeKbd = CPD_Objs.ExtractTextContent(element);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bit 4, the same test that makes CreateSTDeclaration write CONSTANT.
        /// </summary>
        public bool IsConstant() => 
            ((this.VarVisibility & 4) != 0);

        /// <summary>
        /// Bit 8, the same bit that adds AT in CreateSTDeclaration. UpdateNodes asks the hardware
        /// map for the address of such variables.
        /// </summary>
        public bool IsLocated =>
            CPD_Objs.HasBitSet(this.VarVisibility, 8);

        /// <summary>
        /// Class identifier 6, also used as the variable's icon index.
        /// </summary>
        public override int ReturnClassID() => 
            6;

        public override ContextMenuStrip ReturnPopupMenu() => 
            Program.MainForm.pmSingleGlobVarCtx;

        /// <summary>
        /// Walks the ParentCPD_Objs chain upward and stops at the first STPackage or at a null
        /// parent. The dialog gets DisableOKKey true exactly when some ancestor is an STPackage.
        /// </summary>
        public override DialogResult ShowPropPage(Form parent)
        {
            bool flag = false;
            if (base.ParentCPD_Objs != null)
            {
                for (CPD_Objs objs = base.ParentCPD_Objs; objs != null; objs = objs.ParentCPD_Objs)
                {
                    if (objs is STPackage)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            return this.ShowPropPage(parent, flag);
        }

        /// <summary>
        /// DisableFeatures receives the flag before the modal dialog is shown.
        /// </summary>
        public DialogResult ShowPropPage(Form Parent, bool DisableOKKey)
        {
            CPD_VariableForm form1 = new CPD_VariableForm();
            form1.Item = this;
            form1.DisableFeatures(DisableOKKey);
            return form1.ShowDialog(Parent);
        }

        /// <summary>
        /// Shows the variable as a tree node with optional detail rows chosen by the bits of
        /// Global.VarContainerFlags. Bit 1 adds the type, 2 the decimal address, 4 the user
        /// address, 0x10 the hex address and 8 the user comment, placed in that order. Rows are
        /// built only when the direct parent object is a CPD_Project. With IsUpdate, the existing
        /// node and its children are reused by position; otherwise a fresh node and fresh rows are
        /// added.
        /// </summary>
        public override void UpdateNodes(TreeNodeCollection Kolekcja, TreeNode Parent, bool IsUpdate)
        {
            if (IsUpdate)
            {
                Parent.Text = this.LNazwa;
                if (this.DisabledItem)
                {
                    CPD_Objs.SetIconsForNode(Parent, -6);
                }
                else
                {
                    CPD_Objs.SetIconsForNode(Parent, 6);
                }
                Parent.Tag = this;
                Parent.ContextMenuStrip = this.ReturnPopupMenu();
                // The second argument, 15, is passed as the default value; with 15, bits 1, 2, 4
                // and 8 are on and the hex row is off.
                int configInt = ConfigManager.DefaultUsr.ReadConfigInt("Global.VarContainerFlags", 15);
                // Counts the rows produced so far and also gives the position of the next child to
                // reuse.
                int index = 0;
                // A value of zero turns every row off, so all existing children of the node are
                // removed.
                if (configInt == 0)
                {
                    Parent.Nodes.Clear();
                }
                else
                {
                    CPD_Project project = base.ParentCPD_Objs as CPD_Project;
                    if ((base.ParentCPD_Objs != null) && (project != null))
                    {
                        TreeNode node;
                        if (CPD_Objs.HasBitSet(configInt, 1))
                        {
                            // Reuses the child at this position if there is one, otherwise appends
                            // a blank node and fills it.
                            if (index < Parent.Nodes.Count)
                            {
                                node = Parent.Nodes[index];
                            }
                            else
                            {
                                node = Parent.Nodes.Add(string.Empty);
                            }
                            node.Text = string.Format(PelleRaShared.TreeViewVariableType, this.VarTypeAsString);
                            node.Tag = null;
                            CPD_Objs.SetIconsForNode(node, 14);
                            index++;
                        }
                        if (CPD_Objs.HasBitSet(configInt, 2))
                        {
                            int address;
                            bool found;
                            string message;
                            if (index < Parent.Nodes.Count)
                            {
                                node = Parent.Nodes[index];
                            }
                            else
                            {
                                node = Parent.Nodes.Add(string.Empty);
                            }
                            // Located variables get their address from the hardware map. A
                            // variable with no MemLocCalc shows (auto); otherwise its offset
                            // appears in parentheses, for example (26).
                            if (this.IsLocated)
                            {
                                // For a located variable the address comes from the hardware map.
                                // When found, a non-empty message is a warning reported to the main
                                // form; when not found, message is shown as the node text in place of
                                // an address.
                                address = project.fProjectParserUpdater.SeeHardwareMap(this.VarLocDescr, out found, out message);
                                if (found)
                                {
                                    node.Text = string.Format(PelleRaShared.TreeViewVariableDecimalAddress, address);
                                    if (!string.IsNullOrEmpty(message))
                                    {
                                        Program.MainForm.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnWarn, message));
                                    }
                                }
                                else
                                {
                                    node.Text = message;
                                }
                            }
                            else if (base.MemLocCalc == null)
                            {
                                node.Text = string.Format(PelleRaShared.TreeViewVariableDecimalAddress, "(auto)");
                            }
                            else
                            {
                                node.Text = string.Format(PelleRaShared.TreeViewVariableDecimalAddress, string.Format("({0})", base.MemLocCalc.OffsetVaue));
                            }
                            node.Tag = null;
                            CPD_Objs.SetIconsForNode(node, 0x12);
                            index++;
                        }
                        if (CPD_Objs.HasBitSet(configInt, 4))
                        {
                            if (index < Parent.Nodes.Count)
                            {
                                node = Parent.Nodes[index];
                            }
                            else
                            {
                                node = Parent.Nodes.Add(string.Empty);
                            }
                            // Shows the raw VarLocDescr for a located variable and (auto)
                            // otherwise.
                            node.Text = string.Format(PelleRaShared.TreeViewVariableUsrAddress, this.IsLocated ? this.VarLocDescr : "(auto)");
                            node.Tag = null;
                            CPD_Objs.SetIconsForNode(node, 0x10);
                            index++;
                        }
                        // Uses the same lookups as the decimal row, but the found address is
                        // passed to IntToHex with 4. Non-located offsets use the X04 format, so an
                        // integer offset of 26 shows as (001A).
                        if (CPD_Objs.HasBitSet(configInt, 0x10))
                        {
                            string hexAddress;
                            bool found;
                            string message;
                            if (index < Parent.Nodes.Count)
                            {
                                node = Parent.Nodes[index];
                            }
                            else
                            {
                                node = Parent.Nodes.Add(string.Empty);
                            }
                            if (this.IsLocated)
                            {
                                hexAddress = STUtils.IntToHex(project.fProjectParserUpdater.SeeHardwareMap(this.VarLocDescr, out found, out message), 4);
                                if (found)
                                {
                                    node.Text = string.Format(PelleRaShared.TreeViewVariablePhysAddress, hexAddress);
                                    if (!string.IsNullOrEmpty(message))
                                    {
                                        Program.MainForm.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnWarn, message));
                                    }
                                }
                                else
                                {
                                    node.Text = message;
                                }
                            }
                            else if (base.MemLocCalc == null)
                            {
                                node.Text = string.Format(PelleRaShared.TreeViewVariablePhysAddress, "(auto)");
                            }
                            else
                            {
                                node.Text = string.Format(PelleRaShared.TreeViewVariablePhysAddress, string.Format("({0:X04})", base.MemLocCalc.OffsetVaue));
                            }
                            node.Tag = null;
                            CPD_Objs.SetIconsForNode(node, 15);
                            index++;
                        }
                        // Comment row; it comes after the hex row even though its bit value is
                        // lower.
                        if (CPD_Objs.HasBitSet(configInt, 8))
                        {
                            if (index < Parent.Nodes.Count)
                            {
                                node = Parent.Nodes[index];
                            }
                            else
                            {
                                node = Parent.Nodes.Add(string.Empty);
                            }
                            node.Text = this.UserComment;
                            node.Tag = null;
                            CPD_Objs.SetIconsForNode(node, 0x11);
                            index++;
                        }
                        // Removes leftover children from an earlier, larger selection. For
                        // example, going from flags 0x1F to 15 rewrites four rows and the comment
                        // lands on the old hex row's position, so the fifth child is removed.
                        while (index < Parent.Nodes.Count)
                        {
                            Parent.Nodes.RemoveAt(index);
                        }
                    }
                }
            }
            else
            {
                // New node gets the same text, icon, tag and menu as in the update branch. Its
                // detail rows are then appended beneath it in the same order.
                TreeNode varNode = Parent.Nodes.Add(this.LNazwa);
                if (this.DisabledItem)
                {
                    CPD_Objs.SetIconsForNode(varNode, -6);
                }
                else
                {
                    CPD_Objs.SetIconsForNode(varNode, 6);
                }
                varNode.Tag = this;
                varNode.ContextMenuStrip = this.ReturnPopupMenu();
                int configInt = ConfigManager.DefaultUsr.ReadConfigInt("Global.VarContainerFlags", 15);
                CPD_Project project = base.ParentCPD_Objs as CPD_Project;
                // Rows are added only when the flags are non-zero and the direct parent is a
                // CPD_Project.
                if ((configInt != 0) && ((base.ParentCPD_Objs != null) && (project != null)))
                {
                    if (CPD_Objs.HasBitSet(configInt, 1))
                    {
                        TreeNode node = varNode.Nodes.Add(string.Format(PelleRaShared.TreeViewVariableType, this.VarTypeAsString));
                        node.Tag = null;
                        CPD_Objs.SetIconsForNode(node, 14);
                    }
                    if (CPD_Objs.HasBitSet(configInt, 2))
                    {
                        bool found;
                        string message;
                        TreeNode node = varNode.Nodes.Add(string.Empty);
                        if (this.IsLocated)
                        {
                            // Same rule as the decimal row in the update branch.
                            int address = project.fProjectParserUpdater.SeeHardwareMap(this.VarLocDescr, out found, out message);
                            if (found)
                            {
                                node.Text = string.Format(PelleRaShared.TreeViewVariableDecimalAddress, address);
                                if (!string.IsNullOrEmpty(message))
                                {
                                    Program.MainForm.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnWarn, message));
                                }
                            }
                            else
                            {
                                node.Text = message;
                            }
                        }
                        else if (base.MemLocCalc == null)
                        {
                            node.Text = string.Format(PelleRaShared.TreeViewVariableDecimalAddress, "(auto)");
                        }
                        else
                        {
                            node.Text = string.Format(PelleRaShared.TreeViewVariableDecimalAddress, string.Format("({0})", base.MemLocCalc.OffsetVaue));
                        }
                        node.Tag = null;
                        CPD_Objs.SetIconsForNode(node, 0x12);
                    }
                    if (CPD_Objs.HasBitSet(configInt, 4))
                    {
                        TreeNode node = varNode.Nodes.Add(string.Format(PelleRaShared.TreeViewVariableUsrAddress, this.IsLocated ? this.VarLocDescr : "(auto)"));
                        node.Tag = null;
                        CPD_Objs.SetIconsForNode(node, 0x10);
                    }
                    if (CPD_Objs.HasBitSet(configInt, 0x10))
                    {
                        string hexAddress;
                        bool found;
                        string message;
                        TreeNode node = varNode.Nodes.Add(string.Empty);
                        if (this.IsLocated)
                        {
                            // Same lookup as the decimal row, with the result converted by
                            // IntToHex with 4.
                            hexAddress = STUtils.IntToHex(project.fProjectParserUpdater.SeeHardwareMap(this.VarLocDescr, out found, out message), 4);
                            if (found)
                            {
                                node.Text = string.Format(PelleRaShared.TreeViewVariablePhysAddress, hexAddress);
                                if (!string.IsNullOrEmpty(message))
                                {
                                    Program.MainForm.ReportMessage(new MessageNotifier(MessageNotifier.mnType.mnWarn, message));
                                }
                            }
                            else
                            {
                                node.Text = message;
                            }
                        }
                        else if (base.MemLocCalc == null)
                        {
                            node.Text = string.Format(PelleRaShared.TreeViewVariablePhysAddress, "(auto)");
                        }
                        else
                        {
                            node.Text = string.Format(PelleRaShared.TreeViewVariablePhysAddress, string.Format("({0:X04})", base.MemLocCalc.OffsetVaue));
                        }
                        node.Tag = null;
                        CPD_Objs.SetIconsForNode(node, 15);
                    }
                    if (CPD_Objs.HasBitSet(configInt, 8))
                    {
                        // The user comment text becomes the row text as it is.
                        TreeNode node = varNode.Nodes.Add(this.UserComment);
                        node.Tag = null;
                        CPD_Objs.SetIconsForNode(node, 0x11);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Function block unit. Its members list holds parameter variables marked by VarVisibility
    /// bits. It also has init and implementation instruction lists, and CommClass and CommLib
    /// strings that Assign copies.
    /// </summary>
    public class STFunctionBlock : STBinder
    {
        public string CommClass;
        public string CommLib;
        public VMInstrList CodeImplementation;

        /// <summary>
        /// All lists are created here because DumpData, GetMember and SelectParameterList read them
        /// without null tests.
        /// </summary>
        public STFunctionBlock()
        {
            this.TypeCat = STTypeCat.tcFunctionBlock;
            this.CodeImplementation = new VMInstrList();
            this.Members = new IdentifierList();
            this.InitCode = new VMInstrList();
        }

        /// <summary>
        /// Throws before any copying when the source is not an STFunctionBlock. Otherwise the base
        /// copies the common fields, then the two strings and the implementation list are taken.
        /// </summary>
        public override void Assign(CPD_Objs src, int Flags)
        {
            STFunctionBlock block = src as STFunctionBlock;
            if (block == null)
            {
                throw new Exception("Try to assign non STFunctionBlock to STFunctionBlock");
            }
            base.Assign(src, Flags);
            this.CommClass = block.CommClass;
            this.CommLib = block.CommLib;
            this.CodeImplementation = block.CodeImplementation;
        }

        /// <summary>
        /// Same layout as STProgram.DumpData, with a different label after the name.
        /// </summary>
        public override string DumpData()
        {
            StringBuilder builder = new StringBuilder(this.Nazwa);
            builder.Append(" : blok funkc; members: ");
            foreach (STIdentificator identificator in this.Members.Lista)
            {
                builder.Append("<*>");
                builder.Append(identificator.DumpData());
                builder.Append("<*>\n");
            }
            builder.Append("; init code: <*>\n");
            builder.Append(this.InitCode.DumpData());
            builder.Append("<*>; implement: <*>\n");
            builder.Append(this.CodeImplementation.DumpData());
            builder.Append("<*>;");
            return builder.ToString();
        }

        /// <summary>
        /// Finds the first member whose LNazwa matches case-insensitively. With LinkLevel, whatever
        /// was found is returned, including null. Without it, only a variable with an input, output
        /// or in-out bit (mask 0x70) is returned. So a member flagged 0x4000, or one that is not a
        /// variable, yields null.
        /// </summary>
        public override STIdentificator GetMember(string LName, bool LinkLevel)
        {
            int index = 0;
            STIdentificator identificator = null;
            // Ends at the end of the list or as soon as a match is stored; index stops advancing
            // once a match is found.
            while (!(index >= this.Members.Lista.Count || identificator != null))
            {
                STIdentificator snig = this.Members.Lista[index];
                if (snig.LNazwa.Equals(LName, StringComparison.CurrentCultureIgnoreCase))
                {
                    identificator = snig;
                }
                else
                {
                    index++;
                }
            }
            if (LinkLevel)
            {
                return identificator;
            }
            if (!(identificator is STVariable))
            {
                return null;
            }
            STVariable variable = identificator as STVariable;
            if ((variable.VarVisibility & 0x70) != 0)
            {
                return variable;
            }
            return null;
        }

        /// <summary>
        /// Returns false and changes nothing when CrFrXMLSrc is set or the element is not named
        /// FUNCTION_BLOCK. Otherwise it takes LName and the text of the last CODE child.
        /// </summary>
        public override bool GetDataFromXmlSrc(XmlDocument doc, XmlElement elm, int Flags)
        {
            if (base.CrFrXMLSrc)
            {
                return false;
            }
            if (elm.Name.Equals("FUNCTION_BLOCK"))
            {
                this.LNazwa = elm.GetAttribute("LName");
                foreach (XmlNode node in elm.ChildNodes)
                {
                    XmlElement element = node as XmlElement;
                    if ((element != null) && (element.Name == "CODE"))
                    {
                        base.PhysCodeKbd = CPD_Objs.ExtractTextContent(element);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Class identifier 4, also used as the icon index.
        /// </summary>
        public override int ReturnClassID() => 
            4;

        public override ContextMenuStrip ReturnPopupMenu() => 
            Program.MainForm.pmPropertyCtx;

        /// <summary>
        /// Returns the variable members whose VarVisibility shares any bit with vvParType masked to
        /// 0x8070, which covers input, output, in-out and optional input. For example, vvParType
        /// 0x0110 masks to 0x10 and picks variables flagged 0x10 or 0x8010. A vvParType with no bit
        /// inside the mask returns an empty list. The order follows Members.
        /// </summary>
        public List<STVariable> SelectParameterList(int vvParType)
        {
            int num = vvParType & 0x8070;
            List<STVariable> list = new List<STVariable>();
            foreach (STIdentificator identificator in this.Members.Lista)
            {
                // Both the category test and the cast must pass; a tcVariable member that is not
                // an STVariable is skipped.
                if (identificator.TypeCat == STTypeCat.tcVariable)
                {
                    STVariable item = identificator as STVariable;
                    if ((item != null) && ((item.VarVisibility & num) != 0))
                    {
                        list.Add(item);
                    }
                }
            }
            return list;
        }

        public override DialogResult ShowPropPage(Form parent) => 
            new CPD_FBlockForm { Item = this }.ShowDialog(parent);

        /// <summary>
        /// Writes a FUNCTION_BLOCK element with LName and PName attributes and a CODE child holding
        /// the source as CDATA. It returns null without writing when CrFrXMLSrc is set.
        /// </summary>
        public override XmlElement SetDataToXmlSrc(XmlDocument doc, XmlElement parent)
        {
            if (base.CrFrXMLSrc)
            {
                return null;
            }
            XmlElement newChild = doc.CreateElement("FUNCTION_BLOCK");
            XmlAttribute node = doc.CreateAttribute("LName");
            node.Value = this.Nazwa;
            newChild.Attributes.Append(node);
            node = doc.CreateAttribute("PName");
            node.Value = base.PNazwa;
            newChild.Attributes.Append(node);
            XmlElement elm = doc.CreateElement("CODE");
            XmlCDataSection section1 = CPD_Objs.CreateCDataSection(doc, elm, this.PhysCodeKbd);
            elm.AppendChild(section1);
            newChild.AppendChild(elm);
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

        /// <summary>
        /// Same scheme as STProgram.UpdateNodes, with icon 4, or -4 when disabled. No detail rows
        /// are built for a function block.
        /// </summary>
        public override void UpdateNodes(TreeNodeCollection Kolekcja, TreeNode Parent, bool IsUpdate)
        {
            if (IsUpdate)
            {
                Parent.Text = this.LNazwa;
                if (this.DisabledItem)
                {
                    CPD_Objs.SetIconsForNode(Parent, -4);
                }
                else
                {
                    CPD_Objs.SetIconsForNode(Parent, 4);
                }
                Parent.Tag = this;
                Parent.ContextMenuStrip = this.ReturnPopupMenu();
            }
            else
            {
                TreeNode node = Parent.Nodes.Add(this.LNazwa);
                if (this.DisabledItem)
                {
                    CPD_Objs.SetIconsForNode(node, -4);
                }
                else
                {
                    CPD_Objs.SetIconsForNode(node, 4);
                }
                node.Tag = this;
                node.ContextMenuStrip = this.ReturnPopupMenu();
            }
        }
    }
}
