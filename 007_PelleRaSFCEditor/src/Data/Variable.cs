/*
 * Stores one declared variable of a POU and maps it to and from an XML element with one attribute
 * per field. CompareVariableName orders variables by name.
 */
using System;
using System.Xml;

namespace PelleRa.SFCEditor
{
    /// <summary>
    /// A variable of the POU. section: 0 VAR, 1 VAR_INPUT, 2 VAR_OUTPUT, 3 VAR_IN_OUT; qual bits:
    /// 1 RETAIN, 64 CONSTANT.
    /// </summary>
    public class Variable
    {
        public string name = "", type = "", initVal = "", comment = "";
        public int qual, section;

        /// <summary>
        /// Fits List.Sort(Comparison). A null name sorts first, and two nulls count as equal. Other
        /// names use string.CompareTo, which follows the current culture.
        /// </summary>
        public static int CompareVariableName(Variable x, Variable y)
        {
            if (x.name == null && y.name == null) return 0;
            if (x.name == null) return -1;
            if (y.name == null) return 1;
            return x.name.CompareTo(y.name);
        }

        public Variable ReadXml(XmlElement xElm)
        {
            name = xElm.GetAttribute("Name");
            type = xElm.GetAttribute("Type");
            initVal = xElm.GetAttribute("InitVal");
            comment = xElm.GetAttribute("Comment");
            // A missing attribute reads as "", so TryParse gives 0. A bare element therefore
            // becomes a plain VAR entry with no qualifier bits.
            int.TryParse(xElm.GetAttribute("Qual"), out qual);
            int.TryParse(xElm.GetAttribute("Section"), out section);
            return this;
        }

        public XmlElement WriteXml(XmlDocument xDoc, string elementName)
        {
            XmlElement xElm = xDoc.CreateElement(elementName);
            xElm.SetAttribute("Name", name);
            xElm.SetAttribute("Type", type);
            xElm.SetAttribute("InitVal", initVal);
            xElm.SetAttribute("Comment", comment);
            xElm.SetAttribute("Qual", qual.ToString());
            xElm.SetAttribute("Section", section.ToString());
            return xElm;
        }
    }
}
