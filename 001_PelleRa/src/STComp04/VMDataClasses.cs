/*
 * Holds a parsed list of virtual-machine assembly instructions and their operands, and turns it
 * into three outputs: a text listing with one line per instruction, an XML tree, and a debug dump.
 * VMInstrList owns the list and hands each instruction to VMInstruction, which in turn hands each
 * operand to VMOperand, so every output walks instructions and then operands in list order. Codes
 * are kept as hex strings. The GetInstrCode and GetOperCode properties parse them to UInt16, and
 * the GetInstructionSize methods work out byte sizes from them, reporting warnings to a
 * LocationList.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using PelleRa.STComp05;

#endregion

namespace PelleRa.STComp04
{
    public class VMInstrList
    {
        #region Data members

        /// <summary>
        /// List order is output order for the listing, the XML and the dump.
        /// </summary>
        public List<VMInstruction> InstrLst;

        #endregion

        #region Constructor

        public VMInstrList()
        {
            InstrLst = new List<VMInstruction>();
        }

        #endregion

        #region Data properties

        public int Count
        {
            get { return InstrLst.Count; }
        }

        #endregion

        #region Support functions

        /// <summary>
        /// Builds the listing with one '\n'-terminated line per instruction. A standard instruction
        /// named MMV (any case) prints as name/code, and any other non-comment instruction prints
        /// its name alone. A comment prints no name but still gets the space and any operands.
        /// Immediate operands print as name/code and all others as name only, joined by ", ". For
        /// example, MMV with code 0A01 and immediate operand X with code 05 gives "MMV/0A01
        /// X/05\n".
        /// </summary>
        public string CreateLibSrc()
        {
            StringBuilder sb = new StringBuilder();

            int i;
            VMOperand oper;
            foreach (VMInstruction instr in InstrLst)
            {
                if (instr.InstrType == VMInstrType.itStandard)
                {
                    if (instr.InstrName.Equals("MMV", StringComparison.CurrentCultureIgnoreCase))
                        sb.AppendFormat("{0}/{1}", instr.InstrName, instr.InstrCode);
                    else
                        sb.Append(instr.InstrName);
                }
                else if (instr.InstrType != VMInstrType.itComment)
                    sb.AppendFormat("{0}", instr.InstrName);
                // Appended even when there are no operands, so such lines end with a space before
                // the newline.
                sb.Append(' ');
                if (instr.Operands.Count > 0)
                {
                    for (i = 0; i < instr.Operands.Count; i++)
                    {
                        oper = instr.Operands[i];
                        if (i > 0)
                            sb.Append(", ");
                        if (oper.OperType == VMInstrType.itImmediateValue)
                            sb.AppendFormat("{0}/{1}", oper.OperName, oper.OperCode);
                        else
                            sb.Append(oper.OperName);
                    }
                }
                sb.Append('\n');
            }
            return sb.ToString();
        }

        #endregion

        #region XML file manipulation

        /// <summary>
        /// Builds VMASM_LIST with one child per instruction, then attaches it under parent. With a
        /// null parent it becomes the document element, and an XmlDocument accepts only one such
        /// root.
        /// </summary>
        public XmlElement SetDataToXmlSrc(XmlDocument doc, XmlElement parent)
        {
            XmlElement rootNode = doc.CreateElement("VMASM_LIST");

            foreach (var instr in InstrLst)
                instr.SetDataToXmlSrc(doc, rootNode);

            if (parent == null)
                doc.AppendChild(rootNode);
            else
                parent.AppendChild(rootNode);

            return rootNode;
        }
        #endregion

        #region Debug functions

        public string DumpData()
        {
            int i = 0;
            StringBuilder sb = new StringBuilder();

            // Joins the dumps with '\n' between them and none after the last, so an empty list
            // gives an empty string.
            for (; i < InstrLst.Count; i++)
			{
                sb.Append(InstrLst[i].DumpData());
				if (i < InstrLst.Count-1)
                    sb.Append('\n');
			}
            return sb.ToString();
        }

        #endregion
    }

    public class VMInstruction
    {
        #region Data members

        public string InstrName;
        public string InstrCode;
        public List<VMOperand> Operands;
        public VMInstrType InstrType;

        public STIdentificator InstrExec;

        public int Pozycja;         // numer pozycji na liœcie wczytanych instrukcji
        /// <summary>
        /// Written to XML as the CodeSeg attribute in four-digit hex.
        /// </summary>
        public int CodeSeg;         // nr. segm. danych zawieraj¹cego odpowiednik¹ wartoœci rozkazu
        #endregion

        #region Constructors
        public VMInstruction()
        {
            // Empty strings rather than null keep the Length checks in DumpData and
            // GetInstructionSize working.
            this.InstrCode = this.InstrName = "";
            this.Operands = new List<VMOperand>();
        }
        public VMInstruction(string NazwaInstr, string KodInstr)
        {
            this.InstrName = NazwaInstr;
            this.InstrCode = KodInstr;
            this.Operands = new List<VMOperand>();
        }

        #endregion

        #region Debug functions
        /// <summary>
        /// Produces "WMI: name/code op1, op2". The slash and code appear only when InstrCode is
        /// non-empty, and the space after the name is always added.
        /// </summary>
        public string DumpData()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("WMI: ");
            sb.Append(InstrName);
            if (InstrCode.Length > 0)
            {
                sb.Append('/');
                sb.Append(InstrCode);
            }
            sb.Append(' ');
            for (int i = 0; i < Operands.Count; i++)
            {
                sb.Append(Operands[i].DumpData());
                if (i < Operands.Count - 1)
                    sb.Append(", ");
            }
            return sb.ToString();
        }
        #endregion

        #region XML file manipulation

        /// <summary>
        /// Parses InstrCode as hexadecimal. Any exception, such as non-hex text or a value above
        /// FFFF, yields UInt16.MaxValue, so a result of 0xFFFF also covers failed parses.
        /// </summary>
        public UInt16 GetInstrCode
        {
            get
            {
                try
                {
                    return Convert.ToUInt16(this.InstrCode, 16);
                }
                catch
                {
                    return UInt16.MaxValue;
                }
            }
        }

        public XmlElement SetDataToXmlSrc(XmlDocument doc, XmlElement parent)
        {
            XmlElement rootNode = doc.CreateElement("VMASM_INSTR");
            
            XmlAttribute attr = doc.CreateAttribute("InstrName");
            attr.Value = InstrName;
            rootNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("InstrCode");
            attr.Value = InstrCode;
            rootNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("InstrType");
            // Maps the type to lowercase text, and any value not listed becomes "unknown".
            switch(InstrType)
            {
                case VMInstrType.itComment: attr.Value = "comment"; break;
                case VMInstrType.itDirective: attr.Value = "directive"; break;
                case VMInstrType.itImmediateValue: attr.Value = "immediate"; break;
                case VMInstrType.itLabel: attr.Value = "label"; break;
                case VMInstrType.itStandard: attr.Value = "standard"; break;
                default: attr.Value = "unknown"; break;
            }
            rootNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("CodeSeg");
            // X04 pads to at least four uppercase hex digits, for example 26 becomes "001A".
            attr.Value = String.Format("{0:X04}", CodeSeg);
            rootNode.Attributes.Append(attr);

            foreach (var instr in Operands)
                instr.SetDataToXmlSrc(doc, rootNode);

            if (parent == null)
                doc.AppendChild(rootNode);
            else
                parent.AppendChild(rootNode);

            return rootNode;
        }

        #endregion

        /// <summary>
        /// Comments and directives take no bytes, and every other instruction counts as 2 bytes,
        /// which matches a four-digit hex code. Operand bytes are not counted here.
        /// </summary>
        public int GetInstructionSize(LocationList Errors)
        {
            if (InstrType == VMInstrType.itComment)
                return 0;
            if (InstrType == VMInstrType.itDirective)
                return 0;

            // A code of another length only raises a warning, and the size stays 2.
            if (InstrCode.Length != 4)
                Errors.ReportWarning(-1, "Some instruction has non 2 bytes code");
            return 2; 
        }
    }

    public class VMOperand
    {
        #region Data members

        public string OperName;
        public string OperCode;
		public STIdentificator RelIdent;

        /// <summary>
        /// Backing field for OperType and read only through it.
        /// </summary>
        private VMInstrType fOperType;

        public int Pozycja;         // numer pozycji na liœcie wczytanych instrukcji
        public int CodeSeg;         // nr. segm. danych zawieraj¹cego odpowiednik¹ wartoœci rozkazu
        #endregion

        #region Constructors

        public VMInstrType OperType
        {
            get { return fOperType; }

            // Values of itComment or itDirective are ignored without error, and the field keeps
            // its previous value.
            set
            {
                if (value == VMInstrType.itComment || value == VMInstrType.itDirective)
                    return;
                else
                    fOperType = value;
            }
        }

        public VMOperand()
        {
            OperName = OperCode = String.Empty;
            // Goes through the property setter, so the same filtering applies.
            OperType = VMInstrType.itStandard;
        }

        public VMOperand(string NazwaOper, string KodOper, STIdentificator ident, VMInstrType typInstrukcji)
        {
            OperCode = KodOper;
            OperName = NazwaOper;
            RelIdent = ident;
            // If typInstrukcji is itComment or itDirective, the setter ignores it and fOperType
            // keeps its default.
            OperType = typInstrukcji;
        }

        #endregion

        #region Debug functions
        /// <summary>
        /// Returns the name alone when there is no code, otherwise name/code.
        /// </summary>
        public string DumpData()
        {
            if (HasOpCode() == false)
                return OperName;
            return OperName +"/" + OperCode;
        }

		public bool HasOpCode()
		{
            return OperCode.Length > 0;
		}

        #endregion

        #region XML file manipulation

        /// <summary>
        /// Same hex parsing as GetInstrCode: UInt16.MaxValue is returned when OperCode cannot be
        /// converted.
        /// </summary>
        public UInt16 GetOperCode
        {
            get
            {
                try
                {
                    return Convert.ToUInt16(this.OperCode, 16);
                }
                catch
                {
                    return UInt16.MaxValue;
                }
            }
        }

        public XmlElement SetDataToXmlSrc(XmlDocument doc, XmlElement parent)
        {
            XmlElement rootNode = doc.CreateElement("VMASM_OPER");

            XmlAttribute attr = doc.CreateAttribute("OperName");
            attr.Value = OperName;
            rootNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("OperCode");
            attr.Value = OperCode;
            rootNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("OperType");
            // Only the three types the setter accepts are named, and anything else is written as
            // "unknown".
            switch (OperType)
            {
                case VMInstrType.itImmediateValue: attr.Value = "immediate"; break;
                case VMInstrType.itLabel: attr.Value = "label"; break;
                case VMInstrType.itStandard: attr.Value = "standard"; break;
                default: attr.Value = "unknown"; break;
            }
            rootNode.Attributes.Append(attr);

            
            // Holds CodeSeg in four-digit hex, but under the attribute name CodeLoc, unlike the
            // instruction's CodeSeg attribute.
            attr = doc.CreateAttribute("CodeLoc");
            attr.Value = String.Format("{0:X04}", CodeSeg);
            rootNode.Attributes.Append(attr);

            if (parent == null)
                doc.AppendChild(rootNode);
            else
                parent.AppendChild(rootNode);

            return rootNode;
        }

        #endregion

        /// <summary>
        /// The size is the number of hex digits divided by two with integer division: "05" gives 1,
        /// "1234" gives 2 and "123" gives 1.
        /// </summary>
        public int GetInstructionSize(LocationList Errors)
        {
            // An empty code raises a warning and the method then returns 0.
            if (OperCode.Length == 0)
                Errors.ReportWarning(-1, String.Format("Operand {0} has 0 size code", DumpData()));
            return OperCode.Length / 2;
        }
    }
}
