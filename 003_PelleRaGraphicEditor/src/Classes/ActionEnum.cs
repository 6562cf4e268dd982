/*
 * Lists the editing commands: cut, copy, paste, undo, redo and select all.
 */
namespace PelleRa.GraphicEditor.Classes {
    public enum ActionEnum {
        Cut,
        Copy,
        Paste,
        Undo,
        Redo,
        SelectAll
    }
}
