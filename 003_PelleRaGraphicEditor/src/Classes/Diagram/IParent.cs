/*
 * Named drawable with a local id, also an ICPD_Objs, that prepares a rectangle and returns four
 * map modifiers.
 */
using System.Drawing;
using PelleRa.Public;

namespace PelleRa.GraphicEditor.Classes.Diagram {
    public interface IParent : IDrawable, ICPD_Objs {
        int LocalId { get; set; }

        string Name { get; set; }

        Rectangle PrepareRectangle();

        void GetMapModifiers(out int left, out int right, out int top, out int bottom);
    }
}
