using System;
using System.Collections.Generic;
using PelleRa.Public;

namespace PelleRa.SADlg
{
    /// <summary>
    /// The targets (ICPSim_Target) found in the part assemblies beside the program: the data
    /// sources that the main window offers for online work.
    /// </summary>
    public static class GlobalDataSources
    {
        public static List<ICPSim_Target> Targets = new List<ICPSim_Target>();

        public static void UpdateTargetList()
        {
            Targets.Clear();
            foreach (Type t in MDIForm.PartTypes(typeof(ICPSim_Target)))
                Targets.Add((ICPSim_Target)Activator.CreateInstance(t));
        }
    }
}
