/*
 * Builds the right-click menu for a ladder-diagram element and pairs it with a properties action
 * chosen by the element's runtime type. Outside execution mode, parent elements get Properties,
 * and parent elements and lines get Delete. In execution mode, only contacts get a Set Value item,
 * which opens the execution value window. Each properties action shows a modal dialog and then
 * saves the diagram state to the form's operation history.
 */
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Forms.ElementsProperties;
using PelleRa.LDEditor.Classes.Drawable;
using PelleRa.LDEditor.Forms;
using PelleRa.LDEditor.Forms.ElementsProperties;
using PelleRa.LDEditor.Resources;
using System.Windows.Forms;

namespace PelleRa.LDEditor.Classes
{
    public static class LDElementContextMenu
    {
        /// <summary>
        /// Returns both the menu and the action, so a caller can also run the properties action
        /// without the menu. The action is null for element types that have no properties dialog.
        /// </summary>
        public static ElementContextMenu Create(IDrawable element, FormLDDiagram form)
        {
            ElementContextMenu.MenuAction action = GetPropertiesAction(element, form);

            var contextMenu = new ContextMenu();

            // Any mode other than Execution counts as editing.
            if (form.Mode != DiagramModeEnum.Execution)
            {
                if (element is IParent)
                    contextMenu.MenuItems.Add(new MenuItem(Strings.Properties, (s, e) => action(element)));

                if (element is IParent || element is Line)
                    contextMenu.MenuItems.Add(new MenuItem(Strings.Delete, (s, e) =>
                    {
                        // Deletion acts on the diagram's current selection, not on element alone.
                        // The refresh that follows redraws the diagram without the removed items.
                        form.Diagram.DeleteSelectedElements();
                        form.RefreshDiagram();
                    }));
            }
            else if (element is Contact)
                contextMenu.MenuItems.Add(new MenuItem(GraphicEditor.Resources.Strings.SetValue,
                    (s, e) => form.Execution.ShowExecutionSetValueWindow(((Contact)element).Name)));                

            return new ElementContextMenu { ContextMenu = contextMenu, Action = action };
        }

        /// <summary>
        /// Checks the types in a fixed order and returns the lambda for the first type that
        /// matches.
        /// </summary>
        static ElementContextMenu.MenuAction GetPropertiesAction(IDrawable element, FormLDDiagram form)
        {
            if (element is Variable)
                return (el) =>
                {
                    new FormPropertiesVariable((Variable)element, form).ShowDialog();
                    // The state is saved once ShowDialog returns, whether or not anything was
                    // changed in the dialog.
                    form.OperationHistory.SaveDiagramState(form.Diagram);
                };
            else if (element is Constant)
                return (el) =>
                {
                    var constant = element as Constant;
                    // A constant whose name begins with "cnstvar" opens the constant dialog. Any
                    // other constant is edited as an input variable.
                    if (constant.Name.StartsWith("cnstvar"))
                        new FormPropertiesConstant((Constant)element, form).ShowDialog();
                    else
                        new FormPropertiesInputVariable((Constant)element, form).ShowDialog();
                    form.OperationHistory.SaveDiagramState(form.Diagram);
                };
            else if (element is OutputVariable)
                return (el) =>
                {
                    new FormPropertiesOutputVariable((OutputVariable)element, form).ShowDialog();
                    form.OperationHistory.SaveDiagramState(form.Diagram);
                };
            else if (element is Function)
                return (el) =>
                {
                    new FormPropertiesFunction((Function)element, form).ShowDialog();
                    form.OperationHistory.SaveDiagramState(form.Diagram);
                };
            else if (element is FunctionBlock)
                return (el) =>
                {
                    new FormPropertiesBlock((FunctionBlock)element, form).ShowDialog();
                    form.OperationHistory.SaveDiagramState(form.Diagram);
                };
            else if (element is Comment)
                return (el) =>
                {
                    new FormPropertiesComment((Comment)element, form).ShowDialog();
                    form.OperationHistory.SaveDiagramState(form.Diagram);
                };

            return null;
        }
    }
}
