/*
 * Lays out and draws a title block for a printed page, along with the page state that an editor's
 * print routine receives. FrameTable holds nine labelled cells in three rows. CalculateCoodinates
 * turns the checkBoxes bits into cell visibility and packs the visible cells left to right, one
 * row at a time. Draw repeats that layout at a given point, then paints each visible cell's frame,
 * gray label and value. TableElement carries one cell's rectangle, pen, text, fonts and brush.
 * PrintDocSettings bundles rectangles, fonts, formats and the running x/y position on the page.
 */
using System;
using System.IO;

namespace PelleRa.Public
{
    using System.Drawing;
    using System.Drawing.Drawing2D;

    using System.Drawing.Printing;
    using System.Windows.Forms;

    /// <summary>
    /// Page state the print loop hands to an editor's CurrentPOU_PrintPage: the frame and content
    /// rectangles, the title block and the running position on the page.
    /// </summary>
    public class PrintDocSettings
    {
        public Rectangle border;
        public Rectangle content;
        public Pen borderPen = Pens.Black;
        public bool IsBorder;
        public bool IsTable;
        public FrameTable frameTable;
        public Font printCodeFont;
        public float yPos;
        public RectangleF drawRect;
        public StringFormat drawFormat = new StringFormat();
        public bool redFrame;
        public Font printFont, printHeaderFont, printTableHeaderFont;
        public StringFormat drawHeaderFormat = new StringFormat();
        public float xPos;
        public bool printStCode;
        public int orientation;

        /// <summary>Starts a new part of the printout at the left of the content area (and at its top).</summary>
        public void ContentArea(bool fromTop)
        {
            // x always returns to the content's left edge, while y is kept when fromTop is false,
            // so a new part can continue below what is already on the page; with content at (50,
            // 80), ContentArea(true) gives (50, 80), and ContentArea(false) after yPos reached 300
            // gives (50, 300).
            xPos = content.Left;
            if (fromTop)
                yPos = content.Top;
        }
    }

    public class TableElement
    {
        public Rectangle Rect;
        public Pen Pen = Pens.Black;
        public string Text = "";
        /// <summary>
        /// Font sizes are in pixels, not points; FrameTable.Draw writes a cell's value with this
        /// Font and its label with the table's own Font.
        /// </summary>
        public Font Font = new Font(new FontFamily("Arial"), 11, FontStyle.Regular, GraphicsUnit.Pixel);

        public Font Font1 = new Font(new FontFamily("Arial"), 9, FontStyle.Regular, GraphicsUnit.Pixel);
        public Font Font2 = new Font(new FontFamily("Arial"), 11, FontStyle.Regular, GraphicsUnit.Pixel);
        public Brush Brush = Brushes.Black;
        public bool IsVisible = true;

        /// <summary>
        /// FrameTable creates every cell at (0, 0) and moves it during layout, so the x and y given
        /// here are replaced.
        /// </summary>
        public TableElement(int x, int y, int width, int height)
        {
             Rect = new Rectangle(x, y, width, height);
        }
    }

    public class FrameTable
    {

        public Rectangle Rect;
        public Pen Pen = Pens.Black;
        public Brush TextBrush = Brushes.Gray;
        public Font Font = new Font(new FontFamily("Arial"), 9, FontStyle.Regular, GraphicsUnit.Pixel);
        /// <summary>
        /// The default sizes make each row 630 px wide when every cell is visible (360 + 270, 170 +
        /// 90 + 160 + 210, 420 + 150 + 60), and each row 20 px high.
        /// </summary>
        public TableElement Subject = new TableElement(0, 0, 360, 20);
        public TableElement Company = new TableElement(0, 0, 270, 20);
        public TableElement ProjName = new TableElement(0, 0, 170, 20);
        public TableElement Version = new TableElement(0, 0, 90, 20);
        public TableElement PouName = new TableElement(0, 0, 160, 20);
        public TableElement Author = new TableElement(0, 0, 210, 20);
        public TableElement FileName = new TableElement(0, 0, 420, 20);
        public TableElement Date = new TableElement(0, 0, 150, 20);
        public TableElement PageNumber = new TableElement(0, 0, 60, 20);

        /// <summary>
        /// SetVisibles reads one bit per cell, from 0x04 for Subject to 0x400 for PageNumber in
        /// field order; bits 0x01 and 0x02 are not read here, and the default 0x7ff shows all nine
        /// cells.
        /// </summary>
        public int checkBoxes = 0x7ff;

        /// <summary>
        /// Printed after the cell text in the PageNumber cell as the total page count.
        /// </summary>
        public int pagesCount = 1;

        /// <summary>
        /// Shared by every DrawString in Draw; only the (x, y) and (x, y, width, height)
        /// constructors set its alignment, trimming and flags, and the alignment constructor leaves
        /// StringFormat defaults.
        /// </summary>
        System.Drawing.StringFormat drawFormat = new System.Drawing.StringFormat();

        /// <summary>
        /// TopLeft and BottomRight both lay out at (0, 0) and BottomLeft at (0, contentHeight); any
        /// other alignment skips layout, leaving Rect empty and every cell at (0, 0).
        /// </summary>
        public FrameTable(int contentWidth, int contentHeight, System.Drawing.ContentAlignment alignment)
        {
            this.Rect = new Rectangle();
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    {
                        this.CalculateCoodinates(0, 0);
                        break;
                    }
                case ContentAlignment.BottomLeft:
                    {
                        this.CalculateCoodinates(0, contentHeight);
                        break;
                    }
                case ContentAlignment.BottomRight:
                    {
                        this.CalculateCoodinates(0, 0);
                        break;
                    }
            }
        }

        /// <summary>
        /// Layout runs at once with the default checkBoxes, so all nine cells show and Rect becomes
        /// 630 by 60 with its corner at (x, y).
        /// </summary>
        public FrameTable(int x, int y)
        {
            Rect = new Rectangle();
            this.CalculateCoodinates(x, y);
            drawFormat.Alignment = StringAlignment.Near;
            drawFormat.LineAlignment = StringAlignment.Center;
            drawFormat.Trimming = StringTrimming.EllipsisCharacter;
            // Text sits at the left and is centred vertically in its cell; text too long for the
            // cell is cut with an ellipsis, and LineLimit drops lines that would only partly fit.
            drawFormat.FormatFlags = StringFormatFlags.LineLimit; // без разбиения строк;
        }

        public FrameTable(int x, int y, int width, int height)
        {
            // Rect is taken as given and no layout runs, so the cells stay at (0, 0) until
            // CalculateCoodinates or Draw; the next layout widens Rect only if a row is wider than
            // width.
            this.Rect = new Rectangle(x, y, width, height);
            drawFormat.Alignment = StringAlignment.Near;
            drawFormat.LineAlignment = StringAlignment.Center;
            drawFormat.Trimming = StringTrimming.EllipsisCharacter;
            drawFormat.FormatFlags = StringFormatFlags.LineLimit; // без разбиения строк;
        }

        //------------------
        public void SetVisibles()
        {
            // Every cell's flag is rewritten from its bit, so clearing a bit hides a cell that was
            // shown before.
            if ((checkBoxes & 0x04) > 0) this.Subject.IsVisible = true; else this.Subject.IsVisible = false;
            if ((checkBoxes & 0x08) > 0) this.Company.IsVisible = true; else this.Company.IsVisible = false;
            if ((checkBoxes & 0x10) > 0) this.ProjName.IsVisible = true; else this.ProjName.IsVisible = false;
            if ((checkBoxes & 0x20) > 0) this.Version.IsVisible = true; else this.Version.IsVisible = false;

            if ((checkBoxes & 0x40) > 0) this.PouName.IsVisible = true; else this.PouName.IsVisible = false;
            if ((checkBoxes & 0x80) > 0) this.Author.IsVisible = true; else this.Author.IsVisible = false;
            if ((checkBoxes & 0x100) > 0) this.FileName.IsVisible = true; else this.FileName.IsVisible = false;
            if ((checkBoxes & 0x200) > 0) this.Date.IsVisible = true; else this.Date.IsVisible = false;
            if ((checkBoxes & 0x400) > 0) this.PageNumber.IsVisible = true; else this.PageNumber.IsVisible = false;

        }

        /// <summary>
        /// Each row starts at the left edge; each visible cell adds its width to the running x, and
        /// the tallest visible cell sets the row height, which moves the next row down.
        /// </summary>
        public void CalculateCoodinates(int x, int y)
        {
            int wid = 0;
            int hgt = 0;

            this.SetVisibles();

            this.Rect.X = x;
            this.Rect.Y = y;
            // Height is rebuilt from zero, but Width is not reset, so across calls Rect.Width only
            // grows and keeps the widest row laid out so far.
            this.Rect.Height = 0;

            //line Subject-Company
            wid = 0;
            hgt = 0;
            this.Subject.Rect.X = this.Rect.X + wid;
            this.Subject.Rect.Y = this.Rect.Y + this.Rect.Height;
            // A hidden cell still gets coordinates at the current x but adds no width, so the next
            // visible cell lands on its spot; with Subject hidden, Company starts at Rect.X and
            // the row is 270 wide.
            if (this.Subject.IsVisible)
            {
                wid += this.Subject.Rect.Width;
                hgt = (this.Subject.Rect.Height > hgt ? this.Subject.Rect.Height : hgt);
            }

            this.Company.Rect.X = this.Rect.X + wid;
            this.Company.Rect.Y = this.Rect.Y + this.Rect.Height;
            if (this.Company.IsVisible)
            {
                wid += this.Company.Rect.Width;
                hgt = (this.Company.Rect.Height > hgt ? this.Company.Rect.Height : hgt);
            }

            if (wid > this.Rect.Width) this.Rect.Width = wid;
            // A row with no visible cells adds 0 height, so the next row moves up into its place.
            this.Rect.Height += hgt;

            //line ProjName - Version - PouName - Author
            wid = 0;
            hgt = 0;
            // With all cells visible and a start at (0, 0), this row sits at y = 20, the third row
            // at y = 40, and Rect ends at 630 by 60.
            this.ProjName.Rect.X = this.Rect.X + wid;
            this.ProjName.Rect.Y = this.Rect.Y + this.Rect.Height;
            if (this.ProjName.IsVisible)
            {
                wid += this.ProjName.Rect.Width;
                hgt = (this.ProjName.Rect.Height > hgt ? this.ProjName.Rect.Height : hgt);
            }

            this.Version.Rect.X = this.Rect.X + wid;
            this.Version.Rect.Y = this.Rect.Y + this.Rect.Height;
            if (this.Version.IsVisible)
            {
                wid += this.Version.Rect.Width;
                hgt = (this.Version.Rect.Height > hgt ? this.Version.Rect.Height : hgt);
            }

            this.PouName.Rect.X = this.Rect.X + wid;
            this.PouName.Rect.Y = this.Rect.Y + this.Rect.Height;
            if (this.PouName.IsVisible)
            {
                wid += this.PouName.Rect.Width;
                hgt = (this.PouName.Rect.Height > hgt ? this.PouName.Rect.Height : hgt);
            }

            this.Author.Rect.X = this.Rect.X + wid;
            this.Author.Rect.Y = this.Rect.Y + this.Rect.Height;
            if (this.Author.IsVisible)
            {
                wid += this.Author.Rect.Width;
                hgt = (this.Author.Rect.Height > hgt ? this.Author.Rect.Height : hgt);
            }

            if (wid > this.Rect.Width) this.Rect.Width = wid;
            this.Rect.Height += hgt;

            //line FileName - Date - PageNumber
            wid = 0;
            hgt = 0;
            this.FileName.Rect.X = this.Rect.X + wid;
            this.FileName.Rect.Y = this.Rect.Y + this.Rect.Height;
            if (this.FileName.IsVisible)
            {
                wid += this.FileName.Rect.Width;
                hgt = (this.FileName.Rect.Height > hgt ? this.FileName.Rect.Height : hgt);
            }

            this.Date.Rect.X = this.Rect.X + wid;
            this.Date.Rect.Y = this.Rect.Y + this.Rect.Height;
            if (this.Date.IsVisible)
            {
                wid += this.Date.Rect.Width;
                hgt = (this.Date.Rect.Height > hgt ? this.Date.Rect.Height : hgt);
            }

            this.PageNumber.Rect.X = this.Rect.X + wid;
            this.PageNumber.Rect.Y = this.Rect.Y + this.Rect.Height;
            if (this.PageNumber.IsVisible)
            {
                wid += this.PageNumber.Rect.Width;
                hgt = (this.PageNumber.Rect.Height > hgt ? this.PageNumber.Rect.Height : hgt);
            }

            if (wid > this.Rect.Width) this.Rect.Width = wid;
            this.Rect.Height += hgt;
        }

        public void Draw(int x, int y, Graphics g)
        {
            // Layout is redone from the current bits at the requested point before anything is
            // drawn, so changes to checkBoxes take effect on the next Draw.
            this.CalculateCoodinates(x, y);
            string Text;
            SizeF measStr;
            //Draw Elements
            Rectangle txtRect;
            //line Subject - Company
            if (this.Subject.IsVisible)
            {
                g.DrawRectangle(this.Subject.Pen, this.Subject.Rect);
                Text = "Subject:";
                // The gray label is drawn across the whole cell and sits at its left edge because
                // of Near alignment; hidden cells draw neither a frame nor text.
                g.DrawString(Text, this.Font, TextBrush, (RectangleF)this.Subject.Rect, drawFormat);

                measStr = g.MeasureString(Text, this.Font);

                // The value goes to the right of the measured label, with the label width
                // truncated to an int; a label measuring 40.7 px leaves a 320 px value area
                // starting 40 px into the 360 px Subject cell.
                txtRect = new Rectangle(this.Subject.Rect.X + (int)measStr.Width, this.Subject.Rect.Y, this.Subject.Rect.Width - (int)measStr.Width, this.Subject.Rect.Height);

                g.DrawString(string.Format("{0}", this.Subject.Text), this.Subject.Font, this.Subject.Brush, (RectangleF)txtRect, drawFormat);
            }

            if (this.Company.IsVisible)
            {
                g.DrawRectangle(this.Company.Pen, this.Company.Rect);
                Text = "Company:";
                g.DrawString(Text, this.Font, TextBrush, (RectangleF)this.Company.Rect, drawFormat);

                measStr = g.MeasureString(Text, this.Font);

                txtRect = new Rectangle(this.Company.Rect.X + (int)measStr.Width, this.Company.Rect.Y, this.Company.Rect.Width - (int)measStr.Width, this.Company.Rect.Height);

                g.DrawString(string.Format("{0}", this.Company.Text), this.Company.Font, this.Company.Brush, (RectangleF)txtRect, drawFormat);
            }

            //line ProjName - Version - PouName - Author
            if (this.ProjName.IsVisible)
            {
                g.DrawRectangle(this.ProjName.Pen, this.ProjName.Rect);
                Text = "Project:";
                g.DrawString(Text, this.Font, TextBrush, (RectangleF)this.ProjName.Rect, drawFormat);

                measStr = g.MeasureString(Text, this.Font);

                txtRect = new Rectangle(this.ProjName.Rect.X + (int)measStr.Width, this.ProjName.Rect.Y, this.ProjName.Rect.Width - (int)measStr.Width, this.ProjName.Rect.Height);

                g.DrawString(string.Format("{0}", this.ProjName.Text), this.ProjName.Font, this.ProjName.Brush, (RectangleF)txtRect, drawFormat);
            }

            if (this.Version.IsVisible)
            {
                g.DrawRectangle(this.Version.Pen, this.Version.Rect);
                Text = "Version: ";
                g.DrawString(Text, this.Font, TextBrush, (RectangleF)this.Version.Rect, drawFormat);

                measStr = g.MeasureString(Text, this.Font);

                txtRect = new Rectangle(this.Version.Rect.X + (int)measStr.Width, this.Version.Rect.Y, this.Version.Rect.Width - (int)measStr.Width, this.Version.Rect.Height);

                g.DrawString(string.Format("{0}", this.Version.Text), this.Version.Font, this.Version.Brush, (RectangleF)txtRect, drawFormat);
            }

            if (this.PouName.IsVisible)
            {
                g.DrawRectangle(this.PouName.Pen, this.PouName.Rect);
                Text = "POU: ";
                g.DrawString(Text, this.Font, TextBrush, (RectangleF)this.PouName.Rect, drawFormat);

                measStr = g.MeasureString(Text, this.Font);

                txtRect = new Rectangle(this.PouName.Rect.X + (int)measStr.Width, this.PouName.Rect.Y, this.PouName.Rect.Width - (int)measStr.Width, this.PouName.Rect.Height);

                g.DrawString(string.Format("{0}", this.PouName.Text), this.PouName.Font, this.PouName.Brush, (RectangleF)txtRect, drawFormat);
            }
            if (this.Author.IsVisible)
            {
                g.DrawRectangle(this.Author.Pen, this.Author.Rect);
                Text = "Author: ";
                g.DrawString(Text, this.Font, TextBrush, (RectangleF)this.Author.Rect, drawFormat);

                measStr = g.MeasureString(Text, this.Font);

                txtRect = new Rectangle(this.Author.Rect.X + (int)measStr.Width, this.Author.Rect.Y, this.Author.Rect.Width - (int)measStr.Width, this.Author.Rect.Height);

                g.DrawString(string.Format("{0}", this.Author.Text), this.Author.Font, this.Author.Brush, (RectangleF)txtRect, drawFormat);
            }

            //line FileName - Date - PageNumber
            if (this.FileName.IsVisible)
            {
                g.DrawRectangle(this.FileName.Pen, this.FileName.Rect);
                Text = "File:";
                g.DrawString(Text, this.Font, TextBrush, (RectangleF)this.FileName.Rect, drawFormat);

                measStr = g.MeasureString(Text, this.Font);

                txtRect = new Rectangle(this.FileName.Rect.X + (int)measStr.Width, this.FileName.Rect.Y, this.FileName.Rect.Width - (int)measStr.Width, this.FileName.Rect.Height);

                g.DrawString(string.Format("{0}", this.FileName.Text), this.FileName.Font, this.FileName.Brush, (RectangleF)txtRect, drawFormat);
            }
            if (this.Date.IsVisible)
            {
                g.DrawRectangle(this.Date.Pen, this.Date.Rect);
                Text = "Date:";
                g.DrawString(Text, this.Font, TextBrush, (RectangleF)this.Date.Rect, drawFormat);

                measStr = g.MeasureString(Text, this.Font);

                txtRect = new Rectangle(this.Date.Rect.X + (int)measStr.Width, this.Date.Rect.Y, this.Date.Rect.Width - (int)measStr.Width, this.Date.Rect.Height);

                g.DrawString(string.Format("{0}", this.Date.Text), this.Date.Font, this.Date.Brush, (RectangleF)txtRect, drawFormat);
            }
            if (this.PageNumber.IsVisible)
            {
                g.DrawRectangle(this.PageNumber.Pen, this.PageNumber.Rect);
                Text = "Page:";
                g.DrawString(Text, this.Font, TextBrush, (RectangleF)this.PageNumber.Rect, drawFormat);

                measStr = g.MeasureString(Text, this.Font);

                txtRect = new Rectangle(this.PageNumber.Rect.X + (int)measStr.Width, this.PageNumber.Rect.Y, this.PageNumber.Rect.Width - (int)measStr.Width, this.PageNumber.Rect.Height);

                // The page cell joins its text with pagesCount, so Text "2" and pagesCount 5 print
                // "2 / 5", and an empty Text prints " / 5".
                g.DrawString(string.Format("{0} / {1}", this.PageNumber.Text, this.pagesCount), this.PageNumber.Font, this.PageNumber.Brush, (RectangleF)txtRect, drawFormat);
            }
        }
    }
}
