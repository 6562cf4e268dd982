using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace PelleRa
{
	/// <summary>
	/// Static helpers for writing and reading comma-separated lines, with yes/no flags stored as
	/// "y"/"n".
	/// </summary>
	public class CSVUtil
	{
		/// <summary>
		/// Null and empty both come back as an empty, unquoted field.
		/// </summary>
		public static string quoteCSV(string we)
		{
			if(String.IsNullOrEmpty(we)) return "";
			
			// Fields holding a space, quote, comma or line break are wrapped in quotes, e.g. a"b
			// becomes "a""b"; others are returned as they are.
			if(we.IndexOfAny(new char[]{' ', '"', ',', '\n', '\r'}) >= 0)
			{
				StringBuilder sbcsv = new StringBuilder();
				sbcsv.Append('"');

				foreach(char ch in we)
				{
					if(ch == '"')
						sbcsv.Append("\"\"");
					else sbcsv.Append(ch);
				}

				sbcsv.Append('"');
				return sbcsv.ToString();
			}
			return we;
		}

		/// <summary>
		/// Line continuation is only ever set together with the quoted flag, so the parser only has
		/// to handle three states.
		/// </summary>
		[Flags]
		enum CSVState { csNormal=0, csLineCont=1, csQuoted=2 }
		//Reads a single CSV (comma-seperated values) line, supporting fields with quotes, embedded
		//commas inside quoted strings (quote quoted), and line continuation for stings 
		//containing new lines (eol)
		public static string[] readCSVLine(string we, StreamReader sbr)
		{
			int lidx = 0;
			CSVState cs = CSVState.csNormal;
			List<string> retFields = new List<string>();
			
			// Each pass parses from lidx in the current state, then either breaks with the
			// finished field list or continues in the new state.
			while(true)
			{
				if (cs == CSVState.csNormal)
				{
					int startField = lidx;
					bool restart = false;
					
					for(; lidx < we.Length; lidx++) //Loop will break after adding last field
					{
						char ch = we[lidx];
						switch(ch)
						{
							case ',':
								string retStr = we.Substring(startField, lidx - startField);
								retFields.Add(retStr);
								// Skips the comma so a quote right after it opens a quoted field.
								lidx++;
								if(lidx < we.Length && we[lidx] == '"')
								      cs |= CSVState.csQuoted;
								restart = true;
							break;
							
							case '"':
								// A quote is only allowed as the first character of a field; a"b
								// is rejected.
								if(startField != lidx)
         							throw new CSVUtilException("Malformed input line "+we);
         						
         						cs |= CSVState.csQuoted;
								restart = true;
							break;
							
							default:
								//Proceed to next character
							break;
						}
						if(restart) break;
					}
					if(restart) continue;
					//Reached the last field
					retFields.Add(we.Substring(startField, lidx - startField));
					break; //Normal finished parsing here

				}
				else if(cs == CSVState.csQuoted)
				{
					lidx++; //Now our character is one past the quote
					StringBuilder sbq = new StringBuilder();
					bool restart = false;
					bool finished = false;

					for(; lidx < we.Length; lidx++)
					{
						if(we[lidx] == '"')
						{
							// A closing quote must be followed by another quote, a comma or the
							// end of the line.
							int nextCh = (lidx+1);
							if (nextCh < we.Length)
							{
								if (we[nextCh] == '"')
								{
									sbq.Append('"'); //Splice together quoted quotes
									lidx = nextCh;
									//lidx++ will happen next in the 'for' loop => start reading the following quotes char
								}
								else if(we[nextCh] == ',')
								{
									retFields.Add(sbq.ToString());
									cs &= ~CSVState.csQuoted; //Finish reading the quote
									lidx = nextCh + 1;

									restart = true;
									break;
								}
								else throw new CSVUtilException("Invalid entry when parsing "+we);
							}
							else
							{
								//Finished reading the line
								cs &= ~CSVState.csQuoted;
								retFields.Add(sbq.ToString());
								finished = true;
								break;
							}
						}
						else sbq.Append(we[lidx]);
					}
					if(restart) continue;
					if(finished) break;

					//Quoted string extended to next line due to eol in string
					sbq.AppendLine();
					cs |= CSVState.csLineCont;

					//Store the part read so far and load the following line
					retFields.Add(sbq.ToString());
					// If the stream ends inside a quoted field, we becomes null and the next pass
					// throws on we.Length.
					we = sbr.ReadLine();
					lidx = 0;
				}
				else if(cs == (CSVState.csQuoted | CSVState.csLineCont))
				{
					/* We are reading a quoted string that contains eol -> until the quoted string isn't terminated with an approperior character,
					 * continue reading line. */


					int lastIm = retFields.Count - 1;
					// The field stored at the end of the previous line is taken back off the list
					// and extended, so a field spanning several lines is returned as one entry.
					StringBuilder sbq = new StringBuilder(retFields[lastIm]);
					retFields.RemoveAt(lastIm); //Remove it, since we are rebuilding it into a continued quoted sequence
					bool restart = false;
					bool finished = false;

					while(lidx < we.Length)
					{
						if(we[lidx] == '"')
						{
							int nextCh = (lidx+1);
							if (nextCh < we.Length)
							{
								if (we[nextCh] == '"') //We are reading escaped quotes -> Just add one " to the stream and continue reading...
								{
									sbq.Append('"');
									lidx = nextCh + 1;
									continue;
								}
								else if (we[nextCh] == ',') //The quoted string sequence is terminated and valid => store it
								{
									retFields.Add(sbq.ToString());
									cs &= ~(CSVState.csQuoted | CSVState.csLineCont); //Remove quoted flag
									lidx = nextCh + 1; //Continue parsing from the character following the ,
									restart = true;
									break;
								}
								else throw new CSVUtilException("Malformed input line "+we);
							}
							else
							{
								cs &= ~(CSVState.csQuoted | CSVState.csLineCont);
								retFields.Add(sbq.ToString());
								lidx = nextCh;
								finished = true;
								break;
							}
						}
						sbq.Append(we[lidx]);
						lidx++;
					}
					if(restart) continue;
					if(finished) break;

					//Still quoted (we reached the end of string without sensing the ending sequence of ",
					sbq.AppendLine();
					cs |= CSVState.csLineCont;
					retFields.Add(sbq.ToString());

					we = sbr.ReadLine();
					lidx = 0; //start reading at character 0
				}
				else
				{
					throw new CSVUtilException("Invalid state while parsing "+we);
				}
			}

			return retFields.ToArray();
		}
		
		/// <summary>
		/// Any nonzero value is written as "y".
		/// </summary>
		public static string bitToStr(int p)
		{
			return (p != 0) ? "y" : "n";
		}
		
		/// <summary>
		/// Sets or clears the mask bits in value for "y"/"n" in either case; for any other text
		/// value is left unchanged and false is returned.
		/// </summary>
		public static bool strToBit(string s, int mask, ref int value)
		{
			switch(s)
			{
				case "y":
				case "Y":
					value |=  mask;
					return true;
				
				case "n":
				case "N":
					value &= ~mask;
					return true;
				
				default: 
					return false;
			}
		}
	}
}
