/*
 * Holds a breakpoint's number and its condition text, both freely settable.
 */
namespace PelleRa.GraphicEditor.Classes.Diagram
{
	public class Breakpoint
	{
		public int Number { get; set; }
		public string Condition { get; set; }
	}
}
