/*
 * Builds the right-click menu for an FBD diagram element and pairs it with that element's
 * properties action. Outside Debug mode, parent elements get Properties, and parents or lines get
 * Delete; in Debug mode, only input variables get a Set Value item. The properties action is
 * chosen by element type and returned with the menu, so callers can run it without the menu. Each
 * action opens a modal editor, then records the diagram state in the operation history.
 */
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Forms;
using PelleRa.GraphicEditor.Forms.ElementsProperties;
using PelleRa.GraphicEditor.Resources;

using PelleRa.FBDEditor.Classes.Drawable;
using PelleRa.FBDEditor.Resources;
using PelleRa.FBDEditor.Forms;
using PelleRa.FBDEditor.Forms.ElementsProperties;

using Constant = PelleRa.FBDEditor.Classes.Drawable.Constant;
using Strings = PelleRa.FBDEditor.Resources.Strings;

namespace PelleRa.FBDEditor.Classes
{
    public static class FBDElementContextMenu
    {
        public static ElementContextMenu Create(IDrawable element, FormFBDDiagram form)
        {
            // The action is resolved once and shared by the Properties item and the returned
            // ElementContextMenu, so both run the same handler.
            ElementContextMenu.MenuAction action = GetPropertiesAction(element, form);
            ContextMenu contextMenu = new ContextMenu();

            if (form.Mode != DiagramModeEnum.Debug)
            {
                // Properties
                if (element is IParent)
                    contextMenu.MenuItems.Add(
                        new MenuItem(Strings.Properties, (s, e) => { action(element); })
                    );

                // Delete
                if (element is IParent || element is Line)
                    contextMenu.MenuItems.Add(
                        new MenuItem(Strings.Delete, (s, e) => { form.Diagram.DeleteSelectedElements(); })
                    );
            }
            else
                if (element is InputVariable)
                    contextMenu.MenuItems.Add(
                        new MenuItem(GraphicEditor.Resources.Strings.SetValue,
                            (s, e) => { form.Execution.ShowExecutionSetValueWindow(((InputVariable)element).Name); })
                    );

            return new ElementContextMenu {ContextMenu = contextMenu, Action = action};
        }

        /// <summary>
        /// Tests the element against the concrete types in the order shown and returns null when
        /// none matches.
        /// </summary>
        private static ElementContextMenu.MenuAction
            GetPropertiesAction(IDrawable element, FormFBDDiagram form)
        {
            if (element is Constant)
                return delegate
                {
                    // ShowDialog blocks until the dialog closes, so the state saved next already
                    // holds any edits; it is saved whatever the dialog's result.
                    new FormPropertiesConstant((Constant)element, form).ShowDialog();
                    form.OperationHistory.SaveDiagramState(form.Diagram);
                };

            if (element is Variable)
                return delegate
                {
                    new FormPropertiesVariable((Variable)element, form).ShowDialog();
                    form.OperationHistory.SaveDiagramState(form.Diagram);
                };

            if (element is FunctionBlock)
                return delegate
                {
                    new FormPropertiesBlock((FunctionBlock)element, form).ShowDialog();
                    form.OperationHistory.SaveDiagramState(form.Diagram);
                };

            if (element is Function)
                return delegate
                {
                    new FormPropertiesFunction((Function)element, form).ShowDialog();
                    form.OperationHistory.SaveDiagramState(form.Diagram);
                };

            if (element is Comment)
                return delegate
                {
                    new FormPropertiesComment((Comment)element, form).ShowDialog();
                    form.OperationHistory.SaveDiagramState(form.Diagram);
                };

            return null;
        }
    }
}
