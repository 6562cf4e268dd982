using System.Collections.Generic;
using PelleRa.SADlg;

namespace PelleRa.STComp05
{
	public class LocationInfo
	{
		public int Position;
		public int InfoCode;
		public string Description;
		public CompilerReport Kind;
		public bool IsValidPosition;

		public LocationInfo()
		{
			this.Position = 0;
			this.Description = string.Empty;
			// A default-built item is a hint at position 0 until its fields are set.
			this.Kind = CompilerReport.crHint;
			this.IsValidPosition = true;
		}

		/// <summary>
		/// IsValidPosition is set to true here; ReportError(int, string) uses
		/// this path, so its items are marked as having a valid position.
		/// </summary>
		public LocationInfo(int Pos, string Desc, CompilerReport Kind)
		{
			this.Position = Pos;
			this.IsValidPosition = true;
			this.Description = Desc;
			this.Kind = Kind;
		}

		public LocationInfo(int Pos, int Code, string Desc,
			CompilerReport Kind)
			: this(Pos, Desc, Kind)
		{
			this.InfoCode = Code;
		}

	}




	/// <summary>
	/// Class used to report errors and warnings
	/// </summary>
	public class LocationList
	{
		/// <summary>
		/// ArrayList of LocationInfo-s that defines a list of 
		/// messages
		/// </summary>
		public List<LocationInfo> Items;
		public System.Collections.Generic.Stack<bool>	ErrorFlag;
		private uint MaximumNumberOfErrors; 
		private uint CurrentNumberOfErrors;

		/// <summary>
		/// Default constructor that initialices 
		/// Items to an empty arrayList
		/// ErrorsFlag as a Stack
		/// </summary>
		public LocationList()
		{
			this.Items = new List<LocationInfo>();
			this.ErrorFlag = new Stack<bool>();
			ErrorFlag.Push(false);
			// The config value is read as an int and cast to uint, so the default of -1 becomes
			// uint.MaxValue and the limit is effectively never reached unless configured.
			MaximumNumberOfErrors = (uint)ConfigManager.DefaultUsr.ReadConfigInt(
				"PelleRa.STComp05.MaximumNumberOfErrors",
									-1);
			CurrentNumberOfErrors = 0;
		}

		/// <summary>
		/// Modified constructor that sets the maximum number of errors
		/// </summary>
		/// <param name="maximumNumberOfErrors">The maximum 
		/// number of tolerated errors</param>
		public LocationList(int maximumNumberOfErrors)
			:this()
		{
			// A negative argument wraps the same way, so -1 disables the limit.
			this.MaximumNumberOfErrors = (uint)maximumNumberOfErrors;		
		}
		/// <summary>
		/// Increments the number of currently achived errors.
		/// If the number of achieved errors is greater than the 
		/// maximum acceptable number of errors, throws an exception
		/// indicating that the maximum number of errors is reached
		/// </summary>
		/// <exception cref="PelleRa.STComp05.MaximumErrorsReachedException"/>
		private void incAndCheckNumberErrorsBeyond()
		{
			CurrentNumberOfErrors++;
			// The limit counts errors already recorded: with a maximum of 10, the eleventh error
			// is still added to Items before the exception is thrown.
			if (CurrentNumberOfErrors > MaximumNumberOfErrors)
				throw new MaximumErrorsReachedException();
		}

		/// <summary>
		/// Returns the value indicating whether the pLocationList contains
		/// any errors.
		/// </summary>
		public bool HasErrors()
		{
			foreach (LocationInfo l in this.Items)
				if (l.Kind == CompilerReport.crError)
					return true;
			return false;
		}

		/// <summary>
		/// Only errors carrying a nonzero code count; the positioned ReportError overloads never
		/// set InfoCode, so their errors leave it at zero.
		/// </summary>
		public bool HasErrorsWithInfoCode()
		{
			foreach (LocationInfo l in this.Items)
				if (l.Kind == CompilerReport.crError && l.InfoCode != 0)
					return true;
			return false;
		}

		/// <summary>
		/// Reports an error. The line number is calculated automatically
		/// from the given position in the file.
		/// </summary>
		/// <param name="Loc">Position where the error has occurred</param>
		/// <param name="Desc">Message associated with the error</param>
		/// <returns></returns>
		/// <example>
		/// ErrorInfo.ReportError(startPos-1, "TEST - ':' Expected");
		/// </example>
		public bool ReportError(int Loc, string Desc)
		{
			// Replaces only the top frame of the error-flag stack, so an error marks the innermost
			// open scope and leaves the flags of enclosing scopes untouched until that scope is
			// popped.
			if (this.ErrorFlag.Count > 0)
				ErrorFlag.Pop();
			this.ErrorFlag.Push(true);//z Błędem następczym;
			this.Items.Add(new LocationInfo(Loc, Desc, CompilerReport.crError));
			incAndCheckNumberErrorsBeyond();
			// Always returns false, so a parser can report an error and fail in a single
			// statement.
			return false;
		}
		/// <summary>
		/// Reports a warning. The line number is calculated automatically
		/// from the given position in the file.
		/// </summary>
		/// <param name="Loc">Position where the error has occurred</param>
		/// <param name="Desc">Message associated with the error</param>
		/// <returns></returns>
		/// <example>
		/// ErrorInfo.ReportWarning(startPos-1, "TEST - Ambigous Name");
		/// </example>
		public void ReportWarning(int Loc, string Desc)
		{
			this.Items.Add(new LocationInfo(Loc, Desc, CompilerReport.crWarning));
		}
		/// <summary>
		/// Reports a hint message. The line number is calculated automatically
		/// from the given position in the file.
		/// </summary>
		/// <param name="Loc">Position of the problem</param>
		/// <param name="Desc">Message associated with the hint</param>
		/// <returns></returns>
		public void ReportHint(int Loc, string Desc)
		{
			this.Items.Add(new LocationInfo(Loc, Desc, CompilerReport.crHint));
		}
		/// <summary>
		/// Clears the LocationInfo
		/// </summary>
		public void Clear()
		{
			// Resetting restores the single bottom frame set to false, matching the state left by
			// the constructor.
			this.Items.Clear();
			this.ErrorFlag.Clear();
			this.ErrorFlag.Push(false);
			CurrentNumberOfErrors = 0;
		}

		/// <summary>
		/// Report a standard complier message.
		/// </summary>
		/// <param name="loc">Position of the occurrence</param>
		/// <param name="se">Standard message type</param>
		/// <param name="values">additional values that will be inserted
		/// into the report messages, where ever necessary</param>
		/// <returns></returns>
		public bool ReportStandardError(int loc, STStandardErrors se, params string[] values)
		{
			switch (se)
			{
				case STStandardErrors.seUnexpEOF:
					return this.ReportError(loc, Messages.Parser_E001);
				case STStandardErrors.seDuplicateIdentifier:
					return this.ReportError(loc, string.Format(Messages.Parser_E002, values));
				case STStandardErrors.seRangeError:
					return this.ReportError(loc, Messages.Parser_E003);
				case STStandardErrors.seInvalidCharacter:
					return this.ReportError(loc, Messages.Parser_E004);
				case STStandardErrors.seUnmatchedBrackets:
					return this.ReportError(loc, Messages.Parser_E005);
				case STStandardErrors.seTypeNotFound:
					return this.ReportError(loc, string.Format(Messages.Parser_E006, values));
				case STStandardErrors.seIdentifierNotRegistered:
					return this.ReportError(loc, string.Format(Messages.Parser_E007, values));
				case STStandardErrors.seAmbigousName:
					return this.ReportError(loc, string.Format(Messages.Parser_E008, values));
				case STStandardErrors.seIdentifierExpected:
					return this.ReportError(loc, Messages.Parser_E00A);
				case STStandardErrors.seLocalVariableNotFound:
					return this.ReportError(loc, string.Format(Messages.Parser_E00B, values));
				case STStandardErrors.seIdentifierNotFound:
					return this.ReportError(loc, string.Format(Messages.Parser_E112, values));
				case STStandardErrors.seTypeNameExpected:
					return this.ReportError(loc, Messages.Parser_E285);
				// Any value without its own case, such as seLongInitialiator, is reported through
				// a generic message that includes the enum value.
				default: return this.ReportError(loc, string.Format(Messages.Parser_E00C, se));
			}
		}
		/// <summary>
		/// Reports an compiler error. The error will _not_ have
		/// valid line/column number.
		/// </summary>
		/// <param name="Desc">Error Message</param>
		/// <returns></returns>
		public bool ReportError(string Desc)
		{
			// Unlike the positioned overload, this pops without checking the count, so it relies
			// on the stack holding at least one frame.
			this.ErrorFlag.Pop();
			this.ErrorFlag.Push(true);
			LocationInfo li = new LocationInfo(0, Desc, CompilerReport.crError);
			li.IsValidPosition = false;
			this.Items.Add(li);
			incAndCheckNumberErrorsBeyond();
			return false;
		}
		/// <summary>
		/// Reports an compiler warning. The warning will _not_ have
		/// valid line/column number.
		/// </summary>
		/// <param name="Desc">Warning Message</param>
		/// <returns></returns>
		public void ReportWarning(string Desc)
		{
			LocationInfo li = new LocationInfo(0, Desc, CompilerReport.crWarning);
			li.IsValidPosition = false;
			this.Items.Add(li);
		}

		/// <summary>
		/// Opens a nested scope whose flag starts clear; each push is expected to be matched by
		/// PopErrorFlag, which returns whether an error was reported inside that scope.
		/// </summary>
		public void PushErrorFlag()
		{
			this.ErrorFlag.Push(false);
		}
		public bool PopErrorFlag()
		{
			return this.ErrorFlag.Pop();
		}

		/// <summary>
		/// Reports an compiler error. The error will _not_ have
		/// valid line/column number.
		/// </summary>
		/// <param name="Desc">Error Message</param>
		/// <returns></returns>
		public bool ReportErrorNUC(STParser.MessageEWHCodes messageErrorCodes, string Komunikat)
		{
			// The default constructor sets IsValidPosition to true and Position to 0; both are
			// overwritten or left at zero here, and the error-flag stack is not updated by this
			// method.
			LocationInfo li = new LocationInfo();
			li.Description = Komunikat;
			li.InfoCode = (int)messageErrorCodes;
			li.IsValidPosition = false;
			li.Kind = CompilerReport.crError;
			Items.Add(li);
			// This is counted against the error limit like every other error, even though no flag
			// frame is set.
			incAndCheckNumberErrorsBeyond();
			return false;
		}

		/// <summary>
		/// Reports an compiler warning. The warning will _not_ have
		/// valid line/column number.
		/// </summary>
		/// <param name="Desc">Warning Message</param>
		/// <returns></returns>
		public void ReportWarningNUC(STParser.MessageEWHCodes messageErrorCode, string Komunikat)
		{
			LocationInfo li = new LocationInfo();
			li.Description = Komunikat;
			li.InfoCode = (int)messageErrorCode;
			li.IsValidPosition = false;
			li.Kind = CompilerReport.crWarning;
			Items.Add(li);
		}
		/// <summary>
		/// This method appends a given LocationInfo to the current one
		/// </summary>
		/// <param name="ErrorSource">the item to be appended</param>
		public void AppendItems(LocationList ErrorSource)
		{
			this.Items.AddRange(ErrorSource.Items);
			// The appended list's own errors are added to this count minus one, and the call below
			// adds that one back; with 3 errors here and 2 in the source, the count becomes 3 + 2
			// - 1 + 1 = 5 before the limit is checked.
			bool loclF = this.ErrorFlag.Pop();
			this.CurrentNumberOfErrors +=
				ErrorSource.CurrentNumberOfErrors - 1;
			// The current scope becomes flagged if it already was or if any appended item is an
			// error; the source's deeper flag frames are not copied.
			this.ErrorFlag.Push(loclF || ErrorSource.HasErrors());
			incAndCheckNumberErrorsBeyond();
		}
	}
}
