namespace PelleRa.SFCEditor.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings (Strings.resx).
    /// </summary>
    internal class Strings {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("PelleRa.SFCEditor.Resources.Strings", typeof(Strings).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ActionDenied { get { return ResourceManager.GetString("ActionDenied", resourceCulture); } }
        internal static string ActionDeniedJump { get { return ResourceManager.GetString("ActionDeniedJump", resourceCulture); } }
        internal static string ActionExists { get { return ResourceManager.GetString("ActionExists", resourceCulture); } }
        internal static string ActionName { get { return ResourceManager.GetString("ActionName", resourceCulture); } }
        internal static string ActionNameEmpty { get { return ResourceManager.GetString("ActionNameEmpty", resourceCulture); } }
        internal static string ActionNameInvalidCharacter { get { return ResourceManager.GetString("ActionNameInvalidCharacter", resourceCulture); } }
        internal static string ActionNamesNotUnique { get { return ResourceManager.GetString("ActionNamesNotUnique", resourceCulture); } }
        internal static string ActionWillBeDeleted { get { return ResourceManager.GetString("ActionWillBeDeleted", resourceCulture); } }
        internal static string BranchWithoutFinalJump { get { return ResourceManager.GetString("BranchWithoutFinalJump", resourceCulture); } }
        internal static string CopyOrCut { get { return ResourceManager.GetString("CopyOrCut", resourceCulture); } }
        internal static string Delete { get { return ResourceManager.GetString("Delete", resourceCulture); } }
        internal static string DeleteAction { get { return ResourceManager.GetString("DeleteAction", resourceCulture); } }
        internal static string DeleteAssociation { get { return ResourceManager.GetString("DeleteAssociation", resourceCulture); } }
        internal static string DeleteAssociationWithStep { get { return ResourceManager.GetString("DeleteAssociationWithStep", resourceCulture); } }
        internal static string DiagramVerificationFailed { get { return ResourceManager.GetString("DiagramVerificationFailed", resourceCulture); } }
        internal static string DrawDiagram { get { return ResourceManager.GetString("DrawDiagram", resourceCulture); } }
        internal static string DuplicatedJump { get { return ResourceManager.GetString("DuplicatedJump", resourceCulture); } }
        internal static string DuplicatedStep { get { return ResourceManager.GetString("DuplicatedStep", resourceCulture); } }
        internal static string DuplicatedVariable { get { return ResourceManager.GetString("DuplicatedVariable", resourceCulture); } }
        internal static string EmptyActionName { get { return ResourceManager.GetString("EmptyActionName", resourceCulture); } }
        internal static string ErrorDuringPrinting { get { return ResourceManager.GetString("ErrorDuringPrinting", resourceCulture); } }
        internal static string InsertJump { get { return ResourceManager.GetString("InsertJump", resourceCulture); } }
        internal static string InsertSequenceSelection { get { return ResourceManager.GetString("InsertSequenceSelection", resourceCulture); } }
        internal static string InsertSimultaneousSequence { get { return ResourceManager.GetString("InsertSimultaneousSequence", resourceCulture); } }
        internal static string Jump { get { return ResourceManager.GetString("Jump", resourceCulture); } }
        internal static string NoActionDefined { get { return ResourceManager.GetString("NoActionDefined", resourceCulture); } }
        internal static string NoItemSelected { get { return ResourceManager.GetString("NoItemSelected", resourceCulture); } }
        internal static string NullItemType { get { return ResourceManager.GetString("NullItemType", resourceCulture); } }
        internal static string Paste { get { return ResourceManager.GetString("Paste", resourceCulture); } }
        internal static string PasteUnavailable { get { return ResourceManager.GetString("PasteUnavailable", resourceCulture); } }
        internal static string PrintSTcode { get { return ResourceManager.GetString("PrintSTcode", resourceCulture); } }
        internal static string PrintingTemplateMissing { get { return ResourceManager.GetString("PrintingTemplateMissing", resourceCulture); } }
        internal static string Redo { get { return ResourceManager.GetString("Redo", resourceCulture); } }
        internal static string RenumberingMayChangeNames { get { return ResourceManager.GetString("RenumberingMayChangeNames", resourceCulture); } }
        internal static string SFCLibraryNotFound { get { return ResourceManager.GetString("SFCLibraryNotFound", resourceCulture); } }
        internal static string SFCblocks { get { return ResourceManager.GetString("SFCblocks", resourceCulture); } }
        internal static string SFCeditor { get { return ResourceManager.GetString("SFCeditor", resourceCulture); } }
        internal static string STcode { get { return ResourceManager.GetString("STcode", resourceCulture); } }
        internal static string SelectAtLeastOneStepTrans { get { return ResourceManager.GetString("SelectAtLeastOneStepTrans", resourceCulture); } }
        internal static string SourceMapNotContain { get { return ResourceManager.GetString("SourceMapNotContain", resourceCulture); } }
        internal static string StructureCorrect { get { return ResourceManager.GetString("StructureCorrect", resourceCulture); } }
        internal static string Unavailable { get { return ResourceManager.GetString("Unavailable", resourceCulture); } }
        internal static string UnavailableOperation { get { return ResourceManager.GetString("UnavailableOperation", resourceCulture); } }
        internal static string Undo { get { return ResourceManager.GetString("Undo", resourceCulture); } }
        internal static string UndoUnavailable { get { return ResourceManager.GetString("UndoUnavailable", resourceCulture); } }
        internal static string UnresolvedAction { get { return ResourceManager.GetString("UnresolvedAction", resourceCulture); } }
        internal static string UnresolvedTypeOfItem { get { return ResourceManager.GetString("UnresolvedTypeOfItem", resourceCulture); } }
        internal static string VariableWillBeDeleted { get { return ResourceManager.GetString("VariableWillBeDeleted", resourceCulture); } }
        internal static string WrongType { get { return ResourceManager.GetString("WrongType", resourceCulture); } }
    }
}
