/*
 * Represents a ladder-diagram contact: a variable drawn as two vertical rails with its name
 * centred above them. Its contact type decides what appears between the rails: nothing for
 * normally open, a diagonal stroke for normally closed, or a "P" or "N" letter for the other
 * types. Contacts are built from input info, which supplies the name and negation, or by cloning.
 * Cloning copies the contact's state and shares a clone map with its linked input and output, so
 * each element in a diagram copy is cloned only once.
 */
namespace PelleRa.LDEditor.Classes.Drawable
{
    #region Using Directives

    using PelleRa.GraphicEditor.Classes;
    using PelleRa.GraphicEditor.Classes.Diagram;
    using PelleRa.GraphicEditor.Classes.ExtensionMethods;
    using PelleRa.GraphicEditor.Classes.Menu;
    using PelleRa.GraphicEditor.Properties;
    using System.Drawing;

    #endregion

    /// <summary>
    /// Class that represent a contact
    /// </summary>
    public class Contact : Variable
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="Contact"/> class.
        /// </summary>
        public Contact()
        {
            // Only the type is set here; CloneElement assigns the name and rectangle after
            // construction.
            this.ContactType = ContactEnum.NormallyOpenContact;
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="Contact"/> class.
        /// </summary>
        /// <param name="info">The specified info.</param>
        public Contact(InputInfo info)
        {
            // Spaces become underscores, so "Start Button" becomes "Start_Button". Null info or an
            // empty name gives an empty name.
            this.Name = info != null && !string.IsNullOrEmpty(info.Name) ? info.Name.Replace(' ', '_') : string.Empty;
            this.Rectangle = this.PrepareRectangle();
            // A negated input maps to a normally closed contact; null info falls back to normally
            // open.
            this.ContactType = info == null || !info.IsNegated ? ContactEnum.NormallyOpenContact : ContactEnum.NormallyClosedContact;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the type of the contact.
        /// </summary>
        /// <value>
        /// The type of the contact.
        /// </value>
        public ContactEnum ContactType { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Draws the specified graphics.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="mode">The mode.</param>
        public override void Draw(System.Drawing.Graphics graphics, double scale, DiagramModeEnum mode)
        {
            var font = this.IsPOUInputOrOutput ? Settings.Default.FontBold : Settings.Default.FontRegular;
            var size = graphics.MeasureString(this.Name, font);
            // Centres the label over the contact. For a width of 20 and a text width of 40, x is X
            // - 10; the cast truncates the fractional difference.
            var x = this.Rectangle.X + (int)(this.Rectangle.Width - size.Width) / 2;
            // The label background extends 2 pixels beyond the text on each side and is 18 high,
            // starting just below the top edge.
            var detailBackground = new Rectangle(x - 2, this.Rectangle.Y + 1, (int)size.Width + 4, 18);
            // The 20-by-21 body area sits 20 pixels below the top, under the label.
            var rectangle = new Rectangle(this.Rectangle.X, this.Rectangle.Y + 20, 20, 21);

            // All geometry is computed unscaled, and WithScale is applied only when each shape is
            // drawn.
            graphics.FillRectangle(Brushes.White, detailBackground.WithScale(scale));
            graphics.FillRectangle(this.IsSelected ? Brushes.LightGray : Brushes.White, rectangle.WithScale(scale));
            graphics.DrawString(this.Name, font.WithScale(scale), Brushes.Black, new PointF(x, this.Rectangle.Y + 3).WithScale(scale));

            var pen = this.IsInvalid ? Pens.Red : Pens.Black;
            // The rails run at X and X + 20, from Y + 20 down to the bottom edge.
            var pt1 = new Point(this.Rectangle.X, this.Rectangle.Y + 20);
            var pt2 = new Point(pt1.X, this.Rectangle.Bottom);
            var pt3 = new Point(pt1.X + 20, pt1.Y);
            var pt4 = new Point(pt3.X, this.Rectangle.Bottom);

            graphics.DrawLine(pen, pt1.WithScale(scale), pt2.WithScale(scale));
            graphics.DrawLine(pen, pt3.WithScale(scale), pt4.WithScale(scale));

            if (this.ContactType == ContactEnum.NormallyClosedContact)
            {
                // The closed contact adds a diagonal from the bottom of the left rail to the top
                // of the right rail.
                graphics.DrawLine(pen, pt2.WithScale(scale), pt3.WithScale(scale));
            }
            else if (this.ContactType != ContactEnum.NormallyOpenContact)
            {
                // Only the positive transition type shows "P"; every other remaining type shows
                // "N".
                var negatedText = this.ContactType == ContactEnum.PositiveTransitionSensingContact ? "P" : "N";
                var negatedSize = graphics.MeasureString(negatedText, Settings.Default.FontRegular);
                // The letter is centred in a 20-by-20 square, measured with the unscaled font
                // before the point is scaled.
                var negatedWidth = (20f - negatedSize.Width) / 2f;
                var negatedHeight = (20f - negatedSize.Height) / 2f;
                var negatedPoint = new PointF(pt1.X + negatedWidth, pt1.Y + negatedHeight);

                graphics.DrawString(negatedText, Settings.Default.FontRegular.WithScale(scale), Brushes.Black, negatedPoint.WithScale(scale));
            }
        }

        /// <summary>
        /// Clones the element.
        /// </summary>
        /// <param name="clones">The clones.</param>
        /// <param name="diagram">The diagram.</param>
        /// <returns>Cloned element.</returns>
        public override IDrawable CloneElement(Clones clones, GraphicDiagram diagram)
        {
            // Returning the existing clone keeps shared references shared and ends recursion when
            // elements refer back to each other.
            if (clones.ContainsKey(this))
            {
                return clones[this];
            }

            var clone = new Contact();

            // The clone is registered before Output and Input are cloned, so recursive calls that
            // reach this contact receive this same clone.
            clones.Add(this, clone);

            clone.Rectangle = this.Rectangle;
            clone.IsSelected = this.IsSelected;
            clone.Output = (Output)this.Output.CloneElement(clones, diagram);
            clone.Input = (Input)this.Input.CloneElement(clones, diagram);
            // The clone gets a fresh local id from the target diagram instead of copying the
            // original's.
            clone.LocalId = diagram.GetNextLocalId();
            clone.Name = this.Name;
            clone.Type = this.Type;
            clone.ContactType = this.ContactType;

            return clone;
        }

        #endregion
    }
}
