namespace PelleRa.GraphicEditor.Classes.Diagram {
    /// <summary>
    /// Explicit values start at 1, so a default of zero matches no content type.
    /// </summary>
    public enum ContentTypeEnum {
        Program = 1,
        Function = 2,
        FunctionBlock = 3,
        InputOutput = 4, Branch = 5, // read by FBDConverter for files of editor version 1.0
        TYPE_GVL = 6, POU = 7, ST = 8 // checked by the LD property forms; an LD diagram is none of them
    }
}
