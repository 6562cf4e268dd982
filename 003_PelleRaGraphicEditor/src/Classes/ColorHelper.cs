using System;
using System.Drawing;
using System.Globalization;

namespace PelleRa.GraphicEditor.Classes
{
	/// <summary>
	/// converts an XML color string into a sys.draw.color
	/// based upon code found at 
	/// http://stackoverflow.com/questions/5024392/serialize-a-color
	/// and
	/// http://www.codeproject.com/Articles/11210/How-to-use-and-save-colors-in-NET
	/// </summary>
	public static class ColorHelper
	{
		/// <summary>
		/// Drops alpha. For example, red gives "255-0-0".
		/// </summary>
		public static string ToRgbString(this Color color)
		{
			return string.Format(CultureInfo.CurrentCulture, "{0}-{1}-{2}", color.R, color.G, color.B);
		}

		/// <summary>
		/// Expects exactly the "R-G-B" form. A value above 255 makes Color.FromArgb throw.
		/// </summary>
		public static Color FromRgbString(string name)
		{
			string[] values = name.Split('-');
			return Color.FromArgb(Convert.ToInt16(values[0]), Convert.ToInt16(values[1]), Convert.ToInt16(values[2]));
		}
	}
}
