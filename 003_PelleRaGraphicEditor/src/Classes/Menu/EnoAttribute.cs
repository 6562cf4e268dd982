namespace PelleRa.GraphicEditor.Classes.Menu {
    /// <summary>
    /// Attribute of ENO in menu
    /// </summary>
    public enum EnoAttribute : int {
        /// <summary>
        /// Function/Functional block is forced to include ENO
        /// </summary>
        WithEN = -1,
        /// <summary>
        /// Unspecified - see resulting type
        /// </summary>
        Unspecified = 0,
        /// <summary>
        /// For functions/functional blocks that do not have ENO
        /// </summary>
        Simple = 1
    }
}
