/*
 * Folds a parsed expression tree into one constant value and its type by recursing over the tree.
 * Each leaf is either an immediate constant, whose type name is resolved through the global root,
 * or an identifier naming a constant. If that constant has no value yet, it is evaluated on demand
 * through SubEvalConstant, and a stack of variables in progress is used to detect circular
 * references. An inner node first evaluates its children in order, stopping at the first failure,
 * then applies its operator to the resulting value/type pairs and produces the result as text plus
 * a type. Errors go to the parser's error list, and any exception raised while applying an
 * operator is caught and reported the same way.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

using PelleRa.STComp05;

//using STCommon = PelleRa.STComp05.STDefinitions.STCommonConstants;
//using STOptions = PelleRa.STComp05.STDefinitions.STCompilerOptions;

namespace PelleRa.STComp05
{
    /// <summary>
    /// Class handling the parsing of an STSource class into an STIdentRoot class
    /// </summary>
    public partial class STParser
    {
		

        /// <summary>
        /// Evaluate an expression tree to a constant
        /// </summary>
        /// <param name="tok">Root of the expression tree</param>
        /// <param name="zm">Which variable is being evaluated for error reporting</param>
        /// <param name="MasterID">Root of globals tree</param>
        /// <param name="depends">depends stack to avoid circular dependancies</param>
        /// <param name="arg">Parser arguments to be used for symbol lookup and error reporting</param>
        /// <param name="ValType">KeyValPair containing typeid associated with the constant</param>
        /// <param name="Status">Status of the evaluation: 0- no status, 1-Constant returned an error, 2-Operator called with an invalid number of arguments</param>
        /// <returns>Whether a constant value could be returned</returns>
        public bool EvalExpressionTreeToConst(ExpressionNode tok, STVariable zm, STIdentifier MasterID, Stack<STVariable> depends, ParserArguments arg, out KeyValPair ValType, out int Status)
        {
            // Both out values are set before any work so that every return path leaves them
            // assigned. ValType can still be null, or only partly filled, when an error return
            // happens.
            ValType = null;
            // Status stays 0 unless a branch sets it. Many error returns leave it at 0, so it only
            // distinguishes the cases that assign 1 or 2 explicitly.
            Status = 0;
            // temp is a shared scratch out-target: it takes the type-lookup results, the browse
            // status for identifiers, and the parsed value in the bitwise operators.
            int temp;

            //Leaf node: an immediate constant or an identifier
            if (tok.Nodes.Count == 0)
            {
                //Test to see if its an immidiate constant
                switch (tok.Data.Typ)
                {
                    // For an immediate constant, the token text becomes the value unchanged. Only
                    // the type has to be resolved, from the build-in type name attached to the
                    // token.
                    case STTokenType.ttImmConstant:
						// The name is copied into a local so the token keeps its written form
						// until the lookup succeeds. The not-found error below therefore names the
						// type exactly as it was written.
						string BITypeName = tok.Data.BuildInTypeName;
						// The four short prefixes are matched in upper case, so t#, d#, dt# and
						// tod# style names map as well. For example a token with type name "tod"
						// is looked up as TIME_OF_DAY. Any other name passes through unchanged.
						switch (BITypeName.ToUpper(System.Globalization.CultureInfo.CurrentCulture)) {
							case "T": BITypeName = "TIME"; break;
							case "D": BITypeName = "DATE"; break;
							case "DT": BITypeName = "DATE_AND_TIME"; break;
							case "TOD": BITypeName = "TIME_OF_DAY"; break;
						}
                        // The lookup accepts both built-in and string type categories, so string
                        // literals resolve here too. The result is cast with "as", so a lookup
                        // that returns some other kind of object leaves TypeVal null, just as a
                        // failed lookup would.
                        ValType = new KeyValPair(tok.Data.Tekst, arg.GlobalRoot.QueryGlobalNameType(BITypeName, out temp, STTypeCat.tcBuildInType, STTypeCat.tcStringType) as STAbstractType);                        
                        // A null type ends the evaluation with the standard object-not-found
                        // error. The value returned by the error report becomes this method's
                        // result.
                        if (ValType.TypeVal == null)
                        {
                            return arg.Errors.ReportStandardError(tok.Data.LiniaKodu, STStandardErrors.ObjNotFound, tok.Data.BuildInTypeName);
                        }
                        else
                        {
                            //Update the type name to the qualified name (prevents $DEFAULT.INT from showing up as INT)
                            tok.Data.BuildInTypeName = ValType.TypeVal.PNazwa;
                        }
                        // A resolved immediate constant breaks out to the shared success return
                        // after the switch.
                        break;
                    // For an identifier, the name is browsed from MasterID with the global root as
                    // a second scope. temp receives a status code alongside the found object.
                    case STTokenType.ttIdentifier:
                        //Find the object
                        STIdentifier Iden = MasterID.BrowseIdent(tok.Data.Tekst, arg.GlobalRoot, out temp);
                        // Status codes 3 and 4 are reported as two distinct errors before the
                        // object itself is examined. Every other code goes to the default branch,
                        // where a null result is still an error.
                        switch (temp)
                        {
                            case 3:
                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E110, tok.Data.Tekst));                                
                            case 4:
                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E111, tok.Data.Tekst));                                
                            default:
                                if (Iden == null)
                                {
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E112, tok.Data.Tekst));                                    
                                }
								// Znacznik is null when the found identifier is not an STVariable.
								// The check below rejects that case before Znacznik is
								// dereferenced.
								STVariable Znacznik = Iden as STVariable;
								// Two forms are accepted: a tcConstVar variable with the Constant
								// visibility bit, or a tcConstVar variable with FirstRunBit whose
								// Nazwa contains a '?'. Anything else is reported as not usable in
								// a constant expression. That includes non-variables, so Znacznik
								// is non-null from here on.
								if (!(Iden.TypeCat == STTypeCat.tcConstVar && Znacznik != null && (Znacznik.VarVisibility.HasBitSet(STVisibility.Constant))) &&
									!(Iden.TypeCat == STTypeCat.tcConstVar && Znacznik != null && (Znacznik.VarVisibility.HasBitSet(STVisibility.FirstRunBit))
										&& Znacznik.Nazwa.IndexOf('?') != -1)) {
									return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E113, tok.Data.Tekst));
								}
                                // A constant that already holds a ConstValue is used as it is. One
                                // with an empty value must be evaluated first through
                                // SubEvalConstant, and only then is its value read below.
                                if (String.IsNullOrEmpty(Znacznik.ConstValue))
                                {
                                    // Before recursing, the stack of variables in progress is
                                    // scanned. If either the referenced constant or the variable
                                    // currently being evaluated is already on it, following the
                                    // reference would loop back into an evaluation that has not
                                    // finished, so the loop stops here instead of recursing
                                    // without end.
                                    foreach(STVariable tmp in depends)
                                    {
                                        if (tmp == Znacznik || tmp == zm)
                                        {
                                            //We have detected a circular dependancy
                                            Status = 1;
                                            // A detected cycle sets Status to 1 and is reported at
                                            // the referenced constant's source offset, naming both
                                            // it and the variable being evaluated.
                                            return arg.Errors.ReportError(Znacznik.fSrcLineOffset, string.Format(Messages.Parser_E114, Znacznik.PNazwa, zm.PNazwa));                                            
                                        }
                                    }
                                    // The variable being evaluated (zm), not the referenced
                                    // constant, is pushed while its dependency is evaluated. That
                                    // is what lets a nested evaluation see zm on the stack.
                                    depends.Push(zm);
                                    if (SubEvalConstant(Znacznik, depends, MasterID, arg))
                                    {
                                        // The push is undone only when SubEvalConstant succeeds.
                                        // On failure the method returns the error report with zm
                                        // still on the stack.
                                        depends.Pop();
                                    }
                                    else
                                    {
                                        return arg.Errors.ReportError(Znacznik.fSrcLineOffset, string.Format(Messages.Parser_E115, Znacznik.PNazwa));                                        
                                    }
                                }
                                // The result pairs the constant's stored text value with the
                                // variable's declared type.
                                ValType = new KeyValPair(Znacznik.ConstValue, Znacznik.VarType);
                                break;
                        }
                        // This break leaves the outer switch over the leaf token kind and reaches
                        // the shared success return.
                        break;
                    // Any other leaf token kind cannot supply a constant, so Status is set to 1
                    // and the leaf is reported.
                    default:
                        Status = 1;
                        return arg.Errors.ReportError(tok.Data.LiniaKodu, Messages.Parser_E116);                        
                }
                // Every leaf branch that does not return early reaches this point with ValType
                // filled.
                return true;
            }
            //Lets evaluate the constants at the branch of the tree
            KeyValPair[] args = new KeyValPair[tok.Nodes.Count];
            // Children are evaluated left to right into args, in the same order as Nodes. The
            // operators below index args by position, so args[0] is always the first (left)
            // operand. A failing child is reported again at this node, naming zm, so one deep
            // failure produces one report per level. The child's Status value is kept, because the
            // same out variable is passed down.
            for (int k = 0; k < tok.Nodes.Count; k++)
            {
                ExpressionNode Node = tok.Nodes[k];
                KeyValPair ArgType;
                if (!EvalExpressionTreeToConst(Node, zm, MasterID, depends, arg, out ArgType, out Status))
                {
                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E117, zm.PNazwa));                    
                }
                args[k] = ArgType;                
            }

            // Everything that applies an operator runs inside this try. Overflow from the checked
            // power loop, exceptions from Math.Pow and anything thrown by parsing or casting ends
            // in the catch at the bottom, with Status 1.
            try
            {
                string TmpRErrStrBin = Messages.Parser_E119;        //string that a number is too large/small to fit in a specific type
                string TmpRErrStrConv = Messages.Parser_E11A;       //string that a value cannot be converted because of problems with conversion (evalexpressiontree)
                string TmpRErrStrConv2 = Messages.Parser_E11B;      //string that a value cannot be converted because of problems with conversion (evalexpressiontreetoconst)
                bool HasError;

                // The operator text is passed through GetValidOper, and the returned string
                // selects the case. HasError is consulted only in the single-argument branches of
                // -, +, &, OR and XOR, where a set flag rejects the unary form of that operator.
                string curOp = STUtils.GetValidOper(tok.Data.Tekst, out HasError);
                switch (curOp)
                {
                    // Here alone an argument-count error sets Status to 2. The other operators
                    // report a wrong count without changing Status.
                    case "**":  //2 inputs
                        #region exponential function
                        if (args.Length != 2)
                        {
                            Status = 2;                            
                            return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));                            
                        }

                        // A fresh pair is created before the operands are checked, so a type error
                        // below returns with an empty, non-null ValType.
                        ValType = new KeyValPair();

                        // The category of each operand decides between the all-integer path and
                        // the real path. Any non-numeric operand drops to the error at the end of
                        // this case.
                        CategoryType ExpCatArg1 = arg.GlobalRoot.GetCategoryType(args[0].TypeVal);
                        CategoryType ExpCatArg2 = arg.GlobalRoot.GetCategoryType(args[1].TypeVal);

                        if (STUtils.IsNumType(ExpCatArg1) && STUtils.IsNumType(ExpCatArg2))
                        {
                            if (STUtils.IsIntType(ExpCatArg1) && STUtils.IsIntType(ExpCatArg2))
                            {
                                int IntArg1, IntArg2;

                                // When both operands are integers, each must fit in an int;
                                // the power itself is computed in 64-bit arithmetic.
                                if (!ParseInt(args[0].Value, out IntArg1, arg.GlobalRoot))
                                {
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv, args[0].Value));                                    
                                }
                                if (!ParseInt(args[1].Value, out IntArg2, arg.GlobalRoot))
                                {
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv, args[1].Value));                                    
                                }
                                // In the all-integer path the result takes the base's type, not
                                // the larger of the two operand types.
                                ValType.TypeVal = args[0].TypeVal;
                                //Lets check for 0 powerings
                                if (IntArg2 == 0)
                                {
                                    // A zero exponent is settled without computing anything: 0**0
                                    // gives 0 together with a warning, and any other base gives 1,
                                    // for example 7**0 gives 1.
                                    if (IntArg1 == 0)
                                    {
                                        ValType.Value = "0";
                                        arg.Errors.ReportWarning(tok.Data.LiniaKodu, Messages.Parser_W0A1);                                        
                                        break;
                                    }
                                    else
                                    {
                                        ValType.Value = "1";
                                        break;
                                    }
                                }

                                // The power is computed by repeated multiplication on the absolute
                                // exponent, in a long; a result beyond 64 bits throws and is reported
                                // below. For example, 3**4 gives 3*3*3*3 = 81. With exponent 1 the
                                // loop does not run and the base is returned unchanged.
                                int indpow = Math.Abs(IntArg2);
                                long curval = IntArg1;
                                // The sign of a negative base carries through the repeated
                                // product. For example (-2)**3 runs the loop for k = 2 and 3,
                                // giving -2 → 4 → -8.
                                for (int k = 2; k <= indpow; k++)
                                {
                                    curval = checked(curval * IntArg1);
                                }
                                //If the power is negative, use a real number for the conversion
                                if (IntArg2 < 0)
                                {
                                    // A negative exponent takes the reciprocal of the positive
                                    // power. For example 2**-3 computes curval = 8 and then 1/8 =
                                    // 0.125. With a zero base this is a double division by zero,
                                    // which gives infinity rather than throwing.
                                    double OutVal = (1d / curval);
                                    // The result type switches to REAL for a fractional result.
                                    // IntArg1 is only reused as the lookup's out target, because
                                    // the base value is no longer needed.
                                    ValType.TypeVal = arg.GlobalRoot.QueryGlobalNameType("REAL", out IntArg1) as STAbstractType;                                    
                                    //Output real number
                                    ValType.Value = OutVal.ToString(STUtils.getSTDecimalFormatter());
                                    break;
                                }
                                //Output integer number
                                ValType.Value = curval.ToString();
                                break;
                            }
                            else
                            {
                                //Lets try a real computation
                                Double a, b, outdbl;
                                long tmpl;

                                // In the mixed or real path, an integer operand is parsed as a
                                // 64-bit value and widened to double, and a real operand goes
                                // through ParseFloat. Unlike the all-integer path, integers are
                                // not limited to the int range here.
                                if (STUtils.IsIntType(ExpCatArg1))
                                {
                                    if (!ParseLInt(args[0].Value, out tmpl, arg.GlobalRoot))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv, args[0].Value));                                        
                                    }
                                    a = tmpl;
                                }
                                else
                                {
                                    if (!ParseFloat(args[0].Value, out a, arg.GlobalRoot))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2, args[0].Value));                                        
                                    }
                                }

                                if (STUtils.IsIntType(ExpCatArg2))
                                {
                                    if (!ParseLInt(args[1].Value, out tmpl, arg.GlobalRoot))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv, args[1].Value));                                        
                                    }
                                    b = tmpl;
                                }
                                else
                                {
                                    if (!ParseFloat(args[1].Value, out b, arg.GlobalRoot))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2, args[1].Value));                                        
                                    }
                                }

                                // The zero exponent is checked explicitly so that this path gives
                                // the same 0 plus warning for 0**0 as the integer path, where
                                // Math.Pow would return 1.
                                if (b == 0)
                                {
                                    if (a == 0)
                                    {
                                        outdbl = 0;
                                        arg.Errors.ReportWarning(tok.Data.LiniaKodu, Messages.Parser_W0A1);                                        
                                    }
                                    else
                                    {
                                        outdbl = 1;
                                    }
                                }
                                else
                                {
                                    //This can cause exceptions, thus be in the try catch
                                    outdbl = Math.Pow(a, b);
                                }
                                // The result type is whatever SelectLargerNumType picks from the
                                // two operand types. The value is always formatted as a real
                                // number, even when that type is an integer type.
                                ValType.TypeVal = arg.GlobalRoot.SelectLargerNumType(args[0].TypeVal, args[1].TypeVal, tok.Data.LiniaKodu, arg.Errors);                                
                                ValType.Value = outdbl.ToString(STUtils.getSTDecimalFormatter());
                                break;
                            }
                        }
                        else
                        {
                            //Error out
                            return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrBin, tok.Data.Tekst));                            
                        }
                        #endregion
                    // Division takes exactly two operands. A wrong count is reported without
                    // setting Status.
                    case "/"://2 inputs
                        #region division function
                        if (args.Length != 2)
                        {
                            return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));                            
                        }

                        ValType = new KeyValPair();

                        CategoryType DivCatArg1 = arg.GlobalRoot.GetCategoryType(args[0].TypeVal);
                        CategoryType DivCatArg2 = arg.GlobalRoot.GetCategoryType(args[1].TypeVal);

                        if (STUtils.IsNumType(DivCatArg1) && STUtils.IsNumType(DivCatArg2))
                        {

                            // When both operands are integers, long division is used, which
                            // truncates toward zero. For example 7/2 gives 3 and -7/2 gives -3.
                            if (STUtils.IsIntType(DivCatArg1) && STUtils.IsIntType(DivCatArg2))
                            {
                                long a, b, c;

                                if (!ParseLInt(args[0].Value, out a, arg.GlobalRoot))
                                {
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv, args[0].Value));                                    
                                }
                                if (!ParseLInt(args[1].Value, out b, arg.GlobalRoot))
                                {
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv, args[1].Value));                                    
                                }
                                // The result type is chosen before the zero check. A zero divisor
                                // therefore returns with TypeVal already set but Value still
                                // empty.
                                ValType.TypeVal = arg.GlobalRoot.SelectLargerNumType(args[0].TypeVal, args[1].TypeVal, tok.Data.LiniaKodu, arg.Errors);                                
                                // A zero divisor is caught before dividing, so no
                                // DivideByZeroException is raised. It is reported with Status 1 at
                                // the line of the first operand rather than the operator.
                                if (b == 0)
                                {
                                    Status = 1;
                                    return arg.Errors.ReportError(tok.Nodes[0].Data.LiniaKodu, Messages.Parser_E11C);
                                }
                                c = a / b;
                                ValType.Value = c.ToString();
                                break;
                            }
                            else
                            {
                                // Once either operand is real, both go through ParseFloat,
                                // including an integer operand.
                                Double a, b, c;
                                if (!ParseFloat(args[0].Value, out a, arg.GlobalRoot))
                                {
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2, args[0].Value));                                    
                                }
                                if (!ParseFloat(args[1].Value, out b, arg.GlobalRoot))
                                {
                                    return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(TmpRErrStrConv2, args[1].Value));                                    
                                }
                                // The comparison with zero also matches a negative zero, so 1.0 /
                                // -0.0 is reported as division by zero instead of producing an
                                // infinity.
                                if (b == 0)
                                {
                                    Status = 1;
                                    return arg.Errors.ReportError(tok.Nodes[0].Data.LiniaKodu, Messages.Parser_E11C);
                                }
                                c = a / b;
                                ValType.TypeVal = arg.GlobalRoot.SelectLargerNumType(args[0].TypeVal, args[1].TypeVal, tok.Data.LiniaKodu, arg.Errors);                                
                                ValType.Value = c.ToString(STUtils.getSTDecimalFormatter());
                                break;
                            }
                        }
                        else
                        {
                            return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(TmpRErrStrBin, tok.Data.Tekst));                            
                        }
                        #endregion
                    // Multiplication takes two or more operands, multiplies them in a double
                    // accumulator whatever their type, and converts back to an integer only at the
                    // end. For example 3*4*5 runs sumd through 1 → 3 → 12 → 60.
                    case "*":  //>=2 inputs
                        #region Multiplication function
                        if (args.Length < 2)
                        {
                            return arg.Errors.ReportError(zm.fSrcLineOffset, string.Format(Messages.Parser_E118, tok.Data.Tekst));                            
                        }
                        ValType = new KeyValPair();
                        //We need to check if this operation can be done first!
                        Double sumd = 1;
                        // Each operand is checked and parsed before it is multiplied in, so the
                        // first non-numeric or unparsable operand stops the loop with an error.
                        foreach (KeyValPair ArgType in args)
                        {
                            CategoryType tmpcat = arg.GlobalRoot.GetCategoryType(ArgType.TypeVal);
                            if (!STUtils.IsNumType(tmpcat))
                            {
                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrBin, tok.Data.Tekst));                                
                            }
                            else
                            {
                                if (STUtils.IsIntType(tmpcat))
                                {
                                    long templ;
                                    if (!ParseLInt(ArgType.Value, out templ, arg.GlobalRoot))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv, ArgType.Value));
                                    }
                                    sumd *= templ;
                                }
                                else
                                {
                                    double tempd;
                                    if (!ParseFloat(ArgType.Value,out tempd , arg.GlobalRoot))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2, ArgType.Value));
                                    }
                                    sumd *= tempd;
                                }
                            }
                            // The result type is built up pairwise: the first operand's type
                            // starts it, and each later operand is merged through
                            // SelectLargerNumType.
                            if (ValType.TypeVal == null)
                            {
                                ValType.TypeVal = ArgType.TypeVal;
                            }
                            else
                            {
                                ValType.TypeVal = arg.GlobalRoot.SelectLargerNumType(ValType.TypeVal, ArgType.TypeVal, tok.Data.LiniaKodu, arg.Errors);                                
                            }
                        }
                        // The output form follows the category of the final merged type, not
                        // whether a real operand was seen. An integer result is truncated toward
                        // zero by the cast to long.
                        if (STUtils.IsIntType(arg.GlobalRoot.GetCategoryType(ValType.TypeVal)))
                        {
                            //Its a integer
                            ValType.Value = ((long)sumd).ToString();
                            break;
                        }
                        else
                        {
                            //Its a floating point number
                            ValType.Value = sumd.ToString(STUtils.getSTDecimalFormatter());
                            break;
                        }
                        #endregion
                    // Subtraction covers unary negation with one operand and binary subtraction
                    // with two. Any other count is reported at the end of this case.
                    case "-":    //1 or 2 numeric inputs
                        #region Subtract
                        if (args.Length == 1)//Negation
                        {
                            // If the operator was flagged by GetValidOper, its single-operand form
                            // is rejected as a wrong argument count.
                            if (HasError)
                            {
                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));
                            }
                            CategoryType tmpcat = arg.GlobalRoot.GetCategoryType(args[0].TypeVal);
                            if (!STUtils.IsNumType(tmpcat))
                            {
                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrBin, tok.Data.Tekst));
                            }
                            else
                            {
								if (STUtils.IsIntType(tmpcat))
								{
									ValType = new KeyValPair();
									ValType.TypeVal = args[0].TypeVal;
									// For the signed INT category the value is parsed as an int
									// and negated, so 5 becomes -5. The operand's type is kept.
									if (tmpcat == CategoryType.ctINTType)
									{
										int tmpInt;
										if (!ParseInt(args[0].Value, out tmpInt, arg.GlobalRoot))
										{
											return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv, args[0].Value));
										}
										tmpInt = -tmpInt;
										ValType.Value = tmpInt.ToString();
										break;
									}
									// Any other integer category triggers a warning. The value is
									// then negated within the operand's allocation size.
									arg.Errors.ReportWarning(zm.fSrcLineOffset, Messages.Parser_W036);
									int tmpint;
									if (!ParseInt(args[0].Value, out tmpint, arg.GlobalRoot))
									{
										return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv, args[0].Value));
									}
									// With 1 byte, 5 becomes (byte)-5 = 251. With 2 bytes, 5
									// becomes 65531. With 4 bytes the uint negation yields a long,
									// which is cast back to int, so 5 becomes -5. For any other
									// size a second warning is reported and the parsed value is
									// kept without negation.
									switch (args[0].TypeVal.fAllocSize)
									{
										case 1: tmpint = (byte)-((byte)tmpint); break;
										case 2: tmpint = (ushort)-((ushort)tmpint); break;
										case 4: tmpint = (int)-((uint)tmpint); break;
										default:
											arg.Errors.ReportWarning(tok.Data.LiniaKodu,
												Messages.Parser_W037);
											break;
									}
									ValType.Value = tmpint.ToString();
									break;
								} else {
                                    // A real operand is negated as a double and reformatted,
                                    // keeping its original type.
                                    Double d1;
                                    if (!ParseFloat(args[0].Value, out d1 ,arg.GlobalRoot))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2, args[0].Value));
                                    }
                                    d1 = -d1;
                                    ValType = new KeyValPair(d1.ToString(STUtils.getSTDecimalFormatter()), args[0].TypeVal);                                    
                                    break;
                                }
                            }
                        }
                        else if (args.Length == 2)//2 inputs
                        {
                            // For binary subtraction the operands are handled as for division:
                            // all-integer in longs, otherwise in doubles. In both cases the result
                            // type comes from SelectLargerNumType.
                            ValType = new KeyValPair();                            

                            CategoryType subCat1 = arg.GlobalRoot.GetCategoryType(args[0].TypeVal);
                            CategoryType subCat2 = arg.GlobalRoot.GetCategoryType(args[1].TypeVal);
                            
                            if (STUtils.IsNumType(subCat1) && STUtils.IsNumType(subCat2))
                            {
                                if (STUtils.IsIntType(subCat1) && STUtils.IsIntType(subCat2))
                                {
                                    long a, b, c;
                                    if (!ParseLInt(args[0].Value, out a, arg.GlobalRoot))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv, args[0].Value));
                                    }                                    
                                    if (!ParseLInt(args[1].Value, out b, arg.GlobalRoot))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv, args[1].Value));
                                    }
                                    ValType.TypeVal = arg.GlobalRoot.SelectLargerNumType(args[0].TypeVal, args[1].TypeVal, tok.Data.LiniaKodu, arg.Errors);                                    
                                    // For example 10 - 3 with two integer operands gives 7, typed
                                    // as the larger of the two integer types.
                                    c = a - b;
                                    ValType.Value = c.ToString();
                                    break;
                                }
                                else
                                {
                                    // With at least one real operand, both are parsed by
                                    // ParseFloat and the difference is formatted as a real.
                                    double a, b, c;
                                    if (!ParseFloat(args[0].Value, out a, arg.GlobalRoot))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2, args[0].Value));                                        
                                    }
                                    if (!ParseFloat(args[1].Value, out b, arg.GlobalRoot))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2, args[1].Value));                                        
                                    }
                                    c = a - b;
                                    ValType.TypeVal = arg.GlobalRoot.SelectLargerNumType(args[0].TypeVal, args[1].TypeVal, tok.Data.LiniaKodu, arg.Errors);                                    
                                    ValType.Value = c.ToString(STUtils.getSTDecimalFormatter());
                                    break;
                                }
                            }
                            else
                            {
                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrBin, tok.Data.Tekst));
                            }
                        }
                        else
                        {
                            return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));
                        }                        
                        #endregion
                    // Addition takes one or more numeric operands, or two or more strings, which
                    // are concatenated.
                    case "+":  //>=1 inputs, numbers or strings
                        #region Addition function
                        switch (args.Length)
                        {
                            case 0:
                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));                                
                            // Unary plus returns the operand's own pair unchanged after the
                            // HasError check. No type check is made in this branch.
                            case 1:
                                if (HasError)
                                {
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));
                                }
                                ValType = args[0];
                                //The value will not be altered, so we dont have to do any conversion
                                return true;
                            default:
 #region Addition
                                ValType = new KeyValPair();

                                #region Prepare the accumulator
                                // Three accumulators cover the three kinds of result. sumL
                                // collects integers until a real appears, sumD collects reals and
                                // any integer total carried over, and sumStr collects string
                                // contents without their quotes.
                                double sumD = 0;
                                long sumL = 0;
                                StringBuilder sumStr = new StringBuilder();

                                //We need to check if this operation can be done first!
								CategoryType sumCat = CategoryType.ctUnknownType;
                                // The operands are visited in order. The first one fixes sumCat,
                                // and each later operand must fit that category, except that an
                                // integer sum can turn into a real sum.
                                foreach (KeyValPair ArgType in args)
                                {
                                    CategoryType tmpcat = arg.GlobalRoot.GetCategoryType(ArgType.TypeVal);

									// Only the first operand sets sumCat, and it must be numeric
									// or STRING. Later operands are checked against that category
									// in the switch below.
									if (sumCat == CategoryType.ctUnknownType) {
										if (!STUtils.IsNumType(tmpcat) && tmpcat != CategoryType.ctSTRINGType){
											return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrBin, tok.Data.Tekst));
										}
										sumCat = tmpcat;
									}
									switch (sumCat) {
										case CategoryType.ctREALType:
											if (!STUtils.IsNumType(tmpcat)){
												return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrBin, tok.Data.Tekst));
											}
											double tmpr;
											if (!ParseFloat(ArgType.Value, out tmpr, arg.GlobalRoot)){
												return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2, ArgType.Value));
											}
											sumD += tmpr;
											break;
										// For example 1 + 2 + 0.5: sumL goes 1 → 3; the real
										// operand then moves the total into sumD (0 + 3 + 0.5 =
										// 3.5), clears sumL and switches sumCat to REAL, so later
										// operands go through the real branch.
										case CategoryType.ctINTType:
										case CategoryType.ctUINTType:
											if (!STUtils.IsNumType(tmpcat)) {
												return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrBin, tok.Data.Tekst));
											}
											if (STUtils.IsIntType(tmpcat)){
												long tmpl;
												if (!ParseLInt(ArgType.Value, out tmpl, arg.GlobalRoot)){
													return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv, ArgType.Value));
												}
												sumL += tmpl;
											} else {
												double tmpd;
												if (!ParseFloat(ArgType.Value, out tmpd, arg.GlobalRoot)) {
													return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2,
														ArgType.Value));
												}
												sumD += sumL + tmpd;
												sumL = 0;
												sumCat = CategoryType.ctREALType;
											}
											break;
										// Once the sum is a string, every operand must be a
										// string. One character is stripped from each end of each
										// value before appending. For example 'ab' + 'c' collects
										// abc, which is re-quoted below.
										case CategoryType.ctSTRINGType:
											if (tmpcat != CategoryType.ctSTRINGType) {
												return arg.Errors.ReportError(tok.Data.LiniaKodu, Messages.Parser_E29E);
											}
											sumStr.Append(ArgType.Value, 1, ArgType.Value.Length - 2); //consume the lead and trail '
											break;
										// A first operand whose category is numeric but neither
										// INT, UINT nor REAL ends here with an error.
										default:
											return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrBin, tok.Data.Tekst));										
									}

                                    //We need to get the largest type
                                    if (STUtils.IsNumType(tmpcat))
                                    {
                                        // Numeric operands merge the result type through
                                        // SelectLargerNumType. String operands merge it through
                                        // SelectLargerStringType, starting from the first
                                        // operand's type.
                                        if (ValType.TypeVal == null)
                                        {
                                            ValType.TypeVal = ArgType.TypeVal;
                                        }
                                        else
                                        {
                                            ValType.TypeVal = arg.GlobalRoot.SelectLargerNumType(ValType.TypeVal, ArgType.TypeVal, tok.Data.LiniaKodu, arg.Errors);
                                        }
                                    }
                                    else //string
                                    {
                                        if (ValType.TypeVal == null)
                                        {
                                            ValType.TypeVal = ArgType.TypeVal;
                                        }
                                        else
                                        {
                                            ValType.TypeVal = arg.GlobalRoot.SelectLargerStringType(ValType.TypeVal, ArgType.TypeVal, tok.Data.LiniaKodu, arg.Errors);
                                        }
                                    }
                                }
                                #endregion
                                // The output form follows sumCat, so an integer sum that switched
                                // to real is printed as a real, whatever integer type the merged
                                // TypeVal holds.
                                switch (sumCat)
                                {
                                    case CategoryType.ctINTType:
                                    case CategoryType.ctUINTType:
                                        //Its a integer
                                        ValType.Value = sumL.ToString();
                                        break;
                                    case CategoryType.ctREALType:
                                        //Its a floating point number
                                        ValType.Value = sumD.ToString(STUtils.getSTDecimalFormatter());
                                        break;
                                    // The Wide flag of the merged string type decides the quoting.
                                    // A wide result gets double quotes and the global WSTRING
                                    // type; otherwise it gets single quotes and the global STRING
                                    // type. Either way this replaces the type merged in the loop.
                                    case CategoryType.ctSTRINGType:
                                        //Its a STRING or WSTRING
                                        if (((STBIStringType)ValType.TypeVal).stFlags.HasBitSet(STStringTypeFlags.Wide))
                                        {
                                            //if its a wide, make it wide
                                            sumStr.Insert(0, '\"');
                                            sumStr.Append('\"');
                                            ValType.TypeVal = arg.GlobalRoot.QueryGlobalNameType("WSTRING", out temp, STTypeCat.tcStringType) as STAbstractType;                                            
                                        }
                                        else
                                        {
                                            sumStr.Insert(0, '\'');
                                            sumStr.Append('\'');
                                            ValType.TypeVal = arg.GlobalRoot.QueryGlobalNameType("STRING", out temp, STTypeCat.tcStringType) as STAbstractType;                                            
                                        }
                                        ValType.Value = sumStr.ToString();
                                        break;
                                }
                                break;
#endregion
                        }                        
                        #endregion
                        // This break leaves the addition case after its inner switch over the
                        // operand count.
                        break;
                    // Bitwise AND takes one or more numeric operands. The accumulator starts with
                    // every bit set, so the first operand comes through unchanged. For example 12
                    // & 10 through the integer path gives 12, then 12 & 10 = 8.
                    case "&":   //>=2 inputs -> same constraints as add
                        #region And
                        switch (args.Length)
                        {
                            case 0:
                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));                                
                            case 1:
                                if (HasError)
                                {
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));
                                }
                                ValType = args[0];
                                return true;
                            default:
                                ValType = new KeyValPair();
                                UInt64 AccumulatorU = UInt64.MaxValue;
                                
                                foreach (KeyValPair ArgType in args)
                                {
                                    CategoryType tmpcat = arg.GlobalRoot.GetCategoryType(ArgType.TypeVal);
                                    if (!STUtils.IsNumType(tmpcat))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrBin, tok.Data.Tekst));
                                    }
                                    // Each operand is tried as a boolean first, and only if that
                                    // fails is it parsed as a long. The boolean result is cast to
                                    // uint, which widens with zeros, so ANDing it clears the upper
                                    // 32 bits of the accumulator.
                                    if (ParseBool(ArgType.Value, out temp, arg.GlobalRoot))
                                    {
                                        AccumulatorU &= (uint)temp;
                                    }
                                    else
                                    {
                                        long TmpLAcc, TmpL;
                                        // The unsigned accumulator is reinterpreted as a long for
                                        // the AND and back again. The bit pattern is kept, but the
                                        // final text is unsigned, so -1 & -1 through the integer
                                        // path prints 18446744073709551615.
                                        TmpLAcc = (long)AccumulatorU;

                                        if (!ParseLInt(ArgType.Value, out TmpL , arg.GlobalRoot))
                                        {
                                            return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2, ArgType.Value));
                                        }
                                        TmpLAcc &= TmpL;
                                        AccumulatorU = (ulong)TmpLAcc;
                                    }

                                    //Need to change the type (this allows short promotion)
                                    if (ValType.TypeVal == null)
                                    {
                                        ValType.TypeVal = ArgType.TypeVal;
                                    }
                                    else
                                    {
                                        ValType.TypeVal = arg.GlobalRoot.SelectLargerNumType(ValType.TypeVal, ArgType.TypeVal, tok.Data.LiniaKodu, arg.Errors);
                                    }
                                }
                                ValType.Value = AccumulatorU.ToString();
                                break;
                        }                        
                        #endregion
                        break;
                    // Bitwise OR uses the same shape as AND, but the accumulator starts at zero so
                    // that the first operand comes through unchanged. For example 12 OR 3 through
                    // the integer path gives 15.
                    case "OR":   //>=2 inputs -> same constraints as add
                        #region Or
                        switch (args.Length)
                        {
                            case 0:
                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));                                
                            case 1:
                                if (HasError)
                                {
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));
                                }
                                ValType = args[0];
                                return true;
                            default:
                                ValType = new KeyValPair();
                                UInt64 AccumulatorO = 0;
                                
                                foreach (KeyValPair ArgType in args)
                                {
                                    CategoryType tmpcat = arg.GlobalRoot.GetCategoryType(ArgType.TypeVal);
                                    if (!STUtils.IsNumType(tmpcat))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrBin, tok.Data.Tekst));
                                    }
                                    // A boolean-parsed operand is ORed in after its uint cast. An
                                    // integer operand is ORed through the long reinterpretation,
                                    // and the result is printed unsigned, as in AND.
                                    if (ParseBool(ArgType.Value, out temp , arg.GlobalRoot))
                                    {
                                        AccumulatorO |= (uint)temp;
                                    }
                                    else
                                    {
                                        long TmpLAcc,TmpL;
                                        TmpLAcc = (long)AccumulatorO;
                                        if (!ParseLInt(ArgType.Value, out TmpL, arg.GlobalRoot))
                                        {
                                            return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2, ArgType.Value));
                                        }
                                        TmpLAcc |= TmpL;
                                        AccumulatorO = (ulong)TmpLAcc;
                                    }

                                    //Need to change the type (this allows short promotion)
                                    if (ValType.TypeVal == null)
                                    {
                                        ValType.TypeVal = ArgType.TypeVal;
                                    }
                                    else
                                    {
                                        ValType.TypeVal = arg.GlobalRoot.SelectLargerNumType(ValType.TypeVal, ArgType.TypeVal, tok.Data.LiniaKodu, arg.Errors);
                                    }
                                }
                                ValType.Value = AccumulatorO.ToString();
                                break;
                        }                        
                        #endregion
                        break;
                    // Exclusive OR also starts from zero. For example 12 XOR 10 through the
                    // integer path gives 6, since only bits 4 and 2 differ.
                    case "XOR":   //>=2 inputs -> same constraints as add
                        #region XOr
                        switch (args.Length)
                        {
                            case 0:
                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));                                
                            case 1:
                                if (HasError)
                                {
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));
                                }
                                ValType = args[0];
                                return true;
                            default:
                                ValType = new KeyValPair();
                                UInt64 AccumulatorX = 0;
                                foreach (KeyValPair ArgType in args)
                                {
                                    CategoryType tmpcat = arg.GlobalRoot.GetCategoryType(ArgType.TypeVal);
                                    if (!STUtils.IsNumType(tmpcat))
                                    {
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrBin, tok.Data.Tekst));
                                    }
                                    // Boolean and integer operands are combined exactly as in OR,
                                    // using ^ in place of |.
                                    if (ParseBool(ArgType.Value, out temp , arg.GlobalRoot))
                                    {
                                        AccumulatorX ^= (uint)temp;
                                    }
                                    else
                                    {
                                        long TmpLAcc, TmpL;
                                        TmpLAcc = (long)AccumulatorX;
                                        if (!ParseLInt(ArgType.Value, out TmpL,arg.GlobalRoot))
                                        {
                                            return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2, ArgType.Value));
                                        }
                                        TmpLAcc ^= TmpL;
                                        AccumulatorX = (ulong)TmpLAcc;
                                    }

                                    //Need to change the type (this allows short promotion)
                                    if (ValType.TypeVal == null)
                                    {
                                        ValType.TypeVal = ArgType.TypeVal;
                                    }
                                    else
                                    {
                                        ValType.TypeVal = arg.GlobalRoot.SelectLargerNumType(ValType.TypeVal, ArgType.TypeVal, tok.Data.LiniaKodu, arg.Errors);
                                    }
                                }
                                ValType.Value = AccumulatorX.ToString();
                                break;
                        }                        
                        #endregion
                        break;
                    // Array indexing takes exactly two operands: the array constant and the index.
                    // Too many and too few operands get different errors.
                    case "[]":    //2 input array
						{
							if (args.Length > 2) {
								return arg.Errors.ReportError(tok.Data.LiniaKodu, Messages.Parser_E11D);
							}
							if (args.Length < 2) {
								return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));
							}
							//Crack open the indexer
							int index;
							// The index must parse as an int. A failure is reported with the
							// conversion message.
							if (!ParseInt(args[1].Value, out index, arg.GlobalRoot)) {
								return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2, args[1].Value));
							}
							// The array value is taken as comma-separated text, and only the first
							// dimension's bounds are used. For ARRAY[1..3] with value 10,20,30,
							// index 2 becomes 2 - 1 = 1 and selects 20.
							STArrayType curArray = args[0].TypeVal as STArrayType;
							string[] Elements = args[0].Value.Split(',');
							// The index is rebased to zero so it can select from the split
							// elements. The range check compares it against the number of elements
							// actually present, not against the declared upper bound.
							index -= curArray.Levels[0].LowBoundAsInt;
							//See if the index is outside the range of elements
							if (index < 0 || index >= Elements.Length) {
								//The index is reported in the array's own bounds
								return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E11E, index + curArray.Levels[0].LowBoundAsInt, curArray.TypeOfAsString,
									curArray.Levels[0].LowBoundAsInt, curArray.Levels[0].UprBoundAsInt));
							}
							// The selected element text is returned as is, typed with the array's
							// element type.
							ValType = new KeyValPair(Elements[index].ToString(), curArray.TypeOf);
							break;                        
						}
                    // ROUND takes exactly one numeric operand. Every error here sets Status to 1.
                    case "ROUND":  //1 input
                        #region Round
                        switch (args.Length)
                        {
                            case 1:     //rounding
                                //This function will always return a integer from a real
                                CategoryType tmpcat = arg.GlobalRoot.GetCategoryType(args[0].TypeVal);
                                if (STUtils.IsNumType(tmpcat))
                                {
                                    // An integer operand is already whole, so its pair is returned
                                    // unchanged.
                                    if (STUtils.IsIntType(tmpcat))
                                    {
                                        ValType = args[0];
                                        return true;
                                    }
									//This cast will always be a real number
									double tempd;
									if (!ParseFloat(args[0].Value, out tempd, arg.GlobalRoot))
									{
										Status = 1;
                                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrConv2, args[0].Value));
                                    }
                                    // Math.Round without a midpoint mode rounds halves to the even
                                    // neighbour, so 2.5 gives 2 and 3.5 gives 4.
                                    tempd = Math.Round(tempd);
                                    string OutRBIWE;
                                    // The result type depends on the operand's qualified type
                                    // name: $DEFAULT.LREAL rounds to $DEFAULT.LINT, and any other
                                    // real rounds to $DEFAULT.DINT.
                                    if (args[0].TypeVal.PNazwa.Equals("$DEFAULT.LREAL", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        OutRBIWE = "$DEFAULT.LINT";
                                    }
                                    else
                                    {
                                        OutRBIWE = "$DEFAULT.DINT";
                                    }
                                    // The child's pair is updated in place with the integer type
                                    // and value and returned as the result.
                                    args[0].TypeVal = arg.GlobalRoot.QueryGlobalNameType(OutRBIWE, out temp, STTypeCat.tcBuildInType) as STAbstractType;                                    
                                    if (args[0].TypeVal == null)
                                    {
                                        Status = 1;
                                        return arg.Errors.ReportStandardError(tok.Data.LiniaKodu, STStandardErrors.ObjNotFound, OutRBIWE);
                                    }
                                    args[0].Value = ((long)tempd).ToString();
                                    ValType = args[0];
                                }
                                else
                                {
                                    Status = 1;
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(TmpRErrStrBin, tok.Data.Tekst));
                                }
                                break;
                            default:
                                Status = 1;
                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));                                
                        }                        
                        #endregion
                        break;
                    // Comparisons take exactly two operands. The result is always the global BOOL
                    // type with the text TRUE or FALSE.
                    case "=":
                    case "<>":
                    case ">":
                    case ">=":
                    case "<=":
                    case "<":
                        #region Math functions that allow {num,num,bool,bool};
                        if (args.Length != 2)
                        {
                            return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));
                        }
                        else
                        {
                            ValType = new KeyValPair();
                            ValType.TypeVal = arg.GlobalRoot.QueryGlobalNameType("BOOL",out temp , STTypeCat.tcBuildInType) as STAbstractType;                                                        
                            CategoryType curFunctionCat1 = arg.GlobalRoot.GetCategoryType(args[0].TypeVal);
                            CategoryType curFunctionCat2 = arg.GlobalRoot.GetCategoryType(args[1].TypeVal);
                            bool OutBool = false;
                            // The first operand's category is examined first; for each first
                            // category only certain second categories are accepted.
                            switch (curFunctionCat1)
                            {
                                case CategoryType.ctUINTType:
                                case CategoryType.ctINTType:
                                    // Two operands are compared as booleans only when the first is
                                    // in the UINT category and both have exactly the
                                    // default-namespace BOOL type name. Otherwise integer operands
                                    // fall through to the integer and real branches below.
                                    string tmpstr = MakeNamespaceIdent(fDefNamespace, "BOOL");
                                    if (curFunctionCat1 == CategoryType.ctUINTType &&
                                        args[0].TypeVal.PNazwa == tmpstr &&
                                        args[1].TypeVal.PNazwa == tmpstr) //Boolean
                                    {
                                        int a, b;
                                        if (!ParseBool(args[0].Value, out a, arg.GlobalRoot))
                                        {
                                            return arg.Errors.ReportError(tok.Data.LiniaKodu, TmpRErrStrConv);                                             
                                        }
                                        if (!ParseBool(args[1].Value, out b, arg.GlobalRoot))
                                        {
                                            return arg.Errors.ReportError(tok.Data.LiniaKodu, TmpRErrStrConv);                                             
                                        }
                                        // Equality and inequality compare truthiness (zero versus
                                        // non-zero), while the ordering operators compare the
                                        // parsed values directly.
                                        bool a1 = (a != 0);
                                        bool b1 = (b != 0);
                                        switch (curOp)
                                        {
                                            case "=":
                                                OutBool = (a1 == b1);
                                                break;
                                            case "<>":
                                                OutBool = (a1 != b1);
                                                break;
                                            case "<":
                                                OutBool = (a < b);
                                                break;
                                            case "<=":
                                                OutBool = (a <= b);
                                                break;
                                            case ">":
                                                OutBool = (a > b);
                                                break;
                                            case ">=":
                                                OutBool = (a >= b);
                                                break;
                                            default:
                                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E2A0, curOp));                                                
                                        }
                                        // bool.ToString yields True or False, and upper-casing
                                        // turns that into the ST spellings TRUE and FALSE.
                                        ValType.Value = OutBool.ToString().ToUpper();
                                        break;
                                    }
                                    // An integer first operand with an integer or unsigned second
                                    // operand is compared as two longs. For example 3 < 5 gives
                                    // TRUE.
                                    if (curFunctionCat2 == CategoryType.ctINTType || curFunctionCat2 == CategoryType.ctUINTType) //int
                                    {
                                        long a, b;
                                        if (!ParseLInt(args[0].Value, out a, arg.GlobalRoot))
                                        {
                                            return arg.Errors.ReportError(tok.Data.LiniaKodu, TmpRErrStrConv);                                             
                                        }
                                        if (!ParseLInt(args[1].Value, out b, arg.GlobalRoot))
                                        {
                                            return arg.Errors.ReportError(tok.Data.LiniaKodu, TmpRErrStrConv);                                             
                                        }
                                        switch (curOp)
                                        {
                                            case "=":
                                                OutBool = a == b;
                                                break;
                                            case "<>":
                                                OutBool = a != b;
                                                break;
                                            case "<":
                                                OutBool = a < b;
                                                break;
                                            case "<=":
                                                OutBool = a <= b;
                                                break;
                                            case ">":
                                                OutBool = a > b;
                                                break;
                                            case ">=":
                                                OutBool = a >= b;
                                                break;
                                            default:
                                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E2A0, curOp));                                                
                                        }
                                        ValType.Value = OutBool.ToString().ToUpper();
                                        break;
                                    }
                                    // An integer first operand with a real second operand is
                                    // compared in doubles, so 2 = 2.0 gives TRUE.
                                    if (curFunctionCat2 == CategoryType.ctREALType)//real
                                    {
                                        double a, b;
                                        if (!ParseFloat(args[0].Value, out a, arg.GlobalRoot))
                                        {
                                            return arg.Errors.ReportError(tok.Data.LiniaKodu, TmpRErrStrConv);                                             
                                        }
                                        if (!ParseFloat(args[1].Value, out b, arg.GlobalRoot))
                                        {
                                            return arg.Errors.ReportError(tok.Data.LiniaKodu, TmpRErrStrConv);                                             
                                        }
                                        switch (curOp)
                                        {
                                            case "=":
                                                OutBool = a == b;
                                                break;
                                            case "<>":
                                                OutBool = a != b;
                                                break;
                                            case "<":
                                                OutBool = a < b;
                                                break;
                                            case "<=":
                                                OutBool = a <= b;
                                                break;
                                            case ">":
                                                OutBool = a > b;
                                                break;
                                            case ">=":
                                                OutBool = a >= b;
                                                break;
                                            default:
                                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E2A0, curOp));                                                
                                        }
                                        ValType.Value = OutBool.ToString().ToUpper();
                                        break;
                                    }
                                    // Any other second category after an integer first operand is
                                    // rejected as an invalid combination.
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E29F, tok.Data.Tekst));

                                // A real first operand accepts a real, integer or unsigned second
                                // operand, and both are compared as doubles.
                                case CategoryType.ctREALType:
                                    if (curFunctionCat2 == CategoryType.ctREALType || curFunctionCat2 == CategoryType.ctINTType || curFunctionCat2 == CategoryType.ctUINTType) //Real
                                    {
                                        Double a, b;
                                        if (!ParseFloat(args[0].Value, out a, arg.GlobalRoot))
                                        {
                                            return arg.Errors.ReportError(tok.Data.LiniaKodu, TmpRErrStrConv);                                             
                                        }
                                        if (!ParseFloat(args[1].Value, out b, arg.GlobalRoot))
                                        {
                                            return arg.Errors.ReportError(tok.Data.LiniaKodu, TmpRErrStrConv);                                             
                                        }
                                        switch (curOp)
                                        {
                                            case "=":
                                                OutBool = a == b;
                                                break;
                                            case "<>":
                                                OutBool = a != b;
                                                break;
                                            case "<":
                                                OutBool = a < b;
                                                break;
                                            case "<=":
                                                OutBool = a <= b;
                                                break;
                                            case ">":
                                                OutBool = a > b;
                                                break;
                                            case ">=":
                                                OutBool = a >= b;
                                                break;
                                            default:
                                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E2A0, curOp));                                                
                                        }
                                        ValType.Value = OutBool.ToString().ToUpper();
                                        break;
                                    }
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E29F, tok.Data.Tekst));

                                // Strings are compared ordinally on their raw values, including
                                // the surrounding quote characters. For two values quoted the same
                                // way this orders them by content, so 'abc' < 'abd' gives TRUE.
                                case CategoryType.ctSTRINGType:
                                    if (curFunctionCat2 == CategoryType.ctSTRINGType) //String
                                    {
                                        switch (curOp)
                                        {
                                            case "=":
                                                OutBool = string.Compare(args[0].Value, args[1].Value, StringComparison.Ordinal) == 0;
                                                break;
                                            case "<>":
                                                OutBool = string.Compare(args[0].Value, args[1].Value, StringComparison.Ordinal) != 0;
                                                break;
                                            case "<":
                                                OutBool = string.Compare(args[0].Value, args[1].Value, StringComparison.Ordinal) < 0;
                                                break;
                                            case "<=":
                                                OutBool = string.Compare(args[0].Value, args[1].Value, StringComparison.Ordinal) <= 0;
                                                break;
                                            case ">":
                                                OutBool = string.Compare(args[0].Value, args[1].Value, StringComparison.Ordinal) > 0;
                                                break;
                                            case ">=":
                                                OutBool = string.Compare(args[0].Value, args[1].Value, StringComparison.Ordinal) >= 0;
                                                break;
                                            default:
                                                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E2A0, curOp));                                                
                                        }
                                        ValType.Value = OutBool.ToString().ToUpper();
                                        break;
                                    }
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E29F, tok.Data.Tekst));

                                // A first operand of any other category, or one with no comparison
                                // rules, is rejected.
                                default:
                                    return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E29F, tok.Data.Tekst));
                            }
                        }
                        #endregion
                        break;
                    // LEN takes exactly one string operand and returns an INT. The count is the
                    // raw text length minus the two quote characters, so 'abc' gives 3.
                    case "LEN":  //1 input   //NOTE: This will exclude all the single tick marks.                        
                        if (args.Length != 1)
                        {
                            return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E118, tok.Data.Tekst));
                        }
                        if (arg.GlobalRoot.GetCategoryType(args[0].TypeVal) != CategoryType.ctSTRINGType)
                        {
                            return arg.Errors.ReportError(tok.Data.LiniaKodu, Messages.Parser_E29E);
                        }
                        ValType = new KeyValPair();
                        ValType.TypeVal = arg.GlobalRoot.QueryGlobalNameType("INT", out temp , STTypeCat.tcBuildInType) as STAbstractType;                        
                        ValType.Value = (args[0].Value.Length - 2).ToString();
                        break;
                    // An operator string that matches none of the cases is reported as
                    // unsupported.
                    default:
                        return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E11F, tok.Data.Tekst));                        
                }
            }
            catch (Exception e)
            {
                // An exception from any operator sets Status to 1 and is reported with the
                // exception message and the node's text.
                Status = 1;
                return arg.Errors.ReportError(tok.Data.LiniaKodu, string.Format(Messages.Parser_E120, e.Message, tok.Data.Tekst));
            }
            // Every operator case that breaks out of the switch reaches this point with ValType
            // holding the computed value and type.
            return true;
        }
    }
}
