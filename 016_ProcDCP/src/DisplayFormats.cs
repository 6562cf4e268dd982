namespace ProcDCP
{
    /* This is something that is not defined in DCP file and therefore, 
     * should be made available somewhere where FW can access it easily. */
    public enum DisplayFormats
    {
        /// <summary>
        /// Only HEX, BIN and BOOL change Variable.DisplayValueAs output; the others use the text
        /// for the variable's type.
        /// </summary>
        Default, HEX, BIN, BOOL, STRING, REAL, DATE, TIME, TOD
    }
}
