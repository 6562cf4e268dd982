#region Using directives
using System;
using System.Collections.Generic;
//using PelleRa.ST_Lib;
//using PelleRa.POU_Lib;
#endregion

namespace PelleRa.STComp05
{
    /// <summary>
    /// Klasa służąca do analizy składniowej instrukcji języka ST
    /// </summary>
    public partial class STParser
    {

        // nowy wyglad, optymalizacja na poziomie drzewa
        /// <summary>
        /// Optymalizuje wyrażenie reprezentowane przez drzewo zastępując węzeł wyliczalny atomową stałą odpowiedniego 
        /// typu również wewnątrz węzłów FUNKCYJNYCH (poprzez wyżej) (zakłada się że kompilator/kwalifikator zagwarantował 
        /// poprawność typów). Następnie usuwa z sum i iloczynów argumenty będące elementem neutralnym (0 lub 1).
        /// </summary>
        /// <param name="Drzewo">Drzewo węzłów ExpressionNode zawierające wyrażenie. Zostanie w wyniku operacji zwrócone 
        /// zmodyfokowane drzewo</param>
        /// <param name="ZapisWynik">Zmienna oznaczająca miejsce zapisu wyniku, wykorzystywana przy wymaganej konwersji typu 
        /// (np podczas dodawania liczb o znaku i bez). Można stosować variable pomocniczą bądź ostatecznego przeznaczenia
        /// Typ ustalony przez prekwalifikator na podstawie arg typu podanego przez poprzedni proces lub heurystycznie gdy 
        /// typ wynikowy brany z innego argumentu</param>
        /// <param name="MasterID">ID jakiegokolwiek elementu w systemie typów. Używany do wyszukania sygnatur funkcji nie 
        /// posiadających w węźle argumentów informacji o typie wymaganym przez funkcję</param>
        /// <param name="pp">Argumenty parsera, w tym lista do raportowania wykrytych problemów</param>
        public void OptimizeExpressionTreeForConst(ref ExpressionNode Drzewo, STVariable ZapisWynik, STIdentifier MasterID, 
                                                   Stack<STVariable> emp, ParserArguments pp)
        {
            // The caller's list is kept here because pp.Errors is cleared before every trial
            // evaluation; it is put back on every exit path.
            LocationList errLoc = pp.Errors;            // pierwotna lista błędów, przywracana na koniec
            pp.Errors = new LocationList();             // osobna lista robocza dla prób wyliczenia
            List<ExpressionNode> lin = new List<ExpressionNode>();      // drzewo zawsze zamienione na format liniowy
            
            // 1. zamiana wszystkich węzłów wyliczalnych na końcowe z drzewa
            int depth = Drzewo.GetTreeDepth() - 1;
            // Levels are walked from the deepest up, so inner constant subtrees are folded before
            // their parents are tried; a parent then sees constant children and can fold in turn.
            for (int i = depth; i >= 0; i--)
            {
                lin.Clear();
                Drzewo.GetNodesAtLevel(i, lin);
                foreach (ExpressionNode wn in lin)
                {
                    // Each evaluation starts with an empty list, so a failed attempt leaves no
                    // errors behind; only an overflow copies them into the saved list.
                    pp.Errors.Clear();
                    KeyValPair res = new KeyValPair();
                    int EvExError;
                    if (EvalExpressionTreeToConst(wn, ZapisWynik, MasterID, emp, pp, out res, out EvExError))
                    {
                        ExpressionNode zsn = new ExpressionNode();
                        // następne zastąpienie bieżącego węzła jednym węzłem (do pierwotnego drzewa)
                        if (wn.Parent == null) Drzewo = zsn;
                        else wn.Parent.Nodes[wn.Index] = zsn;
                        // Parent is set on the new node as well, so later replacements through
                        // Parent and Index keep working on the changed tree.
                        zsn.Parent = wn.Parent;
                        // token reprezentujący zapamiętany wynik:
                        zsn.Data = new BasicToken(res.Value, STTokenType.ttImmConstant, wn.Data.Pozycja);
                        zsn.Data.LiniaKodu = wn.Data.LiniaKodu;
                        zsn.Data.BuildInTypeName = res.TypeVal.PNazwa;
                    }
                    else                                                    // sprawdzenie czy nie błąd przepełnienia typu
                    {
                        // Only error code 1 stops the whole pass; any other failure just means the
                        // node is not constant and stays as it is.
                        if (EvExError == 1)                                 // próba załadowania przepełnionego typu
                        {
                            errLoc.ReportError(wn.Data.LiniaKodu, Messages.Parser_E0F7);
                            errLoc.AppendItems(pp.Errors);
                            // The saved list, now holding the overflow report plus the evaluator's
                            // messages, becomes the parser's list again before the early return.
                            pp.Errors = errLoc;
                            return;
                        }
                    }
                }
            }

            // 2. usunięcie elementów neutralnych dodawania (0) i mnożenia (1)
            bool zmiana = true;
            // The pass restarts after each change because removing operands or lifting a single
            // child alters the tree, which makes the linear list stale.
            while (zmiana)
            {
                zmiana = false;
                lin.Clear();
                Drzewo.TreeNodesToLinear(lin);
                for (int i = 0; i < lin.Count; i++)
                {
                    ExpressionNode wn = lin[i];
                    if (wn.Data.Typ != STTokenType.ttOperator) continue;
                    bool dodawanie = wn.Data.Tekst.Equals("+", StringComparison.Ordinal);
                    if (!dodawanie && !wn.Data.Tekst.Equals("*", StringComparison.Ordinal)) continue;

                    // Zero is neutral for addition and one for multiplication; for example, in a +
                    // 0 + b the 0 is dropped, leaving a + b.
                    long neutralInt = dodawanie ? 0L : 1L;
                    double neutralReal = dodawanie ? 0d : 1d;
                    bool usunieto = false;

                    for (int j = 0; j < wn.Nodes.Count; j++)
                    {
                        pp.Errors.Clear();
                        KeyValPair res;
                        int EvExError;
                        if (EvalExpressionTreeToConst(wn.Nodes[j], ZapisWynik, MasterID, emp, pp, out res, out EvExError))
                        {
                            CategoryType kat = pp.GlobalRoot.GetCategoryType(res.TypeVal);
                            long wartInt;
                            double wartReal;
                            // Integer and unsigned constants are compared as long values; REAL
                            // constants are compared as double values below.
                            if (kat == CategoryType.ctINTType || kat == CategoryType.ctUINTType)
                            {
                                if (ParseLInt(res.Value, out wartInt, pp.GlobalRoot) && wartInt == neutralInt)
                                {
                                    usunieto = true;
                                    wn.Nodes.RemoveAt(j);
                                    // j steps back so the operand that slides into the removed
                                    // slot is also checked.
                                    j--;
                                }
                            }
                            if (kat == CategoryType.ctREALType && ParseFloat(res.Value, out wartReal, pp.GlobalRoot) 
                                && wartReal == neutralReal)
                            {
                                usunieto = true;
                                wn.Nodes.RemoveAt(j);
                                j--;
                            }
                        }
                        else if (EvExError == 1)                            // próba załadowania przepełnionego typu
                        {
                            errLoc.ReportError(wn.Nodes[j].Data.LiniaKodu, Messages.Parser_E0F8);
                            errLoc.AppendItems(pp.Errors);
                            pp.Errors = errLoc;
                            return;
                        }
                    }

                    if (usunieto)
                    {
                        // operator z jednym argumentem zastępowany tym argumentem
                        if (wn.Nodes.Count == 1)
                        {
                            if (wn.Parent != null)
                            {
                                wn.Parent.Nodes[wn.Index] = wn.FirstChildNode;
                                wn.FirstChildNode.Parent = wn.Parent;
                            }
                            else
                            {
                                Drzewo = wn.FirstChildNode;
                                Drzewo.Parent = null;
                            }
                        }
                        zmiana = true;
                        // The loop is left after the first change, since the tree has been
                        // modified and the linear list must be rebuilt.
                        break;
                    }
                }
            }
            // Restores the caller's error list, which drops any messages left from trial
            // evaluations that were not overflows.
            pp.Errors = errLoc;
        } // OptimizeExpressionTreeForConst
      
    } // STParser
}
