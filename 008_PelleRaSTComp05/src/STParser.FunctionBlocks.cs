/*
 * Parses one FUNCTION_BLOCK declaration from the shared token stream in arg into a new
 * STFunctionBlock, moving the stream forward as it goes. After the keyword and the name it accepts
 * an optional stray ';' and an optional VC block. It then reads a run of directives that set bits
 * in fbFunBlkParams, followed by input/output/in-out, VAR and VAR_EXTERNAL sections, and finally
 * copies the body tokens up to END_FUNCTION_BLOCK, unparsed, into the block's fInitTokens. Bits
 * set by earlier directives are checked by later steps, so the order of directives in the source
 * matters. HandleVCForObject is an empty virtual hook that derived parsers can fill in.
 */
using System;
using System.Collections.Generic;
using PelleRa;




namespace PelleRa.STComp05
{
    partial class STParser
    {
        /// <summary>
        /// Первый уровень парсинга функционального блока. 
        /// Читает имя блока, директивы, секции переменных и тело блока.
        /// </summary>
        /// <param name="arg"></param>
        /// <param name="nwFun"></param>
        /// <returns></returns>
        public bool ParseFunctionBlock_Level1(ParserArguments arg, out STFunctionBlock nwFun)
        {
            // The out value starts as null, but once the object is created a few lines below,
            // every early error return leaves the caller holding a partly filled block.
            nwFun = null;           // По умолчанию ничего не получилось
            // This is paired with PopErrorFlag at the end, so the method's result reflects only
            // errors flagged during this call and not ones left over from earlier parsing.
            arg.Errors.PushErrorFlag();     // Запомнить текущее состояние был ли ошибочный код
            // The keyword match uses the current culture and ignores case. Any other token drops
            // through to the E080 error at the bottom of the method.
            if (arg.Tokens.it.Typ == STTokenType.ttKeyword && arg.Tokens.it.Tekst.Equals("FUNCTION_BLOCK", StringComparison.CurrentCultureIgnoreCase))
            {
                // -----------------------------------------------------------------------
                // Создать новый объект 
                // -----------------------------------------------------------------------
                nwFun = new STFunctionBlock();

                // -----------------------------------------------------------------------
                // Перейти к следующему токену имя объекта (программы)
                // -----------------------------------------------------------------------
                if (!arg.Tokens.NextTo())
                    return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);

                /* Это должно быть имя функционального блока*/
                if (arg.Tokens.it.Typ == STTokenType.ttIdentifier)
                {
                    // The name's token supplies both the block name and the line offset used for
                    // later messages about this block.
                    nwFun.Nazwa = arg.Tokens.it.Tekst;
                    nwFun.fSourceCodeInfo = arg.SourceInfo;
                    nwFun.fSrcLineOffset = arg.Tokens.it.LiniaKodu;
                    // The name is entered as the current prefix here and left again only after the
                    // body has been extracted, so everything parsed in between sees this block's
                    // prefix.
                    arg.EnterPrefix(arg.Tokens.it.Tekst, false);
                    // -----------------------------------------------------------------------
                    // Перейти к следующему токену - первый колбек после имени
                    // -----------------------------------------------------------------------
                    if (!arg.Tokens.NextTo())
                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);

                    // -----------------------------------------------------------------------
                    // Особый случай, когда после имени может быть вообще ничего
                    // -----------------------------------------------------------------------
                    if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing)
                        && arg.Tokens.it.Typ == STTokenType.ttDelimiter && arg.Tokens.it.Tekst.Equals(";"))
                    {
                        // Если сразу за именем идет с точкой с запятой, то станем ее игнорировать
                        arg.Tokens.NextTo();          // Скушать ";" и перейти к следующему за ней токену     
                    }
                    // -----------------------------------------------------------------------
                    // Проверить, не пошло ли после имени VC блока 
                    // -----------------------------------------------------------------------
                    if (arg.Tokens.it.Typ == STTokenType.ttVCBlock)
                    {
                        // In this class the hook does nothing, so the VC block token is
                        // effectively ignored unless a derived parser overrides HandleVCForObject.
                        HandleVCForObject(arg.Tokens.it, nwFun, arg);
                        // This steps past the VC block token itself, not past a ';'.
                        arg.Tokens.NextTo();          // Скушать ";" и перейти к следующему за ней токену                          
                    }

                    // -----------------------------------------------------------------------
                    // Разобрать директивы для функционального блока
                    // -----------------------------------------------------------------------
                    while (arg.Tokens.it.Typ == STTokenType.ttDirective)
                    {
                        // Directives are handled one at a time in source order. A bit is visible
                        // to a later check only if the directive that sets it appears earlier.
                        if (CheckIsDirective(arg.Tokens.it, "COMMENT", true))
                        {
                            // The comment text is taken from the directive token without its first
                            // 11 and last 2 characters. A token shorter than 13 characters would
                            // make Substring throw.
                            nwFun.UserComment = arg.Tokens.it.Tekst.Substring(11, arg.Tokens.it.Tekst.Length - 13);
                        }
                        else if (CheckIsDirective(arg.Tokens.it, "CONST_INIT_INSTANCE", false))
                        {
                            // Bit 1 is the one the CONST variable directive checks later, so CONST
                            // is accepted only when this directive came first.
                            nwFun.fbFunBlkParams |= 1;
                        }
                        else if (CheckIsDirective(arg.Tokens.it, "PLACE_INSTANCES_IN_DCP", false))
                        {
                            // Only the bit is recorded here; nothing else in this method reads bit
                            // 2.
                            nwFun.fbFunBlkParams |= 2;
                        }
                        else if (CheckIsDirective(arg.Tokens.it, "EMPTY_BODY_CALL", false))
                        {
                            // Only the bit is recorded here; nothing else in this method reads bit
                            // 4.
                            nwFun.fbFunBlkParams |= 4;
                        }
                        else if (CheckIsDirective(arg.Tokens.it, "ENUM_INSTANCES", false))
                        {
                            // This bit is tested again after each VAR section: variables carrying
                            // vvFunctionReturnField are rejected unless this directive was given.
                            nwFun.fbFunBlkParams |= optEnableAlignOfLocalVariables;
                        }
                        else if (CheckIsDirective(arg.Tokens.it, "HARDWARE_BODY_CALL", false))
                        {
                            /*
                             * Директива имеет вид HARDWARE_BODY_CALL ID:XX;align:N;extra:M;total:C, 
                             * где XX - шестнадцатеричный идентификатор аппаратной функции, 
                             * align:N - выравнивание именованных переменных (по умолчанию 1), 
                             * extra:M - сколько памяти после всех именованных переменных выделить под 
                             * внутренние нужды аппаратной функции (по умолчанию 0), 
                             * total:C - общий размер памяти функционального блока (по умолчанию 0).
                             */
                            if (!CheckIsDirective(arg.Tokens.it, "HARDWARE_BODY_CALL", true))
                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E22F, nwFun.PNazwa));

                            // This bit marks that a hardware call was declared. PLACE_UID_VAR
                            // later requires it, so HARDWARE_BODY_CALL has to come before
                            // PLACE_UID_VAR.
                            nwFun.fbFunBlkParams |= optShowUnusedVariables;

                            // The key is looked up case-insensitively, and only its first
                            // occurrence in the directive text is used.
                            int indx = arg.Tokens.it.Tekst.IndexOf("ID:", StringComparison.CurrentCultureIgnoreCase);
                            if (indx == -1)
                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E230/*"Incorrect use of HARDWARE_BODY_CALL - hardware ID not set in {0}"*/, nwFun.PNazwa));
                            // Each value ends at the next ';' after its key. If there is none, it
                            // ends two characters before the end of the token text, which excludes
                            // the directive's closing characters.
                            int endIndx = arg.Tokens.it.Tekst.IndexOf(';', indx);
                            if (endIndx == -1)
                                endIndx = arg.Tokens.it.Tekst.Length - 2;
                            // The 3 skips the length of "ID:". For example, text containing
                            // "ID:1F;" gives strValue "1F", and base-16 conversion then yields 31.
                            string strValue = arg.Tokens.it.Tekst.Substring(indx + 3, endIndx - indx - 3);
                            // A fresh parameter object is created after the ID key has been found
                            // but before its value is known to be valid.
                            nwFun.hwParam = new FBHardwareParameters();
                            try
                            {
                                // Only a FormatException from the base-16 conversion is turned
                                // into the E231 error.
                                nwFun.hwParam.HardwareCodeSelector = Convert.ToInt32(strValue, 16);
                            }
                            catch (FormatException)
                            {
                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E231/*"Incorrect use of HARDWARE_BODY_CALL - incorrect format of hardware ID in {0}"*/, nwFun.PNazwa));
                            }
                            // The optional keys are searched independently of each other, so their
                            // order inside the directive does not matter.
                            indx = arg.Tokens.it.Tekst.IndexOf("align:", StringComparison.CurrentCultureIgnoreCase);
                            if (indx == -1)
                            {
                                // When there is no align key, the alignment defaults to 1.
                                nwFun.hwParam.NamedVariablesAlign = 1;
                            }
                            else
                            {
                                endIndx = arg.Tokens.it.Tekst.IndexOf(';', indx);
                                if (endIndx == -1)
                                    endIndx = arg.Tokens.it.Tekst.Length - 2;
                                // The 6 is the length of "align:", and the same offset serves the
                                // equally long "extra:" and "total:" keys below.
                                strValue = arg.Tokens.it.Tekst.Substring(indx + 6, endIndx - indx - 6);
                                try
                                {
                                    // A FormatException raised while parsing the text is reported
                                    // as E236, quoting the offending substring.
                                    nwFun.hwParam.NamedVariablesAlign = STUtils.TryParseInteger(strValue);
                                }
                                catch (FormatException)
                                {
                                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E236/*"Incorrect use of HARDWARE_BODY_CALL - incorrect format of align statement (\"{0}\") in {1}"*/, strValue, nwFun.PNazwa));
                                }
                            }
                            indx = arg.Tokens.it.Tekst.IndexOf("extra:", StringComparison.CurrentCultureIgnoreCase);
                            if (indx == -1)
                            {
                                // When there is no extra key, no additional bytes are reserved.
                                nwFun.hwParam.ExtraAllocBytes = 0;
                            }
                            else
                            {
                                endIndx = arg.Tokens.it.Tekst.IndexOf(';', indx);
                                if (endIndx == -1)
                                    endIndx = arg.Tokens.it.Tekst.Length - 2;
                                strValue = arg.Tokens.it.Tekst.Substring(indx + 6, endIndx - indx - 6);
                                try
                                {
                                    // This value is parsed the same way as align, and a
                                    // FormatException is reported as E237.
                                    nwFun.hwParam.ExtraAllocBytes = STUtils.TryParseInteger(strValue);
                                }
                                catch (FormatException)
                                {
                                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E237/*"Incorrect use of HARDWARE_BODY_CALL - incorrect format of extra statement (\"{0}\") in {1}"*/, strValue, nwFun.PNazwa));
                                }
                            }
                            indx = arg.Tokens.it.Tekst.IndexOf("total:", StringComparison.CurrentCultureIgnoreCase);
                            if (indx == -1)
                            {
                                // When there is no total key, the whole size stays 0.
                                nwFun.hwParam.WholeSizeAllocBytes = 0;
                            }
                            else
                            {
                                endIndx = arg.Tokens.it.Tekst.IndexOf(';', indx);
                                if (endIndx == -1)
                                    endIndx = arg.Tokens.it.Tekst.Length - 2;
                                strValue = arg.Tokens.it.Tekst.Substring(indx + 6, endIndx - indx - 6);
                                try
                                {
                                    // This value is parsed the same way as align and extra, and a
                                    // FormatException is reported as E238.
                                    nwFun.hwParam.WholeSizeAllocBytes = STUtils.TryParseInteger(strValue);
                                }
                                catch (FormatException)
                                {
                                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E238/*"Incorrect use of HARDWARE_BODY_CALL - incorrect format of total statement (\"{0}\") in {1}"*/, strValue, nwFun.PNazwa));
                                }
                            }
                        }
                        else if (CheckIsDirective(arg.Tokens.it, "PLACE_UID_VAR", false))
                        {
                            // Outside FPGA mode the directive is only warned about and leaves no
                            // mark on the block.
                            if (!arg.UseFPGAModifications)
                                arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, Messages.Parser_W080/*"Unexpected use of PLACE_UID_VAR"*/);
                            else
                            {
                                // PLACE_UID_VAR depends on the bit set by an earlier
                                // HARDWARE_BODY_CALL directive.
                                if (!CPD_Objs.HasBitSet(nwFun.fbFunBlkParams, optShowUnusedVariables))
                                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E246/*"Incorrect use of PLACE_UID_VAR - missing HARDWARE_BODY_CALL statement in {0}"*/, nwFun.PNazwa));
                                // The block's PLACE_UID_VAR mark is the optEnableFPGAModifications
                                // bit.
                                nwFun.fbFunBlkParams |= optEnableFPGAModifications;                            
                            }
                        }
                        else if (CheckIsDirective(arg.Tokens.it, "NO_ALIGN_VAR", false))
                        {
                            // NO_ALIGN_VAR is recorded as the
                            // optEnableMergingVariableWhenReadArray bit.
                            nwFun.fbFunBlkParams |= optEnableMergingVariableWhenReadArray;
                        }
                        else if (CheckIsDirective(arg.Tokens.it, "LD_ALLOW_WITHOUT_EN", false))
                        {
                            // This sets the bit in the block's own fbFunBlkParams. The stray-';'
                            // checks in this method test the same constant in arg.TokenizerFlags
                            // instead.
                            nwFun.fbFunBlkParams |= optEnableVCParsing;
                        }
                        
                        else
                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu,string.Format(Messages.Parser_W02C/*"Unexpected directive with a name '{0}' in the function block"*/,arg.Tokens.it.Tekst));
                        // The stream moves forward once for every directive, recognized or not. An
                        // unknown directive therefore costs only the W02C warning and is skipped.
                        arg.Tokens.NextTo();
                    }

                    // -----------------------------------------------------------------------
                    // Разобрать секции переменных VAR_INPUT, VAR_OUTPUT, VAR_IN_OUT, VAR
                    // и VAR_EXTERNAL в любом порядке
                    // -----------------------------------------------------------------------
                    string[] lookAgainstIt = new string[all_var_mebers.Length + 1];
                    // The allowed section keywords are all_var_mebers plus VAR_EXTERNAL. The outer
                    // loop keeps going as long as the current token is one of them.
                    Array.Copy(all_var_mebers, lookAgainstIt, all_var_mebers.Length);
                    // VAR_EXTERNAL is appended as the last element, so the outer loop also keeps
                    // going when that keyword is the current token.
                    lookAgainstIt[all_var_mebers.Length] = "VAR_EXTERNAL";

                    // Inside each pass, the three inner loops handle their kinds in a fixed order:
                    // begin_fblk_var sections, then VAR, then VAR_EXTERNAL. A later kind of
                    // section can still be followed by an earlier one because the outer loop
                    // repeats.
                    while (STUtils.IsInStringArray(arg.Tokens.it.Tekst, lookAgainstIt, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The sections recognized by begin_fblk_var share the hand-written
                        // declaration parser below.
                        while (STUtils.IsInStringArray(arg.Tokens.it.Tekst, begin_fblk_var, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // -----------------------------------------------------------------------
                            // По ключевому слово понять, какой тип секции встретился!
                            // -----------------------------------------------------------------------
                            int menu = optEnableAlignOfLocalVariables;
                            // The section kind becomes each variable's starting visibility bits.
                            // Any begin_fblk_var keyword other than the three tested here keeps
                            // the VAR_INPUT default.
                            if (arg.Tokens.it.Tekst.Equals("VAR_INPUT", StringComparison.CurrentCultureIgnoreCase))
                                menu = optEnableAlignOfLocalVariables;
                            // The in-out visibility bit is what later makes an initializer on such
                            // a variable an error.
                            if (arg.Tokens.it.Tekst.Equals("VAR_IN_OUT", StringComparison.CurrentCultureIgnoreCase))
                                menu = optShowUnusedVariables;
                            // VAR_OUTPUT variables get the optIncludeOldObjectMap bit as their
                            // visibility.
                            if (arg.Tokens.it.Tekst.Equals("VAR_OUTPUT", StringComparison.CurrentCultureIgnoreCase))
                                menu = optIncludeOldObjectMap;


                            // -----------------------------------------------------------------------
                            // Теперь последовательность typeprefixidentificator ":" typaname ";" 
                            // -----------------------------------------------------------------------
                            arg.Tokens.NextTo();
                            // Each pass of this loop reads one full declaration and ends on the
                            // token after its ';'.
                            while (arg.Tokens.it.Typ != STTokenType.ttKeyword && !arg.Tokens.it.Tekst.Equals("END_VAR", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // -----------------------------------------------------------------------
                                // Встретилось имя переменной. Это гуд! 
                                // -----------------------------------------------------------------------
                                if (arg.Tokens.it.Typ == STTokenType.ttIdentifier)
                                {
                                    // Only the first name of a comma list gets this object. Any
                                    // further names are collected and copied from it after the
                                    // declaration has been read.
                                    STVariable nwVar = new STVariable();
                                    nwVar.Nazwa = arg.Tokens.it.Tekst;  // Полное имя a_ble_c
                                    nwVar.VarVisibility = menu;
                                    nwVar.fSrcLineOffset = arg.Tokens.it.LiniaKodu;
                                    // The variable records the same source info as the block.
                                    nwVar.fSourceCodeInfo = arg.SourceInfo;

                                    // The variable is registered before its directives, type and
                                    // initializer have been read. A duplicate name is caught at
                                    // this point.
                                    if (!nwFun.RegisterMemberEx(nwVar, arg.Errors, arg.Tokens.it.LiniaKodu))
                                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E072/*"Name conflict '{0}'"*/, nwVar.Nazwa));

                                    // -----------------------------------------------------------------------
                                    // Перейти к следующему токену - : или идентификатор
                                    // -----------------------------------------------------------------------
                                    if (!arg.Tokens.NextTo())
                                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);

                                    // -----------------------------------------------------------------------
                                    // разбираем директивы
                                    // -----------------------------------------------------------------------
                                    while (arg.Tokens.it.Typ == STTokenType.ttDirective)
                                    {
                                        // Directives are accepted only right after the first name,
                                        // before any comma or ':'.
                                        if (CheckIsDirective(arg.Tokens.it, "COMMENT", true))
                                        {
                                            // The comment is cut from the token in the same way as
                                            // the block-level COMMENT.
                                            nwVar.UserComment = arg.Tokens.it.Tekst.Substring(11, arg.Tokens.it.Tekst.Length - 13);
                                        }
                                        else if (CheckIsDirective(arg.Tokens.it, "HIDDEN", false))
                                        {
                                            // HIDDEN adds vvHiddenNoReportVariable to the
                                            // visibility bits.
                                            nwVar.VarVisibility |= STVariable.vvHiddenNoReportVariable;
                                        }
                                        else if (CheckIsDirective(arg.Tokens.it, "HIDDENONLINE", false))
                                        {
                                            // HIDDENONLINE adds vvHiddenOnlineView to the
                                            // visibility bits.
                                            nwVar.VarVisibility |= STVariable.vvHiddenOnlineView;
                                        }
                                        else if (CheckIsDirective(arg.Tokens.it, "PAROPT", false))
                                        {
                                            // PAROPT is allowed only in sections that kept the
                                            // VAR_INPUT default visibility.
                                            if (menu != optEnableAlignOfLocalVariables)
                                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E073);
                                            // optStopParsingAfterScan is the PAROPT mark. It is
                                            // also set automatically when an input variable has an
                                            // initializer, and it is checked again when there is
                                            // none.
                                            nwVar.VarVisibility |= optStopParsingAfterScan;
                                        }
                                        else if (CheckIsDirective(arg.Tokens.it, "CONST", false))
                                        {
                                            // CONST needs two things: an input-default section,
                                            // and the CONST_INIT_INSTANCE directive (bit 1)
                                            // earlier on the block.
                                            if (menu != optEnableAlignOfLocalVariables || !CPD_Objs.HasBitSet(nwFun.fbFunBlkParams, 1))
                                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E232/*"Unexpected CONST directive in this place"*/);
                                            // CONST adds bit 4 to the visibility bits.
                                            nwVar.VarVisibility |= 4;
                                        }
                                        
                                        else
                                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W02D/*"Unexpected directive with a name '{0}'"*/, arg.Tokens.it.Tekst));
                                        // Running out of tokens while reading directives counts as
                                        // an unexpected end of file.
                                        if (!arg.Tokens.NextTo())
                                            return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);

                                    }
                                    // -----------------------------------------------------------------------
                                    // Прочли имена или директивы - теперь должно быть ":" - чтобы разделить
                                    // имя переменной и ее тип
                                    // -----------------------------------------------------------------------
                                    List<BasicToken> lBTs = new List<BasicToken>();
                                    // The flag starts as true only when a comma follows the first
                                    // name. Each step then sets it to whether NextTo succeeded,
                                    // which stops the loop at the end of the stream.
                                    bool flag = arg.Tokens.it.Typ == STTokenType.ttDelimiter && arg.Tokens.it.Tekst.Equals(",");
                                    // For a declaration such as "a, b, c : INT;", nwVar holds a
                                    // and lBTs collects the tokens for b and c.
                                    while (flag && (arg.Tokens.it.Typ == STTokenType.ttDelimiter && arg.Tokens.it.Tekst.Equals(",")))
                                    {

                                        // This steps over the comma to the token that must be the
                                        // next name.
                                        flag = arg.Tokens.NextTo();

                                        // The extra names must be plain identifiers. Anything else
                                        // after a comma stops parsing with E021.
                                        if (arg.Tokens.it.Typ == STTokenType.ttIdentifier)
                                        {
                                            // Only the token is kept for now; the copy is
                                            // registered after the type and initializer are known.
                                            lBTs.Add(arg.Tokens.it);
                                            // The extra names are validated explicitly here, while
                                            // the first name went straight to RegisterMemberEx.
                                            if (!STUtils.IsValidIdentificatorNameEx(arg.Tokens.it.Tekst, false, false, false))
                                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E202/*"Invalid name of a variable '{0}'"*/, arg.Tokens.it.Tekst));
                                            // This moves on to either another comma or the ':'.
                                            flag = arg.Tokens.NextTo();                 //  Skip over
                                        }
                                        else
                                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E021/*"Bad token '{0}' inside the function block"*/, arg.Tokens.it.Tekst));
                                    }
                                    // -----------------------------------------------------------------------
                                    if (!arg.Tokens.it.Tekst.Equals(":"))
                                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E074/*"Missing ':' token in VAR secction"*/);

                                    // -----------------------------------------------------------------------
                                    // Перейти к следующему токену - это должно быть имя типа
                                    // -----------------------------------------------------------------------
                                    if (!arg.Tokens.NextTo())
                                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);

                                    // -----------------------------------------------------------------------
                                    // Имя типа - оно должно где-то выше определяться 
                                    // -----------------------------------------------------------------------
                                    if (!ObtainTypeName(arg.Tokens, arg, out nwVar.VarTypeAsString, out nwVar.VarType, true))
                                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seTypeNameExpected);

                                    int QResult;                    // Результат запроса типа
                                    // The global lookup replaces the type that ObtainTypeName
                                    // returned. The query result code decides what happens next.
                                    nwVar.VarType = arg.GlobalRoot.QueryGlobalNameType(nwVar.VarTypeAsString, out QResult) as STAbstractType;
                                    // Result 0 requires a non-null type and normalizes the stored
                                    // type name to that type's PNazwa. Result 2 means the name is
                                    // ambiguous. Any other code leaves the variable as it is and
                                    // parsing continues.
                                    switch (QResult)
                                    {
                                        case 0:
                                            if (nwVar.VarType == null)
                                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E075/*"Can not locate type {0}"*/, nwVar.VarTypeAsString));
                                            // After this, the declared spelling of the type is
                                            // replaced by the name the type object reports for
                                            // itself.
                                            nwVar.VarTypeAsString = nwVar.VarType.PNazwa;
                                            break;
                                        case 2:
                                            // An ambiguous type name aborts the block with E076.
                                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E076/*"Duplicate name {0} location type in variable declaration"*/, nwVar.VarTypeAsString));
                                    }
                                    // -----------------------------------------------------------------------
                                    // Имя мы успешно прочли. Типа пока не достаточно
                                    // следующий токен - возможно ":=" - начало инициализации переменной
                                    // -----------------------------------------------------------------------
                                    if (!arg.Tokens.NextTo())
                                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);

                                    // -----------------------------------------------------------------------
                                    // Признаки R_EDGE и F_EDGE у переменной функционального блока
                                    // здесь не допускаются - выводим ошибку
                                    // -----------------------------------------------------------------------
                                    if (arg.Tokens.it.Typ == STTokenType.ttKeyword)
                                    {
                                        // The edge qualifiers are rejected here; they are not
                                        // skipped.
                                        if (arg.Tokens.it.Tekst.Equals("R_EDGE", StringComparison.CurrentCultureIgnoreCase) || arg.Tokens.it.Tekst.Equals("F_EDGE", StringComparison.CurrentCultureIgnoreCase))
                                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E077/*"R_EDGE and F_EDGE flags are developers only and are ignored here. Please, remove them"*/);
                                    }
                                    // An initializer is optional. Without one, the current token
                                    // has to be the declaration's ';'.
                                    if (arg.Tokens.it.Tekst.Equals(":="))
                                    {
                                        // An input-default variable with an initializer gets the
                                        // same optStopParsingAfterScan bit as an explicit PAROPT.
                                        // For example, "x : INT := 5;" in VAR_INPUT ends up
                                        // carrying it.
                                        if (CPD_Objs.HasBitSet(nwVar.VarVisibility, optEnableAlignOfLocalVariables) && !CPD_Objs.HasBitSet(nwVar.VarVisibility, optStopParsingAfterScan))
                                            CPD_Objs.SetBitSet(ref nwVar.VarVisibility, true, optStopParsingAfterScan);


                                        // Only variables from the VAR_IN_OUT section carry this
                                        // bit, so an initializer on one of them is rejected.
                                        if (CPD_Objs.HasBitSet(nwVar.VarVisibility, optShowUnusedVariables))
                                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E078/*"Input-output variables in a function block can not be initialized"*/);

                                        // This moves past ":=" so that ParseExpression starts on
                                        // the first token of the value.
                                        if (!arg.Tokens.NextTo())
                                            return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);

                                        // A non-zero QResult from ParseExpression means the
                                        // initializer failed to parse. The ';' check below relies
                                        // on the stream being left on the token that follows the
                                        // expression.
                                        nwVar.fInitTokens = ParseExpression(arg, out QResult);
                                        // Any non-zero result is reported as E079.
                                        if (QResult != 0)
                                            return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E079/*"Can't parse the expression as the variable initializer"*/);
                                    }
                                    else
                                    {
                                        // A PAROPT variable without an initializer gets a warning,
                                        // not an error, and its initializer is left empty.
                                        if ((nwVar.VarVisibility & optStopParsingAfterScan) != 0)
                                        {
                                            arg.Errors.ReportWarning(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_W02E/*"Variable '{0}' can't be modified - hence it has no initializing assignment. Please, remove PAROPT directive"*/, nwVar.Nazwa));
                                            // The declaration still stands without an initializer.
                                            nwVar.fInitTokens = null;
                                        }

                                    }
                                    // -----------------------------------------------------------------------
                                    // Точка с запятой после объявления переменной обязательна
                                    // -----------------------------------------------------------------------
                                    if (arg.Tokens.it.Typ != STTokenType.ttDelimiter && !arg.Tokens.it.Tekst.Equals(";"))
                                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E07A/*"Delimiter ';' is furequired here. Instead got {0}"*/, arg.Tokens.it.Tekst));

                                    // -----------------------------------------------------------------------
                                    // Register all the variables of the same types
                                    // Регистрируем все переменные того же типа. которые перечислены выше
                                    // -----------------------------------------------------------------------
                                    for (int i = 0; i < lBTs.Count; ++i)
                                    {
                                        // Each extra name from the comma list becomes its own
                                        // variable, copying everything from the first one except
                                        // its name and source line.
                                        STVariable _vr = new STVariable();
                                        _vr.Nazwa = lBTs[i].Tekst;
                                        _vr.fSourceCodeInfo = arg.SourceInfo;
                                        _vr.fSrcLineOffset = lBTs[i].LiniaKodu;
                                        _vr.VarVisibility = nwVar.VarVisibility;
                                        _vr.VarType = nwVar.VarType;
                                        _vr.VarTypeAsString = nwVar.VarTypeAsString;
                                        _vr.UserComment = nwVar.UserComment;
                                        // ConstValue is copied along with the other fields,
                                        // although this method never sets it.
                                        _vr.ConstValue = nwVar.ConstValue;
                                        // Each copy gets its own cloned token list, so later
                                        // changes to one variable's initializer do not affect the
                                        // others.
                                        if (nwVar.fInitTokens != null)
                                            _vr.fInitTokens = nwVar.fInitTokens.CloneSubTokens(0, nwVar.fInitTokens.Lista.Count);

                                        // -----------------------------------------------------------------------
                                        // Регистрируем новую внутреннюю переменные. Это - копия для последующих
                                        // -----------------------------------------------------------------------
                                        if (!nwFun.RegisterMemberEx(_vr, arg.Errors, _vr.fSrcLineOffset))
                                            return arg.Errors.ReportError(_vr.fSrcLineOffset, string.Format(Messages.Parser_E072, _vr.Nazwa));
                                    }

                                    // -----------------------------------------------------------------------
                                    // Перейти к следующему токену. Это должно быть либо встреченное в секции
                                    // имя переменной, либо END_VAR
                                    // -----------------------------------------------------------------------
                                    if (!arg.Tokens.NextTo())
                                        return arg.Errors.ReportStandardError(arg.Tokens.it.LiniaKodu, STStandardErrors.seUnexpEOF);

                                }
                                else
                                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E07B/*"Bad token '{0}' in variable section of the function block"*/, arg.Tokens.it.Tekst));

                            }
                            // -----------------------------------------------------------------------
                            // После END_VAR идет либо новая секция переменных, либо
                            // END_FUNCTION_BLOCK - тело программы
                            // -----------------------------------------------------------------------
                            arg.Tokens.NextTo();          // Skip over END_VAR and go to next

                            // The stray ';' after END_VAR is tolerated only when the
                            // optEnableVCParsing bit is set in the tokenizer flags; otherwise the
                            // ';' reaches the outer section loop as an ordinary token.
                            if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing)
                                && arg.Tokens.it.Typ == STTokenType.ttDelimiter && arg.Tokens.it.Tekst.Equals(";"))
                            {
                                // Если сразу за концом переменных идет с точкой с запятой, то станем ее игнорировать
                                arg.Tokens.NextTo();          // Скушать ";" и перейти к следующему за ней токену     
                            }
                        }
                        // -----------------------------------------------------------------------
                        // Секции VAR
                        // -----------------------------------------------------------------------
                        while (arg.Tokens.it.Typ == STTokenType.ttKeyword && arg.Tokens.it.Tekst.Equals("VAR", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Per-section state in arg is reset before every VAR section, so
                            // values left over from an earlier section do not leak into this one.
                            arg.InitFlag = 0;
                            arg.ClearVarTypes();
                            arg.BeginKeyword = "VAR";

                            // ParseVariableBlock_Level1 consumes the whole section and leaves its
                            // variables in arg.ParsedVars for the checks and merge below. The 71
                            // is passed through as it is.
                            if (!ParseVariableBlock_Level1(arg, 71))
                                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,Messages.Parser_E07C);
                            // A variable with bit vvFunctionReturnField set is only accepted when the block has
                            // the ENUM_INSTANCES bit.
                            if (arg.ParsedVars != null)
                                foreach (STVariable _VarExt in arg.ParsedVars)
                                    if (CPD_Objs.HasBitSet(_VarExt.VarVisibility, STVariable.vvFunctionReturnField))
                                    {
                                        // A VAR variable with vvFunctionReturnField is accepted
                                        // only if the block got the optEnableAlignOfLocalVariables
                                        // bit from its ENUM_INSTANCES directive.
                                        if (!CPD_Objs.HasBitSet(nwFun.fbFunBlkParams, optEnableAlignOfLocalVariables))
                                            return arg.Errors.ReportError(_VarExt.fSrcLineOffset, string.Format(Messages.Parser_E233/*"Array can't be passed by reference (VAR_EXTERNAL) - missing VAR_EXTERNAL statement in {1} for variable {0}"*/, _VarExt.Nazwa, nwFun.PNazwa));
                                    }

                            /* Объединим переменные */
                            if (arg.ParsedVars != null && !nwFun.MergeVariablesForObject(arg, true, true))
                                arg.Errors.ReportError(arg.Tokens.it.LiniaKodu,Messages.Parser_E07D/*"Incorrect VAR_EXTERNAL data definition in a function block (invalid types, byte alignment etc.)"*/);

                        }

                        // -----------------------------------------------------------------------
                        // Теперь - может на очереди секция VAR_EXTERNAL ?
                        // Обработаем ее здесь
                        // -----------------------------------------------------------------------
                        while (arg.Tokens.it.Typ == STTokenType.ttKeyword && arg.Tokens.it.Tekst.Equals("VAR_EXTERNAL", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The VAR_EXTERNAL parser reports its own errors, so a failure is
                            // returned as it is without a further message.
                            if (!ParseVarExternalSection_Level1(arg, nwFun))
                                return false;
                        }
                    }
                    
                    // -----------------------------------------------------------------------
                    // Тело функционального блока - до END_FUNCTION_BLOCK
                    // -----------------------------------------------------------------------
                    bool lOperationResult;
                    // The body is captured here as raw tokens and is not parsed. lOperationResult
                    // tells whether the END_FUNCTION_BLOCK boundary was found.
                    nwFun.fInitTokens = arg.Tokens.ExtractPartTo(out lOperationResult, "END_FUNCTION_BLOCK");
                    // If the boundary was not found, E07F is reported.
                    if (!lOperationResult)
                        return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E07F/*"Can't get the function block 'END_FUNCTION_BLOCK' body from the source text right"*/);

                    // The stream is moved one token on before the prefix is left.
                    arg.Tokens.NextTo();
                    // This closes the prefix that was entered right after the block name was read.
                    arg.LeavePrefix(false);
                    // As with END_VAR, a ';' after the block is skipped only when the tokenizer's
                    // VC parsing bit is set.
                    if (CPD_Objs.HasBitSet(arg.TokenizerFlags, optEnableVCParsing)
                        && arg.Tokens.it.Typ == STTokenType.ttDelimiter && arg.Tokens.it.Tekst.Equals(";"))
                    {
                        // Если сразу за концом блока идет с точкой с запятой, то станем ее игнорировать
                        arg.Tokens.NextTo();          // Скушать ";" и перейти к следующему за ней токену     
                    }
                }
                else
                    return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, string.Format(Messages.Parser_E07E/*"Expected function block name but found '{0}'"*/, arg.Tokens.it.Tekst));
            }
            else
                return arg.Errors.ReportError(arg.Tokens.it.LiniaKodu, Messages.Parser_E080);

            // Control reaches this point only on the path that read the whole block.
            bool lAOHasNewErrors = arg.Errors.PopErrorFlag();
            // The block counts as parsed only when no new error was flagged since PushErrorFlag.
            // Errors such as a failed variable merge, which do not return early, still make this
            // false.
            return !lAOHasNewErrors;
        }

        /// <summary>
        /// Метод Исполняет обработку ВС блоков в объектах функциональных блоков,  программ и 
        /// типов перечислений. 
        /// Этот метод можно переопределить в производных классах парсера.
        /// </summary>
        /// <param name="LocatedToken"></param>
        /// <param name="ParsedObject"></param>
        /// <param name="arg"></param>
        public virtual void HandleVCForObject(BasicToken LocatedToken, STIdentifier ParsedObject, ParserArguments arg)
        {

        }
    }
}
