using System;
namespace PelleRa.Public
{
    /// <summary>
    /// One log entry. The optional handler and pParam are used when the entry is double-clicked.
    /// </summary>
    public class MessageNotifier //class to define message for display at log
    {
        public enum mnType//type of message to display
        {
            mnNone, //just display messaage on a log
            mnHint, //just a hint by doublecLick
            mnWarning, //warning 
            mnError, //error
            mnInformation,  //information
            mnAsk, //ask for reaction (yes/no/cancel)
            /// <summary>
            /// No comment is given for what mnCodePointer is used for.
            /// </summary>
            mnCodePointer,
            mnUncExceptionError //unhandled exception
            , Error = mnError, InternalError = mnError, mnWarn = mnWarning, MsgError = mnError, MsgWarning = mnWarning, MsgInformation = mnInformation, Info = mnInformation, Warning = mnWarning, WARNING = mnWarning //names used by callers
        }

        public string DispText; //text to be displayed
        public mnType Mode; //one of mnType
        public CustomDoubleClickHandler handler;//to be executed on double Click on this message in log
        /// <summary>
        /// Passed back to the handler, so the entry can link to the object it refers to.
        /// </summary>
        public object pParam;//some object to create a link 
        public MessageNotifier()//ctor
        {
            DispText = String.Empty;
            Mode = mnType.mnNone;
            handler = null;
            pParam = null;
        }
        public MessageNotifier(mnType Typ, string Komunikat)//ctor
        {
            DispText = Komunikat;
            Mode = Typ;
            handler = null;
            pParam = null;
        }

        public MessageNotifier(mnType Typ, string Komunikat, CustomDoubleClickHandler CallBackProc, object CallBackParam)//ctor
        {
            DispText = Komunikat;
            Mode = Typ;
            handler = CallBackProc;
            pParam = CallBackParam;
        }
    }

   
}
