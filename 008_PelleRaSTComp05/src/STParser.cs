namespace PelleRa.STComp05
{
	//using PelleRa.CPComp05.Public;
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;

	//********************************************************************************

	public partial class STParser
	{
		/// <summary>
		/// Option flags are single bits so they can be combined in one int.
		/// </summary>
		public const int optSkipSectionWhenContainsErrors = 0x00000001;

		[Obsolete("This flag were used in the past. Currenty no software uses its results")]
		public const int optIncludeFenixileDebbugerInfo = 0x00000002;

		[Obsolete("This flag were never implemented.")]
		public const int optEnableBigEndianMode = 0x00000004;

		public const int optDisableAlignOfGlobalVariables = 0x00000008;
		public const int optEnableAlignOfLocalVariables = 0x00000010;
		public const int optIncludeOldObjectMap = 0x00000020;
		public const int optShowUnusedVariables = 0x00000040;
		public const int optEnableFPGAModifications = 0x00000080;
		public const int optEnableMergingVariableWhenReadArray = 0x00000100;
		public const int optEnableVCParsing = 0x00000200;
		public const int optAllowForVAR_GLOBALanywhere = 0x00000400;
		public const int optIgnoreMissingNamesInFBCall = 0x00000800;
		public const int optAllowForBitAccess = 0x00001000;
		public const int optAllowForTYPEanywhere = 0x00002000;
		public const int optEnable4ByteModeForArm = 0x00004000;
		/// <summary>
		/// Stops after the syntax tree is built, without running semantic analysis.
		/// </summary>
		public const int optStopParsingAfterScan = 0x00008000;   //Zatrzymaj sią po analizie drzewa sk∏adniowego (nie wywo∏uj analizy semantycznej)

		//********************************************************************************

		public bool RegisterElementaryTypes(IdentRoot GlobalRoot, LocationList Errors)
		{
			// The arrays fSizes1, DefValues1 and i64tmpv1 are indexed in step with
			// STCharConsts.STIntegerTypes, so all four must keep the same order and length or a
			// type gets another type's size or range.
			int[] fSizes1 = { 1, 2, 4, 8, 1, 2, 4, 8 };
			// Likewise fSizes2, DefValues2 and i64tmpv2 are indexed in step with
			// STCharConsts.STRealTypes.
			int[] fSizes2 = { 4, 8 };
			string[] DefValues1 ={ "-128..127", "-32768..32767", Messages.Parser_U001, Messages.Parser_U002,
				"0..255", "0..65535", Messages.Parser_U003, Messages.Parser_U004 };
			string[] DefValues2 ={ Messages.Parser_U005, Messages.Parser_U006 };
			// The second hex byte of each descriptor value matches the type size in bytes, for
			// example 0x1008... for the 8-byte types.
			long[] i64tmpv1 ={ 0x1001000000000001, 0x1002000000000003, 0x1004000000000005, 0x1008000000000007,
							 0x1001000000000002, 0x1002000000000004, 0x1004000000000006, 0x1008000000000008 };
			long[] i64tmpv2 ={ 0x100400000000000D, 0x100800000000000E };
			STTypeDescriptor emptyDesc = new STTypeDescriptor();
			int tmpCnt;
			int nSTStringSize;
			STBIStringType newtyp1;
			STIdentifier typ1;
			int tmpSrcVal;

			// One descriptor instance is reused for every type; only its value is rewritten before
			// each registration.
			emptyDesc.status = AllocStatus.asCalculated;

			//Rejestracja typćw podstawowych
			emptyDesc.value = 0x1001000000000000;
			SubRegisterElemTypes(GlobalRoot, Errors, "BOOL", 1, "0", Messages.Parser_U007, emptyDesc);
			for (tmpCnt = 0; tmpCnt < STCharConsts.STIntegerTypes.Length; tmpCnt++)
			{
				emptyDesc.value = i64tmpv1[tmpCnt];
				SubRegisterElemTypes(GlobalRoot, Errors, STCharConsts.STIntegerTypes[tmpCnt], fSizes1[tmpCnt], "0",
					DefValues1[tmpCnt], emptyDesc);
			}
			for (tmpCnt = 0; tmpCnt < STCharConsts.STRealTypes.Length; tmpCnt++)
			{
				emptyDesc.value = i64tmpv2[tmpCnt];
				SubRegisterElemTypes(GlobalRoot, Errors, STCharConsts.STRealTypes[tmpCnt], fSizes2[tmpCnt], "0.0",
					DefValues2[tmpCnt], emptyDesc);
			}

			emptyDesc.value = 0x1004000000000013; //TIME
			SubRegisterElemTypes(GlobalRoot, Errors, "TIME", 4, "TIME#0ms", Messages.Parser_U009, emptyDesc);
			emptyDesc.value = 0x1004000000000014; //DATE
			SubRegisterElemTypes(GlobalRoot, Errors, "DATE", 4, "DATE#0001-01-01", Messages.Parser_U00A, emptyDesc);
			emptyDesc.value = 0x1008000000000015; //DATE_AND_TIME
			SubRegisterElemTypes(GlobalRoot, Errors, "DATE_AND_TIME", 8, "DATE_AND_TIME#0001-01-01-00:00:00.00", Messages.Parser_U00B, emptyDesc);
			emptyDesc.value = 0x1004000000000016; //TIME_OF_DAY
			SubRegisterElemTypes(GlobalRoot, Errors, "TIME_OF_DAY", 4, "TIME_OF_DAY#00:00:00.00", Messages.Parser_U00C, emptyDesc);

			// String capacity comes from the user configuration, defaulting to 252 when the
			// setting is absent; STRING and WSTRING share this size, so changing it changes both
			// types.
			nSTStringSize = PelleRa.SADlg.ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.STComp05.DefaultStringSize", 252);
			newtyp1 = new STBIStringType("STRING", nSTStringSize, "''", 0);
			newtyp1.UserComment = Messages.Parser_U008;
			// A type already known under this name is not replaced; the new definition is only
			// checked for compatibility with it.
			typ1 = GlobalRoot.QueryGlobalNameType("STRING", out tmpSrcVal);
			if (typ1 == null)
			{
				//nie istnieje...
				if (!GlobalRoot.RegisterMemberInNamespace(fDefNamespace, newtyp1))
				{
					Errors.ReportErrorNUC(MessageEWHCodes.ewhc0000, string.Format(Messages.Parser_E00F, "STRING", fDefNamespace));
				}
			}
			else if (typ1.TypeCat != STTypeCat.tcStringType)
			{
				Errors.ReportErrorNUC(MessageEWHCodes.ewhc0001, string.Format(Messages.Parser_E00D, typ1.PNazwa, STUtils.STTypeCatToString(typ1.TypeCat)));
			}
			else if (!CanMergeTwoTypes(GlobalRoot, newtyp1, typ1 as STBuildInType))
			{
				Errors.ReportErrorNUC(MessageEWHCodes.ewhc0002, string.Format(Messages.Parser_E00E, typ1.PNazwa));
			}

			// Flag argument 1 marks the wide string; CanMergeTwoTypes compares bit 1 of stFlags so
			// that STRING and WSTRING are never merged with each other.
			newtyp1 = new STBIStringType("WSTRING", nSTStringSize, "\"\"", 1);
			newtyp1.UserComment = Messages.Parser_U008;
			typ1 = GlobalRoot.QueryGlobalNameType("WSTRING", out tmpSrcVal);
			if (typ1 == null)
			{
				//nie istnieje...
				if (!GlobalRoot.RegisterMemberInNamespace(fDefNamespace, newtyp1))
				{
					Errors.ReportErrorNUC(MessageEWHCodes.ewhc0000, string.Format(Messages.Parser_E00F, "WSTRING", fDefNamespace));
				}
			}
			else if (typ1.TypeCat != STTypeCat.tcStringType)
			{
				Errors.ReportErrorNUC(MessageEWHCodes.ewhc0001, string.Format(Messages.Parser_E00D, typ1.PNazwa, STUtils.STTypeCatToString(typ1.TypeCat)));
			}
			else if (!CanMergeTwoTypes(GlobalRoot, newtyp1, typ1 as STBuildInType))
			{
				Errors.ReportErrorNUC(MessageEWHCodes.ewhc0002, string.Format(Messages.Parser_E00E, typ1.PNazwa));
			}

			// Success means no error was reported at all, including errors already in the list
			// before this call.
			return !Errors.HasErrors();
		}


		//********************************************************************************

		protected void SubRegisterElemTypes(IdentRoot GlobalRoot, LocationList Errors, string TypName, int TypSize, string DefValue, string CustomComment,
											STTypeDescriptor guidDescr)
		{
			STIdentifier typ1;
			STBuildInType newtyp1;
			int tmpSrcVal;

			// If the name already exists it must be a built-in type with the same size, default
			// value and category, otherwise an error is reported and nothing is registered.
			typ1 = GlobalRoot.QueryGlobalNameType(TypName, out tmpSrcVal);
			if (typ1 == null)
			{
				//nie istnieje...
				newtyp1 = new STBuildInType(TypName, TypSize, DefValue, guidDescr);
				newtyp1.UserComment = CustomComment;
				if (!GlobalRoot.RegisterMemberInNamespace(fDefNamespace, newtyp1))
				{
					Errors.ReportErrorNUC(MessageEWHCodes.ewhc0000, string.Format(Messages.Parser_E00F, TypName, fDefNamespace));
					return;
				}
			}
			else
			{
				if (typ1.TypeCat != STTypeCat.tcBuildInType)
				{
					Errors.ReportErrorNUC(MessageEWHCodes.ewhc0001, string.Format(Messages.Parser_E00D, typ1.PNazwa, STUtils.STTypeCatToString(typ1.TypeCat)));
					return;
				}
				else
				{
					// This instance is built only for comparison with the existing type and is not
					// registered.
					newtyp1 = new STBuildInType(TypName, TypSize, DefValue, guidDescr);
					newtyp1.UserComment = CustomComment;
					if (!CanMergeTwoTypes(GlobalRoot, newtyp1, typ1 as STBuildInType))
					{
						Errors.ReportErrorNUC(MessageEWHCodes.ewhc0002, string.Format(Messages.Parser_E00E, typ1.PNazwa));
						return;
					}
				}
			}
		}


		//********************************************************************************

		#region Compilation-phases API
		/// <summary>
		/// Removes comments and whitespaces from the token list, adjusts it to the first item
		/// and classifies the remaining tokens.
		/// </summary>
		/// <param name="Tokeny">Token list of the source file</param>
		/// <param name="Errors">List of error and warning locations</param>
		/// <returns>True when the tokens were classified without errors</returns>
		public bool PrepareTokensBeforeParsing(TokenList Tokeny, LocationList Errors)
		{
			// Comments and whitespace are removed before AdjustToZeroItem so the list is
			// positioned on the first meaningful token.
			STTokenizer.RemoveCommentsAndWhitespaces(Tokeny);
			// A failed adjustment is reported only as a warning; classification still runs.
			if (!Tokeny.AdjustToZeroItem())
				Errors.ReportWarningNUC(MessageEWHCodes.ewhc0016, Messages.Parser_E010);
			if (!STTokenizer.TokenAcceptClass(Tokeny, Errors))
				return false;
			return true;
		}


		//********************************************************************************

		/// <summary>
		/// Removes IL comments and whitespaces from the token list, merges dot operators into identifiers,
		/// adjusts the list to the first item and classifies the remaining tokens.
		/// </summary>
		/// <param name="Tokeny">Token list of the source file</param>
		/// <param name="Errors">List of error and warning locations</param>
		/// <returns>True when the tokens were classified without errors</returns>
		public bool PrepareILTokensBeforeParsing(TokenList Tokeny, LocationList Errors)
		{
			ILTokenizer.RemoveILCommentsAndWhitespaces(Tokeny);
			// Dots are merged into identifiers before classification so a dotted name is
			// classified as one token.
			STTokenizer.MergeDotOperToIdent(Tokeny);
			if (!Tokeny.AdjustToZeroItem())
				Errors.ReportWarningNUC(MessageEWHCodes.ewhc0016, Messages.Parser_E010);
			if (!STTokenizer.TokenAcceptClass(Tokeny, Errors))
				return false;
			return true;
		}
		#endregion

		//********************************************************************************

		/// <summary>
		/// Checks if two type could be merged to one grains
		/// </summary>
		/// <param name="GlobalRoot"></param>
		/// <param name="typ1"></param>
		/// <param name="typ2"></param>
		/// <returns></returns>
		public bool CanMergeTwoTypes(IdentRoot GlobalRoot, STBuildInType typ1, STBuildInType typ2)
		{
			//Czy ten sam rozmiar
			if (typ1.fAllocSize != typ2.fAllocSize) return false;
			//Czy ta sama wartosc domyslna
			if (typ1.DefaultInitValue != typ2.DefaultInitValue) return false;
			//Czy ten sam rodzaj
			if (typ1.TypeCat != typ2.TypeCat) return false;
			// Size, default value and category already match here; for strings the wide flag must
			// also agree.
			if (typ1.TypeCat == STTypeCat.tcStringType)
			{
				//czy ten sam dla STRING i WSTRING
				if (CPD_Objs.HasBitSet(((STBIStringType)typ1).stFlags, 1) != CPD_Objs.HasBitSet(((STBIStringType)typ2).stFlags, 1))
					return false;
			}

			return true;
		}


		//********************************************************************************


		/// <summary>
		/// Loads from external XmlFile references to build in types. This methos is part a global mechanizm that
		/// allow to decouple programing languages building blocks from base compiler files. 
		/// </summary>
		/// <param name="XmlDefFile"></param>
		/// <param name="GlobalRoot"></param>
		/// <param name="Errors"></param>
		/// <returns></returns>
		public bool LoadInitialData(string XmlDefFile, IdentRoot GlobalRoot, LocationList Errors)
		{
			// The found version is discarded; callers that need it use LoadInitialDataEx.
			string DummyFndVMVer;
			return LoadInitialDataEx(XmlDefFile, GlobalRoot, Errors, InternalCompilerConstants.ReqWMVerConf, out DummyFndVMVer);
		}


		//********************************************************************************


		/// <summary>
		/// Extended version of standard LoadInitialData function. Has two additionl parameters: reqVM version and foundVM version
		/// </summary>
		/// <param name="XmlDefFile"></param>
		/// <param name="GlobalRoot"></param>
		/// <param name="Errors"></param>
		/// <param name="ReqVMVer"></param>
		/// <param name="FndVMVer"></param>
		/// <returns></returns>
		public bool LoadInitialDataEx(string XmlDefFile, IdentRoot GlobalRoot, LocationList Errors, string ReqVMVer, out string FndVMVer)
		{
			// Default arguments are used, with only the root and the error list replaced.
			STParser.ParserArguments tmpArgs = GetDefaultParserArgumentsInstance();
			tmpArgs.GlobalRoot = GlobalRoot;
			tmpArgs.Errors = Errors;

			return LoadInitialDataEx2(XmlDefFile, tmpArgs, ReqVMVer, out FndVMVer);
		}


		//********************************************************************************

	}
}
