/*
 * Records which menu elements are picked and keeps that history in application settings as text,
 * with items joined by ';' and each transaction ended by '|'. AddItemToTransaction encodes and
 * buffers an element, EndTransaction appends the buffer to the setting and saves it, and Load
 * parses the setting into transactionsData for the subclasses' GetItems.
 */
using PelleRa.GraphicEditor.Classes.Menu;
using System.Collections.Generic;
using System.Text;

namespace PelleRa.GraphicEditor.Classes.ElementsAnalysis
{
    public abstract class ElementsAnalysis
    {
        /// <summary>
        /// Holds one inner list per stored transaction; Load adds to it without clearing, so
        /// loading twice duplicates entries.
        /// </summary>
        protected List<List<string>> transactionsData =
            new List<List<string>>();
        /// <summary>
        /// Collects every item string added in this instance, in order; EndTransaction does not
        /// clear it.
        /// </summary>
        protected List<string> lastChosenElements = new List<string>();

        protected StringBuilder _transactionString = new StringBuilder();

        protected const int NUMBER_OF_ELEMENTS = 10;

        public abstract List<string> GetItems();

        public static ElementsAnalysis GetInstanceByEnum(
            ElementsAnalysisAlgorithmEnum algorithm)
        {
            switch (algorithm)
            {
            case ElementsAnalysisAlgorithmEnum.General:
                return new GeneralElementsAnalysis();
            case ElementsAnalysisAlgorithmEnum.Transactions:
                return new TransactionsElementsAnalysis();
            case ElementsAnalysisAlgorithmEnum.Fixed:
                return new LDFixedElementAnalysis();
            default:
                return null;
            }
        }

        /// <summary>
        /// FunctionInfo and FunctionsInfo share the 'f:' prefix, so a function and a function list
        /// with the same name give the same string. Any other element gives an empty string, which
        /// is still recorded.
        /// </summary>
        public static string GetStringForItem(IMenuElement menuElement)
        {
            if (menuElement is FunctionInfo)
            {
                FunctionInfo func = (FunctionInfo)menuElement;
                return string.Format("f:{0}", func.Name);
            }

            if (menuElement is FunctionsInfo)
            {
                FunctionsInfo func = (FunctionsInfo)menuElement;
                return string.Format("f:{0}", func.Name);
            }

            if (menuElement is BlockInfo)
            {
                BlockInfo fblock = (BlockInfo)menuElement;
                return string.Format("fb:{0}", fblock.Name);
            }

            return string.Empty;
        }

        /// <summary>
        /// Takes at most the first NUMBER_OF_ELEMENTS entries in list order, so the caller's
        /// ordering decides which entries are kept.
        /// </summary>
        public static List<string> GetElementsStrings(
                List<ElementAnalysisData> elements)
        {
            List<string> returnList = new List<string>();
            for (int i = 0; i < System.Math.Min(NUMBER_OF_ELEMENTS,
                elements.Count); i++)
            {
                returnList.Add(elements[i].ElementString);
            }
            return returnList;
        }

        public void Load()
        {
            string lastUsedElements =
                PelleRa.GraphicEditor.Properties.Settings.Default.
                ElementsAnalysis;
            if (!string.IsNullOrEmpty(lastUsedElements))
            {
                //separate every transaction
                foreach (string transaction in lastUsedElements.Split('|'))
                {
                    List<string> transactionElements = new List<string>();
                    foreach (string element in transaction.Split(';'))
                    {
                        transactionElements.Add(element);
                    }
                    if (transactionElements.Count > 0)
                    {
                        transactionsData.Add(transactionElements);
                    }
                }
            }
        }

        /// <summary>
        /// Appends rather than replaces, so history grows with every call. _transactionString is
        /// cleared after saving, so each call records only items added since the previous call.
        /// </summary>
        public void EndTransaction()
        {
            // Example: after adding 'f:A' and 'fb:B' the buffer is 'f:A;fb:B;'. The trailing ';'
            // is trimmed and 'f:A;fb:B|' is appended, while an empty buffer appends just '|'.
            PelleRa.GraphicEditor.Properties.Settings.Default.
                                ElementsAnalysis +=
                string.Format("{0}|",
                    _transactionString.ToString().TrimEnd(';'));
            PelleRa.GraphicEditor.Properties.Settings.Default.Save();
            _transactionString.Length = 0;
        }

        public void AddItemToTransaction(IMenuElement menuElement)
        {
            string r = GetStringForItem(menuElement);
            AddItemToTransaction(r);
        }

        public void AddItemToTransaction(string itemString)
        {
            _transactionString.AppendFormat("{0};", itemString);

            lastChosenElements.Add(itemString);
        }
    }
}
