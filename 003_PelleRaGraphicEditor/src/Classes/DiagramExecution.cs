/*
 * Drives the diagram form during online execution. EnterExecutionMode attaches to an OnlineWatch,
 * subscribes to its cycle-end, breakpoint and stopped events, and switches the form to Simulation
 * mode. ExitExecutionMode detaches from the watch and returns the form to Drawing mode. Between
 * the two, each cycle end refreshes the diagram on the form's UI thread, and each breakpoint may
 * show a dialog and then pauses the watch. The _updateValues flag is shared by the set-value
 * dialog, the mode switches and the cycle handler, and it suspends refreshes while a modal dialog
 * is open or after exit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using PelleRa.GraphicEditor.Forms;
using PelleRa.GraphicEditor.Classes.Diagram;

using ProcDCP;
using Dev3 = PelleRa;
using CPSim;
using PelleRa.Public;

namespace PelleRa.GraphicEditor.Classes
{
    public class DiagramExecution
    {
        protected FormDiagram _form;
        protected int CycleNumber;
        protected CultureInfo _cultureInfo;
        protected OnlineWatch onlineView;

        public bool IsAvailableOnline
        {
            get
            {
                // True only while a watch is attached and it reports a current POU instance.
                return (onlineView != null && onlineView.CurrentInstanceOfPOU != null);
            }
        }

        /// <summary>
        /// Gates the refreshes in Target_OnCycleEnd. It is cleared while the set-value dialog is
        /// open and on exit, and set again on entry.
        /// </summary>
        protected bool _updateValues = true;

        public DiagramExecution(FormDiagram form)
        {
            _form = form;
            // Captured here and put back on the current thread in Target_OnBreakpoint before its
            // dialog is shown.
            _cultureInfo = Thread.CurrentThread.CurrentUICulture;
            ShowValues = true;

            IgnoredBreakpoints  = new List<ushort>();
        }

        #region properties

        public bool ShowValues
        { get; set; }

        public CycleEndEvent AdditionalActionOnCycleEnd
        { get; set; }

        public int ActiveBreakpointNumber
        { get; set; }

        public List<ushort> IgnoredBreakpoints
        { get; private set; }

        public bool IgnoreAllBreakpoints
        { get; set; }

        #endregion properties

        /// <summary>
        /// onlineView must not be null, because its events are subscribed straight away. Each entry
        /// also clears both ignore settings, so breakpoints skipped in one session stop execution
        /// again in the next.
        /// </summary>
        public void EnterExecutionMode(OnlineWatch onlineView)
        {
            this.onlineView = onlineView;
            this.onlineView.OnCycleEnd   += Target_OnCycleEnd;
            this.onlineView.OnBreakpoint += Target_OnBreakpoint;
            this.onlineView.OnStopped += Target_OnStopped;

            _form.DeselectElement();

            IgnoreAllBreakpoints = false;
            IgnoredBreakpoints.Clear();

            _updateValues = true;

            _form.Mode = Dev3.GraphicEditor.Classes.Diagram.
                            DiagramModeEnum.Simulation;

            _form.CheckExecutionModeOptionInMenu(true);

            // Invoke needs a created, undisposed window handle, hence the guard. Invoke runs the
            // refresh on the form's UI thread.
            if (_form.Created && !_form.Disposing && !_form.IsDisposed)
            {
                _form.Invoke(new FormDiagram.RefreshDiagramDelegate(_form.RefreshDiagram));
            }
        }

        public void ExitExecutionMode()
        {
            _updateValues = false;

            if (onlineView != null)
            {
                // Unsubscribing here stops the handlers from touching the form after execution
                // mode ends.
                onlineView.OnCycleEnd   -= Target_OnCycleEnd;
                onlineView.OnBreakpoint -= Target_OnBreakpoint;
                onlineView.OnStopped    -= Target_OnStopped;
            }

            onlineView = null;

            _form.Mode = Dev3.GraphicEditor.Classes.Diagram.DiagramModeEnum.Drawing;
            _form.CheckExecutionModeOptionInMenu(false);

            _form.RefreshDiagram();
        }

        public ProcDCP.Variable GetVariableByName(String name)
        {
            if (onlineView != null)
            {
                return onlineView.GetVariable2(name);
            }

            return null;
        }

        /// <summary>
        /// Returns without doing anything when no variable of that name is available, which
        /// includes every call made while not online.
        /// </summary>
        public void ShowExecutionSetValueWindow(String variableName)
        {
            ProcDCP.Variable targetVariable = GetVariableByName(variableName);

            if (targetVariable == null)
                return;

            FormSimulationSetValue formVarValue = new FormSimulationSetValue(targetVariable);

            // Refreshes are suspended while the modal dialog is open and resumed once it closes.
            _updateValues = false;
            formVarValue.ShowDialog();
            _updateValues = true;

            // The variable is parsed and sent to the watch only when the entered value differs
            // from its current value.
            if (formVarValue.Value != targetVariable.Value)
            {
                targetVariable.Parse(formVarValue.Value);
                if (onlineView != null)
                    onlineView.SetVariable(targetVariable);
            }
        }

        protected void Target_OnCycleEnd()
        {
            // Counted on every cycle, even while refreshes are suspended.
            CycleNumber++;

            if (_updateValues)
            {
                // Any exception from the refresh, the tooltip or the extra action is swallowed, so
                // it never reaches the code that raised the event.
                try
                {
                    if (_form.Created && !_form.Disposing && !_form.IsDisposed)
                    {
                        _form.Invoke(new FormDiagram.RefreshDiagramDelegate(_form.RefreshDiagram));
                    }

                    // Showing the tooltip again for a hovered IConnectable element updates the
                    // values it displays.
                    if (_form.TooltipProvider.LastElement is IConnectable)
                    {
                        _form.TooltipProvider.ShowForElement(_form.TooltipProvider.LastElement);
                    }

                    if (AdditionalActionOnCycleEnd != null)
                    {
                        AdditionalActionOnCycleEnd();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Stopped notifications are subscribed, but they have no effect.
        /// </summary>
        void Target_OnStopped(int reason)
        {
        }

        protected void Target_OnBreakpoint(uint address, ushort command)
        {
            // Only command 16 (SCNTF) is treated as a breakpoint, its number in address; every other command is ignored.
            if (command == 16)
            {
                //console fix
                Thread.CurrentThread.CurrentUICulture = _cultureInfo;

                // Kept set while the dialog is open so RefreshDiagram can mark the active
                // breakpoint, then reset to 0.
                ActiveBreakpointNumber = (int)address;

                _form.RefreshDiagram();

                // The ushort cast keeps only the low 16 bits, so address 65537 matches an ignored
                // entry of 1.
                if (!IgnoreAllBreakpoints && !IgnoredBreakpoints.Contains((ushort)address))
                {
                    FormBreakpoint formBreakpoint = new FormBreakpoint();
                    // Yes ignores this breakpoint from now on, and Ignore skips every breakpoint
                    // for the rest of the session. Any other result continues with nothing
                    // changed.
                    switch (formBreakpoint.ShowDialog())
                    {
                        case DialogResult.Yes:
                            IgnoredBreakpoints.Add((ushort)address);
                            break;
                        case DialogResult.Ignore:
                            IgnoreAllBreakpoints = true;
                            break;
                        default:
                            break;
                    }
                }

                ActiveBreakpointNumber = 0;

                if (onlineView != null)
                {
                    // Pause is called for every command-16 breakpoint, whether or not the dialog
                    // was shown.
                    onlineView.Pause();
                }

                _form.RefreshDiagram();
            }
        }

        /// <summary>
        /// Retrieves the names of variables that are local to the POU.
        /// </summary>
        protected virtual List<string> GetLocalVariablesNames(GraphicDiagram diagram)
        { return new List<string>(); }
    }
}
