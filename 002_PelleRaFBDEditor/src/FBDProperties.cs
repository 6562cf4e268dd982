/*
 * Holds two public color fields, one for boolean lines when true (lime) and one for when false
 * (black).
 */
using PelleRa.GraphicEditor;
using System.Drawing;

namespace PelleRa.FBDEditor {

    public class FBDProperties
    {
        public Color lineBoolTrueColor = Color.Lime;
        public Color lineBoolFalseColor = Color.Black;

        public FBDProperties()
        {

        }
    }
}
