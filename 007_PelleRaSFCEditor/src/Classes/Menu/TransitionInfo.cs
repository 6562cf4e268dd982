using PelleRa.GraphicEditor.Classes.Menu;

namespace PelleRa.SFCEditor.Classes.Menu
{
    /// <summary>
    /// Represents element of the menu
    /// </summary>
    public class TransitionInfo : IMenuElement
    {
        /// <summary>
        /// Get or set name of the element
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Condition to transit to the step
        /// </summary>
        public string Condition { get; set; }
    }
}
