/*
 * Defines the comment element for SFC diagrams, supplying an SFC-specific context menu and copying
 * itself through a shared clone map.
 */
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;

namespace PelleRa.SFCEditor.Classes.Drawable
{
  public class SFCComment : Comment
  {
    public SFCComment()
    {
    }

    public SFCComment(CommentInfo info)
      : base(info)
    {
    }

    public override ElementContextMenu Menu => SFCElementContextMenu.Create(this, PelleRaBridge.GetActiveFormWithSFCDiagram());

    public override IDrawable CloneElement(Clones clones)
    {
      // An element already cloned in this pass returns its existing copy, so it is never
      // duplicated.
      if (clones.ContainsKey(this))
        return clones[this];

      Comment comment = new SFCComment();
      // Registered before the fields are copied, so later lookups in this pass find it.
      clones.Add(this, comment);
      comment.Rectangle = Rectangle;
      comment.IsSelected = IsSelected;
      comment.Text = Text;
      comment.LocalId = LocalId;
      comment.Name = Name;

      return comment;
    }
  }
}
