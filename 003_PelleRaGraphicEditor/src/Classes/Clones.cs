using System.Collections.Generic;
using PelleRa.GraphicEditor.Classes.Diagram;

namespace PelleRa.GraphicEditor.Classes
{
	/// <summary>
	/// Helper class, that keeps association between elements in one and
	/// another diagram; it's needed to recreate to diagrams which share the
	/// same elements
	/// </summary>
	public class Clones : Dictionary<IDrawable, IDrawable>
	{
	}
}
