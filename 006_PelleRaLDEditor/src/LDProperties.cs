/*
 * Holds two public colour fields for boolean line states, defaulting to lime and black like
 * LDLine's configured fallbacks.
 */
using PelleRa.GraphicEditor.Forms;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Classes.Diagram;
using System.Windows.Forms;
using PelleRa.SADlg;
using System.Drawing;

namespace PelleRa.LDEditor
{
    public class LDProperties
    {
        public Color lineBoolTrueColor = Color.Lime;
        public Color lineBoolFalseColor = Color.Black;
        public LDProperties() {
        }
        
    }
}
