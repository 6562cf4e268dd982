using System;
using System.Collections.Generic;
using System.Xml;

namespace PelleRa.SFCEditor
{
    /// <summary>
    /// An action of the POU (ST code) that steps call by name. N … P0 collect, for code generation,
    /// the step flags that drive each qualifier, T the last time and listT the time of each step.
    /// </summary>
    public class ExtAction
    {
        public string name, code = "", comment = "";
        public int lang, index;
        public List<Step> stepRefs = new List<Step>();
        public string N = "", R = "", S = "", L = "", D = "", P = "", SD = "", DS = "", SL = "", P1 = "", P0 = "", T = "";
        public List<ExtActionTime> listT = new List<ExtActionTime>();

        public ExtAction(string name)
        {
            this.name = name;
        }

        public ExtAction ReadXml(XmlElement xElm)
        {
            name = xElm.GetAttribute("Name");
            comment = xElm.GetAttribute("Comment");
            int.TryParse(xElm.GetAttribute("Lang"), out lang);
            code = xElm.GetAttribute("Code");
            return this;
        }

        public XmlElement WriteXml(XmlDocument xDoc, string elementName)
        {
            XmlElement xElm = xDoc.CreateElement(elementName);
            xElm.SetAttribute("Name", name);
            xElm.SetAttribute("Comment", comment);
            xElm.SetAttribute("Lang", lang.ToString());
            xElm.SetAttribute("Code", code);
            return xElm;
        }
    }

    /// <summary>
    /// Time of a timed qualifier (L, D, SD, DS, SL) given to an action by one step.
    /// </summary>
    public class ExtActionTime
    {
        public string step, qual, time;

        public ExtActionTime(string step, string qual, string time)
        {
            this.step = step;
            this.qual = qual;
            this.time = time;
        }
    }
}
