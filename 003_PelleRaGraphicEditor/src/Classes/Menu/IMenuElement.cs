namespace PelleRa.GraphicEditor.Classes.Menu
{
	/// <summary>
	/// Marker of the items of the palette tree (ItemsTree node tags).
	/// </summary>
	public interface IMenuElement
	{
	}
}
