namespace PelleRa.ILSimpleEditor{
    /// <summary>
    /// Instruction list data wrapper
    /// </summary>
    public class ILWrapper{
        /// <summary>
        /// Instance constructor
        /// </summary>
        public ILWrapper() { }

        /// <summary>
        /// Default implementation, skip the directive to ST
        /// </summary>
        /// <param name="STText"> Current ST code </param>
        /// <param name="CustomEditorData"> Embedded section memory </param>
        /// <returns> Embedded section directives </returns>
        public string TranslateToST(string STText, string CustomEditorData)
        {
            return ExecTranslate(STText, CustomEditorData);
        }

        /// <summary>
        ///  Generate the exchange directives
        /// </summary>
        /// <param name="STText"> Current ST code </param>
        /// <param name="CustomEditorData"> Embedded section memory </param>
        /// <returns> Embedded section directives </returns>
        public static string ExecTranslate(string STText, string CustomEditorData)
        {
            // The editor data is placed between CRLF line breaks inside an ST comment opened with
            // the EMBEDDED_IL_MODE directive, so ST parsing skips it; the result never contains
            // STText. For data "LD A" the output is "(*$EMBEDDED_IL_MODE", "LD A", "*)" on three
            // lines.
            return @"(*$EMBEDDED_IL_MODE" + "\r\n" + CustomEditorData + "\r\n" + @"*)";
        }
    }
}
