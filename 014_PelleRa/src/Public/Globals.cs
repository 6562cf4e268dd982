/*
 * Plain data holders with public fields or pass-through properties and no logic of their own: an
 * XML string paired with STCode text, a record naming an editor and a compiler by assembly module
 * and class names, and a menu entry with its click handler.
 */
using System;
using System.Windows.Forms;


namespace PelleRa.Public
{
    public class EmbeddedEditorData
    {
        private string _xmlString;
        private string _stCode;

        public EmbeddedEditorData() { }

        /// <summary>
        /// Both values pass through the properties and are stored as given, so null stays null.
        /// </summary>
        public EmbeddedEditorData(string xmlString, string stCode)
        {
            this.XmlString = xmlString;
            this.STCode = stCode;
        }

        public string XmlString
        {
            get { return _xmlString; }
            set { _xmlString = value; }
        }

        public string STCode
        {
            get { return _stCode; }
            set { _stCode = value; }
        }
    }

    public class PelleRaLangEditorCompiler
    {
        public int SupportedLanguageID;
        public string PelleRaEditorGUID;
        public string EditorAssemblyModuleName;
        public string EditorAssemblyClassName;
        public string DisplayName;
        public string CompilerAssemblyModuleName;
        public string CompilerAssemblyClassName;

        public PelleRaLangEditorCompiler() { }
    }

    public class UserMenuItem
    {
        public string MenuTitle;
        public string MenuHint;
        public EventHandler OnClick;
        public object MenuTag;
        /// <summary>
        /// InsertedMenu is a public field that nothing in this file sets.
        /// </summary>
        public ToolStripMenuItem InsertedMenu;

        public UserMenuItem() { }
    }
}
