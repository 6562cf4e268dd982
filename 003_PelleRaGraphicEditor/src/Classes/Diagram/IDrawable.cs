/*
 * Describes each diagram element: bounds, a separate collision rectangle, selection and invalid
 * flags, a context menu, mode-aware scaled drawing, hit-testing by point, flattening into
 * drawables, and cloning into a diagram.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PelleRa.GraphicEditor.Classes.Diagram {
    public interface IDrawable {
        Rectangle Rectangle { get; set; }
        Rectangle CollisionRectangle { get; }

        bool IsSelected { get; set; }
        bool IsInvalid { get; set; }

        ElementContextMenu Menu { get; }

        void Draw(Graphics graphics, Double scale, DiagramModeEnum mode);

        void Deselect();
        List<IDrawable> GetAllDrawableElements();

        IDrawable GetElement(Point point);

        IDrawable CloneElement(Clones clones, GraphicDiagram diagram);
    }
}
