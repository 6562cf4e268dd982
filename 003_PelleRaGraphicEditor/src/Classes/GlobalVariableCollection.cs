/*
 * Holds a list of SCPDev_VarInfo global variables, filled from a project through PelleRaData or
 * added by hand. UpdateFromProject replaces the whole contents, while each Add overload only
 * appends, so duplicate names can occur. Name lookups ignore case, and GetByName returns the first
 * match.
 */
using PelleRa.Public;

using System;
using System.Collections.Generic;
using System.Linq;

using PelleRa.GraphicEditor.Classes.Menu;

namespace PelleRa.GraphicEditor.Classes
{
    public class GlobalVariableCollection : IEnumerable<SCPDev_VarInfo>
	{
		private List<SCPDev_VarInfo> globalVariables;
		
		public GlobalVariableCollection()
		{
			globalVariables = new List<SCPDev_VarInfo>();
		}
		
		public GlobalVariableCollection(ICPDevAppMainWindow pelleraForm, object masterProject)
            : this()
		{
			UpdateFromProject(pelleraForm, masterProject);
		}
		
		/// <summary>
		/// Only the type's Name is stored from the BuildInTypeInfo.
		/// </summary>
		public void Add(string name, BuildInTypeInfo info)
		{
			globalVariables.Add(new SCPDev_VarInfo() { UserVarName = name, UserTypeName = info.Name });
		}
		
		public void Add(Dictionary<string, BuildInTypeInfo> _globals)
		{
			foreach (var global in _globals)
			{
				globalVariables.Add(new SCPDev_VarInfo() { UserVarName = global.Key, UserTypeName = global.Value.Name });
			}
		}
		
		public void UpdateFromProject(ICPDevAppMainWindow pelleraForm, object masterProject)
		{
			// Clearing first makes each call a full replacement rather than a merge.
			globalVariables.Clear();
			globalVariables.AddRange(
				PelleRaData.GetGlobalVariablesAsVarInfo(pelleraForm, masterProject));
		}

        public bool Contains(string variableName)
        {
            return globalVariables.Exists(g => string.Equals(variableName,
                                                             g.UserVarName,
                                                             StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The nullable return type means SCPDev_VarInfo is a struct, so the caller gets a copy of
        /// the stored entry. Returns null when no name matches.
        /// </summary>
        public SCPDev_VarInfo? GetByName(string name)
        {
            int index = globalVariables.FindIndex(v => string.Equals(v.UserVarName,
                                                                     name,
                                                                     StringComparison.OrdinalIgnoreCase));
            if (index != -1)
                return globalVariables[index];
            else
                return null;
        }

        /// <summary>
        /// Names come back in list order, and duplicates are kept.
        /// </summary>
        public string[] GetNames()
        {
            List<string> names = new List<string>();

            foreach (var v in globalVariables)
                names.Add(v.UserVarName);

            return names.ToArray();
        }

        /// <summary>
        /// Enumerates the internal list directly, so changing the collection during a loop throws.
        /// </summary>
        public IEnumerator<SCPDev_VarInfo> GetEnumerator()
        { return globalVariables.GetEnumerator(); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        { return GetEnumerator(); }

        public int Count
        { get { return globalVariables.Count; } }
	}
}
