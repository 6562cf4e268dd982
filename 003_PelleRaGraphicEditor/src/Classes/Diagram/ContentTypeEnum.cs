namespace PelleRa.GraphicEditor.Classes.Diagram {
    /// <summary>
    /// Explicit values start at 1, so a default of zero matches no content type.
    /// </summary>
    public enum ContentTypeEnum {
        Program = 1,
        Function = 2,
        FunctionBlock = 3
    }
}
