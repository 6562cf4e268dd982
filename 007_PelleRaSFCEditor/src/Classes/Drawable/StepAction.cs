using System;
using System.Drawing;
using System.Linq;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.Public;

namespace PelleRa.SFCEditor.Classes.Drawable
{
    /// <summary>
    /// Reppresents a step action
    /// </summary>
    public class StepAction : IDrawable
    {
        /// <summary>
        /// Rows sit 20 units apart, which leaves a 2-unit gap between 18-unit actions.
        /// </summary>
        private const int STEP_ACTION_HEIGHT = 18;

        /// <summary>
        /// Language of step action
        /// </summary>
        public SupportedLanguage Language { get; set; }

        /// <summary>
        /// Name of step action
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Xml representation of step action
        /// </summary>
        public string XmlString { get; set; }

        /// <summary>
        /// ST code of step action
        /// </summary>
        public string STCode { get; set; }

        /// <summary>
        /// Step of owner
        /// </summary>
        public Step Step { get; set; }

        /// <summary>
        /// Type of step action
        /// </summary>
        public StepActionTypeEnum ActionType { get; set; }

        /// <summary>
        /// Step action rectangle
        /// </summary>
        public Rectangle Rectangle
        {
            get
            {
                // The position is recomputed from the owner's action list on every read. Index 0
                // sits at the top of the actions rectangle and index 2 at Y + 40. An action
                // missing from the list gets index -1, one row above.
                var actionsRectangle = Step.GetActionsRectangle();
                int y = actionsRectangle.Y + Step.Actions.FindIndex(a => a == this) * 20;
                return new Rectangle(actionsRectangle.X, y, actionsRectangle.Width, STEP_ACTION_HEIGHT);
            }
            // Assignments are ignored because the rectangle is always derived from the step.
            set { }
        }

        /// <summary>
        /// Step action collision rectangle
        /// </summary>
        public Rectangle CollisionRectangle
        {
            // Collision uses the whole owning step, not just this row.
            get => Step.CollisionRectangle;
        }

        /// <summary>
        /// Is element selected
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Is element invalid
        /// </summary>
        public bool IsInvalid { get; set; }

        /// <summary>
        /// Step action context menu
        /// </summary>
        public GraphicEditor.Classes.ElementContextMenu Menu
        {
            // A new menu is created on each access and bound to the active SFC diagram form.
            get => SFCElementContextMenu.Create(this, PelleRaBridge.GetActiveFormWithSFCDiagram());
        }

        /// <summary>
        /// Default constructor with default action type
        /// </summary>
        public StepAction()
        {
            // New actions default to type I.
            ActionType = StepActionTypeEnum.I;
        }

        /// <summary>
        /// Draws step action
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="scale"></param>
        /// <param name="mode"></param>
        public void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            graphics.FillRectangle(IsSelected ? Brushes.LightGray : Brushes.White,
                Rectangle.WithScale(scale));
            graphics.DrawRectangle(IsInvalid ? Pens.Red : Pens.Black,
                Rectangle.WithScale(scale));
            // Text is inset by 3 units before scaling, inside the scaled rectangle.
            graphics.DrawString(ToString(),
                GraphicEditor.Properties.Settings.Default.FontRegular.WithScale(scale),
                Brushes.Black,
                new PointF(Rectangle.X + 3, Rectangle.Y + 3).WithScale(scale));
        }

        /// <summary>
        /// Deselects the step action
        /// </summary>
        public void Deselect()
        {
            IsSelected = false;
        }

        /// <summary>
        /// Returns list of all IDrawable element in step action
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.List<IDrawable> GetAllDrawableElements()
        {
            return new System.Collections.Generic.List<IDrawable>()
            {
                this
            };
        }


        /// <summary>
        /// Returns element from point
        /// </summary>
        /// <param name="point">Coordinate to check</param>
        /// <returns></returns>
        public IDrawable GetElement(Point point)
        {
            if (point.IsInRectangle(Rectangle))
            {
                return this;
            }
            return null;
        }

        /// <summary>
        /// Returns clone of step action
        /// </summary>
        /// <param name="clones">Clone set</param>
        /// <returns></returns>
        public IDrawable CloneElement(Clones clones)
        {
            return null;
        }

        /// <summary>
        /// Returns text representation of action action
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The format is "<language name>: <Name> (<ActionType>)".
            return string.Format("{0}: {1} ({2})", Language.GetLanguageName(), Name, ActionType.ToString());
        }

        /// <summary>
        /// Removes step action
        /// </summary>
        public void Delete()
        {
            // The step's rectangle is recomputed after every list change, so its outline and the
            // row positions follow the new count and order.
            Step.Actions.Remove(this);
            Step.Rectangle = Step.PrepareRectangle();
        }

        /// <summary>
        /// Moves step action up
        /// </summary>
        public void MoveUp()
        {
            // The action must not be first, because index - 1 is passed to Swap as it stands.
            var index = Step.Actions.FindIndex(a => a == this);
            Step.Actions.Swap(index, index - 1);
            Step.Rectangle = Step.PrepareRectangle();
        }

        /// <summary>
        /// Moves step action down
        /// </summary>
        public void MoveDown()
        {
            // The action must not be last, because index + 1 is passed to Swap as it stands.
            var index = Step.Actions.FindIndex(a => a == this);
            Step.Actions.Swap(index, index + 1);
            Step.Rectangle = Step.PrepareRectangle();
        }
    }
}
