/*
 * A scrolling, double-buffered white panel that accepts drag-and-drop.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace PelleRa.GraphicEditor.Controls
{
    public class DrawingPanel : System.Windows.Forms.Panel
    {
        private IContainer components;

        public DrawingPanel()
        {
            this.InitializeComponent();

            this.DoubleBuffered = true;
            this.BackColor = System.Drawing.Color.White;
            this.AutoScroll = true;
        }

        /// <summary>
        /// WinForms calls this when a child gets focus in an auto-scrolling panel. Returning the
        /// current display location keeps the view where it is instead of jumping to that child.
        /// </summary>
        protected override Point ScrollToControl(Control activeControl)
        {
            return this.DisplayRectangle.Location;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AllowDrop = true;
            this.ResumeLayout(false);
        }
    }
}
