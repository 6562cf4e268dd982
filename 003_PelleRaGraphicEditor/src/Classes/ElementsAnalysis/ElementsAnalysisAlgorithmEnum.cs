/*
 * Choices of elements analysis algorithm, with None as the default value.
 */
namespace PelleRa.GraphicEditor.Classes.ElementsAnalysis {
    public enum ElementsAnalysisAlgorithmEnum {
        None,
        General,
        Transactions,
        Fixed
    }
}
