/*
 * Node kinds for the algorithms; Block and Taken share Element's value, so comparisons never tell
 * them apart.
 */
namespace PelleRa.GraphicEditor.Classes.Algorithms {
    public enum NodeTypeEnum {
        Element,
        Line,
        Empty,
        StartNode,
        WalkableRightDirection,
        Block = Element,
        Taken = Element
    }
}
