/*
 * Four directions used by the grid algorithms, plus a separate Empty member.
 */
namespace PelleRa.GraphicEditor.Classes.Algorithms {
    public enum DirectionEnum {
        Up,
        Down,
        Left,
        Right,
        Empty
    }
}
