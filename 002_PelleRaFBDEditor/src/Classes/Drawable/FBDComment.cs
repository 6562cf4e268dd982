using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Classes.Diagram;

namespace PelleRa.FBDEditor.Classes.Drawable
{
    /// <summary>
    /// Class for a comment.
    /// IMPORTANT: NEEDED by the GraphicEditor to work the Comments.
    /// </summary>
    public class FBDComment : Comment
    {
        /// <summary>
        /// The Ctor.
        /// </summary>
        public FBDComment()
            : base()
        {
        }

        /// <summary>
        /// The Ctor.
        /// </summary>
        /// <param name="info">The comment info.</param>
        public FBDComment(CommentInfo info)
            : base(info)
        {
        }

        /// <summary>
        /// Gets the Comment context menu.
        /// </summary>
        public override ElementContextMenu Menu
        {
            get
            {
                // The menu is built anew on every read and tied to whichever form is active at
                // that moment.
                Forms.FormFBDDiagram f = PelleRaBridge.GetActiveFormWithFBDDiagram();
                return FBDElementContextMenu.Create(this, f);
            }
        }

        /// <summary>
        /// Clones the object.
        /// </summary>
        /// <param name="clones">Dictionary to update while cloning.</param>
        /// <param name="diagram">Diagram that hold the comments.</param>
        /// <returns>The clone.</returns>
        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            if (clones.ContainsKey(this)) // Avoid infine recursion
            {
                return clones[this];
            }

            FBDComment newCom = new FBDComment();

            // The clone is registered before its fields are set, so a recursive clone that reaches
            // this comment again gets this same instance instead of a second copy.
            clones.Add(this, newCom); // Update all the clones

            newCom.Rectangle = this.Rectangle;
            newCom.IsSelected = this.IsSelected;
            newCom.Text = this.Text;
            // The clone takes a fresh local id from the target diagram rather than copying the
            // source id, so each element in that diagram keeps its own id.
            newCom.LocalId = diagram.GetNextLocalId();

            newCom.Name = this.Name;

            return newCom;
        }
    }
}
