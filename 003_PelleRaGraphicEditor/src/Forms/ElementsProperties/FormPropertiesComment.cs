/*
 * Edits a comment's text live: each change writes the text back, recomputes the comment's
 * rectangle and redraws the diagram, so there is no OK or Cancel and closing keeps every edit.
 */
using System.Drawing;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Resources;

namespace PelleRa.GraphicEditor.Forms.ElementsProperties
{
    /// <summary>
    /// Text of a comment; edits are written to the comment, and its box resized, as they are typed.
    /// </summary>
    public class FormPropertiesComment : Form
    {
        public FormPropertiesComment(Comment comment, FormDiagram parentForm)
        {
            var txtText = new TextBox() { Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = comment.Text };
            txtText.TextChanged += (s, e) =>
            {
                comment.Text = txtText.Text;
                // The rectangle is rebuilt from the new text so the box grows or shrinks with it
                // before the redraw.
                comment.Rectangle = comment.PrepareRectangle();
                parentForm.RefreshDiagram();
            };
            Text = Strings.Comment;
            ClientSize = new Size(300, 150);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            Controls.Add(txtText);
        }
    }
}
