using System;
using System.Collections.Generic;
using System.Windows.Forms;



namespace PelleRa.STComp04
{
	/// <remarks>
	///   Kolekcja importowanych bibliotek.
	///   Obiekt systemowy, widoczny tylko dla kompilanta. Nie do ogl¹du/edycji przez
	///   uzytkownika. 
	/// 
	/// </remarks>
	public class ImportedPackages: CPD_Objects.CPD_Objs
	{
		public List<STPackage> ImpPkgList;
		private ContextMenuStrip fInstanceMenu;
		public	ImportedPackages()
		{
			ImpPkgList = new List<STPackage>();
		}
		static public string DefaultNodeText = "Biblioteki";

		/// <summary>
		/// Uaktualnia galñz drzewka projektu sterowania.
		/// </summary>
		/// <param name="Kolekcja">Kolekcja drzewek. Dla kompilanta nie ma zadnego znacznenia.</param>
		/// <param name="Parent">Galaz drzewka dla ktorej uaktualmiana bedzie zawartosc</param>
		/// <param name="IsUpdate">Czy uaktualic, czy tworzyc nowa galaz?</param>
		public override void UpdateNodes(TreeNodeCollection Kolekcja, TreeNode Parent, bool IsUpdate) 
		{
			// In update mode the existing child nodes are matched to packages by the reference
			// held in their Tag. Nodes are kept in order, dropped if stale and appended if
			// missing.
			if (IsUpdate)
			{
				Parent.Text = DefaultNodeText;
				// This collects the packages that already have a node, so that only the rest get
				// new nodes below.
				List<STPackage> l = new List<STPackage>();

				TreeNode nd = Parent.FirstNode;
				while (nd != null)
				{
					// Every child node's Tag is expected to be an STPackage; any other Tag makes
					// the cast throw.
					int k = ImpPkgList.IndexOf((STPackage)nd.Tag);
					// The next node must be read before Remove, because a detached node no longer
					// has a sibling.
					TreeNode ndNext = nd.NextNode;
					if (k == -1)
					{
            Parent.Nodes.Remove(nd);
					}
					else
					{
						l.Add((STPackage)nd.Tag);
						ImpPkgList[k].UpdateNodes(Kolekcja, nd, true);
					}
					nd = ndNext;
					
				}

				
				// If every package already has a node, the counts are equal and the scan is
				// skipped.
				if (ImpPkgList.Count > l.Count)
				{
					foreach (STPackage inPak in ImpPkgList)
					{
						if (l.IndexOf(inPak) == -1)
							inPak.UpdateNodes(Kolekcja, Parent, false);
					}
				}

			}
			else
			{
				// A new branch keeps a reference to this collection in its Tag and builds one
				// child per package.
				TreeNode nd = Parent.Nodes.Add(DefaultNodeText);
                CPD_Objects.CPD_Objs.SetIconsForNode(nd, 8);
				nd.Tag = this;
				nd.ContextMenuStrip = ReturnPopupMenu();
				foreach (STPackage inPak in ImpPkgList)
					inPak.UpdateNodes(Kolekcja, nd, false);
			}
		}

    /// <summary>
    /// Names are matched on the full PNazwa, ignoring case under the current culture. A match is
    /// replaced at the same index, so list order is kept. The method returns true in both cases.
    /// </summary>
    public bool AddOrReplaceLib(STPackage nw_pkg)
    {
      for (int i = 0; i < ImpPkgList.Count; i++)
      {
        STPackage iden = ImpPkgList[i];
        if (iden.PNazwa.Equals(nw_pkg.PNazwa, StringComparison.CurrentCultureIgnoreCase))
        {
          nw_pkg.SetParentCPD_Object(this);
          ImpPkgList[i] = nw_pkg;
          return true;
        }
      }
      nw_pkg.SetParentCPD_Object(this);
      ImpPkgList.Add(nw_pkg);
      return true;
    }

    public STPackage QueryPName(string PakcageName, 
      STIdentificator IdentToSkip)
    {
      for (int i = 0; i < ImpPkgList.Count; i++)
      {
        STPackage iden = ImpPkgList[i];
        // Skipping by reference lets an entry check whether any other package already uses its
        // name.
        if (ReferenceEquals(iden, IdentToSkip)) continue;
        if (iden.PNazwa.Equals(PakcageName, StringComparison.CurrentCultureIgnoreCase))
          return iden;
      }
      return null;
    }

    /// <param name="src">¯rodek przypisania</param>
    public override void Assign(CPD_Objects.CPD_Objs src, int Flags)
    {
      ImportedPackages isrc = src as ImportedPackages;
      if (isrc == null)
        throw new Exception("Try to assign non ImportedPackages to ImportedPackages");
      // The list is shared, not copied, so both objects then hold the same package list.
      this.ImpPkgList	=	isrc.ImpPkgList;
      this.dwNonSvdReserved = isrc.dwNonSvdReserved;
      this.dwSvdReserved	=	isrc.dwSvdReserved;
      this.ExtensionClass = isrc.ExtensionClass;
      SetParentCPD_Object(isrc.GetParentCPD_Object());
    }

    /// <summary>
    /// Instaluje zawartoœæ biblioteki na menu. To znaczy dodatkowe 
    /// grupy bibliotek pojawiæ siê mog¹ na ró¿nych menu. 
    /// </summary>
    /// <param name="MenuRozw">Wskaznik na polozenie menu</param>
    /// <param name="eh">Funkcja obslugi zdarzen dla tego menu</param>
    public void InstallCollection(ToolStripItemCollection MenuRozw, EventHandler eh)
    {
      foreach(STPackage inPak in ImpPkgList)
      {
        // The Tag links each menu item back to its package. UninstallCollection uses it to
        // recognise which items to remove.
        ToolStripMenuItem itm = MenuRozw.Add(inPak.Nazwa) as ToolStripMenuItem;
        itm.Tag = inPak;
        itm.Click += eh;
      }
    }
    /// <summary>
    /// Odinstalowuje zawartoœæ biblioteki z menu. 
    /// To znaczy dodatkowe grupy bibliotek pojawiæ siê mog¹
    /// na ró¿nych menu. 
    /// </summary>
    /// <param name="MenuRozw">Wskaznik na polozenie menu</param>
    /// <returns>prawda, gdy jakas z pozycji menu byla zaznaczona i 
    /// mialo miejsce rozroznianie referencji. To znaczy: by³ stwierdzony
    /// format starego i aktualnego menu.</returns>
    public bool UninstallCollection(ToolStripItemCollection MenuRozw)
    {
      bool selected = false;
      // v advances only when nothing was removed, because RemoveAt shifts the next item down into
      // slot v.
      for (int v = 0; v < MenuRozw.Count; )
      {
        ToolStripItem ai = MenuRozw[v];
        selected |= ai.Selected;
        // Rekordy podrêczników wyznaczamy na podstawie ich referencji
        if (ImpPkgList.IndexOf(ai.Tag as STPackage) != -1)
        {
          MenuRozw.RemoveAt(v);
          // A selected item is taken off the menu but is not disposed.
          if (!ai.Selected)
            ai.Dispose();
        }
        else
          ++v;
      }
      return selected;
    }

    public override ContextMenuStrip ReturnPopupMenu()
    {
      return fInstanceMenu;
    }

    public void SetPopupMenu(ContextMenuStrip menu)
    {
      fInstanceMenu = menu;
    }
  }	
}
