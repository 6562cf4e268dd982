using System;
using System.Collections.Generic;
//using PelleRa.Syntax;
using PelleRa.Public;
//using PelleRa.LangUtils.Abstract;
//using PelleRa.LangUtils.ST;
//using PelleRa.Comp.Structured;
//using PelleRa.SADlgForms;
//using PelleRa.SADlgForms.Util;
using System.Runtime.CompilerServices;

// The following groups of "usings" match the way the main variables are defined and used within the class
//using IdentExpressionRoot = PelleRa.LangUtils.Abstract.Node<PelleRa.LangUtils.Abstract.IdentifierAbstract>;
//using IdentExpressionType = PelleRa.LangUtils.Abstract.NodeCollection<PelleRa.LangUtils.Abstract.Node<PelleRa.LangUtils.Abstract.IdentifierAbstract>>;
//using GetExpressionRoot = PelleRa.LangUtils.Abstract.Node<PelleRa.LangUtils.Abstract.IdentifierAbstract>;
//using LibDefaultsCollectionType = System.Collections.Generic.List<PelleRa.LangUtils.Abstract.AbstractLibParserInterface>;
//using MConfigKeyEntry = System.Collections.Generic.KeyValuePair<string, PelleRa.LangUtils.Abstract.AbstractTypeCategory[]>;
using MConfigValuesEntry = System.Collections.Generic.KeyValuePair<string, bool>;
//using FuncConfigKeyEntry = System.Tuple<PelleRa.LangUtils.STTokenType, PelleRa.LangUtils.ST.STTypeCat>;
//using FuncConfigValuesEntry = System.Collections.Generic.KeyValuePair<System.Tuple<PelleRa.LangUtils.STTokenType, PelleRa.LangUtils.ST.STTypeCat>, PelleRa.LangUtils.Abstract.AbstractTypeCategory[]>;
//using DataTypeConfigValueEntry = PelleRa.LangUtils.Abstract.AbstractType;
//using DataTypeConfigKeyEntry = System.Tuple< PelleRa.LangUtils.STTokenType, PelleRa.LangUtils.ST.STTypeCat, bool >;
//using DataTypeConfigEntry = System.Collections.Generic.KeyValuePair<System.Tuple<PelleRa.LangUtils.STTokenType, PelleRa.LangUtils.ST.STTypeCat, bool>, PelleRa.LangUtils.Abstract.AbstractType>;
//using VarConfigKeyEntry = PelleRa.LangUtils.STTokenType ;
//using VarConfigValuesEntry = System.Collections.Generic.KeyValuePair<PelleRa.LangUtils.STTokenType, PelleRa.LangUtils.Abstract.AbstractTypeCategory[]>;
//using PelleRa.LangUtils;
//using PelleRa.LangUtils.ST.Descr_file;

using System.Linq;
//using SADlg_Language = PelleRa.SADlgForms.Language;

namespace PelleRa.STComp05
{
    public partial class STParser
    {

        public partial class ParserArguments : ICPDev_CurrentProjectInfo
        {
            /// <summary>
            /// Member values are the bit width divided by four, so pw16bit is 4 and pw32bit is 8;
            /// pwNotSet stays 0 and can be tested as "no width chosen".
            /// </summary>
            public enum PointerWidth
            {
                pwNotSet = 0,
                pw16bit = 16 / 4,
                pw32bit = 32 / 4,
            }
            
        }


        /// <summary>
        /// Groups the three variables used for retain control: the status word result, the mask
        /// applied to it, and the variable that holds the decision.
        /// </summary>
        public struct RetainControlStruct {
			public STVariable StatusWordResult;
			public STVariable StatusMaskWord;
			public STVariable DecisionVariable;
        }

		/// <summary>
		/// Members are numbered in order from 0, so each suffix read as hex equals the member's
		/// integer value, for example ewhc002A is 42. Inserting or reordering members shifts every
		/// later code.
		/// </summary>
		public enum MessageEWHCodes {
			ewhc0000, ewhc0001, ewhc0002, ewhc0003, ewhc0004, ewhc0005, ewhc0006, ewhc0007, ewhc0008,
			ewhc0009, ewhc000A, ewhc000B, ewhc000C, ewhc000D, ewhc000E, ewhc000F, ewhc0010, ewhc0011, ewhc0012, ewhc0013,
			ewhc0014, ewhc0015, ewhc0016, ewhc0017, ewhc0018, ewhc0019, ewhc001A, ewhc001B, ewhc001C, ewhc001D, ewhc001E,
			ewhc001F, ewhc0020, ewhc0021, ewhc0022, ewhc0023, ewhc0024, ewhc0025, ewhc0026, ewhc0027, ewhc0028, ewhc0029,
			ewhc002A, ewhc002B, ewhc002C, ewhc002D, ewhc002E, ewhc002F, ewhc0030, ewhc0031, ewhc0032, ewhc0033, ewhc0034,
			ewhc0035, ewhc0036, ewhc0037, ewhc0038, ewhc0039, ewhc003A, ewhc003B, ewhc003C, ewhc003D, ewhc003E, ewhc003F,
			ewhc0040, ewhc0041, ewhc0042
		}

		#region CASE OF STATEMENTS

		/// <summary>
		/// Contains definitions for the generic handling of the internal representation of a ST-Case-Of statement. In 
		/// principle, this can represent all case of variants.
		/// </summary>
		public class CaseSTLangItem
		{
			#region Declarations

			/// <summary>
			/// Variable whose value is compared against each entry's bounds.
			/// </summary>
			public STVariable SelectorVar;
			/// <summary>
			/// Entries are kept in source order; LastNotMatchedLabel depends on the last one added
			/// being the most recent.
			/// </summary>
			public List<CaseSTLangEntry> DefinedEntrys;
            public string EndCaseLabel;
			public int fSrcLineOffset;
			public SrcCodeInfo fSourceCodeInfo;
			/// <summary>
			/// Public flag with no effect inside this class; any meaning it has comes from the code
			/// that sets and reads it.
			/// </summary>
			public bool Locked;
			public STVariable InternalBoolVar;
			public bool AllowImmConst;
			public object Tag;

			#endregion Declarations

			#region Constructor
			/// <summary>
			/// Constructor for a case of statement
			/// </summary>
			public CaseSTLangItem()
			{
				DefinedEntrys = new List<CaseSTLangEntry>();
				// Immediate constants are allowed by default and have to be switched off
				// explicitly.
				AllowImmConst = true;
			}
			#endregion

			#region Local methods

			/// <summary>
			/// Returns the leave label of the most recently added entry, which is where control
			/// goes when that entry does not match. With no entries, Exists is false and the result
			/// is null.
			/// </summary>
			public string LastNotMatchedLabel(out bool Exists)
			{
				Exists = DefinedEntrys.Count > 0;
				if (Exists)
				{
					CaseSTLangEntry cse = DefinedEntrys[DefinedEntrys.Count - 1];
					return cse.LeaveCaseEntryLabel;
				}
				return null;
			}
			#endregion

		}

		/// <summary>
		/// Definitions for a case-of entry
		/// </summary>
		public class CaseSTLangEntry
		{
			#region Declarations

			/// <summary>
			/// For etSingle only LowBound is expected to carry the value; for etRange both are
			/// expected; for etDefault neither bound is expected to be set.
			/// </summary>
			public STVariable 
				LowBound, 
				HighBound;
			
			public CaseSTLangEntryType 
				EntryType;
			
			/// <summary>
			/// ThisCaseEntryLabel marks the start of this entry's code; LeaveCaseEntryLabel is the
			/// target when the entry's test fails.
			/// </summary>
			public string 
				ThisCaseEntryLabel, 
				LeaveCaseEntryLabel;

			public int fSrcLineOffset;

			public SrcCodeInfo fSourceCodeInfo;
			#endregion Declarations

		}

		/// <summary>
		/// CaseOfEntry types
		/// </summary>
		public enum CaseSTLangEntryType
		{
			/// <summary>
			/// single value
			/// </summary>
			etSingle,

			/// <summary>
			/// type range
			/// </summary>
			etRange,

			/// <summary>
			/// default entry
			/// </summary>
			etDefault
		}

		#endregion

		#region Classdefinition for ModbusReads/Write methods
		/// <summary>
		/// Data packet class for ModbusRead and ModbusWrite library methods
		/// </summary>
		public class CRCModuleData
		{
			/// <summary>
			/// Selector handed over with the algorithm, assembly, class and method names that
			/// identify the checksum routine.
			/// </summary>
			public Int32 mode;
			public string 
				AlgName, 
				AssemblyName, 
				ClassName, 
				MethodName;
		}
		#endregion

		#region DEFINITION for local conversionow context methods:
		/// <summary>
		/// Holds the identifier a conversion is performed for, and the variables currently
		/// involved, which start out empty.
		/// </summary>
		public class ConversionContext
		{
			public List<STVariable> activeVariables;
			public STIdentifier MasterID;
			
			public ConversionContext(STIdentifier masterID)
			{
				MasterID = masterID;
				activeVariables = new List<STVariable>();
			}
		}


		/// <summary>
		/// Orders functions by how many conversion rules each one has, fewest first. Both functions
		/// must be keys of the supplied dictionary or Compare throws KeyNotFoundException.
		/// </summary>
		public class AutoConvertVartypes : IComparer<STFunction>
		{
			private Dictionary<STFunction,
				Dictionary<Int32, ConversionRule>> locInf;
			
			public AutoConvertVartypes(Dictionary<STFunction,
				Dictionary<Int32, ConversionRule>> w)
			{
				locInf = w;
			}


			#region IComparer<STFunction> Members

			public int Compare(STFunction x, STFunction y)
			{
				Dictionary<int, ConversionRule> dicX = locInf[x];
				Dictionary<int, ConversionRule> dicY = locInf[y];
				if (dicX.Count < dicY.Count)
				{
					return -1;
				}
				else if (dicX.Count == dicY.Count)
				{
					// Equal counts tie, so a sort with this comparer is not guaranteed to keep the
					// previous order of such functions.
					return 0;
				}
				return 1;
			}
			#endregion
		}
		#endregion

		
	}
}
