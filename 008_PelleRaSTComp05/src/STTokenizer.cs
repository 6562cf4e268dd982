/*
 * Splits IEC 61131-3 Structured Text or Instruction List source into a list of typed tokens. Each
 * token records its text, its start offset and the line it belongs to. Both tokenizers run one
 * pass over a char array. Each turn of the outer loop tries a fixed series of stages (whitespace,
 * numbers, words, operator runs, comments, delimiters, location descriptors, strings, dots, radix
 * or typed literals), and each stage starts where the one before stopped. Several stages rewrite
 * the previous token in place to extend it, so the order of the stages matters. Problems found
 * inside string constants are reported to Errors. The static helpers then post-process a finished
 * TokenList: they merge dotted names, strip comments and whitespace, and report invalid tokens.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace PelleRa.STComp05
{
	/// <summary>
	/// Holds the option bits and an error list shared by every tokenize call on one instance;
	/// nothing in this class clears Errors between calls, so messages accumulate.
	/// </summary>
	public class STTokenizer
	{
		/// <summary>
		/// Starts with no options set, so whitespace and comments are kept and only "//" style
		/// comments of the ST form stay disabled.
		/// </summary>
		public STTokenizer()
		{
			TokenizerOptions = 0;
			Errors = new LocationList( -1 );
		}

		/// <summary>
		/// Chains to the default constructor first, so Errors is always created before the options
		/// are overwritten.
		/// </summary>
		public STTokenizer( int TokOpts ) : this()
		{
			TokenizerOptions = TokOpts;
		}

		/// <summary>
		/// Option flags are independent bits to be OR-ed into TokenizerOptions, e.g.
		/// toIgnoreWhiteSpace | toIgnoreComments gives 0x06; each tokenizer tests them at the point
		/// of use.
		/// </summary>
		public const int toBackslashAsKeyword = 0x01;
		public const int toIgnoreWhiteSpace = 0x02; // toIgnoreWhiteSpace
		public const int toIgnoreComments = 0x04; // toIgnoreComments
		public const int toUseLRBracketsAsDelim = 0x08; // toUseLRBracketsAsDelim
		public const int toEnableCppCommentStyle = 0x10; // toEnableCppCommentStyle
		public const int toEnableNestedComments = 0x20; // toEnableNestedComments
		public const int toEnableParsingVCGBlocks = 0x40; // toEnableParsingVCGBlocks
		public const int toKeepIdentsInUpcase = 0x80; // toKeepIdentsInUpcase
		public const int toUseDINTAsDefaultINT = 0x100; // toUseDINTAsDefaultINT
		public const int toIgnoreSemicolonAtEnd = 0x200; // toIgnoreSemicolonAtEnd
		public const int toAllowNewLineInStringConstant = 0x400; // toAllowNewLineInStringConstant

		/// <summary>
		/// Read on every pass of the tokenizing loops, so changing it between calls changes how the
		/// next text is split.
		/// </summary>
		public int TokenizerOptions;
		/// <summary>
		/// Receives warnings for bad escape sequences and errors for line breaks inside string
		/// constants; the static TokenAcceptClass reports into a list passed by the caller instead.
		/// </summary>
		public LocationList Errors;

		/// <summary>
		/// Linear search that stops at the first match; an empty array always yields false.
		/// </summary>
		public static bool IsInArray( STTokenType tt, STTokenType[] arr )
		{
			bool Result = false;
			int i = 0;

			// The flag ends the loop early, so i stays on the matching index; only the bool is
			// returned.
			while( (i < arr.Length) && (! Result) )
			{
				if( arr[i] == tt )
				{
					Result = true;
				}
				else
				{
					i++;
				}
			}

			return Result;
		}

		/// <summary>
		/// Convenience form of IsPrevTokenTypeEx for callers that only need the yes/no answer.
		/// </summary>
		public static bool IsPrevTokenType( TokenList tt, int PosFrom, STTokenType[] reqTokenGrp, STTokenType[] ignoreTokGrp )
		{
			BasicToken tk;
			return IsPrevTokenTypeEx( tt, PosFrom, reqTokenGrp, ignoreTokGrp, out tk );
		}

		/// <summary>
		/// Walks backwards from PosFrom over tokens whose type is in ignoreTokGrp, then tests the
		/// first remaining token against reqTokenGrp. PosFrom must be below Lista.Count. If every
		/// token down to index 0 is ignorable, or PosFrom starts negative, it returns false and
		/// prevToken stays null.
		/// </summary>
		public static bool IsPrevTokenTypeEx( TokenList tt, int PosFrom, STTokenType[] reqTokenGrp, STTokenType[] ignoreTokGrp, out BasicToken prevToken )
		{
			prevToken = null;

			while( ( PosFrom >= 0 ) && ( IsInArray( tt.Lista[ PosFrom ].Typ, ignoreTokGrp ) ) ) PosFrom--;

			// prevToken is filled even when its type is not in reqTokenGrp, so callers can inspect
			// the blocking token.
			if( PosFrom >= 0 )
			{
				prevToken = tt.Lista[ PosFrom ];
				return IsInArray( prevToken.Typ, reqTokenGrp );
			}

			return false;
		}

		/// <summary>
		/// Reads the whole stream into memory and numbers lines from 1; StreamReader may still
		/// switch encoding if the stream starts with a byte order mark.
		/// </summary>
		public TokenList TokenizeSTStream( Stream iStream )
		{
			StreamReader sr = new StreamReader( iStream, Encoding.Default );
			string srContent = sr.ReadToEnd();
			return TokenizeSTStream( srContent.ToCharArray(), 1 );
		}

		/// <summary>
		/// The main ST tokenizer. LineOffset is the number of the first line of TextM and is
		/// advanced as newlines are consumed, so every token's LiniaKodu holds the line where it
		/// was recorded. The returned list also keeps a reference to TextM as SourceText.
		/// </summary>
		public TokenList TokenizeSTStream( char[] TextM, int LineOffset )
		{
			// Definicja obiektu wynikowego ale tez stosowanego jako bufor
			TokenList Tokeny = new TokenList();

			// Charakter tokenizera - specyficzny dla Structured Text
			// Tokenizacja pliku tekstowego
			Tokeny.SourceText = TextM;

			// Wskaznik na kolejne znaki
			int i = 0;
			int st = 0; // Argument pomocniczy
			bool ct = false; // Czy nastapilo przeniesienie tresci
			// Computed once, because a string constant that spans lines is checked character by
			// character further down.
			bool disallowNewLineInStConst = (TokenizerOptions & toAllowNewLineInStringConstant) == 0;

			// One builder is reused for every token and emptied after each use; any stage that
			// leaves text in it would leak that text into the next token.
			StringBuilder sb = new StringBuilder( 1 );
			BasicToken tx;

			while( i < TextM.Length )
			{
				// ct records whether any stage consumed input in this pass; the fallback at the
				// end relies on it to guarantee progress.
				ct = false;
				st = i;

				while( ( i < TextM.Length ) && ( STCharConsts.IsSpaceChar( TextM[ i ] ) ) ) i++;

				if( i - st > 0 )
				{
					sb.Append( TextM, st, i - st );
					tx = new BasicToken( sb.ToString(), STTokenType.ttWhiteSpace, st );
					tx.LiniaKodu = LineOffset;
					CalcLineOffset( tx.Tekst, ref LineOffset );
					// Line counting runs before the ignore check, so dropping whitespace tokens
					// does not shift the line numbers of later tokens.
					if( CPD_Objs.HasBitSet( TokenizerOptions, toIgnoreWhiteSpace ) == false ) Tokeny.Lista.Add( tx );
					sb.Remove( 0, sb.Length );
					ct = true;
				}

				st = i;

				// A number has to start with a digit here; a leading sign is handled in the
				// operator stage instead.
				if( ( i < TextM.Length ) && ( "0123456789".IndexOf( TextM[ i ] ) != -1 ) )
				{
					// b1 means an exponent letter was seen, b2 means a sign after the exponent was
					// taken, and b3 means a decimal point was taken.
					bool b1 = false;
					bool b2 = false;
					bool b3 = false;
					bool acc = true;

					// Characters are accepted until acc turns false. For example "1.5E+3" is
					// consumed whole, while in "1E5E" the second E stops the scan after "1E5".
					while( ( i < TextM.Length ) && ( acc ) && ( "0123456789eE.-+_".IndexOf( TextM[ i ] ) != -1 ) )
					{
						switch( TextM[ i ] )
						{
							case 'E':
							case 'e':
								if( b1 )
								{
									acc = false;
								}
								else
								{
									b1 = true;
								}
								break;

							// A sign is only part of the number directly after the first E or e,
							// and only once. In "2-1" the '-' ends the number "2" and is left for
							// the operator stage.
							case '-':
							case '+':
								if( b1 )
								{
									// The b1 check above guarantees an E was seen earlier, so i -
									// 1 is at least st and the index is in range.
									if( ( TextM[ i - 1 ] == 'E' ) || ( TextM[ i - 1 ] == 'e' ) )
									{
										if( b2 == false )
										{
											b2 = true;
											break;
										}
									}
								}
								acc = false;
								break;

							// A dot followed by another dot ends the number, so "1..10" gives "1"
							// here and the ".." range delimiter later in the same pass.
							case '.':
								if( ( i + 1 < TextM.Length ) && ( TextM[ i + 1 ] == '.' ) )
								{
									// Wykryto sekwencje definiujaca zakres
									acc = false; break;
								}

								// No dot is allowed after the exponent or after a first dot;
								// "1.2.3" stops before the second dot.
								if( b1 )
								{
									acc = false; break;
								}

								if( b3 )
								{
									acc = false; break;
								}

								b3 = true;
								break;
						}

						// On rejection i is not advanced, so the rejected character is left for
						// the following stages.
						if( acc ) i++;
					}

					// The digit run is handed to AddAutoDetect with its offset, current line and
					// options; the '.' and '#' stages below later read the last list entry to
					// extend it.
					if( i - st > 0 )
					{
						sb.Append( TextM, st, i - st );
						Tokeny.AddAutoDetect( sb.ToString(), st, LineOffset, TokenizerOptions );
						sb.Remove( 0, sb.Length );
						ct = true;
					}
				}

				// The word stage runs right after the number stage in the same pass, so in "12abc"
				// the digits and the letter run come out as two tokens.
				st = i;

				while( ( i < TextM.Length ) && ( STCharConsts.IsLetter( TextM[ i ] ) ) ) i++;

				if( i - st > 0 )
				{
					sb.Append( TextM, st, i - st );
					Tokeny.AddAutoDetect( sb.ToString(), st, LineOffset, TokenizerOptions );
					sb.Remove( 0, sb.Length );
					ct = true;
				}

				st = i;

				while( ( i < TextM.Length ) && ( STCharConsts.IsOpChar( TextM[ i ] ) ) ) i++;

				// Collects the longest run of operator characters and then decides whether it is a
				// known operator, a "//" comment, or a run that has to be cut back.
				if( i - st > 0 )
				{
					sb.Append( TextM, st, i - st );
					string Temp = sb.ToString();

					if( STCharConsts.IsOperator( Temp ) )
					{
						// Wykryto operator. Patrze na niego.
						if( ( Temp.Equals( "+" ) ) || ( Temp.Equals( "-" ) ) )
						{
							// To moze by liczba ??
							bool opkat = true;
	
							// A '+' or '-' directly followed by a digit other than '_' may start a
							// signed literal instead of being an operator.
							if( ( i < TextM.Length ) && ( STCharConsts.IsNumber( TextM[ i ] ) ) && ( TextM[ i ] != '_' ) )
							{
								// To na pewno jest liczba
								BasicToken PreTo = null;

								// The sign belongs to the number when nothing precedes it, or when
								// the nearest token that is not whitespace, a comment or a
								// directive is an operator, keyword or delimiter. For "x := -5"
								// the previous token is ":=", so "-5" becomes one token. For "a
								// -5" the previous token is an identifier, so '-' stays an
								// operator.
								if( ( Tokeny.Lista.Count == 0 ) || 
									STTokenizer.IsPrevTokenTypeEx( Tokeny, Tokeny.Lista.Count-1, new STTokenType[3] { STTokenType.ttOperator, STTokenType.ttKeyword, STTokenType.ttDelimiter }, new STTokenType[3] { STTokenType.ttWhiteSpace, STTokenType.ttComment, STTokenType.ttDirective }, out PreTo ) )
								{
									// A closing parenthesis ends an operand, so in "(a)-5" the
									// minus is kept as a binary operator.
									if( ( PreTo == null ) || ( PreTo.Typ != STTokenType.ttDelimiter ) || ( ! PreTo.Tekst.Equals( ")", StringComparison.Ordinal ) ) )
									{
										opkat = false;
										// Odczytaj liczbe do konca i zaladuj to do tokena
										i++;

										while( ( i < TextM.Length ) && ( STCharConsts.IsNumber( TextM[ i ] ) ) ) i++;

										// The builder is refilled from st, so the new text covers
										// the sign and every digit read by the loop above.
										sb.Remove( 0, sb.Length );
										sb.Append( TextM, st, i - st );
										Tokeny.AddAutoDetect( sb.ToString(), st, LineOffset, TokenizerOptions );
									}
								}
							}

							// When the sign was not merged, the operator is recorded at the start
							// of the run and the digits are picked up by the number stage on the
							// next pass.
							if( opkat )
							{
								BasicToken Tk = Tokeny.AddNewTokenType( Temp, STTokenType.ttOperator, st );
								Tk.LiniaKodu = LineOffset;
							}
						}
						else
						{
							BasicToken Tk = Tokeny.AddNewTokenType( Temp, STTokenType.ttOperator, st );
							Tk.LiniaKodu = LineOffset;
						}
					}
					else if( ( CPD_Objs.HasBitSet( TokenizerOptions, toEnableCppCommentStyle ) ) && ( Temp.StartsWith( "//", StringComparison.Ordinal ) ) )
					{
						// Normalny komnentarz - konczy sie koncem linii czyli albo znakiem konca linii
						// albo znakiem 0 ktory siedzi na koncu ciagu znakow
						sb.Remove( 0, sb.Length );
						// Scans to the end of the line and consumes the terminator, treating CR LF
						// as one terminator. A '\0' also ends the comment. The scan starts after
						// the whole operator run, so the run, including "//", becomes part of the
						// comment.
						int wsk = 1;
						while( ( i < TextM.Length ) && ( wsk > 0 ) )
						{
							switch( TextM[ i ] )
							{
								case '\n':
									wsk--;
									break;

								case '\0':
									wsk--;
									break;

								case '\r':
									if( ( i + 1 < TextM.Length ) && ( TextM[ i + 1 ] == '\n' ) ) i++;
									wsk--;
									break;
							}

							i++;
						}

						// The text includes the line terminator, so CalcLineOffset moves
						// LineOffset on to the next line even when the comment itself is
						// discarded.
						sb.Append( TextM, st, i - st );
						BasicToken CmntTok = new BasicToken( sb.ToString(), STTokenType.ttComment, st );
						CmntTok.LiniaKodu = LineOffset;
						CalcLineOffset( CmntTok.Tekst, ref LineOffset );
						if( ( CPD_Objs.HasBitSet( TokenizerOptions, toIgnoreComments ) ) == false ) Tokeny.Lista.Add( CmntTok );
					}
					else
					{
						// Bledny ciag operatorow. Cofnij aby go przekonwertowac na operatory
						do
						{
							// Shortens the run one character at a time until it is a known
							// operator. For a three-character run whose first two characters form
							// an operator, i ends on the third character, and that character is
							// scanned again on the next pass.
							i--;
							sb.Remove( sb.Length - 1, 1 );
							Temp = sb.ToString();
						}
						while( ( ! STCharConsts.IsOperator( Temp ) ) && ( ( i >= 0 ) && ( i > st ) ) );

						if( STCharConsts.IsOperator( Temp ) )
						{
							BasicToken op = Tokeny.AddNewTokenType( Temp, STTokenType.ttOperator, st );
							op.LiniaKodu = LineOffset;
						}
						else
						{
							// If no prefix is an operator, whatever is left is recorded as invalid
							// and left for TokenAcceptClass to report.
							BasicToken op = Tokeny.AddNewTokenType( Temp, STTokenType.ttInvalid, st );
							op.LiniaKodu = LineOffset;
							CalcLineOffset( op.Tekst, ref LineOffset );
						}
					}

					// Clearing here covers every branch above, including the comment branch, which
					// already emptied the builder before reading.
					sb.Remove( 0, sb.Length );
					ct = true;
				}

				// Najpierw komentarze i dyrektywy preprocesora
				st = i;

				// A while loop, so back-to-back comments such as "(* a *)(* b *)" are all consumed
				// in one pass.
				while( ( i + 1 < TextM.Length ) && 
					   ( TextM[ i ] == '(' ) && 
					   ( TextM[ i + 1 ] == '*' ) )
				{
					// The character after "(*" selects the token kind: '$' makes a directive, and
					// '@' makes a VCG block only when toEnableParsingVCGBlocks is set; otherwise
					// it is an ordinary comment.
					int directive = 0; // Zwykly komentarz
					i += 2;

					if( i < TextM.Length )
					{
						if( TextM[ i ] == '$' ) directive = 1; // To dyrektywa preprocesora
						if( ( TextM[ i ] == '@' ) &&
							( ( TokenizerOptions & toEnableParsingVCGBlocks ) != 0 ) ) directive = 2; // To blok VIS
					}

					int ncomnt = 1; // Bo jeden komentarz znaleziono

					// ncomnt counts open comments. Openers are counted only with
					// toEnableNestedComments, so without it "(* (* x *) y *)" ends at the first
					// "*)". An unterminated comment runs to the end of the text.
					while( ( i < TextM.Length ) && ( ncomnt > 0 ) )
					{
						if( ( CPD_Objs.HasBitSet( TokenizerOptions, toEnableNestedComments ) ) && ( i + 1 < TextM.Length ) && ( TextM[ i ] == '(' ) && ( TextM[ i + 1 ] == '*' ) ) ncomnt++;
						if( ( i + 1 < TextM.Length ) && ( TextM[ i ] == '*' ) && ( TextM[ i + 1 ] == ')' ) ) ncomnt--;
						i++;
					}

					// The loop leaves i on the closing ')'; this step moves past it so the token
					// text ends with "*)".
					if( i < TextM.Length ) i++;
					sb.Append( TextM, st, i - st );


					// Directive and VCG block tokens are recorded whatever toIgnoreComments says;
					// only case 0, the plain comment, is subject to that option.
					switch( directive )
					{
						case 1: // To jest dyrektywa
							BasicToken di = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttDirective, st );
							di.LiniaKodu = LineOffset;
							CalcLineOffset( di.Tekst, ref LineOffset );
							break;

						case 2: // To jest blok VIS
							BasicToken bc = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttVCBlock, st );
							bc.LiniaKodu = LineOffset;
							CalcLineOffset( bc.Tekst, ref LineOffset );
							break;

						default: // To jest komentarz
							BasicToken Cmt = new BasicToken( sb.ToString(), STTokenType.ttComment, st );
							Cmt.LiniaKodu = LineOffset;
							CalcLineOffset( Cmt.Tekst, ref LineOffset );
							if( ( CPD_Objs.HasBitSet( TokenizerOptions, toIgnoreComments ) ) == false ) Tokeny.Lista.Add( Cmt );
							break;
					}

					sb.Remove( 0, sb.Length );
					ct = true;
				}

				// The bracket checks run one after another, so a sequence such as ")]" is split
				// into two delimiters within the same pass.
				st = i; 

				// Potem separatory operatorow

				// Nawiasy ()
				if( ( i < TextM.Length ) && ( TextM[ i ] == '(' ) )
				{
					BasicToken bt = Tokeny.AddNewTokenType( "(", STTokenType.ttDelimiter, i );
					bt.LiniaKodu = LineOffset;
					i++;
					ct = true;
				}

				if( ( i < TextM.Length ) && ( TextM[ i ] == ')' ) )
				{
					BasicToken bt = Tokeny.AddNewTokenType( ")", STTokenType.ttDelimiter, i );
					bt.LiniaKodu = LineOffset;
					i++;
					ct = true;
				}

				// Nazwa tablicy i jej indeksy []
				if( ( i < TextM.Length ) && ( TextM[ i ] == '[' ) )
				{
					BasicToken bt = Tokeny.AddNewTokenType( "[", STTokenType.ttDelimiter, i );
					bt.LiniaKodu = LineOffset;
					i++;
					ct = true;
				}
				if( ( i < TextM.Length ) && ( TextM[ i ] == ']' ) )
				{
					BasicToken bt = Tokeny.AddNewTokenType( "]", STTokenType.ttDelimiter, i );
					bt.LiniaKodu = LineOffset;
					i++;
					ct = true;
				}

				// ';' and ',' are copied through the builder; the brackets above use literal
				// strings for the same effect.
				if( i < TextM.Length )
				{
					if( ( TextM[ i ] == ';' ) || ( TextM[ i ] == ',' ) )
					{
						sb.Append( TextM, i, 1 );
						BasicToken bt = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttDelimiter, i );
						bt.LiniaKodu = LineOffset;
						sb.Remove( 0, sb.Length );
						i++;
						ct = true;
					}
				}

				// Curly braces are delimiters only when toUseLRBracketsAsDelim is set; otherwise
				// they fall through to the invalid-character fallback.
				if( CPD_Objs.HasBitSet( TokenizerOptions, toUseLRBracketsAsDelim ) && ( i < TextM.Length ) )
				{
					if( ( TextM[ i ] == '{' ) || ( TextM[ i ] == '}' ) )
					{
						sb.Append( TextM, i, 1 );
						BasicToken br = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttDelimiter, i );
						br.LiniaKodu = LineOffset;
						sb.Remove( 0, sb.Length );
						i++;
						ct = true;
					}
				}

				// Probuj szukac opisu lokalizacji zmiennej - powinien konczyc sie znakiem bialym
				// Te opisy nie zaklocaja normalnego przeplywu syntaktycznego i sa tylko dodatkowymi
				// informacjami wiazacymi jakies zmienne z maszyna
				if( ( i < TextM.Length ) && ( TextM[ i ] == '%' ) )
				{
					// The location descriptor runs from '%' until STCharConsts.IsEndVarLocDesc
					// accepts a character, and it is always added to the list.
					st = i;

					i++;

					while( ( i < TextM.Length ) && ( ! STCharConsts.IsEndVarLocDesc( TextM[ i ] ) ) ) i++;

					if( i - st > 0 )
					{
						sb.Append( TextM, st, i - st );
						BasicToken di = new BasicToken( sb.ToString(), STTokenType.ttVarLocDesc, st );
						di.LiniaKodu = LineOffset;
						sb.Remove( 0, sb.Length );
						Tokeny.Lista.Add( di );

						ct = true;
					}

					st = i;
				}

				// Zgodnie ze standardem IEC 61131-3 istnieja w ST znaki ktore trzeba
				// wymieniac w stringach aby interpretowac je we wlasciwy sposob
				// Ponadto zdefiniowane sa sekwencje ESC ktore moga byc stosowane w
				// stalych znakowych i stalych lancuchowych
				// Zatem przy kazdym znaku 
				st = i;

				// The opening quote decides the result type: a single quote gives STRING and a
				// double quote gives WSTRING. The token text keeps both quote characters, with
				// escapes already decoded.
				if( ( i < TextM.Length ) && ( ( TextM[ i ] == '\'' ) || ( TextM[ i ] == '"' ) ) )
				{
					char endCh = TextM[ i ];
					sb.Append( endCh );
					i++;

					// Each doubled quote adds one quote character to the text, so a constant
					// written with '' inside it keeps a single quote.
					while( ( i + 1 < TextM.Length ) && ( TextM[ i ] == endCh ) && ( TextM[ i + 1 ] == endCh ) )
					{
						sb.Append( endCh );
						i += 2;
					}

					while( ( i < TextM.Length ) && ( TextM[ i ] != endCh ) )
					{
						char ch = TextM[ i ];

						// '$' starts an escape. $$ and $' or $" give the character itself, $L
						// gives LF, $N gives CR LF, $P gives form feed (12), $R gives CR, and $T
						// gives a tab. Any other pair is tried as two hex digits.
						if( ch == '$' ) // Omiin escapa
						{
							i++;
							char ch1 = '\0';
							if( i < TextM.Length ) ch1 = TextM[ i ];

							switch( ch1 )
							{
								case '$': sb.Append( ch1 ); break;
								case 'l': case 'L': sb.Append( '\n' ); break;
								case 'n': case 'N': sb.Append( "\r\n" ); break;
								case 'p': case 'P': sb.Append( (char)12 ); break;
								case 'r': case 'R': sb.Append( '\r' ); break;
								case 't': case 'T': sb.Append( '\t' ); break;
								case '\'': case '"': sb.Append( ch1 ); break;

								// i is moved onto the second character after '$'; on success the
								// shared i++ below steps past both hex digits.
								default:
									i++;
									char ch2 = '\0';
									if( i < TextM.Length ) ch2 = TextM[ i ];

									if( ( STUtils.IsHexChar( ch1 ) ) && ( STUtils.IsHexChar( ch2 ) ) )
									{
										sb.Append( STUtils.DCharToChar( ch1, ch2 ) );
									}
									else
									{
										// For an invalid escape such as "$G", the '$' is kept
										// literally and i is moved back to the '$'. The i++ below
										// then lands on 'G', which is read again as an ordinary
										// character.
										sb.Append( ch );
										i -= 2; if( i <= 0 ) i = 0;

										// The warning names both following characters when the
										// first one looked like a hex digit, and only the first
										// otherwise.
										if( STUtils.IsHexChar( ch1 ) )
										{
											Errors.ReportWarning( LineOffset, string.Format( Messages.Tokenizer_W001, ch, STUtils.NameAsciiChar( ch1 ), STUtils.NameAsciiChar( ch2 ) ) );
										}
										else
										{
											Errors.ReportWarning( LineOffset, string.Format( Messages.Tokenizer_W002, ch, STUtils.NameAsciiChar( ch1 ) ) );
										}
									}

									break;
							}
						}
						else
						{
							// A CR LF pair in the source becomes one '\n' in the constant and one
							// step of LineOffset; a bare CR is stored as CR.
							if( ch == '\r' ) // Koniec linii - ignoruj - CR lub CR+NL
							{
								if( ( i + 1 < TextM.Length ) && ( TextM[ i + 1 ] == '\n' ) )
								{
									i++;
									ch = '\n';
								}

								// LineOffset is advanced here rather than by CalcLineOffset on the
								// finished token, so escapes such as $N, which put CR LF into the
								// text, do not count as source lines.
								LineOffset++;

								// The error is tied to the line the break started on, hence
								// LineOffset - 1.
								if( disallowNewLineInStConst )
								{
									Errors.ReportError( LineOffset - 1, Messages.Tokenizer_E001 );
								}
								else
								{
									if( ( i + 1 < TextM.Length ) && ( TextM[ i + 1 ] == '\n' ) )
									{
										// Gdy nie rozdzielamy przejscia do nowej linii
										// oraz to co normalnie nazywamy ''(empty string)'' to przejscie do nowej linii
										// to potraktuj to jako nową linię w ciągu i odstepa
										i++;
										ch = '\n';
										sb.Append( '\r' );
									}
								}
							}
							else if( ch == '\n' ) // Koniec linii - ignoruj - CR lub CR+NL
							{
								LineOffset++;

								if( disallowNewLineInStConst )
								{
									Errors.ReportError( LineOffset - 1, Messages.Tokenizer_E001 );
								}
							}

							sb.Append( ch );
						}

						// After each character, doubled quotes are folded again, so only a single
						// endCh can end the loop.
						i++;

						while( ( i + 1 < TextM.Length ) && ( TextM[ i ] == endCh ) && ( TextM[ i + 1 ] == endCh ) )
						{
							sb.Append( endCh );
							i += 2;
						}
					}

					// This steps over the closing quote. If the text ended first, i moves past the
					// end and a closing quote is still appended to the token text.
					i++;
					sb.Append( endCh );

					BasicToken bts1 = new BasicToken( sb.ToString(), STTokenType.ttImmConstant, st );
					bts1.BuildInTypeName = ( endCh == '\'' ) ? "STRING" : "WSTRING";
					// LineOffset has already been advanced by any breaks inside the constant, so a
					// multi-line string is recorded on the line where it ends.
					bts1.LiniaKodu = LineOffset;
					Tokeny.Lista.Add( bts1 );
					sb.Remove( 0, sb.Length );
					ct = true;
				}

				// Przejrzyj liczby zmiennoprzecinkowe
				// Sprawdzam czy czasami liczba bez kropki poprzedza kropke ..
				if( ( i < TextM.Length ) && ( TextM[ i ] == '.' ) )
				{
					// To nie jest kropka ale zakres
					if( ( i + 1 < TextM.Length ) && ( TextM[ i + 1 ] == '.' ) )
					{
						// ".." is a range delimiter, as in ARRAY[1..10].
						BasicToken bd = Tokeny.AddNewTokenType( "..", STTokenType.ttDelimiter, i );
						bd.LiniaKodu = LineOffset;
						i += 2;
						ct = true;
					}
					else if( Tokeny.Lista.Count > 0 )
					{
						// A lone dot is interpreted by looking at the token just before it.
						BasicToken bt = Tokeny.Lista[ Tokeny.Lista.Count - 1 ];

						// When the previous token passes IsIntConst, it is widened into a real.
						// For example, if "-5" from the sign path is followed by ".25", the scan
						// restarts at the '-' and rewrites that token to "-5.25" with type REAL.
						if( bt.IsIntConst() )
						{
							bool doble = false;
							bool plmin = false;
							bool wceo = true;
							bool pastE = true;
							string doAkcept = "_1234567890eE-+";
							// This assumes the integer text ends immediately before the dot,
							// because st is derived only from the token's length.
							st = i - bt.Tekst.Length;
							i++; // bo kropka jest pominieta

							// A second E marks the literal invalid. A sign is accepted only after
							// an E and only once, so "1.5e-3" is accepted whole, while in "1.5-3"
							// the '-' ends the real.
							while( (i < TextM.Length) && (wceo) && (doAkcept.IndexOf(TextM[i]) >= 0) )
							{
								if( ( TextM[ i ] == 'E' ) || ( TextM[ i ] == 'e' ) )
								{
									if( doble )
									{
										wceo = false;
										pastE = false;
										break;
									}
									else
									{
										doble = true;
									}
								}

								if( ( TextM[ i ] == '-' ) || ( TextM[ i ] == '+' ) )
								{
									if( doble )
									{
										if( plmin )
										{
											wceo = false; break;
										}
										else
										{
											plmin = true;
										}
									}
									else
									{
										wceo = false; break;
									}
								}

								if( wceo ) i++;
							}

							if( i - st > 0 )
							{
								sb.Append( TextM, st, i - st );
								bt.Tekst = sb.ToString();
								sb.Remove( 0, sb.Length );

								// pastE becomes false only when a second exponent letter was
								// found; the text up to that letter still becomes the token, typed
								// ttInvalid.
								if( pastE == true )
								{
									bt.Typ = STTokenType.ttImmConstant;
									bt.BuildInTypeName = "REAL";
								}
								else
								{
									bt.Typ = STTokenType.ttInvalid;
								}

								ct = true;
							}

							st = i;
						}
						else
						{
							// After an identifier the dot is a member-access operator, which
							// MergeDotOperToIdent can later fold into a dotted name.
							if( bt.Typ == STTokenType.ttIdent )
							{
								sb.Append( TextM, i, 1 );
								BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttOperator, i );
								bd.LiniaKodu = LineOffset;
								sb.Remove( 0, sb.Length );
								i++;
								ct = true;
							}
							else if( bt.Typ == STTokenType.ttDelimiter )
							{
								// Przedtem moglo byc zamkniecie alokacji tablicy
								sb.Append( TextM, i, 1 );

								// A dot after ']' or ')' accesses a member of an indexed or
								// bracketed expression; after any other delimiter it is invalid.
								if( ( bt.Tekst.Equals( "]" ) ) || ( bt.Tekst.Equals( ")" ) ) )
								{
									BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttOperator, i );
									bd.LiniaKodu = LineOffset;
								}
								else
								{
									BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttInvalid, i );
									bd.LiniaKodu = LineOffset;
								}
								sb.Remove( 0, sb.Length );
								i++;
								ct = true;
							}
							else
							{
								sb.Append( TextM, i, 1 );
								BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttInvalid, i );
								bd.LiniaKodu = LineOffset;
								CalcLineOffset( bd.Tekst, ref LineOffset );
								sb.Remove( 0, sb.Length );
								i++;
								ct = true;
							}
						}
					}
					else
					{
						// A dot with no token before it cannot belong to anything and is recorded
						// as invalid.
						sb.Append( TextM, i, 1 );
						BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttInvalid, i );
						bd.LiniaKodu = LineOffset;
						CalcLineOffset( bd.Tekst, ref LineOffset );
						sb.Remove( 0, sb.Length );
						i++;
						ct = true;
					}
				}

				// Check for number with radix
				if( ( i < TextM.Length ) && ( TextM[ i ] == '#' ) )
				{
					// '#' either ends a radix prefix (16#FF) or separates a type name from its
					// value (T#5s), depending on the previous token.
					if( Tokeny.Lista.Count > 0 )
					{
						BasicToken bt = Tokeny.Lista[ Tokeny.Lista.Count - 1 ];

						if( bt.IsIntConst() )
						{
							StringBuilder acc = new StringBuilder();
							int n;

							// The prefix is parsed as a decimal base. Text that Convert.ToInt32
							// rejects, such as "1_0", gives base 0, and too large a value gives
							// int.MaxValue, which the clamp below turns into an error.
							try
							{
								n = Math.Abs( Convert.ToInt32( bt.Tekst ) );
							}
							catch( FormatException )
							{
								n = 0;
							}
							catch( OverflowException )
							{
								n = int.MaxValue;
							}

							bool wasErr = false;

							// Bases above 36 have no digit set and are clamped while still marking
							// the literal invalid.
							if( n > 36 )
							{
								n = 36;
								wasErr = true;
							}

							// Builds the accepted digit set. For base 16 that is
							// "0123456789AaBbCcDdEeFf" plus '_'; for base 2 it is "01_".
							for( int j = 0; j < n; j++ )
							{
								if( j > 9 )
								{
									acc.Append( Convert.ToChar( j - 10 + (int)'A' ) );
									acc.Append( Convert.ToChar( j - 10 + (int)'a' ) );
								}
								else
								{
									acc.Append( Convert.ToString( j ) );
								}
							}

							// With base 0 nothing is added, not even '_', so no digits are
							// accepted and the token becomes the prefix plus '#'.
							if( acc.Length > 0 )
							{
								acc.Append( '_' );
							}

							// The literal is rebuilt from the start of the prefix, so "16#FF"
							// replaces the earlier "16" token.
							st = i - bt.Tekst.Length;
							i++;

							string AccStr = acc.ToString();

							while( (i < TextM.Length) && (AccStr.IndexOf(TextM[i]) >= 0) ) i++;

							if( i - st > 0 )
							{
								sb.Append( TextM, st, i - st );
								bt.Tekst = sb.ToString();
								sb.Remove( 0, sb.Length );

								// A letter right after the accepted digits makes the whole literal
								// invalid, e.g. "8#19" stops at '9', which is not a letter, but
								// "16#FG" ends on 'G'. A trailing digit outside the base is left
								// to the next pass.
								if( ( wasErr ) || ( ( i < TextM.Length ) && ( STCharConsts.IsLetter( TextM[ i ] ) ) ) )
								{
									bt.Typ = STTokenType.ttInvalid;
								}
								else
								{
									bt.Typ = STTokenType.ttImmConstant;

									// Radix literals get DINT or INT according to
									// toUseDINTAsDefaultINT.
									if( ( TokenizerOptions & toUseDINTAsDefaultINT ) != 0 )
									{
										bt.BuildInTypeName = "DINT";
									}
									else
									{
										bt.BuildInTypeName = "INT";
									}
								}

								ct = true;
							}

							st = i;
						}
						else if( bt.Typ == STTokenType.ttIdent || ( bt.Typ == STTokenType.ttKeyword && STCharConsts.IsBasicBuildType( bt.Tekst ) ) )
						{
							// Typed literal: the type name is kept in BuildInTypeName, and the
							// token is extended to cover the '#' and the value that follows it.
							bt.BuildInTypeName = bt.Tekst;
							st = i - bt.Tekst.Length;
							i++;

							if( i < TextM.Length )
							{
								switch( TextM[ i ] )
								{
									// A quoted value is consumed through
									// STCharConsts.IsEndStringChar, which returns how many
									// characters to advance; 0 ends the loop, and the closing
									// quote is then skipped.
									case '\"': // byte string
										i++;

										int a1;
										do
										{
											a1 = i < TextM.Length ? STCharConsts.IsEndStringChar( TextM[ i ], i + 1 < TextM.Length ? TextM[ i + 1 ] : '\0', '\"' ) : 0;
											i += a1;
										}
										while( ( i < TextM.Length ) && ( a1 > 0 ) );

										if( i < TextM.Length ) i++;
										break;

									case '\'': // widestring
										i++;

										int a2;
										do
										{
											a2 = i < TextM.Length ? STCharConsts.IsEndStringChar( TextM[ i ], i + 1 < TextM.Length ? TextM[ i + 1 ] : '\0', '\'' ) : 0;
											i += a2;
										}
										while( ( i < TextM.Length ) && ( a2 > 0 ) );

										if( i < TextM.Length ) i++;
										break;

									// An unquoted value, such as the 5s in T#5s, runs until
									// STCharConsts.IsEndConstChar accepts a character.
									default:

										while( ( i < TextM.Length ) && ( ! STCharConsts.IsEndConstChar( TextM[ i ] ) ) ) i++;

										break;
								}
							}

							// The rebuilt token, e.g. "T#5s", becomes an immediate constant whose
							// BuildInTypeName is the prefix text.
							if( i - st > 0 )
							{
								sb.Append( TextM, st, i - st );
								bt.Tekst = sb.ToString();
								sb.Remove( 0, sb.Length );
								bt.Typ = STTokenType.ttImmConstant;
								ct = true;
							}

							st = i;
						}
						else
						{
							// A '#' after any other token, or with no token before it, is recorded
							// as a one-character invalid token.
							sb.Append( TextM, i, 1 );
							BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttInvalid, i );
							bd.LiniaKodu = LineOffset;
							CalcLineOffset( bd.Tekst, ref LineOffset );
							sb.Remove( 0, sb.Length );
							i++;
							ct = true;
						}
					}
					else
					{
						sb.Append( TextM, i, 1 );
						BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttInvalid, i );
						bd.LiniaKodu = LineOffset;
						CalcLineOffset( bd.Tekst, ref LineOffset );
						sb.Remove( 0, sb.Length );
						i++;
						ct = true;
					}
				}

				// Backslash is a keyword only under toBackslashAsKeyword; otherwise it falls to
				// the fallback below.
				if( ( i < TextM.Length ) && ( TextM[ i ] == '\\' ) && ( CPD_Objs.HasBitSet( TokenizerOptions, toBackslashAsKeyword ) ) )
				{
					sb.Append( TextM, st, 1 );
					BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttKeyword, i );
					bd.LiniaKodu = LineOffset;
					CalcLineOffset( bd.Tekst, ref LineOffset );
					sb.Remove( 0, sb.Length );
					i++;
					ct = true;
				}

				// Without this fallback, a character that no stage accepts would leave i unchanged
				// and the loop would never end; here it becomes a one-character invalid token.
				if( ! ct )
				{
					// Bez sprawdzenia wszystkiego o tutaj sprawdze inne symbole
					sb.Append( TextM, st, 1 );
					BasicToken bx = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttInvalid, i );
					bx.LiniaKodu = LineOffset;
					CalcLineOffset( bx.Tekst, ref LineOffset );
					sb.Remove( 0, sb.Length );
					i++;
				}
			}

			// Zwracaj wynik
			return Tokeny;
		}

		/// <summary>
		/// Instruction List variant of the same pipeline. It has no digit stage of its own, detects
		/// IL keywords in the word stage, treats ':' and ":=" as operators, and reads only
		/// single-quoted strings. Unlike the ST method, it does not set SourceText on the result.
		/// </summary>
		public TokenList TokenizeILStream( char[] TextM, int LineOffset )
		{
			// Definicja obiektu wynikowego ale tez stosowanego jako bufor
			TokenList Tokeny = new TokenList();
			
			// Wskaznik na kolejne znaki
			int i = 0;
			int st; // Argument pomocniczy

			bool ct; // Czy nastapilo przeniesienie tresci

			StringBuilder sb = new StringBuilder( 1 );
			BasicToken tx;
			// Same meaning as in the ST tokenizer: a line break inside a quoted constant is an
			// error unless toAllowNewLineInStringConstant is set.
			bool disallowNewLineInStConst = (TokenizerOptions & toAllowNewLineInStringConstant) == 0;

			i = 0;
			while( i < TextM.Length )
			{
				ct = false;
				// Whitespace is handled as in the ST tokenizer, with lines counted even when the
				// token is dropped.
				st = i;

				while( ( i < TextM.Length ) && ( STCharConsts.IsSpaceChar( TextM[ i ] ) ) ) i++;

				if( i - st > 0 )
				{
					sb.Append( TextM, st, i - st );
					tx = new BasicToken( sb.ToString(), STTokenType.ttWhiteSpace, st );
					tx.LiniaKodu = LineOffset;
					CalcLineOffset( tx.Tekst, ref LineOffset );
					if( ( TokenizerOptions & toIgnoreWhiteSpace ) == 0 ) Tokeny.Lista.Add( tx );
					sb.Remove( 0, sb.Length );
					ct = true;
				}

				st = i;

				while( ( i < TextM.Length ) && ( STCharConsts.IsLetter( TextM[ i ] ) ) ) i++;

				// A word is matched case-insensitively against both IL keyword tables.
				if( i - st > 0 )
				{
					sb.Append( TextM, st, i - st );
					string Temp = sb.ToString();

					// Here we look for IL keywords
					Tokeny.nit = Tokeny.Lista.Count - 1;
					// PrevImportant is started from the last token and leaves its result in
					// Tokeny.it. "R" and "S" count as keywords only when it returns true and that
					// token is not itself a keyword; otherwise they go through AddAutoDetect like
					// any other word.
					bool koniecLini = Tokeny.PrevImportant();

					if( ( STUtils.IsInStringArray( Temp, ILCharConsts.KeyWords, StringComparison.CurrentCultureIgnoreCase ) ) ||
						( STUtils.IsInStringArray( Temp, ILCharConsts.KeyWordsAsOperators, StringComparison.CurrentCultureIgnoreCase ) ) ||
						( ( Temp.Equals( "R", StringComparison.CurrentCultureIgnoreCase ) ) && ( koniecLini != false ) && ( Tokeny.it.Typ != STTokenType.ttKeyword ) ) ||
						( ( Temp.Equals( "S", StringComparison.CurrentCultureIgnoreCase ) ) && ( koniecLini != false ) && ( Tokeny.it.Typ != STTokenType.ttKeyword ) ) )
					{
						// Keywords are always added, even if whitespace and comments are being
						// ignored.
						tx = new BasicToken( Temp, STTokenType.ttKeyword, st );
						tx.LiniaKodu = LineOffset;
						CalcLineOffset( tx.Tekst, ref LineOffset );
						Tokeny.Lista.Add( tx );
					}
					else
					{
						// Sprawdz to jako liczba lub ident lub inne
						Tokeny.AddAutoDetect( sb.ToString(), st, LineOffset, TokenizerOptions | toKeepIdentsInUpcase );
					}

					sb.Remove( 0, sb.Length );
					ct = true;
				}

				st = i;

				while( ( i < TextM.Length ) && ( STCharConsts.IsOpChar( TextM[ i ] ) ) ) i++;
				
				if( i - st > 0 )
				{
					sb.Append( TextM, st, i - st );
					string Temp = sb.ToString();

					if( STCharConsts.IsOperator( Temp ) )
					{
						// Wykryto operator. Patrze na niego.
						if( ( Temp.Equals( "+" ) ) || ( Temp.Equals( "-" ) ) )
						{
							// To moze by liczba ??
							bool opkat = true;
	
							// Signed literals follow the same rule as in the ST tokenizer; IL
							// additionally forces toKeepIdentsInUpcase on every AddAutoDetect
							// call.
							if( ( i < TextM.Length ) && ( STCharConsts.IsNumber( TextM[ i ] ) ) && ( TextM[ i ] != '_' ) )
							{
								// To na pewno jest liczba
								BasicToken PreTo = null;

								if( ( Tokeny.Lista.Count == 0 ) || 
									STTokenizer.IsPrevTokenTypeEx( Tokeny, Tokeny.Lista.Count-1, new STTokenType[3] { STTokenType.ttOperator, STTokenType.ttKeyword, STTokenType.ttDelimiter }, new STTokenType[3] { STTokenType.ttWhiteSpace, STTokenType.ttComment, STTokenType.ttDirective }, out PreTo ) )
								{
									if( ( PreTo == null ) || ( PreTo.Typ != STTokenType.ttDelimiter ) || ( ! PreTo.Tekst.Equals( ")", StringComparison.Ordinal ) ) )
									{
										opkat = false;
										// Odczytaj liczbe do konca i zaladuj to do tokena
										i++;

										while( ( i < TextM.Length ) && ( STCharConsts.IsNumber( TextM[ i ] ) ) ) i++;

										sb.Remove( 0, sb.Length );
										sb.Append( TextM, st, i - st );
										Tokeny.AddAutoDetect( sb.ToString(), st, LineOffset, TokenizerOptions | toKeepIdentsInUpcase );
									}
								}
							}

							if( opkat )
							{
								BasicToken Tk = Tokeny.AddNewTokenType( Temp, STTokenType.ttOperator, st );
								Tk.LiniaKodu = LineOffset;
							}
						}
						else
						{
							BasicToken Tk = Tokeny.AddNewTokenType( Temp, STTokenType.ttOperator, st );
							Tk.LiniaKodu = LineOffset;
						}
					}
					else if( ( CPD_Objs.HasBitSet( TokenizerOptions, toEnableCppCommentStyle ) ) && ( Temp.StartsWith( "//", StringComparison.Ordinal ) ) )
					{
						// Normalny komnentarz - konczy sie koncem linii czyli albo znakiem konca linii
						// albo znakiem 0 ktory siedzi na koncu ciagu znakow
						sb.Remove( 0, sb.Length );
						// Line-comment handling identical to the ST tokenizer, consuming the
						// terminator so the line count advances.
						int wsk = 1;
						while( ( i < TextM.Length ) && ( wsk > 0 ) )
						{
							switch( TextM[ i ] )
							{
								case '\n':
									wsk--;
									break;

								case '\0':
									wsk--;
									break;

								case '\r':
									if( ( i + 1 < TextM.Length ) && ( TextM[ i + 1 ] == '\n' ) ) i++;
									wsk--;
									break;
							}

							i++;
						}

						sb.Append( TextM, st, i - st );
						BasicToken CmntTok = new BasicToken( sb.ToString(), STTokenType.ttComment, st );
						CmntTok.LiniaKodu = LineOffset;
						CalcLineOffset( CmntTok.Tekst, ref LineOffset );
						if( ( CPD_Objs.HasBitSet( TokenizerOptions, toIgnoreComments ) ) == false ) Tokeny.Lista.Add( CmntTok );
					}
					else
					{
						// Bledny ciag operatorow. Cofnij aby go przekonwertowac na operatory
						do
						{
							// Cuts an unknown operator run back to its longest known operator
							// prefix, as in the ST tokenizer.
							i--;
							sb.Remove( sb.Length - 1, 1 );
							Temp = sb.ToString();
						}
						while( ( ! STCharConsts.IsOperator( Temp ) ) && ( ( i >= 0 ) && ( i > st ) ) );

						if( STCharConsts.IsOperator( Temp ) )
						{
							BasicToken op = Tokeny.AddNewTokenType( Temp, STTokenType.ttOperator, st );
							op.LiniaKodu = LineOffset;
						}
						else
						{
							BasicToken op = Tokeny.AddNewTokenType( Temp, STTokenType.ttInvalid, st );
							op.LiniaKodu = LineOffset;
							CalcLineOffset( op.Tekst, ref LineOffset );
						}
					}

					sb.Remove( 0, sb.Length );
					ct = true;
				}

				// Ignoring operator
				st = i;
				
				// ":=" is checked before the single ':' so the two-character operator is not
				// split.
				if ( ( i + 1 < TextM.Length ) && ( TextM[ i ] == ':' ) && ( TextM[ i + 1 ] == '=' ) )
				{
					i += 2;

					if( i - st > 0 )
					{
						sb.Append( TextM, st, i - st );
						BasicToken opig = new BasicToken( sb.ToString(), STTokenType.ttOperator, st );
						opig.LiniaKodu = LineOffset;
						CalcLineOffset( opig.Tekst, ref LineOffset );
						Tokeny.Lista.Add( opig );
						sb.Remove( 0, sb.Length );
						ct = true;
					}
				}
				else if( ( i < TextM.Length ) && ( TextM[ i ] == ':' ) )
				{
					// A lone ':' is an operator in IL, for example after a jump label.
					sb.Append( TextM, i, 1 );
					BasicToken bt = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttOperator, i );
					bt.LiniaKodu = LineOffset;
					sb.Remove( 0, sb.Length );
					i++;
					ct = true;
				}

				// Symbole dodatkowe stosowane w IL w postaci smieciowej

				st = i;

				// IL treats only square brackets here; '(' and ')' are handled with the other
				// delimiters further down, after the comment stage has had a chance to see "(*".
				if( ( i < TextM.Length ) && ( TextM[ i ] == '[' ) )
				{
					BasicToken bt = Tokeny.AddNewTokenType( "[", STTokenType.ttDelimiter, i );
					bt.LiniaKodu = LineOffset;
					i++;
					ct = true;
				}
				if( ( i < TextM.Length ) && ( TextM[ i ] == ']' ) )
				{
					BasicToken bt = Tokeny.AddNewTokenType( "]", STTokenType.ttDelimiter, i );
					bt.LiniaKodu = LineOffset;
					i++;
					ct = true;
				}

				// C++ comments are here
				if( ( i < TextM.Length ) && ( TextM[ i ] == '/' ) && ( i + 1 < TextM.Length ) && ( TextM[ i + 1 ] == '/' ) && ( CPD_Objs.HasBitSet( TokenizerOptions, toEnableCppCommentStyle ) ) )
				{
					// This second "//" check stops before the CR or LF and does not consume it, so
					// the newline is left for the whitespace stage. The comment token is added
					// whatever toIgnoreComments says.
					i += 2;

					while( ( i + 1 < TextM.Length ) && ( ( TextM[ i ] != '\n' ) && ( TextM[ i ] != '\r' ) ) ) i++;

					if( i - st > 0 )
					{
						sb.Append( TextM, st, i - st );
						BasicToken cmnt = new BasicToken( sb.ToString(), STTokenType.ttComment, st );
						cmnt.LiniaKodu = LineOffset;
						CalcLineOffset( cmnt.Tekst, ref LineOffset );
						Tokeny.Lista.Add( cmnt );
						sb.Remove( 0, sb.Length );
						ct = true;
					}
				}

				// Try to read comment
				st = i;

				while( ( i + 1 < TextM.Length ) && 
					   ( TextM[ i ] == '(' ) && 
					   ( TextM[ i + 1 ] == '*' ) )
				{
					// IL recognises only the '$' directive form; there are no VCG blocks.
					bool Directive = false;
					i += 2;

					if( ( i < TextM.Length ) && ( TextM[ i ] == '$' ) )
						Directive = true;

					int ncomnt = 1; // Bo jeden komentarz znaleziono

					// Nesting and termination work exactly as in the ST comment loop.
					while( ( i < TextM.Length ) && ( ncomnt > 0 ) )
					{
						if( ( CPD_Objs.HasBitSet( TokenizerOptions, toEnableNestedComments ) ) && ( i + 1 < TextM.Length ) && ( TextM[ i ] == '(' ) && ( TextM[ i + 1 ] == '*' ) ) ncomnt++;
						if( ( i + 1 < TextM.Length ) && ( TextM[ i ] == '*' ) && ( TextM[ i + 1 ] == ')' ) ) ncomnt--;
						i++;
					}

					if( i < TextM.Length ) i++;
					sb.Append( TextM, st, i - st );

					if( Directive )
					{
						BasicToken di = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttDirective, st );
						di.LiniaKodu = LineOffset;
						CalcLineOffset( di.Tekst, ref LineOffset );
					}
					else
					{
						BasicToken Cmt = new BasicToken( sb.ToString(), STTokenType.ttComment, st );
						Cmt.LiniaKodu = LineOffset;
						CalcLineOffset( Cmt.Tekst, ref LineOffset );
						if( ( CPD_Objs.HasBitSet( TokenizerOptions, toIgnoreComments ) ) == false ) Tokeny.Lista.Add( Cmt );
					}

					sb.Remove( 0, sb.Length );
					ct = true;
				}

				st = i; 

				// Here look for delimiters

				if( i < TextM.Length )
				{
					// Parentheses reach this point only when they do not open a comment, because
					// the comment loop ran first.
					if( ( TextM[ i ] == ';' ) || 
						( TextM[ i ] == ',' ) || 
						( TextM[ i ] == '(' ) || 
						( TextM[ i ] == ')' ) )
					{
						sb.Append( TextM, i, 1 );
						BasicToken bt = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttDelimiter, i );
						bt.LiniaKodu = LineOffset;
						sb.Remove( 0, sb.Length );
						i++;
						ct = true;
					}
				}


				// Probuj szukac opisu lokalizacji zmiennej - powinien konczyc sie znakiem bialym
				// Te opisy nie zaklocaja normalnego przeplywu syntaktycznego i sa tylko dodatkowymi
				// informacjami wiazacymi jakies zmienne z maszyna
				if( ( i < TextM.Length ) && ( TextM[ i ] == '%' ) )
				{
					// In IL a location descriptor ends at the first space character rather than at
					// IsEndVarLocDesc.
					st = i;

					i++;

					while( ( i < TextM.Length ) && ( ! STCharConsts.IsSpaceChar( TextM[ i ] ) ) ) i++;

					if( i - st > 0 )
					{
						sb.Append( TextM, st, i - st );
						BasicToken di = new BasicToken( sb.ToString(), STTokenType.ttVarLocDesc, st );
						di.LiniaKodu = LineOffset;
						sb.Remove( 0, sb.Length );
						Tokeny.Lista.Add( di );

						ct = true;
					}

					st = i;
				}

				st = i;

				// Zgodnie ze standardem IEC 61131-3 istnieja w ST znaki ktore trzeba
				// wymieniac w stringach aby interpretowac je we wlasciwy sposob
				// Ponadto zdefiniowane sa sekwencje ESC ktore moga byc stosowane w
				// stalych znakowych i stalych lancuchowych
				// Zatem przy kazdym znaku 

				if( ( i < TextM.Length ) && ( TextM[ i ] == '\'' ) )
				{
					// Unlike the ST version, the builder does not start with the quote, so the IL
					// token text holds only the decoded content without quote characters.
					char endCh = '\'';
					i++;

					// Doubled quotes collapse to one quote, as in the ST tokenizer.
					while( ( i + 1 < TextM.Length ) && ( TextM[ i ] == endCh ) && ( TextM[ i + 1 ] == endCh ) )
					{
						sb.Append( "\'" );
						i += 2;
					}

					while( ( i < TextM.Length ) && ( TextM[ i ] != endCh ) )
					{
						char ch = TextM[ i ];

						// Escapes decode the same way as in ST, except that $" is not special and
						// falls to the hex-digit path.
						if( ch == '$' ) // Omin escapa
						{
							i++;
							char ch1 = '\0';
							if( i < TextM.Length ) ch1 = TextM[ i ];

							switch( ch1 )
							{
								case '$': 
								case '\'': 
									sb.Append( ch1 ); 
									break;

								case 'l':
								case 'L': 
									sb.Append( '\n' ); 
									break;

								case 'n':
								case 'N': 
									sb.Append( "\r\n" ); 
									break;

								case 'p':
								case 'P': 
									sb.Append( (char)12 ); 
									break;

								case 'r':
								case 'R':
									sb.Append( '\r' ); 
									break;

								case 't':
								case 'T': 
									sb.Append( '\t' ); 
									break;

								default:
									i++;
									char ch2 = '\0';
									if( i < TextM.Length ) ch2 = TextM[ i ];

									if( STUtils.IsHexChar( ch1 ) && STUtils.IsHexChar( ch2 ) )
									{
										sb.Append( STUtils.DCharToChar( ch1, ch2 ) );
									}
									else
									{
										// The rollback keeps the '$' and re-reads the character
										// after it, exactly as in the ST tokenizer.
										sb.Append( ch );
										i -= 2; if( i <= 0 ) i = 0;

										if( STUtils.IsHexChar( ch1 ) )
										{
											Errors.ReportWarning( LineOffset, string.Format( Messages.Tokenizer_W001, ch, STUtils.NameAsciiChar( ch1 ), STUtils.NameAsciiChar( ch2 ) ) );
										}
										else
										{
											Errors.ReportWarning( LineOffset, string.Format( Messages.Tokenizer_W002, ch, STUtils.NameAsciiChar( ch1 ) ) );
										}
									}
									break;
							}
						}
						else
						{
							// Line breaks inside the constant advance LineOffset directly, for the
							// same reason as in the ST tokenizer.
							if( ch == '\r' ) // Koniec linii - ignoruj - CR lub CR+NL
							{
								if( ( i + 1 < TextM.Length ) && ( TextM[ i + 1 ] == '\n' ) )
								{
									i++;
									ch = '\n';
								}

								LineOffset++;

								if( disallowNewLineInStConst )
								{
									Errors.ReportError( LineOffset - 1, Messages.Tokenizer_E001 );
								}
								else
								{
									if( ( i + 1 < TextM.Length ) && ( TextM[ i + 1 ] == '\n' ) )
									{
										// Gdy nie rozdzielamy przejscia do nowej linii
										// oraz to co normalnie nazywamy ''(empty string)'' to przejscie do nowej linii
										// to potraktuj to jako nową linię w ciągu i odstepa
										i++;
										ch = '\n';
										sb.Append( '\r' );
									}
								}
							}
							else if( ch == '\n' ) // Koniec linii - ignoruj - CR lub CR+NL
							{
								LineOffset++;

								if( disallowNewLineInStConst )
								{
									Errors.ReportError( LineOffset - 1, Messages.Tokenizer_E001 );
								}
							}

							sb.Append( ch );
						}

						i++;

						while( ( i + 1 < TextM.Length ) && ( TextM[ i ] == endCh ) && ( TextM[ i + 1 ] == endCh ) )
						{
							sb.Append( "\'" );
							i += 2;
						}
					}

					// Steps over the closing quote; at end of text this moves i one past the end,
					// which ends the outer loop.
					i++;
					// Every IL string constant is typed STRING.
					BasicToken bts1 = new BasicToken( sb.ToString(), STTokenType.ttImmConstant, st );
					bts1.BuildInTypeName = "STRING";
					bts1.LiniaKodu = LineOffset;
					Tokeny.Lista.Add( bts1 );
					sb.Remove( 0, sb.Length );
					ct = true;
				}

				// Przejrzyj liczby zmiennoprzecinkowe
				// Sprawdz czy czasami liczba bez kropki poprzedza kropke ..
				if( ( i < TextM.Length ) && ( TextM[ i ] == '.' ) )
				{
					// To nie jest kropka ale zakres
					if( ( i + 1 < TextM.Length ) && ( TextM[ i + 1 ] == '.' ) )
					{
						// Range, real widening and member-access dot rules are the same as in the
						// ST tokenizer.
						BasicToken bd = Tokeny.AddNewTokenType( "..", STTokenType.ttDelimiter, i );
						bd.LiniaKodu = LineOffset;
						i += 2;
						ct = true;
					}
					else if( Tokeny.Lista.Count > 0 )
					{
						BasicToken bt = Tokeny.Lista[ Tokeny.Lista.Count - 1 ];

						if( bt.IsIntConst() )
						{
							bool doble = false;
							bool plmin = false;
							bool wceo = true;
							bool pastE = true;
							string doAkcept = "_1234567890eE-+";
							// The real is rebuilt from the start of the previous integer token, so
							// that token must end right at the dot.
							st = i - bt.Tekst.Length;
							i++; // bo kropka jest pominieta

							while( ( i < TextM.Length ) && ( wceo ) && ( doAkcept.IndexOf( TextM[ i ] ) >= 0 ) )
							{
								if( ( TextM[ i ] == 'E' ) || ( TextM[ i ] == 'e' ) )
								{
									if( doble )
									{
										wceo = false;
										pastE = false;
										break;
									}
									else
									{
										doble = true;
									}
								}

								if( ( TextM[ i ] == '-' ) || ( TextM[ i ] == '+' ) )
								{
									if( doble )
									{
										if( plmin )
										{
											wceo = false; break;
										}
										else
										{
											plmin = true;
										}
									}
									else
									{
										wceo = false; break;
									}
								}

								if( wceo ) i++;
							}

							if( i - st > 0 )
							{
								sb.Append( TextM, st, i - st );
								bt.Tekst = sb.ToString();
								sb.Remove( 0, sb.Length );

								if( pastE == true )
								{
									bt.Typ = STTokenType.ttImmConstant;
									bt.BuildInTypeName = "REAL";
								}
								else
								{
									bt.Typ = STTokenType.ttInvalid;
								}

								ct = true;
							}

							st = i;
						}
						else
						{
							if( bt.Typ == STTokenType.ttIdent )
							{
								sb.Append( TextM, i, 1 );
								BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttOperator, i );
								bd.LiniaKodu = LineOffset;
								sb.Remove( 0, sb.Length );
								i++;
								ct = true;
							}
							else if( bt.Typ == STTokenType.ttDelimiter )
							{
								// Przedtem moglo byc zamkniecie alokacji tablicy
								sb.Append( TextM, i, 1 );

								if( ( bt.Tekst.Equals( "]" ) ) || ( bt.Tekst.Equals( ")" ) ) )
								{
									BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttOperator, i );
									bd.LiniaKodu = LineOffset;
								}
								else
								{
									BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttInvalid, i );
									bd.LiniaKodu = LineOffset;
								}
								sb.Remove( 0, sb.Length );
								i++;
								ct = true;
							}
							else
							{
								sb.Append( TextM, i, 1 );
								BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttInvalid, i );
								bd.LiniaKodu = LineOffset;
								CalcLineOffset( bd.Tekst, ref LineOffset );
								sb.Remove( 0, sb.Length );
								i++;
								ct = true;
							}

						}
					}
					else
					{
						sb.Append( TextM, i, 1 );
						BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttInvalid, i );
						bd.LiniaKodu = LineOffset;
						CalcLineOffset( bd.Tekst, ref LineOffset );
						sb.Remove( 0, sb.Length );
						i++;
						ct = true;
					}
				}

				// Check for number with radix
				if( ( i < TextM.Length ) && ( TextM[ i ] == '#' ) )
				{
					if( Tokeny.Lista.Count > 0 )
					{
						BasicToken bt = Tokeny.Lista[ Tokeny.Lista.Count - 1 ];

						// Radix literal handling is the same as in ST: the base is parsed from the
						// previous token, clamped to 36, and the literal becomes DINT or INT.
						if( bt.IsIntConst() )
						{
							StringBuilder acc = new StringBuilder();
							int n;

							try
							{
								n = Math.Abs(Convert.ToInt32( bt.Tekst ));
							}
							catch( FormatException )
							{
								n = 0;
							}
							catch( OverflowException )
							{
								n = int.MaxValue;
							}
							
							bool wasErr = false;

							if( n > 36 )
							{
								n = 36;
								wasErr = true;
							}

							for( int j = 0; j < n; j++ )
							{
								if( j > 9 )
								{
									acc.Append( Convert.ToChar( j - 10 + (int)'A' ) );
									acc.Append( Convert.ToChar( j - 10 + (int)'a' ) );
								}
								else
								{
									acc.Append( Convert.ToString( j ) );
								}
							}

							if( acc.Length > 0 )
							{
								acc.Append( '_' );
							}

							st = i - bt.Tekst.Length;
							i++;

							string AccStr = acc.ToString();

							while( (i < TextM.Length) && (AccStr.IndexOf(TextM[i]) >= 0) ) i++;

							if( i - st > 0 )
							{
								sb.Append( TextM, st, i - st );
								bt.Tekst = sb.ToString();
								sb.Remove( 0, sb.Length );

								if( ( wasErr ) || ( ( i < TextM.Length ) && ( STCharConsts.IsLetter( TextM[ i ] ) ) ) )
								{
									bt.Typ = STTokenType.ttInvalid;
								}
								else
								{
									bt.Typ = STTokenType.ttImmConstant;

									if( ( TokenizerOptions & toUseDINTAsDefaultINT ) != 0 )
									{
										bt.BuildInTypeName = "DINT";
									}
									else
									{
										bt.BuildInTypeName = "INT";
									}
								}

								ct = true;
							}

							st = i;
						}
						else if( bt.Typ == STTokenType.ttIdent || ( bt.Typ == STTokenType.ttKeyword && STCharConsts.IsBasicBuildType( bt.Tekst ) ) )
						{
							// IL typed literals support only the unquoted form that ends at
							// IsEndConstChar; there is no quoted-value branch as in ST.
							bt.BuildInTypeName = bt.Tekst;
							st = i - bt.Tekst.Length;
							i++;

							while( ( i < TextM.Length ) && ( ! STCharConsts.IsEndConstChar( TextM[ i ] ) ) ) i++;

							if( i - st > 0 )
							{
								sb.Append( TextM, st, i - st );
								bt.Tekst = sb.ToString();
								sb.Remove( 0, sb.Length );
								bt.Typ = STTokenType.ttImmConstant;
								ct = true;
							}

							st = i;
						}
						else
						{
							sb.Append( TextM, i, 1 );
							BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttInvalid, i );
							bd.LiniaKodu = LineOffset;
							CalcLineOffset( bd.Tekst, ref LineOffset );
							sb.Remove( 0, sb.Length );
							i++;
							ct = true;
						}
					}
					else
					{
						sb.Append( TextM, i, 1 );
						BasicToken bd = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttInvalid, i );
						bd.LiniaKodu = LineOffset;
						CalcLineOffset( bd.Tekst, ref LineOffset );
						sb.Remove( 0, sb.Length );
						i++;
						ct = true;
					}
				}

				// Same progress guarantee as in the ST tokenizer: an unconsumed character becomes
				// a single invalid token.
				if( ! ct )
				{
					// Bez sprawdzenia wszystkiego o tutaj sprawdze inne symbole
					sb.Append( TextM, st, 1 );
					BasicToken bx = Tokeny.AddNewTokenType( sb.ToString(), STTokenType.ttInvalid, i );
					bx.LiniaKodu = LineOffset;
					CalcLineOffset( bx.Tekst, ref LineOffset );
					sb.Remove( 0, sb.Length );
					i++;
				}
			}

			// Zwracaj wynik
			return Tokeny;
		}

		/// <summary>
		/// Adds to LineOffset the number of line breaks in StrChk, counting CR LF as one break and
		/// a bare CR or LF as one each. For "a\r\nb\nc\r" it adds 3. Null or empty text changes
		/// nothing.
		/// </summary>
		public static void CalcLineOffset( string StrChk, ref int LineOffset )
		{
			if( string.IsNullOrEmpty( StrChk ) ) return;

			int pos = 0;
			char[] arrChk = StrChk.ToCharArray();

			while( pos < arrChk.Length )
			{
				// Skipping the LF of a CR LF pair keeps Windows line endings from counting twice.
				if( arrChk[ pos ] == '\r' )
				{
					if( ( pos + 1 < arrChk.Length ) && ( arrChk[ pos + 1 ] == '\n' ) ) pos++;
					LineOffset++;
				}
				else if( arrChk[ pos ] == '\n' )
				{
					LineOffset++;
				}

				pos++;
			}
		}

		/// <summary>
		/// Folds "a . b" into one identifier token "a.b" by walking the list with its internal
		/// cursor and using NextImportant and PrevImportant to find neighbouring significant
		/// tokens.
		/// </summary>
		public static void MergeDotOperToIdent( TokenList lst )
		{

			// An empty list fails AdjustToZeroItem and is left unchanged.
			if( lst.AdjustToZeroItem() == true )
			{
				while( lst.NextTo() == true )
				{
					// The check requires an operator token "." and a following significant token;
					// after the NextImportant call, lst.it is that following token.
					if( ( lst.it.Typ == STTokenType.ttOperator ) && ( lst.it.Tekst.Equals( "." ) ) && ( lst.NextImportant() ) )
					{
						string nom = null;

						// Koncze na tym jezeli w nastepnym elemecie wystapi nazwa a tylko nazwa
						if( lst.it.Typ == STTokenType.ttIdent ) nom = lst.it.Tekst;

						// The two PrevImportant calls move from the identifier after the dot back
						// over the dot to the token before it; the merge needs identifiers on both
						// sides.
						if( ( ! string.IsNullOrEmpty( nom ) ) && ( lst.PrevImportant() ) && ( lst.PrevImportant() ) )
						{
							if( lst.it.Typ == STTokenType.ttIdent )
							{
								// The left identifier takes the combined text. The cursor then
								// steps forward to pick up the dot and the right identifier, which
								// are removed.
								lst.it.Tekst = string.Format( "{0}.{1}", lst.it.Tekst, nom );
								lst.NextImportant();

								BasicToken ast = lst.it;

								lst.NextImportant();

								BasicToken bst = lst.it;

								lst.Lista.Remove( ast );
								lst.Lista.Remove( bst );

								// nit is reduced by the two removed entries. When no other tokens
								// lay between them, it points back at the merged token, so in
								// "a.b.c" the next step can fold ".c" into "a.b".
								lst.nit -= 2;
							}
							else
							{
								// When the token before the dot is not an identifier, the cursor
								// is moved forward again to the token after the dot, and the scan
								// resumes from there.
								lst.NextImportant();
								lst.NextImportant();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes every comment and whitespace token in place; directives, VCG blocks and location
		/// descriptors stay in the list.
		/// </summary>
		public static void RemoveCommentsAndWhitespaces( TokenList tls )
		{
			tls.Lista.RemoveAll( rmCmtAndWs );
		}

		static bool rmCmtAndWs( BasicToken t )
		{
			return ( t.Typ == STTokenType.ttComment ) || ( t.Typ == STTokenType.ttWhiteSpace );
		}

		/// <summary>
		/// Returns true only when no token is ttInvalid or ttUnknown. Otherwise it reports one
		/// error per such token, with its text and Pozycja, into the caller's LocationList and
		/// returns false.
		/// </summary>
		public static bool TokenAcceptClass( TokenList Tokeny, LocationList Errors )
		{
			List<BasicToken> lst =  Tokeny.Lista.FindAll( invalidTokenFound );

			if( lst.Count > 0 )
			{
				foreach( BasicToken Tok in lst )
				{
					if( Tok.Typ == STTokenType.ttInvalid )
					{
						Errors.ReportError( Tok.LiniaKodu, string.Format( Messages.Tokenizer_E002, Tok.Tekst, Tok.Pozycja ) );
					}
					if( Tok.Typ == STTokenType.ttUnknown )
					{
						Errors.ReportError( Tok.LiniaKodu, string.Format( Messages.Tokenizer_E003, Tok.Tekst, Tok.Pozycja ) );
					}
				}

				// Every bad token is reported before returning, so a single call lists all of them
				// rather than only the first.
				return false;
			}

			return true;
		}

		/// <summary>
		/// Predicate shared by TokenAcceptClass for FindAll; it matches exactly the two types that
		/// TokenAcceptClass reports.
		/// </summary>
		private static bool invalidTokenFound( BasicToken bt )
		{
			if( bt.Typ == STTokenType.ttInvalid ) return true;
			if( bt.Typ == STTokenType.ttUnknown ) return true;

			return false;
		}
	}
}
