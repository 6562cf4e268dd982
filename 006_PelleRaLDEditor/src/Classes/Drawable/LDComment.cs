/*
 * A comment element for ladder diagrams. Its context menu is built against the active LD form.
 * Cloning records each copy in the shared clones map, so one comment reached through several paths
 * is copied only once. Each copy gets a new local id from the target diagram.
 */
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using System.Drawing;

namespace PelleRa.LDEditor.Classes.Drawable
{
    public class LDComment : Comment
    {
        public LDComment() : base() { }

        public LDComment(CommentInfo info) : base(info) { }

        #region IVariable Members
        public override ElementContextMenu Menu
        {
            get
            {
                return LDElementContextMenu.Create(this, PelleRaBridge.GetActiveFormWithLDDiagram());
            }
        }
        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this))
            {
                return clones[this];
            }
            Comment clone = new LDComment();
            clones.Add(this, clone);
            clone.Rectangle = Rectangle;
            clone.IsSelected = IsSelected;
            clone.Text = Text;
            // The local id is not copied: the target diagram issues a new one, so the clone can
            // sit beside the original without an id clash.
            clone.LocalId = diagram.GetNextLocalId();
            clone.Name = Name;
            return clone;
        }
        #endregion
    }
}
