/*
 * Comparison for sorting lines so that selected or dash-selected lines come after unselected ones.
 * Two unselected lines compare as 1 in either order.
 */
using PelleRa.GraphicEditor.Classes.Diagram;

namespace PelleRa.GraphicEditor.Classes
{
    public static class LinesComparison
    {
		public static int BySelection(Line x, Line y)
		{
			if (x.IsSelected || x.SelectedDashed)
			{
				if (y.IsSelected || y.SelectedDashed)
				{
					return 0;
				}
			}

			if (y.IsSelected || y.SelectedDashed)
			{
				if (!x.IsSelected && !x.SelectedDashed)
				{
					return -1;
				}
			}

			return 1;
		}
	}
}
