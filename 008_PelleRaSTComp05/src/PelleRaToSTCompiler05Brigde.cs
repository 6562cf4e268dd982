/*
 * Plugs the compiler into the host application's module interface: installing and removing always
 * succeed, module info comes from STParser, and the requested locale sets the culture used by
 * Messages.
 */
using System;
using PelleRa.Public;
using System.Windows.Forms;
using PelleRa.STComp05;
using System.Globalization;

namespace PelleRa.STComp05
{
    public class PelleRaToSTCompiler05Brigde : ICPDevModuleInterface
    {
        #region ICPDevModuleInterface Members

        public bool InstallModule(ICPDevAppMainWindow ModuleMaster)
        {
            return true;
        }

        public bool RemoveModule(ICPDevAppMainWindow ModuleMaster)
        {
            return true;
        }

        public void GetModuleInfo(ref ModuleInfoData ModuleInfo)
        {
            STParser.GetModuleInfo(ref ModuleInfo);
        }

        public void SetModuleLCID(int RequestedLCID)
        {
            try
            {
                // An unknown LCID makes GetCultureInfo throw CultureNotFoundException, which is an
                // ArgumentException, so the warning box appears and the previous culture stays.
                Messages.Culture = CultureInfo.GetCultureInfo(RequestedLCID);
            }
            catch (ArgumentException e)
            {
                MessageBox.Show(string.Format("Load language error.\nProbably not supported language code.\nSystem message: '{0}'", e.Message), "PelleRa.STComp05", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion
    }
}
