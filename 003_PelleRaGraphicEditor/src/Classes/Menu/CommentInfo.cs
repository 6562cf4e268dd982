/*
 * Menu entry holding a comment's name and text. It displays as its text.
 */
namespace PelleRa.GraphicEditor.Classes.Menu
{
	public class CommentInfo : IMenuElement
	{
		public string Name { get; set; }
		public string Text { get; set; }
		public override string ToString()
		{
			return Text;
		}
	}
}
