using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using PelleRa.TreeItems;

namespace PelleRa.STComp04
{
	/// <summary>
	/// Description for IdentifierList
	/// </summary>
	public class IdentifierList : PelleRa.CPD_Objects.CPD_Objs
	{
		/// <summary>
		/// Bit flags for GetDataFromXmlSrc; they may be combined, e.g. 1 | 4.
		/// </summary>
		public const int gdxsOnlyWhenEqualInternalNames = 1;

		public const int gdxsUseSourceInternalListName = 2;

		public const int gdxsCleanInternalList = 4;

		public List<STIdentificator> Lista;

		public string InternalListName;

		public bool ForceNewOrder;

		private static StandardOrderNames fAscendingOrder;

		private static StandardOrderNames fDescendingOrder;

		private ContextMenuStrip fInstanceMenu;

		/// <summary>
		/// Constructor of IdentifierList
		/// </summary>
		public IdentifierList()
			: base()
		{
			Lista = new List<STIdentificator>();
			ForceNewOrder = false;
		}

		/// <summary>
		/// Checking whether qUID is unique in global namespace (ignores given prefixes)
		/// </summary>
		public bool IsGlobalUniqId(string qUID)
		{
			// The comparison depends on the current culture of the thread.
			bool flag = true;
			for (int i = 0; i < Lista.Count && flag; i++)
			{
				flag &= !(Lista[i].PNazwa.Equals(qUID, StringComparison.CurrentCultureIgnoreCase));
			}
			return flag;
		}

		/// <summary>
		/// Checks whether qUID is unique in namespaces given in "prefix"
		/// </summary>
		public bool IsUniqId(string qUID)
		{
			return IsUniqId(qUID, new string[] { "" });
		}

		/// <summary>
		/// Checks whether qUID is unique in namespaces given in "prefix"
		/// </summary>
		/// <param name="qUID">Identifier</param>
		/// <param name="prefix">Namespaces to check"</param>
		/// <returns>True when identifier is unique</returns>
		public bool IsUniqId(string qUID, params string[] prefix)
		{
			// Stays true for an empty prefix array or an empty Lista. Stops at the first clash.
			bool flag = true;
			for (int i = 0; flag && i < prefix.Length; i++)
			{
				string checkedName;
				int j = 0;
				// An empty prefix checks the bare name, so IsUniqId(qUID) tests qUID itself in the
				// root namespace.
				if (prefix[i].Length > 0)
				{
					checkedName = string.Format("{0}.{1}", prefix[i], qUID);
				}
				else
				{
					checkedName = qUID;
				}
				for (; j < Lista.Count; )
				{
					flag &= !(Lista[j].PNazwa.Equals(checkedName, StringComparison.CurrentCultureIgnoreCase));
					++j;
					if (!flag)
					{
						break;
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Registers identifier (RegID) to given prefix namespace
		/// </summary>
		public bool RegisterIdentifier(STIdentificator RegID, string prefix)
		{
			if (IsUniqId(RegID.Nazwa, new string[] { prefix }))
			{
				Lista.Add(RegID);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// UnRegisters Identifier (RegID) to given prefix namespace
		/// </summary>
		/// <param name="RegID">Identifier to delete</param>
		/// <returns>True when OK, False when not given identifier</returns>
		public bool UnRegisterIdentifier(STIdentificator RegID)
		{
			// Fast path: remove the exact instance when its PNazwa still matches.
			int i = Lista.IndexOf(RegID);
			if (i >= 0)
			{
				if (Lista[i].PNazwa.Equals(RegID.PNazwa, StringComparison.InvariantCultureIgnoreCase))
				{
					Lista.RemoveAt(i);
					return true;
				}
				i = -1;
			}
			// Otherwise report true when another entry has the same PNazwa; nothing is removed in
			// that case.
			if (i == -1)
			{
				i = 0;
				for (; i < Lista.Count; ++i)
				{
					if (Lista[i].PNazwa.Equals(RegID.PNazwa, StringComparison.InvariantCultureIgnoreCase))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Searches all namespaces for identifier
		/// </summary>
		/// <param name="Nazwa">Identifier no PNazwa is relevant</param>
		/// <returns>Identifier (if found) - can be null</returns>
		public STIdentificator QueryIdentifier(string Nazwa)
		{
			// Returns the first match in list order, ignoring case.
			STIdentificator res = null;
			int i = 0;
			while (i < Lista.Count && res == null)
			{
				if (Lista[i].PNazwa.Equals(Nazwa, StringComparison.InvariantCultureIgnoreCase))
				{
					res = Lista[i];
				}
				else
					++i;
			}
			return res;
		}

		/// <summary>
		/// Searches all namespaces for identifier
		/// </summary>
		/// <param name="Nazwa">Identifier no PNazwa is relevant</param>
		/// <param name="IdentToSkip">Identifier placeholder that will be skipped</param>
		/// <returns>Identifier (if found) - can be null</returns>
		public STIdentificator QueryIdentifier(string Nazwa, STIdentificator IdentToSkip)
		{
			STIdentificator res = null;
			int i = 0;
			while (i < Lista.Count && res == null)
			{
				STIdentificator LookedID = Lista[i];
				if (LookedID == IdentToSkip)
				{
					i++;
					continue;
				}
				if (LookedID.PNazwa.Equals(Nazwa, StringComparison.InvariantCultureIgnoreCase))
				{
					res = Lista[i];
				}
				else
					++i;
			}
			return res;
		}

		/// <summary>
		/// Same as QueryIdentifier with skipping, but matches on LNazwa instead of PNazwa.
		/// </summary>
		public STIdentificator QueryLIdentifier(string Nazwa, STIdentificator IdentToSkip)
		{
			STIdentificator res = null;
			int i = 0;
			while (i < Lista.Count && res == null)
			{
				STIdentificator LookedID = Lista[i];
				if (LookedID == IdentToSkip)
				{
					i++;
					continue;
				}
				if (LookedID.LNazwa.Equals(Nazwa, StringComparison.InvariantCultureIgnoreCase))
				{
					res = Lista[i];
				}
				else
					++i;
			}
			return res;
		}

		/// <summary>
		/// Searches in given namespaces (Prefix) for identifier
		/// </summary>
		/// <param name="Nazwa">Identifier no PNazwa is relevant</param>
		/// <param name="Prefix">Namespaces to search</param>
		/// <returns>Identifier (if found) - can be null</returns>
		public STIdentificator QueryIdentifierInNamespaces(string Nazwa, params string[] Prefix)
		{
			STIdentificator res = null;
			// Tried in the order given; the first prefix with a match wins. An empty prefix still
			// yields ".Nazwa".
			for (int j = 0; j < Prefix.Length && res == null; ++j)
			{
				string checkedName = string.Format("{0}.{1}", Prefix[j], Nazwa);
				int i = 0;
				while (i < Lista.Count && res == null)
				{
					if (Lista[i].PNazwa.Equals(checkedName, StringComparison.InvariantCultureIgnoreCase))
					{
						res = Lista[i];
					}
					else
						++i;
				}
			}
			return res;
		}

		public static StandardOrderNames getAscendingOrder
		{
			get
			{
				if (fAscendingOrder == null)
					fAscendingOrder = new StandardOrderNames();
				return fAscendingOrder;
			}
		}

		public static StandardOrderNames getDescendingOrder
		{
			get
			{
				if (fDescendingOrder == null)
					fDescendingOrder = new StandardOrderNames(StandardOrderNames.OrderKind.okDescending);
				return fDescendingOrder;
			}
		}

		/// <summary>
		/// Creates list of identifiers that are in given prefixes namespaces
		/// </summary>
		public IdentifierList ReturnIdentifiersInPrefixes(bool goDown, bool SortResult, params string[] Prefix)
		{
			IdentifierList result = new IdentifierList();
			foreach (STIdentificator i in Lista)
			{
				for (int j = 0; j < Prefix.Length; j++)
				{
					// goDown matches any depth below the prefix: "P.Q.x" is found for "P".
					// Otherwise only direct children match, compared case-sensitively, so "P.Q.x"
					// is not found for "P".
					if (goDown)
					{
						if (i.PNazwa.StartsWith(string.Format("{0}.", Prefix[j]), StringComparison.InvariantCultureIgnoreCase))
						{
							// An entry matching several prefixes is added once for each of them.
							// The result shares the entries with this list.
							result.Lista.Add(i);
						}
					}
					else
					{
						if (i.PNazwa.Equals(string.Format("{0}.{1}", Prefix[j], i.Nazwa)))
						{
							result.Lista.Add(i);
						}
					}
				}
			}
			if (SortResult)
			{
				StandardOrderNames sortEngine = new StandardOrderNames();
				result.Lista.Sort(sortEngine);
			}
			return result;
		}

		/// <summary>
		/// Dumps contents of IdentifiersList
		/// </summary>
		public string DumpData()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			foreach (STIdentificator id in Lista)
			{
				if (id != null)
				{
					sb.AppendFormat("\"{0}\": {1}\r\n", id.PNazwa, STUtils.STTypeCatToString(id.TypeCat));
				}
				else
				{
					sb.Append("null;\r\n");
				}
			}
			return sb.ToString();
		}

		public override int ReturnClassID()
		{
			return 9;
		}

		public override void Assign(PelleRa.CPD_Objects.CPD_Objs src, int Flags)
		{
			IdentifierList id = src as IdentifierList;
			if (id == null)
				throw new System.Exception("Try to assign non IdentifierList to IdentifierList");
			this.InternalListName = id.InternalListName;
			// Both objects then refer to the same List instance, so later adds or removals show in
			// both.
			this.Lista = id.Lista;
		}

		public override ContextMenuStrip ReturnPopupMenu()
		{
			return fInstanceMenu;
		}

		public void SetPopupMenu(ContextMenuStrip PopupMenu)
		{
			fInstanceMenu = PopupMenu;
		}

		/// <summary>
		/// Returns false before touching Lista when the element is not ID_LIST. With
		/// gdxsOnlyWhenEqualInternalNames, InternalListName must be non-null.
		/// </summary>
		public override bool GetDataFromXmlSrc(System.Xml.XmlDocument doc, System.Xml.XmlElement elm, int Flags)
		{

			if (elm.Name.Equals("ID_LIST"))
			{
				string l = elm.GetAttribute("InternalListName");
				if ((Flags & gdxsOnlyWhenEqualInternalNames) != 0)
				{
					if (!this.InternalListName.Equals(l))
						return false;
				}
				if ((Flags & gdxsUseSourceInternalListName) != 0)
					this.InternalListName = l;
			}
			else
				return false;
			// Without gdxsCleanInternalList, loaded entries are appended after the existing ones
			// and no uniqueness check is made.
			if ((Flags & gdxsCleanInternalList) != 0)
				Lista.Clear();
			for (System.Xml.XmlNode i = elm.FirstChild; i != null; i = i.NextSibling)
			{
				System.Xml.XmlElement ixml = i as System.Xml.XmlElement;
				if (i != null)
				{
					STIdentificator a = null;
					// Child elements other than PROGRAM and VARIABLE are ignored.
					switch (i.Name)
					{
						case "PROGRAM":
							{
								STProgram x = new STProgram();
								x.GetDataFromXmlSrc(doc, ixml, -1);
								a = x;
								break;
							}
						case "VARIABLE":
							{
								STVariable x = new STVariable();
								x.GetDataFromXmlSrc(doc, ixml, -1);
								a = x;
								break;
							}
					}
					if (a != null)
						Lista.Add(a);
				}
			}

			return true;
		}

		public override System.Xml.XmlElement SetDataToXmlSrc(System.Xml.XmlDocument doc, System.Xml.XmlElement parent)
		{
			System.Xml.XmlElement xmlstIDs = doc.CreateElement("ID_LIST");
			System.Xml.XmlAttribute xmlA = doc.CreateAttribute("InternalListName");
			xmlA.Value = InternalListName;
			xmlstIDs.Attributes.Append(xmlA);
			// A null parent makes the list the document element.
			if (parent == null)
			{
				doc.AppendChild(xmlstIDs);
			}
			else
			{
				parent.AppendChild(xmlstIDs);
			}

			foreach (STIdentificator ident in Lista)
			{
				ident.SetDataToXmlSrc(doc, xmlstIDs);
			}
			return xmlstIDs;
		}

		public override void UpdateNodes(TreeNodeCollection Kolekcja, TreeNode Parent, bool IsUpdate)
		{
			if (IsUpdate)
			{
				Parent.ContextMenuStrip = fInstanceMenu;
				Parent.Text = InternalListName;
				if (ForceNewOrder)
				{
					// Rebuilds the children in Lista order and reuses existing nodes so their
					// subtrees are kept. Children without an STIdentificator tag (virtual folders)
					// are dropped and the entries in them get new nodes under their folder path;
					// two children with the same tag make Add throw.
					Dictionary<STIdentificator, TreeNode> RegNodes = new Dictionary<STIdentificator, TreeNode>();
					for (TreeNode jN = Parent.FirstNode; jN != null; jN = jN.NextNode)
					{
						STIdentificator jId = jN.Tag as STIdentificator;
						if (jId != null)
							RegNodes.Add(jId, jN);
					}
					Parent.Nodes.Clear();
					for (int i = 0; i < Lista.Count; i++)
					{
						STIdentificator now = Lista[i];
						TreeNode NextNode;
						RegNodes.TryGetValue(now, out NextNode);
						if (NextNode == null)
						{
							now.UpdateNodes(Kolekcja, Parent.CreateVirtualFolderPath(now), false);
						}
						else
						{
							Parent.Nodes.Add(NextNode);
							now.UpdateNodes(Kolekcja, NextNode, true);
						}
					}
					// One-shot request: the next update uses the incremental path again.
					ForceNewOrder = false;
				}
				else
				{
					// checkPoint collects every entry that already has a node anywhere below
					// Parent, including inside virtual folders.
					List<STIdentificator> checkPoint = new List<STIdentificator>();
					UpdateNodesTree(Kolekcja, Parent.FirstNode, checkPoint);
					// Entries with no node yet get one under their virtual folder path; the scan
					// is skipped when every entry was found.
					if (Lista.Count > checkPoint.Count)
					{
						foreach (STIdentificator id in Lista)
						{
							if (checkPoint.IndexOf(id) == -1)
							{
								TreeNode subnode = Parent.CreateVirtualFolderPath(id);
								id.UpdateNodes(Kolekcja, subnode, false);
							}
						}
					}
				}
			}
			else
			{
				TreeNode node = Parent.Nodes.Add(InternalListName);
				CPD_Objects.CPD_Objs.SetIconsForNode(node, 8);
				// The tag lets UpdateNodesTree descend into this node.
				node.Tag = this;
				node.ContextMenuStrip = fInstanceMenu;
				foreach (STIdentificator id in Lista)
				{
					TreeNode subnode = node.CreateVirtualFolderPath(id);
					id.UpdateNodes(Kolekcja, subnode, false);
				}
			}
		}

		private TreeNode UpdateNodesTree(TreeNodeCollection Kolekcja, TreeNode FirstNode, List<STIdentificator> cp)
		{
			TreeNode nxNode = FirstNode;

			while (nxNode != null)
			{
				TreeNode removeIt = null;
				if (nxNode.Tag is STIdentificator)
				{
					int idx = Lista.IndexOf((STIdentificator)nxNode.Tag);
					if (idx == -1)
					{
						removeIt = nxNode;
					}
					else
					{
						cp.Add((STIdentificator)nxNode.Tag);
						removeIt = null;
						Lista[idx].UpdateNodes(Kolekcja, nxNode, true);
					}
				}
				else if ((nxNode.Tag is PelleRa.TreeItems.VirtualFolder) || (nxNode.Tag is IdentifierList))
				{
					UpdateNodesTree(Kolekcja, nxNode.FirstNode, cp);
				}
				nxNode = nxNode.NextNode;
				if (removeIt != null)
				{
					removeIt.Remove();
				}
			}
			return nxNode;
		}

		public override DialogResult ShowPropPage(Form parent)
		{
			PelleRa.TreeItems.CPD_ListOrderForm prop = new PelleRa.TreeItems.CPD_ListOrderForm();
			prop.Item = this; 
			return prop.ShowDialog(parent);

		}

		/// <summary>
		/// Generates MasterName according to rule:
		/// "op1.op2.op3..." and "p1.p2.p3..." results with "p1.p2.p3....op1.op2.op3..."
		/// </summary>
		public static string RenamePrefixIdentifier(string OldName, string NewPrefix)
		{
			string[] segmOldName = OldName.Split(new char[] { '.' });
			// Replaces the leading segments of OldName (its namespace) with NewPrefix, keeping the
			// last segment: "a.b.c" with "x.y" gives "x.y.c", "a.b.c" with "x" gives "x.c".
			string[] segmNewPrefix = NewPrefix.Split(new char[] { '.' });
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			{
				int i = 0;
				for (; i < segmNewPrefix.Length; ++i)
				{
					if (i != 0)
						result.Append('.');
					result.Append(segmNewPrefix[i]);
				}
				for (i = segmOldName.Length - 1; i < segmOldName.Length; ++i)
				{
					if (result.Length != 0)
						result.Append('.');
					result.Append(segmOldName[i]);
				}
			}
			return result.ToString();
		}

		public bool RegisterWithRenameIdentifier(STIdentificator RegID, string NewMasterName)
		{
			// PNazwa is rewritten before the uniqueness test, so it stays renamed even when the
			// method returns false and the entry is not added.
			RegID.PNazwa = RenamePrefixIdentifier(RegID.PNazwa, NewMasterName);
			if (IsUniqId(RegID.Nazwa, new string[] { NewMasterName }))
			{
				Lista.Add(RegID);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Comparer to determine order in Names, by default it is InvariantCultureIgnoreCase,
		/// can be set to opposite sequence (sort order)
		/// </summary>
		public class StandardOrderNames : IComparer<STIdentificator>
		{
			public enum OrderKind
			{
				okAscending,
				okDescending
			}

			private OrderKind OrdMethod;

			public StandardOrderNames(OrderKind MethComp)
				: base()
			{
				OrdMethod = MethComp;
			}

			public StandardOrderNames()
				: base()
			{
				OrdMethod = OrderKind.okAscending;
			}

			int IComparer<STIdentificator>.Compare(STIdentificator x, STIdentificator y)
			{
				switch (OrdMethod)
				{
					case OrderKind.okAscending:
						return string.Compare(x.PNazwa, y.PNazwa, StringComparison.InvariantCultureIgnoreCase);
					case OrderKind.okDescending:
						return string.Compare(y.PNazwa, x.PNazwa, StringComparison.InvariantCultureIgnoreCase);
					// Reached only for values outside OrderKind; they compare as equal.
					default:
						return 0;
				}
			}
		}
	}
}
