/*
 * Publishes messages for a diagram form to the main window that hosts it and keeps them, so
 * ClearAllInformation can later remove just those messages. Messages tied to diagram elements get
 * a double-click handler. That handler replaces the form's highlighted invalid elements with the
 * related ones and redraws the diagram.
 */
using PelleRa.GraphicEditor.Forms;
using PelleRa.Public;
using System.Collections.Generic;

namespace PelleRa.GraphicEditor.Classes
{
    public class DiagramInformationProvider
    {
        protected FormDiagram _form = null;
        protected List<MessageNotifier> _messages = new List<MessageNotifier>();

        public DiagramInformationProvider(FormDiagram form)
        {
            _form = form;
        }

        public void AddInformation(string message, MessageNotifier.mnType type)
        {
            MessageNotifier mn = new MessageNotifier(type, message, null, null);
            SaveMessage(mn);
        }

        public void AddInformation(string message, MessageNotifier.mnType type, List<Diagram.IDrawable> related)
        {
            // The related list goes with InformationDoubleClick as the handler. The other
            // overloads attach no related elements.
            MessageNotifier mn = new MessageNotifier(type, message, new CustomDoubleClickHandler(InformationDoubleClick), related);
            SaveMessage(mn);
        }

        public void AddInformation(string message, MessageNotifier.mnType type, CustomDoubleClickHandler action)
        {
            MessageNotifier mn = new MessageNotifier(type, message, action, null);
            SaveMessage(mn);
        }

        public void ClearAllInformation(ICPDevAppMainWindow mainWindow)
        {
            foreach (MessageNotifier message in _messages)
            {
                mainWindow.RemoveReportMessage(message);
            }
            _messages.Clear();
        }

        protected void SaveMessage(MessageNotifier message)
        {
            // The form must sit inside an MDI parent that implements ICPDevAppMainWindow.
            // Otherwise mainWindow is null and the next call throws.
            ICPDevAppMainWindow mainWindow = _form.MdiParent as ICPDevAppMainWindow;
            mainWindow.ReportMessage(message);

            _messages.Add(message);
        }

        protected void InformationDoubleClick(object info)
        {
            // Earlier highlights are always cleared. Null entries are skipped, and if info is not
            // a List<IDrawable> the diagram is just redrawn with nothing highlighted.
            _form.InvalidElements.Clear();
            List<Diagram.IDrawable> relatedElements = info as List<Diagram.IDrawable>;
            if (relatedElements != null)
            {
                _form.InvalidElements.AddRange(relatedElements.FindAll(e => e != null));
            }
            _form.RefreshDiagram();
        }
    }
}
