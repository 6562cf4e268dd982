namespace PelleRa.FBDEditor.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings (Strings.resx).
    /// </summary>
    public class Strings {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("PelleRa.FBDEditor.Resources.Strings", typeof(Strings).Assembly);
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string BlockProperties { get { return ResourceManager.GetString("BlockProperties", resourceCulture); } }
        public static string ConstantProperties { get { return ResourceManager.GetString("ConstantProperties", resourceCulture); } }
        public static string CreatedPlaceholder { get { return ResourceManager.GetString("CreatedPlaceholder", resourceCulture); } }
        public static string Delete { get { return ResourceManager.GetString("Delete", resourceCulture); } }
        public static string EmptyExecutionNumbersExist { get { return ResourceManager.GetString("EmptyExecutionNumbersExist", resourceCulture); } }
        public static string FBDEditor { get { return ResourceManager.GetString("FBDEditor", resourceCulture); } }
        public static string FoundNameFromPrevious { get { return ResourceManager.GetString("FoundNameFromPrevious", resourceCulture); } }
        public static string FunctionProperties { get { return ResourceManager.GetString("FunctionProperties", resourceCulture); } }
        public static string IncompatibleTypes { get { return ResourceManager.GetString("IncompatibleTypes", resourceCulture); } }
        public static string IncorrectBranchPointConnection { get { return ResourceManager.GetString("IncorrectBranchPointConnection", resourceCulture); } }
        public static string IncorrectLineConnection { get { return ResourceManager.GetString("IncorrectLineConnection", resourceCulture); } }
        public static string LocalVariable { get { return ResourceManager.GetString("LocalVariable", resourceCulture); } }
        public static string MoreThanOneBlockWithTheSameName { get { return ResourceManager.GetString("MoreThanOneBlockWithTheSameName", resourceCulture); } }
        public static string MoreThanOneElementWithTheSameExecutionNumber { get { return ResourceManager.GetString("MoreThanOneElementWithTheSameExecutionNumber", resourceCulture); } }
        public static string MoreThanOneOutputWithTheSameName { get { return ResourceManager.GetString("MoreThanOneOutputWithTheSameName", resourceCulture); } }
        public static string NoConnectionWithInputVariable { get { return ResourceManager.GetString("NoConnectionWithInputVariable", resourceCulture); } }
        public static string NoConnectionWithOutputVariable { get { return ResourceManager.GetString("NoConnectionWithOutputVariable", resourceCulture); } }
        public static string NoProductName { get { return ResourceManager.GetString("NoProductName", resourceCulture); } }
        public static string NotFoundImportName { get { return ResourceManager.GetString("NotFoundImportName", resourceCulture); } }
        public static string Properties { get { return ResourceManager.GetString("Properties", resourceCulture); } }
        public static string VariableNameIsNotValidIdentifier { get { return ResourceManager.GetString("VariableNameIsNotValidIdentifier", resourceCulture); } }
        public static string VariableProperties { get { return ResourceManager.GetString("VariableProperties", resourceCulture); } }
        public static string WindowTitle { get { return ResourceManager.GetString("WindowTitle", resourceCulture); } }
        public static string WindowTitleFunction { get { return ResourceManager.GetString("WindowTitleFunction", resourceCulture); } }
        public static string WindowTitleFunctionBlock { get { return ResourceManager.GetString("WindowTitleFunctionBlock", resourceCulture); } }
    }
}
