namespace PelleRa
{
    /// <summary>
    /// The settings window of the program (Program.ConfigForm).
    /// </summary>
    public class PelleRaConfig : System.Windows.Forms.Form
    {
    }
}
