namespace PelleRa.GraphicEditor.Classes.Diagram {
    /// <summary>
    /// Drawing mode is for editing; the others are for running, printing and copying the screen.
    /// </summary>
    public enum DiagramModeEnum {
        Drawing,
        Simulation,
        Printing,
        CopyingScreen
    }
}
