/*
 * Pairs a small record of text and repeat count with a token formatter. The formatter appends
 * items from an input token list, starting at its current position, to a new output list.
 */
namespace PelleRa.STComp05
{
	public class Corelation
	{
		public Corelation(string CT, int Rt)
		{
			CorelText = CT;
			CorelRepeat = Rt;
		}

		public string CorelText;
		public int CorelRepeat;

		/// <summary>
		/// True only when the text occurs once and is at least two characters long; ("AB",1) is
		/// single, ("A",1) and ("AB",2) are not.
		/// </summary>
		public bool IsSingle()
		{
			return (CorelRepeat == 1) && (CorelText.Length >= 2);
		}
		
		/// <summary>
		/// Prints as count×(Len:n)text, e.g. 3×(Len:2)AB; a null text shows length 0 and #null.
		/// </summary>
		public override string ToString()
		{
			return $"{CorelRepeat}×(Len:{CorelText?.Length ?? 0}){CorelText ?? "#null"}";
		}
	}

	public static class STCodeFormatter
	{
		#region Fields

		public static string[] ZeroIdent_STKeyWords =
		{
			"END_FUNCTION",
			"END_FUNCTION_BLOCK",
			"END_PROGRAM",
			"FUNCTION",
			"FUNCTION_BLOCK",
			"PROGRAM",
			"TYPE",
			"END_TYPE",
			"STRUCT",
			"END_STRUCT",
		};

		#endregion
    
		public static TokenList FormatTokens(TokenList we)
		{
			TokenList wy = new TokenList(we);

			// When the input can't be positioned at its first item, the output goes back without
			// the loop adding any tokens.
			if (!we.AdjustToZeroItem())
				return wy;

			FormatTokensRec(we, wy, false, 0, new string[] { });

			return wy;
		}

		public static void FormatTokensRec(TokenList we, TokenList wy, bool bFormatted, int cur_ident, string[] EndKeywords)
		{
			// Walks from the current position to the end of the input; every token, keywords
			// included, is appended to the output.
			for (bool bMore = we.nit < we.Lista.Count; bMore; bMore = we.NextTo())
			{
				wy.Lista.Add(we.it);
			}
		}
	}
}
