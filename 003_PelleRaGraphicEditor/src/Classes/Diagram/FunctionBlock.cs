/*
 * Abstract diagram block for a function block instance. The top 20-unit row shows the instance
 * name and the second row the type name. Inputs sit on the left and outputs on the right, starting
 * 40 units below the top, one per 20-unit row. The constructor stores the BlockInfo and lets the
 * subclass create pins through PrepareInputsAndOutputs. Only then does it size the rectangle,
 * which depends on pin counts and label widths. Subclasses also supply the menu and cloning, using
 * CloneFunctionBlock for the shared fields.
 */
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Controls;
//using OfflineCompiler;
//using PelleRa.GraphicEditor.Classes.Commands.ElementCommands;
using PelleRa.GraphicEditor.Properties;
using PelleRa.GraphicEditor.Forms;
//using PelleRa.GraphicEditor.Classes.FunctionsInfo;

namespace PelleRa.GraphicEditor.Classes.Diagram
{
	public abstract class FunctionBlock : Block
	{
		public abstract override ElementContextMenu Menu { get; }
		public abstract override IDrawable CloneElement(Clones clones, GraphicDiagram diagram);
		protected abstract void PrepareInputsAndOutputs(BlockInfo info);

		protected BlockInfo blokInfo;


		private readonly Font fontInstanceName = Settings.Default.FontRegular;
		private readonly Font fontType = Settings.Default.FontBold;


		public FunctionBlock() { }
		public FunctionBlock(BlockInfo info, int executionNumber)
			: this()
		{
			blokInfo = info;
			// Spaces become underscores in the instance Name, while TypeName keeps the original.
			Name = info.Name.Replace(' ', '_');
			Comment = info.Comment;
			ExecutionNumber = executionNumber;
			TypeName = info.Name;
			PrepareInputsAndOutputs(info);
			Rectangle = PrepareRectangle();
		}

		public string TypeName { get; set; }

		public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
		{
			Brush brush = this.IsMissingImport ? (IsSelected ? Brushes.Brown : Brushes.LightPink) : (IsSelected ? Brushes.LightGray : Brushes.White);
			graphics.FillRectangle(brush, Rectangle.WithScale(scale));
			graphics.FillRectangle(brush, Rectangle.WithScale(scale));
			graphics.DrawRectangle(IsInvalid ? Pens.Red : Pens.Black, Rectangle.WithScale(scale));

			int x = 0, y = 0;
			SizeF instanceNameSize = graphics.MeasureString(Name, fontInstanceName.WithScale(scale));
			x = (Rectangle.Width.WithScale(scale) - (int)instanceNameSize.Width) / 2;
			y = (20.WithScale(scale) - (int)instanceNameSize.Height) / 2;
			// A white band covers the top 20-unit row inside the border, so the instance
			// name always has a white background whatever the fill.
			graphics.FillRectangle(Brushes.White, Rectangle.X.WithScale(scale) + 1,
				Rectangle.Y.WithScale(scale) + 1,
				Rectangle.Width.WithScale(scale) - 1,
				20f.WithScale(scale) - 1);
			graphics.DrawString(Name, fontInstanceName.WithScale(scale), Brushes.Black,
				new PointF(Rectangle.X.WithScale(scale) + x,
				(Rectangle.Y.WithScale(scale) + y)));

			// This line separates the instance-name row from the type-name row below it.
			graphics.DrawLine(IsInvalid ? Pens.Red : Pens.Black, (float)Rectangle.X.WithScale(scale),
				Rectangle.Y.WithScale(scale) + 20f.WithScale(scale), Rectangle.Right.WithScale(scale),
				Rectangle.Y.WithScale(scale) + 20f.WithScale(scale));

			SizeF typeNameSize = graphics.MeasureString(TypeName, fontType.WithScale(scale));
			x = (Rectangle.Width.WithScale(scale) - (int)typeNameSize.Width) / 2;
			y = (20.WithScale(scale) - (int)typeNameSize.Height) / 2;
			// The type name is centred in the second 20-unit row, from Y+20 to Y+40.
			graphics.DrawString(TypeName, fontType.WithScale(scale), Brushes.Black, new PointF(Rectangle.X.WithScale(scale) + x, 
				Rectangle.Y.WithScale(scale) + 20f.WithScale(scale) + y));

			if (ShowNumbers)
			{
				SizeF executionNumberSize = graphics.MeasureString(ExecutionNumber.ToString(), Settings.Default.FontRegular);
				// The execution number goes in the bottom 20-unit band; offsets are unscaled and
				// the whole point is scaled afterwards.
				x = (Rectangle.Width - (int)executionNumberSize.Width) / 2;
				y = (20 - (int)executionNumberSize.Height) / 2;
				graphics.DrawString(ExecutionNumber.ToString(), Settings.Default.FontRegular.WithScale(scale), Brushes.Black, new PointF(Rectangle.Left + x,
					Rectangle.Bottom - 20 + y).WithScale(scale));
			}
		}

		public override IDrawable GetElement(Point point)
		{
			if (point.IsInRectangle(Rectangle))
				return this;
			// Pin strips are 10 units wide outside each side and start 40 below the top, past the
			// two title rows.
			var leftRectangle = new Rectangle(Rectangle.Left - 10, Rectangle.Y + 40, 10, Rectangle.Height - 40);
			var rightRectangle = new Rectangle(Rectangle.Right, Rectangle.Y + 40, 10, Rectangle.Height - 40);
			if (point.IsInRectangle(leftRectangle))
			{
				// The index counts 20-unit rows from Y+40, so a point 65 below the top gives (65 -
				// 40) / 20 = 1, the second pin.
				int index = (point.Y - Rectangle.Top - 40) / 20;
				if (index < Inputs.Count)
					return Inputs[index];
			}
			else if (point.IsInRectangle(rightRectangle))
			{
				int index = (point.Y - Rectangle.Top - 40) / 20;
				if (index < Outputs.Count)
					return Outputs[index];
			}
			return null;
		}

		public override Rectangle PrepareRectangle()
		{
			// Each side needs 20 per pin plus 60 for the title rows and the bottom band, and the
			// taller side wins; e.g. 3 inputs and 2 outputs give max(120, 100) = 120.
			int inputsHeight = 20 * Inputs.Count + 60;
			int outputsHeight = 20 * Outputs.Count + 60;
			int height = Math.Max(55 /* elements on side bars and function title height */, Math.Max(inputsHeight, outputsHeight));

			int instanceNameWidth = (TextRenderer.MeasureText(Name, fontInstanceName).Width + 10).Round(10);

			int maxInputWidth = 0;
			int maxInputTextWidth;
			foreach (var input in Inputs)
			{
				maxInputTextWidth = TextRenderer.MeasureText(input.Name, fontInstanceName).Width;
				if (maxInputTextWidth > maxInputWidth)
					maxInputWidth = maxInputTextWidth;
			}

			int maxOutputWidth = 0;
			int maxOutputTextWidth;
			foreach (var output in Outputs)
			{
				maxOutputTextWidth = TextRenderer.MeasureText(output.Name, fontInstanceName).Width;
				if (maxOutputTextWidth > maxOutputWidth)
					maxOutputWidth = maxOutputTextWidth;
			}
			int typeWidth = TextRenderer.MeasureText(TypeName, fontType).Width;
			int titleWidth = (maxInputWidth + maxOutputWidth + 20).Round(10);
			// Width is the largest of three measures, at least MinFunctionBlockWidth: the instance
			// name, the type name, and the longest input and output labels side by side plus 20.
			int width = Math.Max(Math.Max(instanceNameWidth, titleWidth), typeWidth);
			width = Math.Max(width, Settings.Default.MinFunctionBlockWidth);

			return new Rectangle(Rectangle.X, Rectangle.Y, width, height);
		}

		public BlockInfo CompilerBlockInfo
		{
			get { return this.blokInfo; }
		}

		public string FullTypeName
		{
			get
			{
				// Without a BlockInfo, and for names under "$DEFAULT.", the short TypeName is
				// used; other blocks use the qualified FullName.
				if (blokInfo == null) return this.TypeName;
				else return blokInfo.FullName.StartsWith("$DEFAULT.") ? this.TypeName : blokInfo.FullName;
			}
		}

		protected virtual void CloneFunctionBlock(FunctionBlock block, Clones clones, GraphicDiagram diagram)
		{
			block.Rectangle = Rectangle;
			block.IsSelected = IsSelected;
			// Clones are appended to the lists the target already holds, and they are made through
			// the shared clones map.
			Inputs.ForEach(i => block.Inputs.Add((Input)i.CloneElement(clones, diagram)));
			Outputs.ForEach(o => block.Outputs.Add((Output)o.CloneElement(clones, diagram)));

			// The copy takes the next local id and a name suffixed with it, and blokInfo is shared
			// as the same object as the source's.
			block.LocalId = diagram.GetNextLocalId();
			block.TypeName = TypeName;
			block.Name = Name + "_" + block.LocalId;
			block.ExecutionNumber = ExecutionNumber;
			block.blokInfo = blokInfo;
		}
	}
}
