/*
 * Pairs an element string with how many times it was counted.
 */
namespace PelleRa.GraphicEditor.Classes.ElementsAnalysis
{
	public class ElementAnalysisData
	{
		public ElementAnalysisData(string elementString)
		{
			ElementString = elementString;
		}

		public string ElementString { get; set; }

		public int Count { get; set; }
	}
}
