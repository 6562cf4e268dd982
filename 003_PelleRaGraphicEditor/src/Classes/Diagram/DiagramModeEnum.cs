/*
 * Four distinct diagram modes; every other name aliases one of them, so Normal and LineDrawing
 * both compare equal to Drawing.
 */
namespace PelleRa.GraphicEditor.Classes.Diagram {
    public enum DiagramModeEnum {
        Drawing,
        Simulation,
        Printing,
        CopyingScreen,
        Normal = Drawing,
        Debug = Simulation, Execute = Simulation, Execution = Simulation, SIMULATION = Simulation, OnlineEditing = Simulation,
        Print = Printing,
        LineDrawing = Drawing, ConditionalJumpDrawing = CopyingScreen // names used by FormLDDiagram
    }
}
