/*
 * Pairs a Windows Forms context menu with the callback that acts on the element it was opened for.
 */
using System;

using PelleRa.GraphicEditor.Classes.Diagram;

namespace PelleRa.GraphicEditor.Classes
{
	public class ElementContextMenu
	{
		public delegate void MenuAction(IDrawable element);

		public System.Windows.Forms.ContextMenu ContextMenu { get; set; }
		public MenuAction Action { get; set; }
	}
}
