using System.Drawing;
using System.Windows.Forms;

namespace PelleRa.GraphicEditor.Forms
{
    /// <summary>
    /// OK and Cancel buttons at the bottom right of the small dialogs of the editor, and their fixed frame.
    /// </summary>
    internal static class DialogButtons
    {
        internal static void Add(Form form, int top, int width, DialogResult okResult = DialogResult.OK)
        {
            var ok = new Button() { Text = "OK", DialogResult = okResult, Location = new Point(width - 168, top) };
            var cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(width - 87, top) };
            form.Controls.Add(ok);
            form.Controls.Add(cancel);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            form.ClientSize = new Size(width, top + 35);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = form.MinimizeBox = form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
        }
    }
}
