/*
 * Empty abstract comparer base for Item tree nodes; subclasses must implement Compare.
 */
using PelleRa.Public;
using System.Collections.Generic;

namespace PelleRa.SFCEditor
{
    public abstract class MojaPorownywarkaWspolrzednych1 : System.Collections.Generic.Comparer<SimpleTreeNode<Item>>
    {
    }
}
