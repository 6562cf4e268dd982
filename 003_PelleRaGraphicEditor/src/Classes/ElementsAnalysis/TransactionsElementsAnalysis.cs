/*
 * Counts element strings only in transactions that contain every one of the last three chosen
 * elements, then returns them most frequent first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelleRa.GraphicEditor.Classes.ElementsAnalysis
{
	public class TransactionsElementsAnalysis: ElementsAnalysis
	{
		public override List<string> GetItems()
		{
			List<ElementAnalysisData> elementsData = new List<ElementAnalysisData>();

			foreach (List<string> transactionData in transactionsData)
			{
				bool containsLastElements = true;
				// Only the last three chosen elements are checked. With 5 chosen, i runs from 2 to
				// 4. With none chosen, every transaction qualifies.
				for (int i = Math.Max(0, lastChosenElements.Count - 3); i < lastChosenElements.Count; i++)
				{
					if (!transactionData.Contains(lastChosenElements[i])) containsLastElements = false;
				}
				if (containsLastElements)
				{

					// The chosen elements themselves are counted too, since they are in every
					// qualifying transaction.
					foreach (string transactionElement in transactionData)
					{
						int elementIndex = elementsData.FindIndex(e => e.ElementString == transactionElement);
						if (elementIndex < 0)
						{
							elementsData.Add(new ElementAnalysisData(transactionElement));
							elementIndex = elementsData.Count - 1;
						}
						elementsData[elementIndex].Count += 1;
					}
				}
			}

			elementsData.Sort((a, b) => b.Count.CompareTo(a.Count));

			return GetElementsStrings(elementsData);
		}
	}
}
