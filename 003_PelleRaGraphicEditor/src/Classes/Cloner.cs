/*
 * Copies a list of diagram elements through each element's own CloneElement. Every call starts a
 * fresh Clones record that all copies in that call share, and the record stays readable
 * afterwards.
 */
using System.Collections.Generic;

using PelleRa.GraphicEditor.Classes.Algorithms;
using PelleRa.GraphicEditor.Classes.Diagram;

namespace PelleRa.GraphicEditor.Classes
{
	public class Cloner
	{
		public Cloner() 
		{
			Clones = new Clones();
		}

		public Clones Clones { get; private set; }

		public List<IDrawable> CloneElements(List<IDrawable> elements, GraphicDiagram diagram)
		{
			// Replaced on every call, so the record only covers the elements copied by the latest
			// call.
			Clones = new Clones();

			List<IDrawable> clones = new List<IDrawable>();
			elements.ForEach(e => clones.Add(e.CloneElement(Clones, diagram)));
			return clones;
		}
 
	}
}
