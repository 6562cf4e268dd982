using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.LDEditor.Forms;
using System.Collections.Generic;
using System.Drawing;

namespace PelleRa.LDEditor.Classes
{
	public class LDDiagramMapProvider : DiagramMapProvider
	{
		private FormLDDiagram _form;

		public LDDiagramMapProvider(int bitmapWidth, int bitmapHeight, int gridSize, FormLDDiagram form)
			: base(bitmapWidth, bitmapHeight, gridSize)
		{
			_form = form;
		}

		public override void GetSmallerArea(List<IDrawable> elements, int gridSize, out int left, out int top, out int right, out int bottom)
		{
			left = 0;
			top = _bitmapHeight - 1;

			right = _form.RightPowerRailX;

			bottom = 0;
			foreach (var element in elements)
			{
				if (element.Rectangle.Top < top)
				{
					top = element.Rectangle.Top;
				}
				if (element.Rectangle.Bottom > bottom)
				{
					bottom = element.Rectangle.Bottom;
				}
			}

			left = left / gridSize - 5;
			top = top / gridSize - 5;
			right = right / gridSize + 5;
			bottom = bottom / gridSize + 5;

			if (left < 0)
			{
				left = 0;
			}
			if (right >= _bitmapWidth / gridSize)
			{
				right = (_bitmapWidth / gridSize) - 1;
			}
			if (right < 0)
			{
				right = 0;
			}
			if (top < 0)
			{
				top = 0;
			}
			if (bottom >= _bitmapHeight / gridSize)
			{
				bottom = (_bitmapHeight / gridSize) - 1;
			}
			if (bottom < 0)
			{
				bottom = 0;
			}
		}

		public override Point GetStartNodeCoordinates(IConnectable output, int left, int top)
		{
			// если это левая рейка
			if (output == null)
			{
				return new Point(10 / _gridSize - left, -1);
			}
			else
			{
				return base.GetStartNodeCoordinates(output, left, top);
			}
		}

		public override Point GetEndNodeCoordinates(IConnectable input, int left, int top)
		{
			// если это правая рейка
			if (input == null)
			{
				return new Point(_form.RightPowerRailX / _gridSize - left, -1);
			}
			else
			{
				return base.GetEndNodeCoordinates(input, left, top);
			}
		}
	}
}
