/*
 * Profile holding the chosen elements analysis algorithm, with Save and Load methods.
 */
using PelleRa.GraphicEditor.Classes.ElementsAnalysis;

namespace PelleRa.GraphicEditor.Interfaces {
    public interface IProfile {
        ElementsAnalysisAlgorithmEnum ElementsAnalysisAlgorithm { get; set; }

        void Save();
        void Load();
    }
}
