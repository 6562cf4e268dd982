using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace AxDalreLia
{
	#region Event delegate and event class definitions
	/// <summary>
	/// The event objects below use public fields and not properties, so handlers can assign to them
	/// directly. The multicaster reads those fields back into ref and out parameters.
	/// </summary>
	public class IDalreLiaorEvents_OnKeyPressEvent 
	{
		public short key;

		public IDalreLiaorEvents_OnKeyPressEvent(short key) 
		{
			this.key = key;
		}
	}

	public delegate void IDalreLiaorEvents_OnKeyPressEventHandler(object sender, IDalreLiaorEvents_OnKeyPressEvent e);

	/// <summary>
	/// completeList and displayList are filled in only by handlers. currWord starts with the
	/// component's value and may be replaced.
	/// </summary>
	public class IDalreLiaorEvents_OnShowCtxEvent 
	{
		public string line;
		public int posInLine;
		public string currWord;
		public string completeList;
		public string displayList;

		public IDalreLiaorEvents_OnShowCtxEvent(string line, int posInLine, string currWord) 
		{
			this.line = line;
			this.posInLine = posInLine;
			this.currWord = currWord;
		}
	}

	public delegate void IDalreLiaorEvents_OnShowCtxEventHandler(object sender, IDalreLiaorEvents_OnShowCtxEvent e);

	public class IDalreLiaorEvents_OnContextHelpEvent 
	{
		public string currWord;
		public string currLine;
		public int cursorPos;

		public IDalreLiaorEvents_OnContextHelpEvent(string currWord, string currLine, int cursorPos) 
		{
			this.currWord = currWord;
			this.currLine = currLine;
			this.cursorPos = cursorPos;
		}
	}

	public delegate void IDalreLiaorEvents_OnContextHelpEventHandler(object sender, IDalreLiaorEvents_OnContextHelpEvent e);

	/// <summary>
	/// The two colours are unsigned 32-bit values passed through unchanged. This code does not
	/// convert them to System.Drawing colours.
	/// </summary>
	public class IDalreLiaorEvents_OnSpecialLineColorsEvent 
	{
		public int line;
		public int special;
		public uint fgColor;
		public uint bgColor;

		public IDalreLiaorEvents_OnSpecialLineColorsEvent(int line, int special, uint fgColor, uint bgColor) 
		{
			this.line = line;
			this.special = special;
			this.fgColor = fgColor;
			this.bgColor = bgColor;
		}
	}

	public delegate void IDalreLiaorEvents_OnSpecialLineColorsEventHandler(object sender, IDalreLiaorEvents_OnSpecialLineColorsEvent e);

	public class IDalreLiaorEvents_OnEditorKeyDownEvent 
	{
		public short key;
		public int shiftState;

		public IDalreLiaorEvents_OnEditorKeyDownEvent(short key, int shiftState) 
		{
			this.key = key;
			this.shiftState = shiftState;
		}
	}

	public delegate void IDalreLiaorEvents_OnEditorKeyDownEventHandler(object sender, IDalreLiaorEvents_OnEditorKeyDownEvent e);

	public class IDalreLiaorEvents_OnEditorKeyPressEvent 
	{
		public short key;

		public IDalreLiaorEvents_OnEditorKeyPressEvent(short key) 
		{
			this.key = key;
		}
	}

	public delegate void IDalreLiaorEvents_OnEditorKeyPressEventHandler(object sender, IDalreLiaorEvents_OnEditorKeyPressEvent e);

	public class IDalreLiaorEvents_OnEditorKeyUpEvent 
	{
		public short key;
		public int shiftState;

		public IDalreLiaorEvents_OnEditorKeyUpEvent(short key, int shiftState) 
		{
			this.key = key;
			this.shiftState = shiftState;
		}
	}

	public delegate void IDalreLiaorEvents_OnEditorKeyUpEventHandler(object sender, IDalreLiaorEvents_OnEditorKeyUpEvent e);

	public class IDalreLiaorEvents_OnEditorMouseCursorEvent 
	{
		public int charIndex;
		public int lineIndex;
		public int aCursor;

		public IDalreLiaorEvents_OnEditorMouseCursorEvent(int charIndex, int lineIndex, int aCursor) 
		{
			this.charIndex = charIndex;
			this.lineIndex = lineIndex;
			this.aCursor = aCursor;
		}
	}

	public delegate void IDalreLiaorEvents_OnEditorMouseCursorEventHandler(object sender, IDalreLiaorEvents_OnEditorMouseCursorEvent e);

	public class IDalreLiaorEvents_OnSecondParameterTokenEvent 
	{
		public int currentIndex;
		public int level;
		public int indexToDisplay;
		public short key;
		public string displayString;

		public IDalreLiaorEvents_OnSecondParameterTokenEvent(int currentIndex, int level, int indexToDisplay, short key, string displayString) 
		{
			this.currentIndex = currentIndex;
			this.level = level;
			this.indexToDisplay = indexToDisplay;
			this.key = key;
			this.displayString = displayString;
		}
	}

	public delegate void IDalreLiaorEvents_OnSecondParameterTokenEventHandler(object sender, IDalreLiaorEvents_OnSecondParameterTokenEvent e);

	/// <summary>
	/// canExecute arrives holding the component's current value. A handler sets it to decide
	/// whether the completion goes ahead.
	/// </summary>
	public class IDalreLiaorEvents_OnSecondCompletionExecuteEvent 
	{
		public DalreLia.TxProposalType kind;
		public string currentInput;
		public int x;
		public int y;
		public bool canExecute;

		public IDalreLiaorEvents_OnSecondCompletionExecuteEvent(DalreLia.TxProposalType kind, string currentInput, int x, int y, bool canExecute) 
		{
			this.kind = kind;
			this.currentInput = currentInput;
			this.x = x;
			this.y = y;
			this.canExecute = canExecute;
		}
	}

	public delegate void IDalreLiaorEvents_OnSecondCompletionExecuteEventHandler(object sender, IDalreLiaorEvents_OnSecondCompletionExecuteEvent e);

	public class IDalreLiaorEvents_OnSecondCodeCompletionEvent 
	{
		public string value;
		public int shiftState;
		public int index;
		public short endTokenChar;

		public IDalreLiaorEvents_OnSecondCodeCompletionEvent(string value, int shiftState, int index, short endTokenChar) 
		{
			this.value = value;
			this.shiftState = shiftState;
			this.index = index;
			this.endTokenChar = endTokenChar;
		}
	}

	public delegate void IDalreLiaorEvents_OnSecondCodeCompletionEventHandler(object sender, IDalreLiaorEvents_OnSecondCodeCompletionEvent e);

	public class IDalreLiaorEvents_OnSecondProposalChangeEvent 
	{
		public int aindex;

		public IDalreLiaorEvents_OnSecondProposalChangeEvent(int aindex) 
		{
			this.aindex = aindex;
		}
	}

	public delegate void IDalreLiaorEvents_OnSecondProposalChangeEventHandler(object sender, IDalreLiaorEvents_OnSecondProposalChangeEvent e);

	public class IDalreLiaorEvents_OnSecondAfterCodeCompletionEvent 
	{
		public string value;
		public int shiftState;
		public int index;
		public short endToken;

		public IDalreLiaorEvents_OnSecondAfterCodeCompletionEvent(string value, int shiftState, int index, short endToken) 
		{
			this.value = value;
			this.shiftState = shiftState;
			this.index = index;
			this.endToken = endToken;
		}
	}

	public delegate void IDalreLiaorEvents_OnSecondAfterCodeCompletionEventHandler(object sender, IDalreLiaorEvents_OnSecondAfterCodeCompletionEvent e);

	public class IDalreLiaorEvents_OnPrimeProposalChangeEvent 
	{
		public int aindex;

		public IDalreLiaorEvents_OnPrimeProposalChangeEvent(int aindex) 
		{
			this.aindex = aindex;
		}
	}

	public delegate void IDalreLiaorEvents_OnPrimeProposalChangeEventHandler(object sender, IDalreLiaorEvents_OnPrimeProposalChangeEvent e);

	public class IDalreLiaorEvents_OnDropFilesEvent 
	{
		public int x;
		public int y;
		public string aFiles;

		public IDalreLiaorEvents_OnDropFilesEvent(int x, int y, string aFiles) 
		{
			this.x = x;
			this.y = y;
			this.aFiles = aFiles;
		}
	}

	public delegate void IDalreLiaorEvents_OnDropFilesEventHandler(object sender, IDalreLiaorEvents_OnDropFilesEvent e);

	public class IDalreLiaorEvents_OnGutterClickEvent 
	{
		public DalreLia.TxMouseButton button;
		public int x;
		public int y;
		public int line;

		public IDalreLiaorEvents_OnGutterClickEvent(DalreLia.TxMouseButton button, int x, int y, int line) 
		{
			this.button = button;
			this.x = x;
			this.y = y;
			this.line = line;
		}
	}

	public delegate void IDalreLiaorEvents_OnGutterClickEventHandler(object sender, IDalreLiaorEvents_OnGutterClickEvent e);

	#endregion 

#if AXHOST_COM_WRAPPER // the COM event sink of AxInterop.DalreLia.cs, left out of the build with it
	/// <summary>
	/// With ClassInterfaceType.None, COM sees only the IDalreLiaorEvents interface this class
	/// implements. The component calls the methods below as its event sink.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class AxDalreLiaorEventMulticaster : DalreLia.IDalreLiaorEvents
	{
		/// <summary>
		/// Every event is raised on this object, and this object is also passed as the sender, so
		/// handlers see the editor control and not the multicaster.
		/// </summary>
		private AxDalreLiaor parent;

		public AxDalreLiaorEventMulticaster(AxDalreLiaor parent)
		{
			this.parent = parent;
		}

		public virtual void OnActivate()
		{
			// Events that carry no data pass a fresh, empty EventArgs each time.
			EventArgs e = new EventArgs();
			parent.RaiseOnOnActivate(parent, e);
		}

		public virtual void OnClick()
		{
			EventArgs e = new EventArgs();
			parent.RaiseOnOnClick(parent, e);
		}

		public virtual void OnCreate()
		{
			EventArgs e = new EventArgs();
			parent.RaiseOnOnCreate(parent, e);
		}

		public virtual void OnDblClick()
		{
			EventArgs e = new EventArgs();
			parent.RaiseOnOnDblClick(parent, e);
		}

		public virtual void OnDestroy()
		{
			EventArgs e = new EventArgs();
			parent.RaiseOnOnDestroy(parent, e);
		}

		public virtual void OnDeactivate()
		{
			EventArgs e = new EventArgs();
			parent.RaiseOnOnDeactivate(parent, e);
		}

		public virtual void OnKeyPress(ref short key)
		{
			IDalreLiaorEvents_OnKeyPressEvent e = new IDalreLiaorEvents_OnKeyPressEvent(key);
			parent.RaiseOnOnKeyPress(parent, e);
			// Copy the key back only after all handlers have run, so that a handler can replace or
			// change the key before the component uses it. Moving this line above the raise would
			// pass the original key straight through.
			key = e.key;
		}

		public virtual void OnMouseEnter()
		{
			EventArgs e = new EventArgs();
			parent.RaiseOnOnMouseEnter(parent, e);
		}

		public virtual void OnMouseLeave()
		{
			EventArgs e = new EventArgs();
			parent.RaiseOnOnMouseLeave(parent, e);
		}

		public virtual void OnPaint()
		{
			EventArgs e = new EventArgs();
			parent.RaiseOnOnPaint(parent, e);
		}

		public virtual void OnShowCtx(string line, int posInLine, ref string currWord, out string completeList, out string displayList)
		{
			IDalreLiaorEvents_OnShowCtxEvent e = new IDalreLiaorEvents_OnShowCtxEvent(line, posInLine, currWord);
			parent.RaiseOnOnShowCtx(parent, e);
			// The component's out parameters take whatever the handlers left in the event object.
			// completeList and displayList are never set by the constructor, so if no handler
			// assigns them, null goes back to the component.
			currWord = e.currWord;completeList = e.completeList;displayList = e.displayList;
		}

		public virtual void OnContextHelp(string currWord, string currLine, int cursorPos)
		{
			IDalreLiaorEvents_OnContextHelpEvent e = new IDalreLiaorEvents_OnContextHelpEvent(currWord, currLine, cursorPos);
			// This call has no ref or out parameters, so changes that handlers make to the event
			// object are discarded.
			parent.RaiseOnOnContextHelp(parent, e);
		}

		public virtual void OnSpecialLineColors(int line, ref int special, ref uint fgColor, ref uint bgColor)
		{
			IDalreLiaorEvents_OnSpecialLineColorsEvent e = new IDalreLiaorEvents_OnSpecialLineColorsEvent(line, special, fgColor, bgColor);
			parent.RaiseOnOnSpecialLineColors(parent, e);
			// The line number is input only and is not copied back. Special and both colours go
			// back by ref, so a handler that leaves them alone returns the values the component
			// passed in.
			special = e.special;fgColor = e.fgColor;bgColor = e.bgColor;
		}

		public virtual void OnEditorKeyDown(ref short key, int shiftState)
		{
			IDalreLiaorEvents_OnEditorKeyDownEvent e = new IDalreLiaorEvents_OnEditorKeyDownEvent(key, shiftState);
			parent.RaiseOnOnEditorKeyDown(parent, e);
			// shiftState is passed by value, so only the key can be changed by a handler.
			key = e.key;
		}

		public virtual void OnEditorKeyPress(ref short key)
		{
			IDalreLiaorEvents_OnEditorKeyPressEvent e = new IDalreLiaorEvents_OnEditorKeyPressEvent(key);
			parent.RaiseOnOnEditorKeyPress(parent, e);
			key = e.key;
		}

		public virtual void OnEditorKeyUp(ref short key, int shiftState)
		{
			IDalreLiaorEvents_OnEditorKeyUpEvent e = new IDalreLiaorEvents_OnEditorKeyUpEvent(key, shiftState);
			parent.RaiseOnOnEditorKeyUp(parent, e);
			// As with key down, only the key is returned and shiftState is input only.
			key = e.key;
		}

		public virtual void OnEditorMouseCursor(int charIndex, int lineIndex, ref int aCursor)
		{
			IDalreLiaorEvents_OnEditorMouseCursorEvent e = new IDalreLiaorEvents_OnEditorMouseCursorEvent(charIndex, lineIndex, aCursor);
			parent.RaiseOnOnEditorMouseCursor(parent, e);
			// Only aCursor goes back. The character and line indexes tell the handler where the
			// mouse is.
			aCursor = e.aCursor;
		}

		public virtual void OnShowSecondProposal()
		{
			EventArgs e = new EventArgs();
			parent.RaiseOnOnShowSecondProposal(parent, e);
		}

		public virtual void OnSecondParameterToken(int currentIndex, ref int level, ref int indexToDisplay, ref short key, ref string displayString)
		{
			IDalreLiaorEvents_OnSecondParameterTokenEvent e = new IDalreLiaorEvents_OnSecondParameterTokenEvent(currentIndex, level, indexToDisplay, key, displayString);
			parent.RaiseOnOnSecondParameterToken(parent, e);
			// currentIndex is input only. The other four values go back to the component in the
			// order shown. A handler that changes currentIndex on the event object has no effect.
			level = e.level;indexToDisplay = e.indexToDisplay;key = e.key;displayString = e.displayString;
		}

		public virtual void OnSecondCompletionExecute(DalreLia.TxProposalType kind, ref string currentInput, ref int x, ref int y, ref bool canExecute)
		{
			IDalreLiaorEvents_OnSecondCompletionExecuteEvent e = new IDalreLiaorEvents_OnSecondCompletionExecuteEvent(kind, currentInput, x, y, canExecute);
			parent.RaiseOnOnSecondCompletionExecute(parent, e);
			// kind is not copied back. currentInput, the x and y position and canExecute all go
			// back by ref, so a handler can move the proposal or stop it running.
			currentInput = e.currentInput;x = e.x;y = e.y;canExecute = e.canExecute;
		}

		public virtual void OnSecondCodeCompletion(ref string value, int shiftState, int index, short endTokenChar)
		{
			IDalreLiaorEvents_OnSecondCodeCompletionEvent e = new IDalreLiaorEvents_OnSecondCodeCompletionEvent(value, shiftState, index, endTokenChar);
			parent.RaiseOnOnSecondCodeCompletion(parent, e);
			// Only value goes back to the component. shiftState, index and endTokenChar are input
			// only, even though the event object exposes them as writable fields.
			value = e.value;
		}

		public virtual void OnSecondClose()
		{
			EventArgs e = new EventArgs();
			parent.RaiseOnOnSecondClose(parent, e);
		}

		public virtual void OnSecondProposalChange(int aindex)
		{
			IDalreLiaorEvents_OnSecondProposalChangeEvent e = new IDalreLiaorEvents_OnSecondProposalChangeEvent(aindex);
			parent.RaiseOnOnSecondProposalChange(parent, e);
		}

		public virtual void OnSecondProposalCancelled()
		{
			EventArgs e = new EventArgs();
			parent.RaiseOnOnSecondProposalCancelled(parent, e);
		}

		public virtual void OnSecondAfterCodeCompletion(string value, int shiftState, int index, short endToken)
		{
			IDalreLiaorEvents_OnSecondAfterCodeCompletionEvent e = new IDalreLiaorEvents_OnSecondAfterCodeCompletionEvent(value, shiftState, index, endToken);
			// Unlike OnSecondCodeCompletion, this is a notification only. Nothing is copied back
			// to the component.
			parent.RaiseOnOnSecondAfterCodeCompletion(parent, e);
		}

		public virtual void OnPrimeProposalChange(int aindex)
		{
			IDalreLiaorEvents_OnPrimeProposalChangeEvent e = new IDalreLiaorEvents_OnPrimeProposalChangeEvent(aindex);
			parent.RaiseOnOnPrimeProposalChange(parent, e);
		}

		public virtual void OnDropFiles(int x, int y, string aFiles)
		{
			IDalreLiaorEvents_OnDropFilesEvent e = new IDalreLiaorEvents_OnDropFilesEvent(x, y, aFiles);
			// aFiles arrives as a single string. Handlers' changes to x, y or aFiles are not
			// returned.
			parent.RaiseOnOnDropFiles(parent, e);
		}

		public virtual void OnGutterClick(DalreLia.TxMouseButton button, int x, int y, int line)
		{
			IDalreLiaorEvents_OnGutterClickEvent e = new IDalreLiaorEvents_OnGutterClickEvent(button, x, y, line);
			// This is a notification only. The button, position and line are not returned.
			parent.RaiseOnOnGutterClick(parent, e);
		}
	}
#endif
}
