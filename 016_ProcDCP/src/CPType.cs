/*
 * Wraps a programmable-controller data type code (CPTypes) and converts it to and from its
 * type-name string, reports its byte size, and lists the display formats allowed for it. Parse and
 * ToString use the same names, so each listed name round-trips. The implicit conversion to CPTypes
 * lets other code switch on a CPType directly, as GetDisplayFormats does.
 */
using System.Collections.Generic;

namespace ProcDCP
{
	public class CPType
	{
		/// <summary>
		/// The only state. The == and != operators compare just this value, so two separate
		/// instances holding the same code are equal under ==.
		/// </summary>
		CPTypes eType;

		#region Casting implicit casting operators

		public static implicit operator CPTypes(CPType t)
		{
			return t.eType;
		}

		public static bool operator !=(CPType t1, CPType t2)
		{
			return t1.eType != t2.eType;
		}

		public static bool operator ==(CPType t1, CPType t2)
		{
			return t1.eType == t2.eType;
		}

		public static CPType Parse(string s)
		{
			// Null or empty input gives OTHER instead of throwing.
			if (string.IsNullOrEmpty(s))
			{
				return new CPType(CPTypes.OTHER);
			}

			// Removes the "$DEFAULT." prefix wherever it occurs, so "$DEFAULT.INT" parses as INT.
			// Matching is case-sensitive, so "int" falls through to OTHER.
			s = s.Replace("$DEFAULT.", "");
			CPTypes retVal;

			switch (s)
			{
				case "BOOL": retVal = CPTypes.BOOL; break;
				case "BYTE": retVal = CPTypes.BYTE; break;
				case "USINT": retVal = CPTypes.USINT; break;
				case "INT": retVal = CPTypes.INT; break;
				case "SINT": retVal = CPTypes.SINT; break;
				case "WORD": retVal = CPTypes.WORD; break;
				case "UINT": retVal = CPTypes.UINT; break;
				case "REAL": retVal = CPTypes.REAL; break;
				case "LREAL": retVal = CPTypes.LREAL; break;
				case "DINT": retVal = CPTypes.DINT; break;
				case "DWORD": retVal = CPTypes.DWORD; break;
				case "UDINT": retVal = CPTypes.UDINT; break;
				case "TIME": retVal = CPTypes.TIME; break;
				case "DATE": retVal = CPTypes.DATE; break;
				case "TIME_OF_DAY": retVal = CPTypes.TIME_OF_DAY; break;
				case "DATE_AND_TIME": retVal = CPTypes.DATE_AND_TIME; break;
				case "LWORD": retVal = CPTypes.LWORD; break;
				case "ULINT": retVal = CPTypes.ULINT; break;
				case "LINT": retVal = CPTypes.LINT; break;
				case "FINT": retVal = CPTypes.FINT; break;
				// The "$" stays part of the name, and ToString writes "$DPPTR" back the same way.
				case "$DPPTR": retVal = CPTypes.DPPTR; break;
				case "STRING": retVal = CPTypes.STRING; break;
				case "WSTRING": retVal = CPTypes.WSTRING; break;
				default: retVal = CPTypes.OTHER;break;
			}

			return new CPType(retVal);
		}

		#endregion

		#region To

		public override string ToString()
		{
			switch (eType)
			{
				case CPTypes.BOOL: return "BOOL";
				case CPTypes.BYTE: return "BYTE";
				case CPTypes.USINT: return "USINT";
				case CPTypes.INT: return "INT";
				case CPTypes.SINT: return "SINT";
				case CPTypes.WORD: return "WORD";
				case CPTypes.UINT: return "UINT";
				case CPTypes.REAL: return "REAL";
				case CPTypes.LREAL: return "LREAL";
				case CPTypes.DINT: return "DINT";
				case CPTypes.UDINT: return "UDINT";
				case CPTypes.DWORD: return "DWORD";
				case CPTypes.TIME: return "TIME";
				case CPTypes.DATE: return "DATE";
				case CPTypes.TIME_OF_DAY: return "TIME_OF_DAY";
				case CPTypes.DATE_AND_TIME: return "DATE_AND_TIME";
				case CPTypes.ULINT: return "ULINT";
				case CPTypes.LWORD: return "LWORD";
				case CPTypes.LINT: return "LINT";
				case CPTypes.FINT: return "FINT";
				case CPTypes.DPPTR: return "$DPPTR";
				case CPTypes.STRING: return "STRING";
				case CPTypes.WSTRING: return "WSTRING";
				default: return "OTHER";
			}
		}
		#endregion

		#region Constructors

		public CPType()
		{
			eType = CPTypes.OTHER;
		}

		public CPType(string Value)
		{
			// Parse returns a CPType, which the implicit operator turns into the CPTypes value
			// stored here.
			eType = Parse(Value);
		}

		public CPType(CPTypes nType)
		{
			eType = nType;
		}

		#endregion

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Returns the byte width of the type, for example 2 for INT and 8 for DATE_AND_TIME. DPPTR
		/// and OTHER fall to the default and give 0.
		/// </summary>
		public int SizeOf()
		{
			switch (eType)
			{
				case CPTypes.BOOL: return 1;
				case CPTypes.BYTE: return 1;
				case CPTypes.USINT: return 1;
				case CPTypes.INT: return 2;
				case CPTypes.SINT: return 1;
				case CPTypes.WORD: return 2;
				case CPTypes.UINT: return 2;
				case CPTypes.REAL: return 4;
				case CPTypes.LREAL: return 8;
				case CPTypes.DINT: return 4;
				case CPTypes.UDINT: return 4;
				case CPTypes.DWORD: return 4;
				case CPTypes.TIME: return 4;
				case CPTypes.DATE: return 4;
				case CPTypes.TIME_OF_DAY: return 4;
				case CPTypes.DATE_AND_TIME: return 8;
				case CPTypes.ULINT: return 8;
				case CPTypes.LWORD: return 8;
				case CPTypes.LINT: return 8;
				case CPTypes.FINT: return 4;
				case CPTypes.STRING: return 4;
				case CPTypes.WSTRING: return 4;
				default: return 0;
			}
		}

		public bool IsBOOL
		{
			get { return eType == CPTypes.BOOL; }
		}
	}

	public static class CPTypeDisplayFormats
	{
		/// <summary>
		/// For the thirteen listed types the result is [Default, BIN, BOOL, HEX]. Any other type,
		/// such as LREAL or STRING, gets only [Default].
		/// </summary>
		public static DisplayFormats[] GetDisplayFormats(this CPType type)
		{
			var retVal = new List<DisplayFormats>();

			switch ((CPTypes)type)
			{
				case CPTypes.BOOL:
				case CPTypes.BYTE:
				case CPTypes.USINT:
				case CPTypes.INT:
				case CPTypes.SINT:
				case CPTypes.WORD:
				case CPTypes.UINT:
				case CPTypes.DINT:
				case CPTypes.UDINT:
				case CPTypes.TIME:
				case CPTypes.DATE:
				case CPTypes.TIME_OF_DAY:
				case CPTypes.REAL:
					retVal.Add(DisplayFormats.BIN);
					retVal.Add(DisplayFormats.BOOL);
					retVal.Add(DisplayFormats.HEX);
					break;
			}

			// Inserting at index 0 keeps Default first in every result, including when the list
			// was empty.
			retVal.Insert(0, DisplayFormats.Default);

			return retVal.ToArray();
		}
	}
}
