/*
 * Models an SFC diagram tree and its XML form. Each node is an Item whose type decides which of
 * its Step, Tran or Jump parts carries data; Root and the branch types only group children.
 * WriteXml emits a NODE element with the geometry and one child record. The part classes read that
 * record back, and Tran and Jump take their name from the enclosing NODE. The Copy methods give
 * copies their own lists, so a copied item never shares actions, triggers or step-name lists with
 * its source.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace PelleRa.SFCEditor
{
    /// <summary>
    /// The declaration order is the index into xmlTypes, so a new value needs a matching entry
    /// there at the same position.
    /// </summary>
    public enum itemType { Root, Init, Step, Tran, Jump, SelectSeq, SelectSeqRung, SimultSeq, SimultSeqRung }

    /// <summary>
    /// One element of the diagram tree. Written as NODE (Name, Type, PosX, PosY, SizeX, SizeY) whose
    /// first child holds the record of the type; ReadXmlNode reads it back.
    /// </summary>
    public class Item
    {
        /// <summary>
        /// These are the names written to the Type attribute, indexed by (int)type. Four differ
        /// from the enum names, e.g. SelectSeq (5) is written "SeqSelect" and SimultSeqRung (8)
        /// "SimultSeqBranch".
        /// </summary>
        static readonly string[] xmlTypes = { "Root", "Init", "Step", "Tran", "Jump", "SeqSelect", "SeqSelectBranch", "SimultSeq", "SimultSeqBranch" };

        public itemType type;
        public string name = "";
        public int posX, posY, sizeX, sizeY;
        // children lie one under another (root, rungs) or side by side (branches)
        public bool moveVert;
        public Step step = new Step();
        public Tran tran = new Tran();
        public Jump jump = new Jump();
        public Seq root, selectSeq, selectSeqRung, simultSeq, simultSeqRung;

        public Item(itemType t)
        {
            type = t;
            // Only Root and the two rung types stack their children vertically; the two branch
            // types lay their rungs out side by side.
            moveVert = type == itemType.Root || type == itemType.SelectSeqRung || type == itemType.SimultSeqRung;
            // All five references point at one Seq object; Seq keeps no state of its own.
            root = selectSeq = selectSeqRung = simultSeq = simultSeqRung = new Seq();
        }

        /// <summary>
        /// Deep copy of this item into dest (a new item when dest is null); returns dest.
        /// </summary>
        public Item CopyData(Item dest)
        {
            // A given dest has its type overwritten too, so any Item can become a copy of this
            // one. The Seq references are not copied, and dest keeps its own.
            if (dest == null) dest = new Item(type);
            dest.type = type;
            dest.name = name;
            dest.posX = posX; dest.posY = posY; dest.sizeX = sizeX; dest.sizeY = sizeY;
            dest.moveVert = moveVert;
            dest.step = step.Copy();
            dest.tran = tran.Copy();
            dest.jump = jump.Copy();
            return dest;
        }

        public XmlElement WriteXml(XmlDocument xDoc)
        {
            XmlElement xElm = xDoc.CreateElement("NODE");
            xElm.SetAttribute("Name", name);
            xElm.SetAttribute("Type", xmlTypes[(int)type]);
            xElm.SetAttribute("PosX", posX.ToString());
            xElm.SetAttribute("PosY", posY.ToString());
            xElm.SetAttribute("SizeX", sizeX.ToString());
            xElm.SetAttribute("SizeY", sizeY.ToString());
            switch (type)
            {
                case itemType.Init:
                case itemType.Step:
                    xElm.AppendChild(step.WriteXml(xDoc));
                    break;
                case itemType.Tran:
                    xElm.AppendChild(tran.WriteXml(xDoc));
                    break;
                case itemType.Jump:
                    xElm.AppendChild(jump.WriteXml(xDoc));
                    break;
                default:
                    // Root and the branch types write an empty SEQ child, so every NODE has a
                    // first child for the reader.
                    xElm.AppendChild(xDoc.CreateElement("SEQ"));
                    break;
            }
            return xElm;
        }
    }

    /// <summary>
    /// Step data (also the initial step); actions are the associations with the external actions.
    /// </summary>
    public class Step
    {
        public string name = "", comment = "";
        public int stepNum, idNum, state;
        public List<StepAction> actions = new List<StepAction>();
        public List<string> triggers = new List<string>();

        public Step Copy()
        {
            // MemberwiseClone copies the names and numbers; both lists are then replaced so the
            // copy does not share them. Each StepAction is copied as well, and since it holds only
            // strings and ints the copies are independent.
            Step s = (Step)MemberwiseClone();
            s.actions = actions.ConvertAll(a => a.Copy());
            s.triggers = new List<string>(triggers);
            return s;
        }

        public void ReadXml(XmlElement xElm)
        {
            // Cleared before the null check, so a missing STEP element leaves the step without
            // actions while its number and comment stay unchanged.
            actions.Clear();
            if (xElm == null) return;
            int.TryParse(xElm.GetAttribute("Num"), out stepNum);
            comment = xElm.GetAttribute("Comment");
            // Every element child counts as an action whatever its tag; text and comment nodes are
            // skipped. A missing or non-numeric Qual or Num parses to 0, so the qualifier falls
            // back to N.
            foreach (XmlNode xn in xElm.ChildNodes)
            {
                XmlElement a = xn as XmlElement;
                if (a == null) continue;
                StepAction act = new StepAction();
                act.name = a.GetAttribute("Name");
                int.TryParse(a.GetAttribute("Qual"), out act.qual);
                act.qTime = a.GetAttribute("Time");
                actions.Add(act);
            }
        }

        public XmlElement WriteXml(XmlDocument xDoc)
        {
            XmlElement xElm = xDoc.CreateElement("STEP");
            xElm.SetAttribute("Num", stepNum.ToString());
            xElm.SetAttribute("Comment", comment);
            // One ACT child per action, in list order, which ReadXml restores in the same order.
            foreach (StepAction act in actions)
            {
                XmlElement a = xDoc.CreateElement("ACT");
                a.SetAttribute("Name", act.name);
                a.SetAttribute("Qual", act.qual.ToString());
                a.SetAttribute("Time", act.qTime);
                xElm.AppendChild(a);
            }
            return xElm;
        }
    }

    /// <summary>
    /// Action of a step: external action name, qualifier (index of N, R, S, L, D, P, SD, DS, SL, P1,
    /// P0) and its time.
    /// </summary>
    public class StepAction
    {
        public string name = "", qTime = "";
        public int qual, state, num;

        /// <summary>
        /// MemberwiseClone suffices because StepAction holds only strings and ints.
        /// </summary>
        public StepAction Copy() { return (StepAction)MemberwiseClone(); }
    }

    public class Tran
    {
        public string name = "", expr = "", comment = "";
        public List<string> FromStep = new List<string>();
        public List<string> ToStep = new List<string>();

        public Tran Copy()
        {
            Tran t = (Tran)MemberwiseClone();
            t.FromStep = new List<string>(FromStep);
            t.ToStep = new List<string>(ToStep);
            return t;
        }

        public void ReadXml(XmlElement xElm)
        {
            if (xElm == null) return;
            // The name lives on the enclosing NODE, so xElm must have an element as parent, or the
            // cast fails.
            name = ((XmlElement)xElm.ParentNode).GetAttribute("Name");
            comment = xElm.GetAttribute("Comment");
            expr = xElm.GetAttribute("Expr");
        }

        /// <summary>
        /// Only the comment and the expression form the record; FromStep and ToStep are not
        /// written.
        /// </summary>
        public XmlElement WriteXml(XmlDocument xDoc)
        {
            XmlElement xElm = xDoc.CreateElement("TRAN");
            xElm.SetAttribute("Comment", comment);
            xElm.SetAttribute("Expr", expr);
            return xElm;
        }
    }

    public class Jump
    {
        public string name = "", nextStep = "";
        public int nextIdNum, state;

        public Jump Copy() { return (Jump)MemberwiseClone(); }

        public void ReadXml(XmlElement xElm)
        {
            if (xElm == null) return;
            // As with Tran, the name comes from the enclosing NODE. nextIdNum and state are not
            // part of the record.
            name = ((XmlElement)xElm.ParentNode).GetAttribute("Name");
            nextStep = xElm.GetAttribute("NextStep");
        }

        public XmlElement WriteXml(XmlDocument xDoc)
        {
            XmlElement xElm = xDoc.CreateElement("JUMP");
            xElm.SetAttribute("NextStep", nextStep);
            return xElm;
        }
    }

    /// <summary>
    /// Root and branch items keep nothing of their own; their element is empty.
    /// </summary>
    public class Seq
    {
        public void ReadXml(XmlElement xElm)
        {
        }
    }
}
