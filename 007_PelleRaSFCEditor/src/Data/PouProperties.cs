using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Xml;

namespace PelleRa.SFCEditor
{
    /// <summary>
    /// Layout, colours, names and printing of a diagram (propPOU) or of the editor (propSFC).
    /// Every public field is an attribute of the element WriteXml makes.
    /// </summary>
    public class PouProperties
    {
        public string StepPrefix = "S", TranPrefix = "T", JumpPrefix = "J";
        public int stepBoxSizeX = 60, stepBoxSizeY = 40, tranBoxSizeX = 30, tranBoxSizeY = 6;
        public int actionQualSizeX = 40, actionNameSizeX = 100, actionSizeY = 20, actionLang, actionQual;
        public int stepActionGap1 = 20, stepActionGap2 = 20;
        public Color normalStepColor = Color.White, activeStepColor = Color.LightGreen, errorStepColor = Color.Red;
        public Color normalActionColor = Color.White, activeActionColor = Color.LightGreen, errorActionColor = Color.Red;
        public float diagramScale = 1.0F;
        public bool showStepComment = true, showTranName = true, showTranComment = true, showJumpName = true, showPrintLine;
        // 0x10 of the editor's options: its layout replaces the one of an opened diagram, unless
        // the diagram has 0x20 (keeps its own)
        public bool editorLayout, ownLayout;
        public bool printVars = true, printActions = true, printCode = true;
        public int printOrientation = 2;
        public Font printFont = new Font("Courier New", 9);

        public int ToCheckBoxes()
        {
            return (showStepComment ? 1 : 0) | (showTranName ? 2 : 0) | (showTranComment ? 4 : 0) | (showJumpName ? 8 : 0)
                | (editorLayout ? 0x10 : 0) | (ownLayout ? 0x20 : 0) | (showPrintLine ? 0x40 : 0);
        }

        public int WriteXmlCheckBoxes()
        {
            return ToCheckBoxes();
        }

        public void ReadXml(XmlElement xElm)
        {
            foreach (FieldInfo f in GetType().GetFields())
                if (xElm.HasAttribute(f.Name))
                    f.SetValue(this, TypeDescriptor.GetConverter(f.FieldType).ConvertFromInvariantString(xElm.GetAttribute(f.Name)));
        }

        public XmlElement WriteXml(XmlDocument xDoc, string elementName)
        {
            XmlElement xElm = xDoc.CreateElement(elementName);
            foreach (FieldInfo f in GetType().GetFields())
                xElm.SetAttribute(f.Name, TypeDescriptor.GetConverter(f.FieldType).ConvertToInvariantString(f.GetValue(this)));
            return xElm;
        }
    }
}
