/*
 * Counts how often each element string appears across all transactions and returns the strings
 * most frequent first. It uses the base class's transactionsData and GetElementsStrings.
 */
using PelleRa.GraphicEditor.Classes.Diagram;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelleRa.GraphicEditor.Classes.ElementsAnalysis
{
    public class GeneralElementsAnalysis : ElementsAnalysis
    {
        public override List<string> GetItems()
        {
            List<ElementAnalysisData> elementsData = new List<ElementAnalysisData>();

            foreach (List<string> transactionData in transactionsData)
            {
                foreach (string transactionElement in transactionData)
                {
                    // Linear search, so counting is quadratic in the number of distinct strings. A
                    // string repeated within one transaction is counted each time.
                    int elementIndex = elementsData.FindIndex(e => e.ElementString == transactionElement);
                    if (elementIndex < 0)
                    {
                        elementsData.Add(new ElementAnalysisData(transactionElement));
                        elementIndex = elementsData.Count - 1;
                    }
                    elementsData[elementIndex].Count += 1;
                }
            }

            // Sorts by descending count. List.Sort is unstable, so strings with equal counts come
            // out in no fixed order.
            elementsData.Sort((a, b) => b.Count.CompareTo(a.Count));
            return GetElementsStrings(elementsData);
        }
    }
}
