/*
 * Drawable element linked to neighbours through previous and next references, exposing a
 * connection point.
 */
using System.Drawing;

namespace PelleRa.GraphicEditor.Classes.Diagram {
    public interface IConnectable : IDrawable {
        IConnectable PreviousElement { get; set; }
        IConnectable NextElement { get; set; }
        Point GetConnectionPoint();
    }
}
