/*
 * Two condition kinds, Pre and Post, with values 0 and 1.
 */
namespace PelleRa.GraphicEditor.Classes {
    public enum ConditionTypeEnum {
        Pre,
        Post
    }
}
