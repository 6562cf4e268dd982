/*
 * Opens an embedded code editor for an SFC step action. It scans the MDI parent's editor compilers
 * for the first whose language ID matches the action's language, creates that editor by assembly
 * and class name, and shows it as an MDI child seeded with the action's XML and ST code. Edits
 * flow back to the action through the change event.
 */
using System;
using PelleRa.Public;
using PelleRa.SFCEditor.Classes.Drawable;
using PelleRa.SFCEditor.Forms;
using System.Windows.Forms;

namespace PelleRa.SFCEditor.Classes
{
    /// <summary>
    /// Wrapper for opening editors
    /// </summary>
    public static class EditorsWrapper
    {
        /// <summary>
        /// Method preparing appropriate window and showing it
        /// </summary>
        /// <param name="action">Action which should be opened</param>
        public static void ShowEditorWindow(StepAction action)
        {
            // If no compiler matches the action's language, no window opens.
            foreach (PelleRaLangEditorCompiler lang in PelleRaBridge.MDIParent.PelleRaEditorCompilers())
            {
                if (lang.SupportedLanguageID == (int)action.Language)
                {
                    // A null module name falls back to the "PelleRa" assembly.
                    System.Runtime.Remoting.ObjectHandle objHandle = Activator.CreateInstance(lang.EditorAssemblyModuleName ?? "PelleRa", lang.EditorAssemblyClassName);
                    CPDIChild childWindow = objHandle.Unwrap() as CPDIChild;
                    childWindow.MdiParent = PelleRaBridge.MDIParent;
                    // The editor shares the master project of the form currently holding the SFC
                    // diagram.
                    childWindow.MasterProject = ((CPDIChild)PelleRaBridge.GetActiveFormWithSFCDiagram()).MasterProject;
                    childWindow.IsEmbeddedEditor = true;
                    childWindow.DisplayElement = new EmbeddedEditorData(action.XmlString, action.STCode);
                    // Copies the editor's current XML and ST code back into the action on every
                    // change, so the diagram keeps the latest edits.
                    childWindow.EmbeddedXMLStringChanged += (a,b) => { EmbeddedEditorData data = (EmbeddedEditorData)childWindow.DisplayElement; action.XmlString = data.XmlString; action.STCode = data.STCode; };
                    childWindow.LoadDataFromMaster();
                    childWindow.Show();
                    // Only the first matching editor is opened.
                    break;
                }
            }
        }
    }
}
