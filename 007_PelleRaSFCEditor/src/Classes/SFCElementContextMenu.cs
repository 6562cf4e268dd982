using System;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.SFCEditor.Classes.Drawable;
using PelleRa.SFCEditor.Forms;
using PelleRa.SFCEditor.Forms.ElementsProperties;
using PelleRa.SFCEditor.Resources;
using PelleRa.GraphicEditor.Forms.ElementsProperties;

namespace PelleRa.SFCEditor.Classes
{
    /// <summary>
    /// Class that creates context menu for SFC elements - actions and sequences
    /// </summary>
    public static class SFCElementContextMenu
    {
        /// <summary>
        /// Method which generates <see cref="ElementContextMenu"/> with context menu for actions and sequences
        /// </summary>
        /// <param name="element">Element for which context menu should be generated</param>
        /// <param name="form">Form containing diagram with <paramref name="element"/></param>
        /// <returns><see cref="ElementContextMenu"/> for SFC <paramref name="element"/></returns>
        public static ElementContextMenu Create(IDrawable element, FormSFCDiagram form)
        {
            // A new menu is built on each call, and every handler captures this element and form.
            ContextMenu contextMenu = new ContextMenu();
            // Create menu with general actions (actions with SFC elements like Step, Transition)
            ElementContextMenu.MenuAction action = GetPropertiesAction(element, form);

            // Add general action to context menu
            if (element is IParent && action != null)
            {
                // Only Step, Transition, Jump and Comment get a properties action, so other
                // IParent elements get no Properties item.
                contextMenu.MenuItems.Add(new MenuItem(Strings.Properties, (s, e) => action(element)));
            }
            // This Delete removes every selected element, not only the one that was clicked.
            if (element is IParent || element is Line)
            {
                contextMenu.MenuItems.Add(new MenuItem(Strings.Delete,
                    (s, e) =>
                    {
                        form.Diagram.DeleteSelectedElements();
                        form.RefreshDiagram();
                    }));
            }
            // Add special actions (StepAction or sequence)
            if (element is StepAction)
            {
                // A step action gets its own Delete, which goes through StepAction.Delete rather
                // than the diagram selection.
                StepAction stepAction = (StepAction)element;
                contextMenu.MenuItems.Add(new MenuItem(Strings.Edit, (s, e) => EditorsWrapper.ShowEditorWindow(stepAction)));
                contextMenu.MenuItems.Add(new MenuItem(Strings.Delete,
                    (s, e) =>
                    {
                        stepAction.Delete();
                        form.RefreshDiagram();
                    }));
                contextMenu.MenuItems.Add(new MenuItem(Strings.MoveUp,
                    (s, e) =>
                    {
                        stepAction.MoveUp();
                        form.RefreshDiagram();
                    }));
                contextMenu.MenuItems.Add(new MenuItem(Strings.MoveDown,
                    (s, e) =>
                    {
                        stepAction.MoveDown();
                        form.RefreshDiagram();
                    }));
            }
            else if (element is Sequence)
            {
                Sequence sequence = (Sequence)element;
                contextMenu.MenuItems.Add(new MenuItem(Strings.IncreaseBranchesCount,
                    (s, e) =>
                    {
                        sequence.IncreaseBranchesCount();
                        form.RefreshDiagram();
                    }));
                contextMenu.MenuItems.Add(new MenuItem(Strings.DescreaseBranchesCount,
                    (s, e) =>
                    {
                        sequence.DecreaseBranchesCount();
                        form.RefreshDiagram();
                    }));
            }

            // Action is null for elements without a properties dialog, so callers have to check it
            // before invoking it.
            return new ElementContextMenu() { ContextMenu = contextMenu, Action = action };
        }

        /// <summary>
        /// Method determining action which should be run for <paramref name="element"/>. General action is opening Properties window.
        /// </summary>
        /// <param name="element">Element for which action should be determined</param>
        /// <param name="form">Form containing diagram with <paramref name="element"/></param>
        /// <returns>General action which should be run for <paramref name="element"/></returns>
        private static ElementContextMenu.MenuAction GetPropertiesAction(IDrawable element, FormSFCDiagram form)
        {
            // The element is captured and the lambda argument is ignored. Each cast runs only when
            // the matching branch below has returned that lambda. ShowDialog blocks, so the
            // diagram state is saved once after the dialog closes, whether or not anything
            // changed.
            ElementContextMenu.MenuAction propertiesStepAction = (a) => { new FormPropertiesStep((Step)element, form).ShowDialog(); form.OperationHistory.SaveDiagramState(form.Diagram); };
            ElementContextMenu.MenuAction propertiesTransitionAction = (a) => { new FormPropertiesTransition((Transition)element, form).ShowDialog(); form.OperationHistory.SaveDiagramState(form.Diagram); };
            ElementContextMenu.MenuAction propertiesJumpAction = (a) => { new FormPropertiesJump((Jump)element, form).ShowDialog(); form.OperationHistory.SaveDiagramState(form.Diagram); };
            ElementContextMenu.MenuAction propertiesCommentAction = (a) => { new FormPropertiesComment((Comment)element, form).ShowDialog(); form.OperationHistory.SaveDiagramState(form.Diagram); };

            if (element is Step)
            {
                return propertiesStepAction;
            }
            else if (element is Transition)
            {
                return propertiesTransitionAction;
            }
            else if (element is Jump)
            {
                return propertiesJumpAction;
            }
            else if (element is Comment)
            {
                return propertiesCommentAction;
            }
            else
            {
                return null;
            }
        }
    }
}
