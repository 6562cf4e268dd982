using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace PelleRa.STComp05
{
    /// <summary>
    /// Informacje o prostych instrukcjach Asemblera Maszyny Wirtualnej
    /// </summary>
    [Serializable]
    public class VMInstruction
    {
        /// <summary>
        /// Nazwa instrukcji, zgodna z wymaganiami nazwy symbolicznej
        /// </summary>
        public string InstrName;

        /// <summary>
        /// Szesnastkowy kod instrukcji - to on własciwie jest uruchamiany w procesorze
        /// </summary>
        public string InstrCode;

        /// <summary>
        /// Lista operatorów - zawiera nazwę, szesnastkowy kod oraz ew. identyfikator STIdentifier
        /// </summary>
        public List<VMOperand> Operands;

        /// <summary>
        /// Typ instrukcji: instrukcja właściwa, komentarz, etykieta, dyrektywa
        /// </summary>
        public VMInstrType InstrType;

        /// <summary>
        /// Ewentualny identyfikator odpowiedzialny za właściwe wykonanie instrukcji - powinno występować w przypadku skoków
        /// </summary>
        public STIdentifier InstrExec = null;

        /// <summary>
        /// offset względem początku bieżącego pliku / modułu źródłowego
        /// </summary>
        public int fSrcLineOffset = 0;
        /// <summary>
        /// informacje o pozycji instrukcji w kodzie źródłowym
        /// </summary>
        public SrcCodeInfo fSourceCodeInfo;

        public int Pozycja = 0;
        public int CodeSeg = 0;


        /// <summary>
        /// Inicjalizacja obiektu - rezerwacja pamięci na Operatory
        /// </summary>
        public VMInstruction()
            : this(true)
        { }
        /// <summary>
        /// With initDefFields false, Operands stays null; DumpData and InstrToText allow for that,
        /// but SetDataToXmlSrc enumerates it and would fail.
        /// </summary>
        public VMInstruction(bool initDefFields)
        {
            // Both strings start empty rather than null, so DumpData can read InstrCode.Length
            // without a null check.
            this.InstrCode = this.InstrName = string.Empty;
            if (initDefFields)
                this.Operands = new List<VMOperand>();
        }

        /// <summary>
        /// Konstruktor z podaniem nazwy i kodu instrukcji
        /// </summary>
        /// <param name="NazwaInstr"></param>
        /// <param name="KodInstr"></param>
        public VMInstruction(string NazwaInstr, string KodInstr)
        {
            this.InstrName = NazwaInstr;
            this.InstrCode = KodInstr;
            this.Operands = new List<VMOperand>();
        }
        
        /// <summary>
        /// Zwraca lancuch znakow zawierajacy nazwe instrukcji oraz liste operatorów
        /// Np. [WMI: ADD 5000/1000, Int, R1/8012]
        /// </summary>
        /// <returns></returns>
        public string DumpData()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("WMI: ");
            sb.Append(this.InstrName);
            // The "/code" part is only written when a hex code is present, for example "WMI:
            // ADD/1000 ".
            if (this.InstrCode.Length > 0)
            {
                sb.Append('/');
                sb.Append(this.InstrCode);
            }
            sb.Append(' ');
            if (this.Operands != null)
                for (int i = 0; i < this.Operands.Count; i++)
                {
                    sb.Append(this.Operands[i].DumpData());
                    if (i < this.Operands.Count - 1)
                        sb.Append(", ");
                }
            return sb.ToString();
        }

        /// <summary>
        /// Interpretuje kod instrukcji w formacie szesnastkowym (tekst) i zwraca jako liczbe ushort
        /// </summary>
        /// <returns></returns>
        public ushort GetInstrCode
        {
            get
            {
                try
                {
                    return Convert.ToUInt16(this.InstrCode, 16);
                }
                catch
                {
                    return 0xFFFF;
                }
            }
        }

        /// <summary>
        /// Dodaje element z instrukcja do koncowego dokumentu XML-owego
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public XmlElement SetDataToXmlSrc(XmlDocument doc, XmlElement parent)
        {
            XmlElement instrElem = doc.CreateElement("VMASM_INSTR");
            XmlAttribute attr = doc.CreateAttribute("InstrName");
            attr.Value = this.InstrName;
            instrElem.Attributes.Append(attr);
            attr = doc.CreateAttribute("InstrCode");
            attr.Value = this.InstrCode;
            instrElem.Attributes.Append(attr);
            attr = doc.CreateAttribute("InstrType");
            switch (this.InstrType)
            {
                case VMInstrType.itComment: attr.Value = "comment"; break;
                case VMInstrType.itDirective: attr.Value = "directive"; break;
                case VMInstrType.itImmediateValue: attr.Value = "immediate"; break;
                case VMInstrType.itLabel: attr.Value = "label"; break;
                case VMInstrType.itStandard: attr.Value = "standard"; break;
                default: attr.Value = "unknown"; break;
            }
            instrElem.Attributes.Append(attr);
            attr = doc.CreateAttribute("CodeSeg");
            // The segment is written as at least four upper-case hex digits, so 26 becomes "001A".
            attr.Value = string.Format("{0:X04}", this.CodeSeg);
            instrElem.Attributes.Append(attr);

            foreach (VMOperand operand in this.Operands)
            {
                operand.SetDataToXmlSrc(doc, instrElem);
            }
            // With no parent the element becomes the document root; this only works while the
            // document has no root yet.
            if (parent == null)
                doc.AppendChild(instrElem);
            else
                parent.AppendChild(instrElem);
            return instrElem;
        }

        /// <summary>
        /// Zwraca ilość bajtów potrzebnych do zapisu instrukcji maszynowej.
        /// </summary>
        /// <param name="Errors"></param>
        /// <param name="compileModeARM"></param>
        /// <returns></returns>
        public int GetInstructionSize(LocationList Errors, bool compileModeARM)
        {
            // Comments and directives produce no machine code and take 0 bytes; every other type,
            // including labels and immediate values, is given the fixed instruction size below.
            if (InstrType == VMInstrType.itComment) return 0;
            if (InstrType == VMInstrType.itDirective) return 0;
            if (compileModeARM)
            {
                // In ARM mode every instruction takes 4 bytes, so its hex code is expected to have
                // exactly 8 digits; any other length only warns and the size is still 4.
                if (String.IsNullOrEmpty(InstrCode) || InstrCode.Length != 8)
                    Errors.ReportWarning(fSrcLineOffset, String.Format(Messages.Generator_W001, InstrToText, 4));
                return 4;
            }
            else
            {
                // Outside ARM mode every instruction takes 2 bytes, so its hex code is expected to
                // have exactly 4 digits; any other length only warns and the size is still 2.
                if (String.IsNullOrEmpty(InstrCode) || InstrCode.Length != 4)
                    Errors.ReportWarning(fSrcLineOffset, String.Format(Messages.Generator_W001, InstrToText, 2));
                return 2;
            }
        }

        public string InstrToText
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                if (String.IsNullOrEmpty(InstrName))
                    sb.Append("?<Instr-Name>?");
                else
                    sb.Append(InstrName);
                if (!String.IsNullOrEmpty(InstrCode))
                {
                    sb.Append('/');
                    sb.Append(InstrCode);
                }
                if (Operands != null)
                    for (int i = 0; i < Operands.Count; i++)
                    {
                        if (i == 0)
                            sb.Append(' ');
                        if (Operands[i] == null)
                        {
                            sb.Append("?<Oper-Null>?");
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(Operands[i].OperName))
                                sb.Append("?<OperName-Null>?");
                            else
                                sb.Append(Operands[i].OperName);
                            // A non-zero bias is shown after the name, so operand R1 with bias 2
                            // and code 8012 prints as "R1.2/8012".
                            if (0 != Operands[i].ExtraBias)
                                sb.AppendFormat(".{0}", Operands[i].ExtraBias);
                            if (!String.IsNullOrEmpty(Operands[i].OperCode))
                            {
                                sb.Append('/');
                                sb.Append(Operands[i].OperCode);
                            }
                        }
                        if (i < Operands.Count - 1)
                            sb.Append(", ");
                    }
                return sb.ToString();
            }
        }
    }

    /// <summary>
    /// Informacje o operatorze danej instrukcji maszynowej
    /// </summary>
    [Serializable]
    public class VMOperand
    {
        /// <summary>
        /// Nazwa operatora
        /// </summary>
        public string OperName;

        /// <summary>
        /// Kod operatora w postaci szesnastkowej
        /// </summary>
        public string OperCode;

        /// <summary>
        /// Identyfikator dla operatorów występujących w skokach. Niepotrzebne w innych operatorach
        /// </summary>
        public STIdentifier RelIdent;

        /// <summary>
        /// Typ operatora: instrukcja właściwa, komentarz, etykieta, dyrektywa
        /// </summary>
        VMInstrType fOperType;

        /// <summary>
        /// Dodatkowe przesunięcie liczby reprezentującej operator
        /// </summary>
        public int ExtraBias = 0;

        public int Pozycja = 0;

        /// <summary>
        /// offset względem początku bieżącego pliku / modułu źródłowego
        /// </summary>
        public int fSrcLineOffset = 0;
        /// <summary>
        /// informacje o pozycji w kodzie źródłowym
        /// </summary>
        public SrcCodeInfo fSourceCodeInfo;
        public int CodeSeg = 0;

        /// <summary>
        /// Właściwość opisująca typ zapisywanego operatora
        /// </summary>
        public VMInstrType OperType
        {
            get { return this.fOperType; }
            set
            {
                // Comment and directive types are ignored without error, so the operand keeps its
                // previous type; for a new operand that is the default of the enum.
                if (VMInstrType.itComment == value
                    || VMInstrType.itDirective == value)
                    return;
                this.fOperType = value;
            }
        }

        /// <summary>
        /// Konstruktor tworzący obiekt - zeruje wszystkie pola i właściwość OperType
        /// </summary>
        public VMOperand()
        {
            // Set to empty strings rather than null so HasOpCode and DumpData work on a fresh
            // operand.
            this.OperName = this.OperCode = string.Empty;
            this.OperType = VMInstrType.itStandard;
        }

        /// <summary>
        /// Konstruktor tworzący obiekt i nadający wartości kilku polom i właściwości OperType
        /// </summary>
        /// <param name="NazwaOper"></param>
        /// <param name="KodOper"></param>
        /// <param name="ident"></param>
        /// <param name="typInstrukcji"></param>
        public VMOperand(string NazwaOper, string KodOper, STIdentifier ident = null, VMInstrType typInstrukcji = VMInstrType.itStandard)
        {
            this.OperCode = KodOper;
            this.OperName = NazwaOper;
            this.RelIdent = ident;
            this.OperType = typInstrukcji;
        }

        /// <summary>
        /// Wypisuje informacje o operatorze w postaci Nazwa/Kod_SZESNASTKOWIE. Używane w ostatnich fazach kompilacji
        /// </summary>
        /// <returns></returns>
        public string DumpData()
        {
            if (this.HasOpCode())
                return this.OperName + "/" + this.OperCode;
            return this.OperName;
        }

        /// <summary>
        /// Zwraca prawdę, gdy operator posiada kod SZESNASTKOWO. Używane np w kompilatorze do wyszukania operatorów, których kod trzeba obliczyć
        /// </summary>
        /// <returns></returns>
        public bool HasOpCode()
        {
            return (!String.IsNullOrEmpty(this.OperCode));
        }


        /// <summary>
        /// Zwraca kod operatora jako typ ushort na podstawie pola OperCode. Wynikiem jakiejkolwiek konwersji nieudanej jest 0xFFFF
        /// </summary>
        /// <returns></returns>
        public ushort GetOperCode
        {
            get
            {
                try
                {
                    // ExtraBias is added after parsing and the sum wraps to 16 bits, so "FFFF"
                    // with a bias of 2 gives 0x0001 rather than failing.
                    return unchecked((ushort)(Convert.ToInt32(this.OperCode, 16) + this.ExtraBias));
                }
                catch
                {
                    return 0xFFFF;
                }
            }
        }

        /// <summary>
        /// Dodaje do wyniku - dokumentu XML-owego informacje o operatorze
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public XmlElement SetDataToXmlSrc(XmlDocument doc, XmlElement parent)
        {
            XmlElement elem = doc.CreateElement("VMASM_OPER");
            XmlAttribute attr = doc.CreateAttribute("OperName");
            attr.Value = this.OperName;
            elem.Attributes.Append(attr);
            attr = doc.CreateAttribute("OperCode");
            attr.Value = this.OperCode;
            elem.Attributes.Append(attr);
            attr = doc.CreateAttribute("OperType");
            // Operands cannot hold comment or directive types, so only three names are mapped and
            // anything else is written as "unknown".
            switch (this.OperType)
            {
                case VMInstrType.itImmediateValue: attr.Value = "immediate"; break;
                case VMInstrType.itLabel: attr.Value = "label"; break;
                case VMInstrType.itStandard: attr.Value = "standard"; break;
                default: attr.Value = "unknown"; break;
            }
            elem.Attributes.Append(attr);
            attr = doc.CreateAttribute("CodeLoc");
            attr.Value = String.Format("{0:X04}",this.CodeSeg);
            elem.Attributes.Append(attr);

            if (parent == null)
                doc.AppendChild(elem);
            else
                parent.AppendChild(elem);
            return elem;
        }

        /// <summary>
        /// Zwraca ilość bajtów potrzebnych do zapisu operatora.
        /// </summary>
        /// <param name="Errors"></param>
        /// <returns></returns>
        public int GetInstructionSize(LocationList Errors)
        {
            // An operand without a hex code adds nothing to the size and only raises a warning, so
            // a later pass can fill in the code and size it again.
            if (String.IsNullOrEmpty(OperCode))
            {
                Errors.ReportWarning(fSrcLineOffset, String.Format(Messages.Generator_W002, DumpData()));
                return 0;
            }
            // Two hex digits make one byte, so "1A2B" gives 2 bytes; an odd digit count is rounded
            // down, so "1A2" also gives 1 byte.
            return OperCode.Length >> 1;
        }
    }

    public class LabelInfo
    {
        public string Name;
        public bool Valid;
        public int Value;
    }

    /// <summary>
    /// Lista etykiet używana m.in. w nasłuchiwaniu (parser ST).
    /// </summary>
    public class ListLabel
    {
        public List<LabelInfo> labels;
        /// <summary>
        /// umożliwia załączenie innego zasięgu
        /// </summary>
        public ListLabel prevListLabel;

        /// <summary>
        /// Pairs of an instruction and its operand that refer to a label whose address was not
        /// known yet, so the operand code can be filled in later.
        /// </summary>
        public List<KeyValuePair<VMInstruction, VMOperand>> UnresolvedLabels;

        public ListLabel()
        {
            this.labels = new List<LabelInfo>();
            this.UnresolvedLabels = new List<KeyValuePair<VMInstruction, VMOperand>>();
        }

        public ListLabel(ListLabel prevList)
            : this()
        {
            this.prevListLabel = prevList;
        }

        public bool HasLabel(string Nazwa)
        {
            bool result = false;
            int idx = 0;
            while (!result && (idx < this.labels.Count))
            {
                LabelInfo tmp = this.labels[idx];
                // The lookup here is case-sensitive, while GetLabel ignores case, so "Loop" and
                // "LOOP" can both be registered and GetLabel will then return only one of them.
                if (tmp.Name.Equals(Nazwa, StringComparison.InvariantCulture))
                    result = true;
                else
                    idx++;
            }
            return result;
        }

        public bool RegisterLabel(string Nazwa)
        {
            // A name already present is refused and left unchanged, so registering twice never
            // resets a resolved value.
            if (this.HasLabel(Nazwa))
                return false;

            LabelInfo tmp = new LabelInfo();
            tmp.Name = Nazwa;
            // A registered label starts unresolved; GetLabelValue reports false for it until
            // SetLabelValue assigns an address.
            tmp.Valid = false;
            this.labels.Add(tmp);
            return true;
        }

        /// <summary>
        /// Only this list is searched; prevListLabel is not consulted, so a label from an enclosing
        /// scope is not found here.
        /// </summary>
        public LabelInfo GetLabel(string Nazwa)
        {
            LabelInfo result = null;
            for (int i = 0; i < this.labels.Count; i++)
                if (this.labels[i].Name.Equals(Nazwa, StringComparison.InvariantCultureIgnoreCase))
                    result = this.labels[i];
            return result;
        }
        
        public bool GetLabelValue(string Nazwa, out int val)
        {
            val = 0;
            LabelInfo tmp = this.GetLabel(Nazwa);
            if (tmp == null)
                return false;
            val = tmp.Value;
            // The return value says whether the address is resolved; val is 0 when the label is
            // missing, and when it exists but is unresolved it holds the stored Value.
            return tmp.Valid;
        }

        public bool SetLabelValue(string Nazwa, int val, bool AutoAdd, bool Overwrite)
        {
            LabelInfo tmp = this.GetLabel(Nazwa);
            if (tmp == null)
            {
                // A name never registered is only added when AutoAdd is set, and it is added
                // already resolved.
                if (AutoAdd)
                {
                    tmp = new LabelInfo();
                    tmp.Name = Nazwa;
                    tmp.Valid = true;
                    tmp.Value = val;
                    this.labels.Add(tmp);
                    return true;
                }
                return false;
            }
            else
            {
                // A resolved label keeps its first address unless Overwrite is set; a false return
                // here means the label is defined twice.
                if (tmp.Valid)
                {
                    if (Overwrite)
                    {
                        tmp.Value = val;
                        return true;
                    }
                    return false;
                }
                else
                {
                    tmp.Value = val;
                    tmp.Valid = true;
                    return true;
                }
            }
        }
    }
}
