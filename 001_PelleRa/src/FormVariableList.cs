/*
 * Wraps the variable editing dialog behind IFormVariableList for a project. The constructor
 * creates the dialog and, given a project, loads its global variables into it. Both show methods
 * open the dialog modally and, on OK, write the edited variables back to the project before
 * returning the dialog result.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using PelleRa.Public;
using PelleRa.CPD_Objects;
using System.Collections;
using PelleRa.TreeItems;
using PelleRa.STComp05;

namespace PelleRa
{
    public class FormVariableList : IFormVariableList
    {
        CPD_Project project;
        CPD_ListVarsForm frm;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="project">project for setting and getting global variables</param>
        public FormVariableList(CPD_Project project)
        {
            // With a null project the dialog is created empty and no globals are loaded.
            this.project = project;
            frm = new CPD_ListVarsForm();
            if (project != null)
            {
                frm.MasterProject = project;
                frm.MasterItem = project.GlobVars;
                frm.MoveDataToWindow();
            }
        }

        /// <summary>
        /// Shows dialog form for editing global variables
        /// </summary>
        /// <returns></returns>
        public DialogResult ShowDialogWithGlobals()
        {
            if (frm.ShowDialog() == DialogResult.OK)
            {
                frm.AssignVarsToProject();
            }
            return frm.DialogResult;
        }

        /// <summary>
        /// Shows dialog form for editing local variables
        /// </summary>
        /// <param name="variables">list of variables headers in current body of function</param>
        /// <returns></returns>
        public DialogResult ShowEditLocalVars(IEnumerable<SCPDev_VarInfo> variables, bool fillGlobals = false)
        {
            // Each header becomes an STVariable with its name, type text and flags as visibility,
            // and this list replaces what the dialog shows.
            var vt = new List<STVariable>();
            foreach (var e in variables)
            {
                var v = new STVariable();
                ((STIdentifier)v).Nazwa = e.UserVarName;
                v.VarTypeAsString = e.UserTypeName;
                v.VarVisibility = (int)e.VariableFlags;
                vt.Add(v);
            }
            frm.MoveDataToWindow(vt);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                frm.AssignVarsToProject();
            }
            return frm.DialogResult;
        }

        public SCPDev_VarInfo[] GetSelectedLocalVars()
        {
            return new SCPDev_VarInfo[0];
        }

        /// <summary>
        /// The interface version forwards to the public method, so both return the same result.
        /// </summary>
        IEnumerable<SCPDev_VarInfo> IFormVariableList.GetSelectedLocalVars()
        {
            return GetSelectedLocalVars();
        }
    }
}
