/*
 * Builds a separator and a Verify button once and adds or removes those same instances on the main
 * window's tool strip; a click asks the diagram window for its ST code.
 */
using System.Windows.Forms;
using PelleRa.Public;
using PelleRa.GraphicEditor.Resources;

namespace PelleRa.GraphicEditor.Forms
{
    /// <summary>
    /// Buttons of a diagram window shown in the main window's tool strip while the window is active.
    /// </summary>
    public class FormDiagramToolbar
    {
        private FormDiagram _form;
        private ToolStripItem[] _items;

        public FormDiagramToolbar(FormDiagram form)
        {
            _form = form;
            // The items are created once, so removal finds exactly the objects that were added.
            _items = new ToolStripItem[] {
                new ToolStripSeparator(),
                new ToolStripButton(null, Properties.Resources.Build, (s, e) => _form.ShowWindowWithSTCode()) { ToolTipText = Strings.Verify + " (F3)" } };
        }

        public void AddToolbarToMdiParent()
        {
            // When the form's MDI parent is not an ICPDevAppMainWindow nothing is added; the
            // remove method likewise does nothing then.
            ICPDevAppMainWindow mainWindow = _form.MdiParent as ICPDevAppMainWindow;
            if (mainWindow != null)
                foreach (ToolStripItem item in _items)
                    mainWindow.AddItemToToolStrip(item);
        }

        public void RemoveToolbarFromMdiParent()
        {
            ICPDevAppMainWindow mainWindow = _form.MdiParent as ICPDevAppMainWindow;
            if (mainWindow != null)
                foreach (ToolStripItem item in _items)
                    mainWindow.RemoveItemFromToolStrip(item);
        }
    }
}
