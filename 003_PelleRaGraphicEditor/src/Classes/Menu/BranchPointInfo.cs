/*
 * A menu element type with no data or behaviour beyond IMenuElement.
 */
namespace PelleRa.GraphicEditor.Classes.Menu
{
	public class BranchPointInfo : IMenuElement
	{
        public BranchPointInfo() { }

    }
}
