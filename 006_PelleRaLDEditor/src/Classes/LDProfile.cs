/*
 * Holds the LD editor's profile settings. The analysis algorithm always reads as Fixed.
 */
using PelleRa.GraphicEditor.Classes.ElementsAnalysis;
using PelleRa.GraphicEditor.Interfaces;
using PelleRa.SADlg;

namespace PelleRa.LDEditor.Classes
{
    public class LDProfile : IProfile
    {
        public ElementsAnalysisAlgorithmEnum ElementsAnalysisAlgorithm {
            get
            {
                return ElementsAnalysisAlgorithmEnum.Fixed;
            }
            set
            {
                // Assigning the algorithm writes it to user configuration, and the commit stores
                // it at once.
                ConfigManager.DefaultUsr.WriteConfigInt("PelleRa.LDEditor.1.ElementsAnalysisAlgorithm", (int)value);
                ConfigManager.DefaultUsr.CommitCachedChanges();
            }
        }

        public void Save() { }

        public void Load() { }
    }
}
