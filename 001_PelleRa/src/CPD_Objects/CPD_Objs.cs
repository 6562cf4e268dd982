namespace PelleRa.CPD_Objects
{
    /// <summary>
    /// Base of every item of a project (programs, functions, variables, tasks, libraries); its
    /// members come with the project model (issue 6).
    /// </summary>
    public class CPD_Objs
    {
    }
}
