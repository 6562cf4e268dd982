/*
 * Models the identifier entries that describe functions, system commands and types: user and
 * built-in functions, the name entries that group several definitions under one name, and
 * descriptors for built-in, alias, struct, enum and array types. STFunction definitions join a
 * name through STFunName.AddFunction. The first definition fixes the name's category, and later
 * ones must share that category and differ in name-plus-parameter-type signature. The Assign
 * overrides check that the source has the same class, call base.Assign first, then copy fields by
 * reference. DumpData renders each entry as a diagnostic string, and STFunction also round-trips
 * through a FUNCTION XML element and appears as a tree node.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

using PelleRa.CPD_Objects;
using PelleRa.TreeItems;
using PelleRa.STComp05;
using CPD_Objs = PelleRa.CPD_Objects.CPD_Objs;

namespace PelleRa.STComp04
{
    /// <summary>
    /// Reprezenetuje funkcję w STC - i jej definicję.
    /// </summary>
    public class STFunction :STBinder

    {
        /// <summary>
        /// Parameters in declaration order; their VarTypeAsString values make up the overload
        /// signature built by STFunName.CreateFunctionSignature.
        /// </summary>
        public List<STVariable> Parametry;
        public bool BuildIn;
        public STAbstractType ReturnType;
        public bool MulitArg;
        public VMInstrList CodeImplementation;
        public string BuildInVMCode;
        public string Description;

        // Tymczasowe i niepotrzebne z zasady. Tylko do tłumaczenia
        public string ReturnTypeAsString;

        /// <summary>
        /// Every function starts as a non-built-in user function with empty parameter, code and
        /// member lists; ReturnType stays null until it is set elsewhere.
        /// </summary>
        public STFunction()
        {
            
            BuildIn = false;
            Parametry = new List<STVariable>();
            ReturnType = null;
            TypeCat = STTypeCat.tcUserFunction;
            CodeImplementation = new VMInstrList();
            InitCode = new VMInstrList();

            Members = new IdentifierList();
        }

        public override string DumpData()
        {
            StringBuilder sb= new StringBuilder(Nazwa);
            sb.Append(" : funkcja; wbud: ");
            sb.Append(BuildIn);
            if (BuildIn)
            {
                sb.Append("; vmcode: ");
                sb.Append(BuildInVMCode);
            }
            sb.Append("; rezultat: ");
            // ReturnType must be set before dumping, because its Nazwa is read here and the
            // constructor leaves it null.
            sb.Append(ReturnType.Nazwa);
            sb.Append("; param: ");
            // Each parameter is wrapped in <*> markers and followed by ", ", so the last one also
            // carries the separator.
            foreach (STVariable zm in Parametry)
            {
                sb.Append("<*>");
                sb.Append(zm.DumpData());
                sb.Append("<*>, ");
            }
            sb.Append("; wieloarg: ");
            sb.Append(MulitArg);
            sb.Append("; init.code: <*>\n");
            sb.Append(InitCode.DumpData());
            sb.Append("<*>;\n implement: <*>\n");
            sb.Append(CodeImplementation.DumpData());
            sb.Append("<*>;");
             
            return sb.ToString();
        }

        public override bool GetDataFromXmlSrc(XmlDocument doc, XmlElement elm, int Flags)
        {
            // When CrFrXMLSrc is set nothing is read and false is returned, the same result as for
            // an element that is not FUNCTION.
            if (CrFrXMLSrc) return false;

        // 1. Odczytujemy swój element.
            if (elm.Name.Equals("FUNCTION"))
            {
                LNazwa = elm.GetAttribute("LName");
                // The Type attribute only fills ReturnTypeAsString; ReturnType itself is not
                // resolved here.
                ReturnTypeAsString = elm.GetAttribute("Type");
           // 3. Odczytujemy swój kod i dane, o ile istnieją.
                foreach (XmlNode wc in elm.ChildNodes)
                {
                    if (wc is XmlElement)
                    {
                        XmlElement wewc = wc as XmlElement;
                        // Only CODE children are recognized, and their text becomes PhysCodeKbd;
                        // if several appear the last one wins, and other children are ignored.
                        switch (wewc.Name)
                        {
                            case "CODE":
                                PhysCodeKbd = CPD_Objs.ExtractTextContent(wewc);
                                break;
                        }
                    }
                }
                return true;
            }
            else return false;
        }

        public override XmlElement SetDataToXmlSrc(XmlDocument doc, XmlElement parent)
        {
            // Same CrFrXMLSrc guard as reading; null means no element was written.
            if (CrFrXMLSrc) return null;

            // 1. Tworzymy element FUNCTION
            XmlElement myElement = doc.CreateElement("FUNCTION");
            XmlAttribute myAttr = doc.CreateAttribute("LName");
            myAttr.Value = Nazwa;
            myElement.Attributes.Append(myAttr);
            myAttr = doc.CreateAttribute("PName");
            myAttr.Value = PNazwa;
            myElement.Attributes.Append(myAttr);
            myAttr = doc.CreateAttribute("Type");
            myAttr.Value = ReturnTypeAsString;
            myElement.Attributes.Append(myAttr);
            
            // 3. Wstawiamy dane i kod do elementu funkcji (uwaga - dodawanie charData zawsze na ostatnim miejscu!)

            XmlElement dane_code = doc.CreateElement("CODE");
            // The source text goes into a CDATA section inside CODE, so characters such as < and &
            // need no escaping; GetDataFromXmlSrc reads it back through its CODE case.
            dane_code.AppendChild(CPD_Objs.CreateCDataSection(doc, dane_code, PhysCodeKbd));
            myElement.AppendChild(dane_code);

            // 4. Ostatnia czynność:
            if (parent == null) doc.AppendChild(myElement);
            else parent.AppendChild(myElement);

            return myElement;
        }

        public override DialogResult ShowPropPage(Form parent)
        {
            // Shows the property dialog modally with this function as its Item and returns the
            // dialog's result.
            CPD_FunctionForm fun = new CPD_FunctionForm() { Item = this };
            return fun.ShowDialog(parent);
        }
        public override void UpdateNodes(TreeNodeCollection Kolekcja, TreeNode Parent, bool IsUpdate)
        {
            // With IsUpdate the given Parent node itself is refreshed; otherwise a new child is
            // added under Parent. In both cases Tag points back to this function, and the icon
            // argument is negated when DisabledItem is set.
            if (IsUpdate)
            {
                Parent.Text = LNazwa;
                if (DisabledItem) CPD_Objs.SetIconsForNode(Parent, -5);
                else CPD_Objs.SetIconsForNode(Parent, 5);
                Parent.Tag = this;
                Parent.ContextMenuStrip = ReturnPopupMenu();
            }
            else
            {
                TreeNode ctl = Parent.Nodes.Add(LNazwa);
                if (DisabledItem) CPD_Objs.SetIconsForNode(ctl, -5);
                else CPD_Objs.SetIconsForNode(ctl, 5);
                ctl.Tag = this;
                ctl.ContextMenuStrip = ReturnPopupMenu();
            }
        }

        public override ContextMenuStrip ReturnPopupMenu()
        {
            // All functions share the main form's single property context menu.
            return Program.MainForm.pmPropertyCtx;
        }

        public override int ReturnClassID()
        {
            return 5;
        }

        public override void Assign(CPD_Objs src, int Flags)
        {
            STFunction fsrc = src as STFunction;
            if (fsrc == null) throw new Exception("Try to assign non STFunction to STFunction");

        // 1. Kopia cech
            base.Assign(src, Flags);

        // 2. Kopia danych
            Parametry = fsrc.Parametry;
            BuildIn = fsrc.BuildIn;
            ReturnType = fsrc.ReturnType;
            MulitArg = fsrc.MulitArg;
            CodeImplementation = fsrc.CodeImplementation;
            BuildInVMCode = fsrc.BuildInVMCode;
            Description = fsrc.Description;

            // Tymczasowe i niepotrzebne z zasady. Tylko do tłumaczenia
            ReturnTypeAsString = fsrc.ReturnTypeAsString;
        }

        /// <summary>
        /// Wyszukuje w funkcji zmienne zadeklarowane do bieżącej funkcji przez użytkownika (same zmienne nie słowa kluczowe).
        /// Oraz zmienne zadeklarowane jako globalne na poziomie programu.
        /// </summary>
        public override STIdentificator GetMember(string LName, bool LinkLevel) 
        {
        // Wyszukiwanie w funkcji is nie wykorzystuje indeksu haszującego
            int i = 0;
            // Linear scan of Members.Lista with a current-culture, case-insensitive compare that
            // stops at the first match; with members "A" and "Cnt", LName "cnt" stops at index 1.
            STIdentificator retVal; 
            STIdentificator tmp=null;
            while (i < Members.Lista.Count && tmp == null)
            {
                retVal= Members.Lista[i];
                if (retVal.LNazwa.Equals(LName, StringComparison.CurrentCultureIgnoreCase))
                {
                    tmp = retVal;
                }
                
                else i++;
            }

            // Without LinkLevel, only a variable with any bit of the mask 112 set in VarVisibility
            // is returned, and a match that is not an STVariable or lacks those bits gives null.
            // With LinkLevel the first match of any kind is returned.
            if (!LinkLevel)
            {
                if (tmp is STVariable)
                {
                    STVariable tmpVar = tmp as STVariable;               
                    if ((tmpVar.VarVisibility & 112) != 0) return tmpVar;
                    else return null;
                }
                else return null;
            }
            else return tmp;
        }  
    }

    /// <summary>
    /// Wyjątkiem jest tu STFunName (od str.zap) gdyż jest to indentyfikator.
    /// Klasa ta jest funkcyjnym opakowaniem dla nazw funkcji ( nazwa - wiele-definicji).
    /// </summary>
    public class STFunName:STAbstractType
    {
        /// <summary>
        /// Definitions sharing this name, in the order they were added; HaveMutants becomes true
        /// once there are two or more.
        /// </summary>
        public List<STFunction> FuncImpl;
        public STFunName()
        {
            FuncImpl = new List<STFunction>();
        }

        public override void Assign(CPD_Objs src, int Flags)
        {
            STFunName fsrc = src as STFunName;
            if (fsrc == null) throw new Exception("Try to assign non STFunName to STFunName");
            base.Assign(src, Flags);
            // The source's list is shared, not copied.
            FuncImpl = fsrc.FuncImpl;

        }

        public bool HaveMutants { get { return FuncImpl.Count > 1; } }
        
        public bool AddFunction(STFunction f, out string ErrorInfo)
        {
            ErrorInfo = null;
            // The first definition fixes TypeCat for the whole name, and every later definition
            // must carry the same TypeCat or it is rejected with a name-conflict message.
            if (FuncImpl.Count == 0) { FuncImpl.Add(f); TypeCat = f.TypeCat; return true; }
            else if (f.TypeCat == TypeCat) // Czy ta sama kategoria
            {
                // Signatures are compared case-insensitively with the invariant culture. The
                // return type is not part of the signature, so two definitions that differ only in
                // return type are rejected as duplicates.
                string newSignatura = CreateFunctionSignature(f);  // Imię funkkcji + typ argumentów
                foreach (STFunction sig in FuncImpl)
                {
                    string oldSignatura = CreateFunctionSignature(sig);
                    if (newSignatura.Equals(oldSignatura, StringComparison.InvariantCultureIgnoreCase))
                    { ErrorInfo = string.Format("Function signature: '{0}' already defined.", oldSignatura); return false; }                  
                }
                // ErrorInfo stays null on every successful path.
                FuncImpl.Add(f); return true;
            }
            else
            {           
                ErrorInfo = string.Format("Name \"{0}\" conflict. Mismatch types user/build-in function.", f.LNazwa);
                return false;
            }
        }

        /// <summary>
        /// Appends LNazwa, then each parameter's VarTypeAsString followed by a comma: F with INT
        /// and REAL parameters gives "F(INT,REAL,)", and F with none gives "F()". Both sides of a
        /// comparison are built the same way, so the trailing comma does not affect matching.
        /// </summary>
        public static string CreateFunctionSignature(STFunction fi)
        {
            StringBuilder sb= new StringBuilder();
            sb.Append( fi.LNazwa );
            sb.Append('(');
            foreach (STVariable zm in fi.Parametry)
            {
                sb.Append(zm.VarTypeAsString);
                sb.Append(',');
            }
            sb.Append(')');
            return sb.ToString();
        }

        public override string DumpData()
        {
            StringBuilder sb= new StringBuilder( Nazwa);
            sb.Append(" : fun.nazw; ");
            sb.Append(" inst: ");
            sb.Append(FuncImpl.Count);
            sb.Append("; impl: <**>\n");
            // Each definition is dumped on its own line between <**> markers.
            foreach (STFunction fun in FuncImpl)
            {
                sb.Append(fun.DumpData());
                sb.Append('\n');
            }
            sb.Append("<**>; ");

            return sb.ToString();
        }

    }

    public class STVMSysProcName : STIdentificator
    {
        /// <summary>
        /// System-command variants grouped under one name, in insertion order.
        /// </summary>
        public List<STVMSysCmd> FuncImpl;
        public STVMSysProcName()
        {
            FuncImpl = new List<STVMSysCmd>();
            TypeCat = STTypeCat.tcSysProc;
        }
        public override void Assign(CPD_Objs src, int Flags)
        {
            STVMSysProcName fsrc = src as STVMSysProcName;
            if (fsrc == null) throw new Exception("Try to assign non STVMSysProcName to STVMSysProcName");
            base.Assign(src, Flags);
            FuncImpl = fsrc.FuncImpl;
        }

        public bool HaveMutants { get { return FuncImpl.Count > 1; } }
        public override string DumpData()
        {
            StringBuilder sb= new StringBuilder(Nazwa);
            sb.Append(" : sys.proc.nazw; ");
            sb.Append(" inst: ");
            sb.Append(FuncImpl.Count);
            sb.Append("; impl: <**>\n");
            foreach (STVMSysCmd fun in FuncImpl)
            {
                sb.Append(fun.DumpData());
                sb.Append('\n');
            }
            sb.Append("<**>; ");

            return sb.ToString();
        }

        /// <summary>
        /// Unlike STFunName.AddFunction there is no signature check. After the first command fixes
        /// TypeCat, any command of the same category is accepted, including one with identical
        /// parameters, and a different category returns false.
        /// </summary>
        public bool AddFunction(STVMSysCmd f)
        {
            if (FuncImpl.Count == 0) { FuncImpl.Add(f); TypeCat = f.TypeCat; return true; }
            else if (f.TypeCat == TypeCat) { FuncImpl.Add(f); return true; }
            else return false;
        }

    }

    public class STVMSysCmd : STIdentificator
    {
        public string BuildInVMCode;
        public List<STVariable> Parametry;
        public string Description;

        public STVMSysCmd()
        {
            TypeCat = STTypeCat.tcSysProc;
            Parametry = new List<STVariable>();
        }

        public override void Assign(CPD_Objs src, int Flags)
        {
            STVMSysCmd fsrc = src as STVMSysCmd;
            if (fsrc == null) throw new Exception("Try to assign non STVMSysCmd to STVMSysCmd");
            base.Assign(src, Flags);
            BuildInVMCode = fsrc.BuildInVMCode;
            Parametry = fsrc.Parametry;
            Description = fsrc.Description;
        }
    }

    /// <summary>
    /// Klasa reprezentująca typ wbudowany w środowiko programu.
    /// Czyli taki, do którego istnieje instrukcja w maszynie wirtualnej
    /// i która może zostać wykonana szybciej niż na kodzie
    /// </summary>  
    public class STBuidInType : STAbstractType
    {
        /// <summary>
        /// The name goes into PNazwa; built-in types start unconstrained and with no MemLocCalc.
        /// </summary>
        public STBuidInType(string Nazwa, int _AllocBytes, string InitVal)
        {
            PNazwa = Nazwa;
            AllocBytes = _AllocBytes;
            Constrained = false;
            MemLocCalc = null;
            TypeCat = STTypeCat.tcBuildInType;
            this.InitVal = InitVal;
        }

        public override string DumpData()
        {
            StringBuilder sb=new StringBuilder(Nazwa);
            sb.Append(" : wbud.typ; ");
            sb.Append(" alok.pam: ");
            sb.Append(AllocBytes);
            sb.Append("; ograniczona : ");
            sb.Append(Constrained);
            sb.Append("; wart.pocz : \"");
            sb.Append(InitVal);
            sb.Append("\";");
            return sb.ToString();
        }
    }

    public class STAliasType : STAbstractType
    {
        public string BasicName;
        public STVariable LowConstraint;
        public STVariable HighConstraint;

        public string Description;

        public STAliasType()
        {
            TypeCat = STTypeCat.tcAliasType;
        }
        public override string DumpData()
        {
            StringBuilder sb= new StringBuilder(Nazwa);
            sb.Append(" : alias.typ; ");
            sb.Append(" typ.podst: ");
            sb.Append(BasicName);
            sb.Append("; alok.pam: ");
            sb.Append(AllocBytes);
            sb.Append("; ograniczona: ");
            sb.Append(Constrained);
            sb.Append("; wart.pocz: \"");
            sb.Append(InitVal);
            sb.Append("\"; ");
            // LowConstraint and HighConstraint must both be set whenever Constrained is true,
            // because their InitValue is read here.
            if (Constrained)
            {
                sb.Append(" dol.ogr: \"");
                sb.Append(LowConstraint.InitValue);
                sb.Append("\"; gór.ogr: \"");
                sb.Append(HighConstraint.InitValue);
                sb.Append("\";");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Takes the base type's name, size, constraint flag and initial value; a null argument
        /// leaves the alias unchanged, and the bound variables are not touched.
        /// </summary>
        public void CopyParamFrom(STAbstractType basicType)
        {
            if (basicType != null)
            {
                BasicName = basicType.Nazwa;
                AllocBytes = basicType.AllocBytes;
                Constrained = basicType.Constrained;
                InitVal = basicType.InitVal;
            }
        }
    }

    public class STStructType : STAbstractType
    {

        public List<STVariable> Fields;
        public STStructType(string StructName)
        {
            Fields = new List<STVariable>();
            PNazwa = StructName;
            TypeCat = STTypeCat.tcStructType;
        }

         
        /// <summary>
        /// HasField and GetField both scan Fields in order and compare Nazwa case-insensitively
        /// with the invariant culture; HasField reports whether a match exists, and GetField
        /// returns the first match or null.
        /// </summary>
        public bool HasField(string Name)
        {
            bool retVal = false; int i = 0;
            while (i < Fields.Count && !retVal)
            {
                if (Fields[i].Nazwa.Equals(Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    retVal = true;
                }
                else i++;
            }
            return retVal; 
        }

        public STVariable GetField(string Name)
        {
            STVariable retVal = null; int i = 0;
            while (i < Fields.Count && retVal == null)
            {
                if (Fields[i].Nazwa.Equals(Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    retVal = Fields[i];
                }
                else i++;
            }
            return retVal;
        }

        public override STIdentificator GetMember(string LName, bool LinkLevel)
        {
            // Struct member lookup ignores LinkLevel and uses the field list directly.
            return GetField(LName);
        }

        public override string DumpData()
        {
            StringBuilder sb= new StringBuilder(Nazwa);
            sb.Append(" : struktura; rozmiar: ");
            sb.Append(AllocBytes);
            sb.Append("; ogr: ");
            sb.Append(Constrained);
            sb.Append("; wart.pocz: \"");
            sb.Append(InitVal);
            sb.Append("\"; pola: ");
            foreach (STVariable pz in Fields)
            {
                sb.Append("<*> ord: ");
                // Reserved1 is printed as the field's order ("ord"), and each field's VarType must
                // be set because its PNazwa is read.
                sb.Append(pz.Reserved1);
                sb.Append("; nazw: ");
                sb.Append(pz.Nazwa);
                sb.Append("; typ: ");
                sb.Append(pz.VarType.PNazwa);
                sb.Append("; <*>, ");
            }
            sb.Append(';');
            return sb.ToString();
        }


    }


    public class STEnumType : STAbstractType
    {
        public List<STIdentificator> Values;
        public STEnumType()
        {
            Values = new List<STIdentificator>();
            TypeCat = STTypeCat.tcEnumType;
        }

        public bool HasValue(string fstr)
        {
            bool retVal = false; int i = 0;
            while (i < Values.Count && !retVal)
            {
                // Unlike the struct field lookup, enum values use a case-sensitive ordinal
                // comparison, so "RED" does not match "Red".
                if (Values[i].Nazwa.Equals(fstr)) retVal = true;
                else i++;
            }
            return retVal;
        }

        public override string DumpData( )
        {
            StringBuilder sb=new StringBuilder(Nazwa);
            sb.Append(" : enum.typ; ");
            sb.Append(" alok.pam : ");
            sb.Append(AllocBytes);
            sb.Append("; ograniczona: ");
            sb.Append(Constrained); 
            sb.Append("; wart.pocz: \"");
            sb.Append(InitVal);
            sb.Append("\"; wartości: ");
            foreach (STIdentificator pz in Values)
            {
                sb.Append("<*>");
                sb.Append(pz.DumpData());
                sb.Append("<*>, ");
            }
            sb.Append(';');  
            return sb.ToString();
        }
    }

    public class STArrayType : STAbstractType
    {
        /// <summary>
        /// One STArrayLevel per dimension; Levels.Count is printed as the dimension count.
        /// </summary>
        public List<STArrayLevel> Levels;
        public STAbstractType TypeOf;    // Uogólnienie podstawowego typu tablicy (wskaźnik na)..
        public List<BasicToken> InitTokens;
        public STArrayType()    // Nazwa czysta. Pusty konstruktor
        {
            Levels = new List<STArrayLevel>();
            TypeCat = STTypeCat.tcArrayType;  
            InitTokens = new List<BasicToken>();
        }
        public override string DumpData()
        {
            StringBuilder sb = new StringBuilder(Nazwa);
            sb.Append(" : tablica; wymiar: ");
            sb.Append(Levels.Count);
            sb.Append("; podst.typ: ");
            // TypeOf must be set before dumping. The init part shows InitVal, not InitTokens.
            sb.Append(TypeOf.Nazwa);
            sb.Append("; rozm.pam: ");
            sb.Append(AllocBytes);
            sb.Append("; zakr: ");
            foreach (STArrayLevel al in Levels)
            {
                sb.Append("<*> poz: ");
                sb.Append(al.LevelNo);
                sb.Append("; doln: ");
                sb.Append(al.LowBound);
                sb.Append("; gór: ");
                sb.Append(al.UprBound);
                sb.Append("<*>, ");
            }
            sb.Append("; init: <*>");
            sb.Append(InitVal);
            sb.Append("<*>;");
            return sb.ToString();
        }

    }

    public class STArrayLevel
    {
        public int LevelNo;
        public int LowBound;
        public int UprBound;

        /// <summary>
        /// Stores the dimension number and its lower and upper index bounds exactly as given, with
        /// no range check.
        /// </summary>
        public STArrayLevel(int PLevelNo, int PLowB, int PUprB)
        {
            LevelNo = PLevelNo;
            LowBound = PLowB;
            UprBound = PUprB;
        }
    }
}
