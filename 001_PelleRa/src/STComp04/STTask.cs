/*
 * Describes a task entry that lists the programs it calls, plus a type code and an interval, and
 * connects it to the project tree, its property dialog and a TASK XML element. Assign copies
 * another STTask after the base traits. Writing XML records the task's names and its programs in
 * call order, while reading is left entirely to the base class.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

using PelleRa.CPD_Objects;
using PelleRa.TreeItems;

namespace PelleRa.STComp04
{
    /// <summary>
    /// Klasa ta jest wirtualna i ma ścisły związek z klasa dziedziczącą CPD_Task;
    /// </summary>
    public class STTask : STIdentificator
    {
        public List<STProgram> CallProgram;
        [Obsolete("No longer needed and will be removed in future versions")]
        public List<PelleRa.STComp05.STVarLocale> CallPrgData;
        public int TaskType;
        public int TimeInterval;

        public STTask()
        {
            CallProgram = new List<STProgram>(2);
            TypeCat = STTypeCat.tcTask;
            TaskType = 0;
            TimeInterval = 200;
        }

       
        public override void Assign(CPD_Objs src, int Flags)
        {
            STTask fsrc = src as STTask;
            if (fsrc == null) throw new Exception("Try to assign non STTask to STTask");

            base.Assign(src, Flags);

            // List contents are handed to STUtils.AssignLists, and the two scalar settings are
            // copied directly.
            STUtils.AssignLists(CallProgram, fsrc.CallProgram);
            STUtils.AssignLists(CallPrgData, fsrc.CallPrgData);
            TaskType = fsrc.TaskType;
            TimeInterval = fsrc.TimeInterval;
        }

        public override int ReturnClassID()
        {
            return 2;
        }

        public override DialogResult ShowPropPage(Form parent)
        {
            CPD_TaskForm fun = new CPD_TaskForm() { Item = this };
            return fun.ShowDialog(parent);
        }
        public override ContextMenuStrip ReturnPopupMenu()
        {
            return Program.MainForm.pmPropertyCtx;
        }

        public override void UpdateNodes(TreeNodeCollection Kolekcja, TreeNode Parent, bool IsUpdate)
        {
            // With IsUpdate the given node is refreshed; otherwise a new child is added under
            // Parent. Both paths use icon index 2 and point Tag back to this task.
            if (IsUpdate)
            {
                Parent.Text = Nazwa;
                CPD_Objs.SetIconsForNode(Parent, 2);
                Parent.Tag = this;
                Parent.ContextMenuStrip = ReturnPopupMenu();
            }
            else
            {
                TreeNode ctl = Parent.Nodes.Add(Nazwa);
                CPD_Objs.SetIconsForNode(ctl, 2);
                ctl.Tag = this;
                ctl.ContextMenuStrip = ReturnPopupMenu();
            }
        }

        public override XmlElement SetDataToXmlSrc(XmlDocument doc, XmlElement parent)
        {
            // 1. Tworzymy element TASK
            XmlElement myElement = doc.CreateElement("TASK");
            XmlAttribute myAttr = doc.CreateAttribute("pname");
            myAttr.Value = PNazwa;
            myElement.Attributes.Append(myAttr);
            myAttr = doc.CreateAttribute("lname");
            myAttr.Value = Nazwa;
            myElement.Attributes.Append(myAttr);

            
            // 1. Tworzymy element z nazwami programów <TASK_NAMES>
            XmlElement ofTasks = doc.CreateElement("TASK_NAMES");
            myElement.AppendChild(ofTasks);

            
            int i = 0;
            foreach (STProgram pr in CallProgram)
            {
                XmlElement nmPRG;
                ofTasks.AppendChild(nmPRG = doc.CreateElement("TASK_NAME"));
                myAttr = doc.CreateAttribute("pname");
                myAttr.Value = pr.PNazwa;
                nmPRG.Attributes.Append(myAttr);
                myAttr = doc.CreateAttribute("lname");
                myAttr.Value = pr.Nazwa;
                nmPRG.Attributes.Append(myAttr);
                myAttr = doc.CreateAttribute("ord");
                // ord is the program's zero-based position in CallProgram (the second program gets
                // "1"), so the call order is recorded.
                myAttr.Value = Convert.ToString(i++);
                nmPRG.Attributes.Append(myAttr);
            }
            
            // Without a parent the TASK element becomes the document root.
            if (parent == null) doc.AppendChild(myElement);
            else parent.AppendChild(myElement);
            return myElement;

        }

        public override bool GetDataFromXmlSrc(XmlDocument doc, XmlElement elm, int Flags)
        {
            // No task-specific attributes are read; reading is entirely the base implementation.
            return base.GetDataFromXmlSrc(doc, elm, Flags);
        }
    }
}
