using System;
using System.Collections.Generic;
using PelleRa.STComp05;
//using AllocationInfoTable = PelleRa.STComp05.STParser.AllocationInfoTable;

namespace PelleRa.STComp05
{
    /// <summary>
    /// Keyword tables for the IL language: IL instruction mnemonics and declaration block keywords.
    /// </summary>
    public static class ILCharConsts 
    {
        /// <summary>
        /// Lista sowa kluczowych
        /// </summary>
        public static string[] KeyWordsAsOperators = 
        {
            "LD", "LDN", "ST", "STN", 
            "AND", "ANDN", "OR", "ORN", "XOR", "XORN",
            "ADD", "SUB", "MUL", "DIV",
            "GT", "GE", "EQ", "NE", "LE", "LT",
            "JMP", "JMPCN", "JMPC", "CAL", "CALC", "CALCN", "RET"
        };

        /// <summary>
        /// Tablica - sowa kluczowe
        /// </summary>
        public static string[] KeyWords =
        {
            "FUNCTION", "END_FUNCTION",
             "FUNCTION_BLOCK", "END_FUNCTION_BLOCK",
             "PROGRAM", "END_PROGRAM",
             "VAR", "VAR_INPUT", "VAR_OUTPUT", "VAR_IN_OUT", "VAR_EXTERNAL", "END_VAR",
             "TYPE", "END_TYPE"
            };

    }


    /// <summary>
    /// Token list cleanup done before IL parsing, working on the list in place.
    /// </summary>
    public static class ILTokenizer
    {
        
                        /// <summary>
        /// Usuwa wszystkie komentarze oraz biae znaki nie koczce linii z listy Tokenw
        /// </summary>
        /// <param name="tls">Lista tokenw</param>
        public static void RemoveILCommentsAndWhitespaces(TokenList tls)
        {
            int i = 0;
            while (i < tls.Lista.Count)
            {
                BasicToken x = tls.Lista[i];
                // Whitespace holding a line break is kept because IL instructions end at the end
                // of a line; only comments and in-line whitespace are dropped.
                if (x.Typ == STTokenType.ttComment || 
                    (x.Typ == STTokenType.ttWhiteSpace &&
                    x.Tekst.IndexOf('\n') == -1 &&
                    x.Tekst.IndexOf('\r') == -1))
                {
                    // After RemoveAt the next token moves into index i, so the index is not
                    // advanced here; advancing would skip a token.
                    tls.Lista.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

    }

    /// <summary>
    /// Reprezentuje wirtualne rejestry wykorzystywane przez jzyk IL w danym zasigu widzialnoci
    /// </summary>
    public class ILVirtualRegister
    {
        /// <summary>
        /// One slot per elementary type, filled lazily by AllocateRegister; a null slot means no
        /// register of that type exists yet in this frame.
        /// </summary>
        public STVariable Cr_BOOL;
        public STVariable Cr_SINT;
        public STVariable Cr_BYTE;
        public STVariable Cr_INT;
        public STVariable Cr_WORD;
        public STVariable Cr_DINT;
        public STVariable Cr_DWORD;
        public STVariable Cr_LINT;
        public STVariable Cr_LWORD;
        public STVariable Cr_REAL;
        public STVariable Cr_LREAL;
        public STVariable Cr_STRING;
        public STVariable Cr_DATE;
        public STVariable Cr_TIME;
        public STVariable Cr_DATE_AND_TIME;
        public STVariable Cr_TIME_OF_DAY;
        /// <summary>
        /// CR refers to the variable last loaded, whose type selects the typed slot.
        /// </summary>
        public STVariable CR; // to jest accumulator
    }

    /// <summary>
    /// Reprezentuje parsery STParser uywane przez jzyk IL w danym zasigu widzialnoci
    /// </summary>
    public class ILParserContext
    {
        /// <summary>
        /// Sownik zawierajcy informacje o edytowalnych etykietach
        /// </summary>
        /// <remarks>
        /// 1-szy string - nazwa oryginalna
        /// 2-gi string - nazwa oryginalna za dwukropkiem
        /// Parser IL uzupenia trzecie pole obiektu <see cref="LabelInfo"/>
        /// </remarks>
        public Dictionary<string, LabelInfo> ILLabelRenamer;
        
        /// <summary>
        /// Stack rejestrw wykorzystywany do translacji kodu IL
        /// </summary>
        public Stack<ILVirtualRegister> RegStack;

        /// <summary>
        /// Zwraca aktualnie uywany zestaw rejestrw
        /// </summary>
        public ILVirtualRegister CurrentRegisterSet
        {
            get
            {
                // Reading the current set on an empty stack pushes a frame first, so callers never
                // see an empty stack, and the first frame gets depth 1 in register names.
                if (RegStack.Count == 0)
                {
                    EnterNewRegisterFrame();
                }
                return RegStack.Peek();
            }
        }

        /// <summary>
        /// Konstruktor obiektu <see cref="ILParserContext"/>
        /// </summary>
        public ILParserContext()
        {
            // Both collections start empty; the first register frame is created on demand by
            // CurrentRegisterSet.
            RegStack = new Stack<ILVirtualRegister>();
            ILLabelRenamer = new Dictionary<string, LabelInfo>();
        }

        /// <summary>
        /// Tworzy i wstawia na Stack nowy obiekt <see cref="ILVirtualRegister"/>
        /// </summary>
        public void EnterNewRegisterFrame()
        {
            // A new frame starts with every slot null, so registers of an inner scope get names
            // with a higher depth number than those of the outer one.
            ILVirtualRegister ivr = new ILVirtualRegister();
            RegStack.Push(ivr);
        }

        /// <summary>
        /// Ustawia zawarto rejestru CR na zawarto svar
        /// </summary>
        /// <param name="svar">Zmienna z zawartoci do zaadowania do rejestru</param>
        /// <param name="MasterID">Identyfikator w ktrym tworzony jest zasig danej funkcji</param>
        /// <param name="arg">Argumenty parsera ST</param>
        public void LoadRegister(STVariable svar, STIdentifier MasterID, STParser.ParserArguments arg)
        {
            // Type matching uses the qualified type name; only elementary types under "$DEFAULT."
            // get a register, and every other type is reported as an error and leaves CR
            // unchanged.
            switch (svar.VarType.PNazwa)
            {
                case "$DEFAULT.INT":
                    // CurrentRegisterSet is read again on each use, which is fine because
                    // allocation does not push frames.
                    AllocateRegister(ref CurrentRegisterSet.Cr_INT, svar.VarType, MasterID, arg);
                    // CR points at the loaded variable itself, not at the typed register; the
                    // typed register is only allocated so a slot of this type exists in the scope.
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.BOOL":
                    AllocateRegister(ref CurrentRegisterSet.Cr_BOOL, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.BYTE":
                    AllocateRegister(ref CurrentRegisterSet.Cr_BYTE, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.WORD":
                    AllocateRegister(ref CurrentRegisterSet.Cr_WORD, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.DINT":
                    AllocateRegister(ref CurrentRegisterSet.Cr_DINT, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.DWORD":
                    AllocateRegister(ref CurrentRegisterSet.Cr_DWORD, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.LINT":
                    AllocateRegister(ref CurrentRegisterSet.Cr_LINT, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.LWORD":
                    AllocateRegister(ref CurrentRegisterSet.Cr_LWORD, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.LREAL":
                    AllocateRegister(ref CurrentRegisterSet.Cr_LREAL, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.REAL":
                    AllocateRegister(ref CurrentRegisterSet.Cr_REAL, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.STRING":
                    AllocateRegister(ref CurrentRegisterSet.Cr_STRING, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.DATE":
                    AllocateRegister(ref CurrentRegisterSet.Cr_DATE, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.TIME":
                    AllocateRegister(ref CurrentRegisterSet.Cr_TIME, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.DATE_AND_TIME":
                    AllocateRegister(ref CurrentRegisterSet.Cr_DATE_AND_TIME, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                case "$DEFAULT.TIME_OF_DAY":
                    AllocateRegister(ref CurrentRegisterSet.Cr_TIME_OF_DAY, svar.VarType, MasterID, arg);
                    CurrentRegisterSet.CR = svar;
                    return;
                default:
                    // Error is reported at the variable's own source offset, not at the scope's.
                    arg.Errors.ReportError(svar.fSrcLineOffset, string.Format(
                        "Identifier: \"{0}\" is not a variable allowed to load to register",
                        svar.Nazwa));
                    return; 
            }
        }

        /// <summary>
        /// Zwraca przydzielony rejestr do zarezerwowania pamici dla danego typu zmiennej
        /// </summary>
        /// <param name="atype">Typ zmiennej do ktrej bdzie przydzielony zwrcony rejestr</param>
        /// <param name="MasterID">Id obszaru widzialnoci w ktrym rejestr ten istnieje</param>
        /// <param name="arg">Argumenty parsera informacyjne</param>
        /// <returns>Zarezerwowany do zmiennej typu atype rejestr </returns>
        public STVariable GetRegisterType(STAbstractType atype, STIdentifier MasterID, STParser.ParserArguments arg)
        {
            STVariable rv = null;
            // For a type with no matching case nothing is allocated and null is returned, so
            // callers must handle a null register.
            switch (atype.PNazwa)
            {
                case "$DEFAULT.INT":
                    AllocateRegister(ref CurrentRegisterSet.Cr_INT, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_INT;
                    break;
                case "$DEFAULT.BOOL":
                    AllocateRegister(ref CurrentRegisterSet.Cr_BOOL, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_BOOL;
                    break;
                case "$DEFAULT.BYTE":
                    AllocateRegister(ref CurrentRegisterSet.Cr_BYTE, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_BYTE;
                    break;
                case "$DEFAULT.WORD":
                    AllocateRegister(ref CurrentRegisterSet.Cr_WORD, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_WORD;
                    break;
                case "$DEFAULT.DINT":
                    AllocateRegister(ref CurrentRegisterSet.Cr_DINT, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_DINT;
                    break;
                case "$DEFAULT.DWORD":
                    AllocateRegister(ref CurrentRegisterSet.Cr_DWORD, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_DWORD;
                    break;
                case "$DEFAULT.LINT":
                    AllocateRegister(ref CurrentRegisterSet.Cr_LINT, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_LINT;
                    break;
                case "$DEFAULT.LWORD":
                    AllocateRegister(ref CurrentRegisterSet.Cr_LWORD, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_LWORD;
                    break;
                case "$DEFAULT.LREAL":
                    AllocateRegister(ref CurrentRegisterSet.Cr_LREAL, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_LREAL;
                    break;
                case "$DEFAULT.REAL":
                    AllocateRegister(ref CurrentRegisterSet.Cr_REAL, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_REAL;
                    break;
                case "$DEFAULT.STRING":
                    AllocateRegister(ref CurrentRegisterSet.Cr_STRING, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_STRING;
                    break;
                case "$DEFAULT.DATE":
                    AllocateRegister(ref CurrentRegisterSet.Cr_DATE, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_DATE;
                    break;
                case "$DEFAULT.TIME":
                    AllocateRegister(ref CurrentRegisterSet.Cr_TIME, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_TIME;
                    break;
                case "$DEFAULT.DATE_AND_TIME":
                    AllocateRegister(ref CurrentRegisterSet.Cr_DATE_AND_TIME, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_DATE_AND_TIME;
                    break;
                case "$DEFAULT.TIME_OF_DAY":
                    AllocateRegister(ref CurrentRegisterSet.Cr_TIME_OF_DAY, atype, MasterID, arg);
                    rv = CurrentRegisterSet.Cr_TIME_OF_DAY;
                    break;
            }
            return rv;
        }

        /// <summary>
        /// Alokuje rejestr w obszarze pamici w pointerze <b>MasterID</b> dla typu <b>typ</b>
        /// a obiekt reprezentujcy rejestr umieszcza w parametrze <b>ref reg</b>
        /// nastpnie w danym obszarze pamici wykonuje <see cref="STIdentifier.RegisterMemberEx"/>
        /// </summary>
        /// <param name="reg">Rejestr do ktrego przydzielimy pami wskazywany obiektem 
        /// <paramref name="typ"/>
        /// </param>
        /// <param name="typ">Typ zmiennej do ktrej bdzie przydzielony zwracany rejestr</param>
        /// <param name="MasterID">Identyfikator obszaru widzialnoci w ktrym rejestr istnieje</param>
        /// <param name="arg">Argumenty pomocnicze parsujce</param>
        public void AllocateRegister(ref STVariable reg, STAbstractType typ, STIdentifier MasterID, STParser.ParserArguments arg)
        {
            // Each type slot is created at most once per frame; later calls only check which scope
            // owns it.
            if (reg == null)
            {
                reg = new STVariable();
                // The name joins the type name and the current stack depth padded to two digits,
                // so the INT register of the first frame is "?CR_INT_01" and of the third frame
                // "?CR_INT_03"; the leading '?' keeps it apart from identifiers written in source.
                reg.Nazwa = string.Format("?CR_{0}_{1:D02}", typ.Nazwa, RegStack.Count);
                reg.VarType = typ;
                reg.VarTypeAsString = typ.PNazwa;
                reg.fAllocSize = typ.fAllocSize;
                reg.fAllocated = typ.fAllocated;
                reg.fSourceCodeInfo = MasterID.fSourceCodeInfo;
                reg.fSrcLineOffset = MasterID.fSrcLineOffset;
                // Registering the new variable with the scope makes it a hidden member there,
                // sized by the type's allocation size and located at the scope's source position.
                MasterID.RegisterMemberEx(reg, arg.Errors, MasterID.fSrcLineOffset);
            }
            else
            {
                // A register created in one scope and reused under another MasterID is re-parented
                // and registered again, so each scope that uses it holds it as a member.
                if (reg.ParentObject != MasterID)
                {
                    reg.ParentObject = MasterID;
                    // jeeli przydzielilimy pami dla rejestru do cakiem innego zasigu widzialnoci
                    MasterID.RegisterMemberEx(reg, arg.Errors, MasterID.fSrcLineOffset);
                }
            }
        }
    }

}
