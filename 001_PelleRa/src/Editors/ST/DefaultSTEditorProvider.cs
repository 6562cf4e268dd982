namespace PelleRa.Editors.ST
{
    /// <summary>
    /// Default editor provider descriptor.
    /// </summary>
    public class DefaultSTEditorProvider
    {
        /// <summary>
        /// Editor provider descriptor field.
        /// </summary>
        private static Public.PelleRaLangEditorCompiler fEditorProvider = null;

        /// <summary>
        /// Construct and return the editor provider descriptor object.
        /// </summary>
        /// <returns>Editore provider descriptor</returns>
        public static Public.PelleRaLangEditorCompiler GetEditorProvider()
        {
            // Built once on the first call and cached in the static field. The registered class
            // name is this type's full name, so renaming or moving the class changes what the host
            // looks up.
            if (fEditorProvider == null)
            {
                // Editor provider descriptor
                fEditorProvider = new Public.PelleRaLangEditorCompiler();
                // Editor provider assembly Class Name
                fEditorProvider.EditorAssemblyClassName = typeof(DefaultSTEditorProvider).FullName;
                // Editor provider assembly module name (null for C#)
                fEditorProvider.EditorAssemblyModuleName = null;
                // Editor category identitification
                fEditorProvider.PelleRaEditorGUID = "PelleRa.ST";
                // Supported language
                fEditorProvider.SupportedLanguageID = 2;
                // Display name (language name)
                fEditorProvider.DisplayName = PelleRaShared.msg_a155;
            }
            // Every caller gets the same instance, never null.
            return fEditorProvider;
        }
    }
}
