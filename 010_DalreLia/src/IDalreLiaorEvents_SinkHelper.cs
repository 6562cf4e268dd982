/*
 * Bridges the IDalreLiaorEvents interface to .NET delegates. Each interface method checks its
 * matching public delegate field and calls it with the same arguments if one is set; otherwise it
 * returns without doing anything. The fields start null in the internal constructor and nothing
 * inside the class assigns them, so an event reaches managed code only after outside code fills in
 * its field. Arguments passed by ref or out go straight through to the handler, so whatever the
 * handler writes is what the caller of the interface method gets back. The class is sealed and
 * marked hidden in the type library, and it keeps no state besides the delegate fields and
 * m_dwCookie.
 */
namespace DalreLia
{
	
	
	/// <summary>
	/// With ClassInterfaceType.None, no class interface is generated for this type. COM clients
	/// therefore see only the IDalreLiaorEvents methods it implements.
	/// </summary>
	[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	public sealed class IDalreLiaorEvents_SinkHelper : DalreLia.IDalreLiaorEvents
	{
		
		/// <summary>
		/// Set to 0 by the constructor and not read or written anywhere else in this class.
		/// </summary>
		public int m_dwCookie;
		
		/// <summary>
		/// There is one field per interface method, and a null field means that event is dropped
		/// silently. Because these are delegate fields, one field may hold several combined
		/// handlers, and all of them run in order on each call.
		/// </summary>
		public IDalreLiaorEvents_OnActivateEventHandler m_OnActivateDelegate;
		
		public IDalreLiaorEvents_OnClickEventHandler m_OnClickDelegate;
		
		public IDalreLiaorEvents_OnCreateEventHandler m_OnCreateDelegate;
		
		public IDalreLiaorEvents_OnDblClickEventHandler m_OnDblClickDelegate;
		
		public IDalreLiaorEvents_OnDestroyEventHandler m_OnDestroyDelegate;
		
		public IDalreLiaorEvents_OnDeactivateEventHandler m_OnDeactivateDelegate;
		
		public IDalreLiaorEvents_OnKeyPressEventHandler m_OnKeyPressDelegate;
		
		public IDalreLiaorEvents_OnMouseEnterEventHandler m_OnMouseEnterDelegate;
		
		public IDalreLiaorEvents_OnMouseLeaveEventHandler m_OnMouseLeaveDelegate;
		
		public IDalreLiaorEvents_OnPaintEventHandler m_OnPaintDelegate;
		
		public IDalreLiaorEvents_OnShowCtxEventHandler m_OnShowCtxDelegate;
		
		public IDalreLiaorEvents_OnContextHelpEventHandler m_OnContextHelpDelegate;
		
		public IDalreLiaorEvents_OnSpecialLineColorsEventHandler m_OnSpecialLineColorsDelegate;
		
		public IDalreLiaorEvents_OnEditorKeyDownEventHandler m_OnEditorKeyDownDelegate;
		
		public IDalreLiaorEvents_OnEditorKeyPressEventHandler m_OnEditorKeyPressDelegate;
		
		public IDalreLiaorEvents_OnEditorKeyUpEventHandler m_OnEditorKeyUpDelegate;
		
		public IDalreLiaorEvents_OnEditorMouseCursorEventHandler m_OnEditorMouseCursorDelegate;
		
		public IDalreLiaorEvents_OnShowSecondProposalEventHandler m_OnShowSecondProposalDelegate;
		
		public IDalreLiaorEvents_OnSecondParameterTokenEventHandler m_OnSecondParameterTokenDelegate;
		
		public IDalreLiaorEvents_OnSecondCompletionExecuteEventHandler m_OnSecondCompletionExecuteDelegate;
		
		public IDalreLiaorEvents_OnSecondCodeCompletionEventHandler m_OnSecondCodeCompletionDelegate;
		
		public IDalreLiaorEvents_OnSecondCloseEventHandler m_OnSecondCloseDelegate;
		
		public IDalreLiaorEvents_OnSecondProposalChangeEventHandler m_OnSecondProposalChangeDelegate;
		
		public IDalreLiaorEvents_OnSecondProposalCancelledEventHandler m_OnSecondProposalCancelledDelegate;
		
		public IDalreLiaorEvents_OnSecondAfterCodeCompletionEventHandler m_OnSecondAfterCodeCompletionDelegate;
		
		public IDalreLiaorEvents_OnPrimeProposalChangeEventHandler m_OnPrimeProposalChangeDelegate;
		
		public IDalreLiaorEvents_OnDropFilesEventHandler m_OnDropFilesDelegate;
		
		public IDalreLiaorEvents_OnGutterClickEventHandler m_OnGutterClickDelegate;
		
		/// <summary>
		/// Internal, so only code in this assembly can create a sink. Every field is reset
		/// explicitly even though new fields already default to 0 and null, so the starting state
		/// is the same either way.
		/// </summary>
		internal IDalreLiaorEvents_SinkHelper()
		{
			this.m_dwCookie = 0;
			this.m_OnActivateDelegate = null;
			this.m_OnClickDelegate = null;
			this.m_OnCreateDelegate = null;
			this.m_OnDblClickDelegate = null;
			this.m_OnDestroyDelegate = null;
			this.m_OnDeactivateDelegate = null;
			this.m_OnKeyPressDelegate = null;
			this.m_OnMouseEnterDelegate = null;
			this.m_OnMouseLeaveDelegate = null;
			this.m_OnPaintDelegate = null;
			this.m_OnShowCtxDelegate = null;
			this.m_OnContextHelpDelegate = null;
			this.m_OnSpecialLineColorsDelegate = null;
			this.m_OnEditorKeyDownDelegate = null;
			this.m_OnEditorKeyPressDelegate = null;
			this.m_OnEditorKeyUpDelegate = null;
			this.m_OnEditorMouseCursorDelegate = null;
			this.m_OnShowSecondProposalDelegate = null;
			this.m_OnSecondParameterTokenDelegate = null;
			this.m_OnSecondCompletionExecuteDelegate = null;
			this.m_OnSecondCodeCompletionDelegate = null;
			this.m_OnSecondCloseDelegate = null;
			this.m_OnSecondProposalChangeDelegate = null;
			this.m_OnSecondProposalCancelledDelegate = null;
			this.m_OnSecondAfterCodeCompletionDelegate = null;
			this.m_OnPrimeProposalChangeDelegate = null;
			this.m_OnDropFilesDelegate = null;
			this.m_OnGutterClickDelegate = null;
		}
		
		/// <summary>
		/// Every method below follows this pattern: test the field, invoke it synchronously, and
		/// let any exception from the handler propagate to whoever raised the event. The as cast
		/// converts the field to the type it already has, so it cannot yield null once the check
		/// has passed.
		/// </summary>
		public void OnActivate()
		{
			if ((this.m_OnActivateDelegate != null))
			{
				(this.m_OnActivateDelegate as DalreLia.IDalreLiaorEvents_OnActivateEventHandler)();
				return;
			}
		}
		
		public void OnClick()
		{
			if ((this.m_OnClickDelegate != null))
			{
				(this.m_OnClickDelegate as DalreLia.IDalreLiaorEvents_OnClickEventHandler)();
				return;
			}
		}
		
		public void OnCreate()
		{
			if ((this.m_OnCreateDelegate != null))
			{
				(this.m_OnCreateDelegate as DalreLia.IDalreLiaorEvents_OnCreateEventHandler)();
				return;
			}
		}
		
		public void OnDblClick()
		{
			if ((this.m_OnDblClickDelegate != null))
			{
				(this.m_OnDblClickDelegate as DalreLia.IDalreLiaorEvents_OnDblClickEventHandler)();
				return;
			}
		}
		
		public void OnDestroy()
		{
			if ((this.m_OnDestroyDelegate != null))
			{
				(this.m_OnDestroyDelegate as DalreLia.IDalreLiaorEvents_OnDestroyEventHandler)();
				return;
			}
		}
		
		public void OnDeactivate()
		{
			if ((this.m_OnDeactivateDelegate != null))
			{
				(this.m_OnDeactivateDelegate as DalreLia.IDalreLiaorEvents_OnDeactivateEventHandler)();
				return;
			}
		}
		
		/// <summary>
		/// a is passed by reference, so a handler can replace the key value; for example, assigning
		/// 0 leaves a = 0 for the caller. With several combined handlers, each one sees the value
		/// left by the one before it. With no handler, a is returned exactly as passed.
		/// </summary>
		public void OnKeyPress(ref short a)
		{
			if ((this.m_OnKeyPressDelegate != null))
			{
				(this.m_OnKeyPressDelegate as DalreLia.IDalreLiaorEvents_OnKeyPressEventHandler)(ref a);
				return;
			}
		}
		
		public void OnMouseEnter()
		{
			if ((this.m_OnMouseEnterDelegate != null))
			{
				(this.m_OnMouseEnterDelegate as DalreLia.IDalreLiaorEvents_OnMouseEnterEventHandler)();
				return;
			}
		}
		
		public void OnMouseLeave()
		{
			if ((this.m_OnMouseLeaveDelegate != null))
			{
				(this.m_OnMouseLeaveDelegate as DalreLia.IDalreLiaorEvents_OnMouseLeaveEventHandler)();
				return;
			}
		}
		
		public void OnPaint()
		{
			if ((this.m_OnPaintDelegate != null))
			{
				(this.m_OnPaintDelegate as DalreLia.IDalreLiaorEvents_OnPaintEventHandler)();
				return;
			}
		}
		
		/// <summary>
		/// The handler receives c by reference but d and e as out. So the handler must assign d and
		/// e, and whatever the editor passed in for them is not visible to it. Without a handler,
		/// c comes back unchanged and d and e as null.
		/// </summary>
		public void OnShowCtx(string a, int b, ref string c, out string d, out string e)
		{
			// C# requires out parameters to be assigned on every path, so they are set to null
			// before the check. When a handler runs, it must assign them again, and its values
			// replace these nulls.
			d = e = null;
			if ((this.m_OnShowCtxDelegate != null))
			{
				(this.m_OnShowCtxDelegate as DalreLia.IDalreLiaorEvents_OnShowCtxEventHandler)(a, b, ref c, out d, out e);
				return;
			}
		}
		
		/// <summary>
		/// All three arguments are passed by value, so nothing the handler does to them reaches the
		/// caller.
		/// </summary>
		public void OnContextHelp(string a, string b, int c)
		{
			if ((this.m_OnContextHelpDelegate != null))
			{
				(this.m_OnContextHelpDelegate as DalreLia.IDalreLiaorEvents_OnContextHelpEventHandler)(a, b, c);
				return;
			}
		}
		
		/// <summary>
		/// b, c and d are by reference and a is by value, so only the last three can be changed by
		/// a handler. For example, if the handler sets c to 255, the caller reads back 255; without
		/// a handler, all three stay as they came in.
		/// </summary>
		public void OnSpecialLineColors(int a, ref int b, ref uint c, ref uint d)
		{
			if ((this.m_OnSpecialLineColorsDelegate != null))
			{
				(this.m_OnSpecialLineColorsDelegate as DalreLia.IDalreLiaorEvents_OnSpecialLineColorsEventHandler)(a, ref b, ref c, ref d);
				return;
			}
		}
		
		/// <summary>
		/// A handler can rewrite a but not b. OnEditorKeyUp below has the same shape.
		/// </summary>
		public void OnEditorKeyDown(ref short a, int b)
		{
			if ((this.m_OnEditorKeyDownDelegate != null))
			{
				(this.m_OnEditorKeyDownDelegate as DalreLia.IDalreLiaorEvents_OnEditorKeyDownEventHandler)(ref a, b);
				return;
			}
		}
		
		public void OnEditorKeyPress(ref short a)
		{
			if ((this.m_OnEditorKeyPressDelegate != null))
			{
				(this.m_OnEditorKeyPressDelegate as DalreLia.IDalreLiaorEvents_OnEditorKeyPressEventHandler)(ref a);
				return;
			}
		}
		
		public void OnEditorKeyUp(ref short a, int b)
		{
			if ((this.m_OnEditorKeyUpDelegate != null))
			{
				(this.m_OnEditorKeyUpDelegate as DalreLia.IDalreLiaorEvents_OnEditorKeyUpEventHandler)(ref a, b);
				return;
			}
		}
		
		/// <summary>
		/// Only c travels back to the caller, because a and b are passed by value.
		/// </summary>
		public void OnEditorMouseCursor(int a, int b, ref int c)
		{
			if ((this.m_OnEditorMouseCursorDelegate != null))
			{
				(this.m_OnEditorMouseCursorDelegate as DalreLia.IDalreLiaorEvents_OnEditorMouseCursorEventHandler)(a, b, ref c);
				return;
			}
		}
		
		public void OnShowSecondProposal()
		{
			if ((this.m_OnShowSecondProposalDelegate != null))
			{
				(this.m_OnShowSecondProposalDelegate as DalreLia.IDalreLiaorEvents_OnShowSecondProposalEventHandler)();
				return;
			}
		}
		
		/// <summary>
		/// b, c, d and e are all ref, so a handler may update any of them together, while a is by
		/// value. The string e can be replaced by a new string or by null, and the caller receives
		/// that reference.
		/// </summary>
		public void OnSecondParameterToken(int a, ref int b, ref int c, ref short d, ref string e)
		{
			if ((this.m_OnSecondParameterTokenDelegate != null))
			{
				(this.m_OnSecondParameterTokenDelegate as DalreLia.IDalreLiaorEvents_OnSecondParameterTokenEventHandler)(a, ref b, ref c, ref d, ref e);
				return;
			}
		}
		
		/// <summary>
		/// The TxProposalType a is passed by value. The ref bool e and the other ref arguments come
		/// back with whatever the handler set, or unchanged if there is no handler.
		/// </summary>
		public void OnSecondCompletionExecute(DalreLia.TxProposalType a, ref string b, ref int c, ref int d, ref bool e)
		{
			if ((this.m_OnSecondCompletionExecuteDelegate != null))
			{
				(this.m_OnSecondCompletionExecuteDelegate as DalreLia.IDalreLiaorEvents_OnSecondCompletionExecuteEventHandler)(a, ref b, ref c, ref d, ref e);
				return;
			}
		}
		
		/// <summary>
		/// Only the string a is by reference here. OnSecondAfterCodeCompletion passes the same four
		/// kinds of argument, but all of them by value.
		/// </summary>
		public void OnSecondCodeCompletion(ref string a, int b, int c, short d)
		{
			if ((this.m_OnSecondCodeCompletionDelegate != null))
			{
				(this.m_OnSecondCodeCompletionDelegate as DalreLia.IDalreLiaorEvents_OnSecondCodeCompletionEventHandler)(ref a, b, c, d);
				return;
			}
		}
		
		public void OnSecondClose()
		{
			if ((this.m_OnSecondCloseDelegate != null))
			{
				(this.m_OnSecondCloseDelegate as DalreLia.IDalreLiaorEvents_OnSecondCloseEventHandler)();
				return;
			}
		}
		
		/// <summary>
		/// a is a plain int passed by value, so the handler cannot change it for the caller.
		/// OnPrimeProposalChange below forwards its int the same way.
		/// </summary>
		public void OnSecondProposalChange(int a)
		{
			if ((this.m_OnSecondProposalChangeDelegate != null))
			{
				(this.m_OnSecondProposalChangeDelegate as DalreLia.IDalreLiaorEvents_OnSecondProposalChangeEventHandler)(a);
				return;
			}
		}
		
		public void OnSecondProposalCancelled()
		{
			if ((this.m_OnSecondProposalCancelledDelegate != null))
			{
				(this.m_OnSecondProposalCancelledDelegate as DalreLia.IDalreLiaorEvents_OnSecondProposalCancelledEventHandler)();
				return;
			}
		}
		
		public void OnSecondAfterCodeCompletion(string a, int b, int c, short d)
		{
			if ((this.m_OnSecondAfterCodeCompletionDelegate != null))
			{
				(this.m_OnSecondAfterCodeCompletionDelegate as DalreLia.IDalreLiaorEvents_OnSecondAfterCodeCompletionEventHandler)(a, b, c, d);
				return;
			}
		}
		
		public void OnPrimeProposalChange(int a)
		{
			if ((this.m_OnPrimeProposalChangeDelegate != null))
			{
				(this.m_OnPrimeProposalChangeDelegate as DalreLia.IDalreLiaorEvents_OnPrimeProposalChangeEventHandler)(a);
				return;
			}
		}
		
		/// <summary>
		/// The string c is passed by value, so a handler cannot change which string the caller
		/// holds.
		/// </summary>
		public void OnDropFiles(int a, int b, string c)
		{
			if ((this.m_OnDropFilesDelegate != null))
			{
				(this.m_OnDropFilesDelegate as DalreLia.IDalreLiaorEvents_OnDropFilesEventHandler)(a, b, c);
				return;
			}
		}
		
		/// <summary>
		/// The TxMouseButton a and the three ints are forwarded by value. With no handler set, a
		/// gutter click causes nothing here.
		/// </summary>
		public void OnGutterClick(DalreLia.TxMouseButton a, int b, int c, int d)
		{
			if ((this.m_OnGutterClickDelegate != null))
			{
				(this.m_OnGutterClickDelegate as DalreLia.IDalreLiaorEvents_OnGutterClickEventHandler)(a, b, c, d);
				return;
			}
		}
	}
}
