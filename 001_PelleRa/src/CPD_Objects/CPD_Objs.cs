using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace PelleRa.CPD_Objects
{
    /// <summary>
    /// Base of every item of a project (programs, functions, variables, tasks, libraries): its tree
    /// node, properties dialog, popup menu and XML form. The XML and bit helpers come from the
    /// compiler's CPD_Objs.
    /// </summary>
    public class CPD_Objs : PelleRa.STComp05.CPD_Objs
    {
        public int dwSvdReserved;
        public int dwNonSvdReserved;
        public object ExtensionClass;
        public CPD_Objs ParentCPD_Objs;
        /// <summary>
        /// A disabled item stays in the project but is left out of the compilation.
        /// </summary>
        public bool DisabledItem;
        public int DefinedSourceLanguage;

        public void SetParentCPD_Object(CPD_Objs Parent) { ParentCPD_Objs = Parent; }
        public CPD_Objs GetParentCPD_Object() { return ParentCPD_Objs; }

        public virtual int ReturnClassID() { return 0; }
        public virtual void UpdateNodes(TreeNodeCollection Kolekcja, TreeNode Parent, bool IsUpdate) { }
        public virtual DialogResult ShowPropPage(Form parent) { return DialogResult.None; }
        public virtual ContextMenuStrip ReturnPopupMenu() { return null; }
        public virtual bool GetDataFromXmlSrc(XmlDocument doc, XmlElement elm, int Flags) { return false; }
        public virtual XmlElement SetDataToXmlSrc(XmlDocument doc, XmlElement parent) { return null; }
        public virtual void Assign(CPD_Objs src, int Flags) { }
        public virtual string CreateSTDeclaration() { return string.Empty; }

        /// <summary>
        /// Icon of the tree image list (MDIForm); a negative index shows the item as disabled.
        /// </summary>
        public static void SetIconsForNode(TreeNode Node, int IconIndex)
        {
            Node.ImageIndex = Node.SelectedImageIndex = Math.Abs(IconIndex);
            Node.ForeColor = IconIndex < 0 ? SystemColors.GrayText : Color.Empty;
        }
    }
}
