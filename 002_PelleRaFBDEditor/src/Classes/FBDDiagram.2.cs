/*
 * Specialises the generic graphic diagram for function block diagrams. Deleting a block, function,
 * variable, constant, line or branch point first removes the lines attached to it, and each
 * element type reports the input and output pins it exposes. Connection tracing follows
 * PreviousElement links from an input back towards the output that drives it, collecting the lines
 * it passes. Branch-point deletion and undo-state saving reach the active FBD form through
 * PelleRaBridge. When no such form is open, branch-point lines are still removed but nothing is
 * reconnected, and no state is saved.
 */
namespace PelleRa.FBDEditor.Classes
{
    using PelleRa.FBDEditor.Classes.Drawable;
    using PelleRa.FBDEditor.Forms;
    using PelleRa.GraphicEditor.Classes.Diagram;
    using PelleRa.GraphicEditor.Classes.Menu;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class FBDDiagram : GraphicDiagram
    {
       
        public FBDDiagram()
        {
            
        }
       
        public FBDDiagram(FileInfo file)
            : base(file)
        {
           
        }
        
        public override void AddLines(List<Line> lines)
        {          
            base.AddLines(lines);            
        }
        public override void EditElement()
        {           
            base.EditElement();
        }
        public override void EditElement(IDrawable element)
        {
            base.EditElement(element);
        }

        /// <summary>
        /// Reorders the caller's list in place so branch points come after every other element. For
        /// example, [BP1, Block, Line] becomes [Block, Line, BP1] before it is handed to the base
        /// method.
        /// </summary>
        public override void DeleteElements(List<IDrawable> elements)
        {
            List<IDrawable> branchpoints = elements.FindAll(e => e is BranchPoint);
            elements.RemoveAll(e => e is BranchPoint);
            elements.AddRange(branchpoints); //support niekonkzystentno謧i z tak manierycznym usuwaniem element闚
            base.DeleteElements(elements);
        }
        /// <summary>
        /// Each element type clears the lines attached to its pins before the base removal runs.
        /// Only the branch-point case can abort. If DeleteBranchPoint refuses, the method returns
        /// early and the branch point stays in the diagram.
        /// </summary>
        public override void DeleteElement(IDrawable element)
        {
            if (element is FunctionBlock)
            {
                var functionBlock = element as FunctionBlock;
                DeleteConnectedLines(functionBlock.Inputs, functionBlock.Outputs);
            }
            else if (element is Function)
            {
                var block = element as Function;
                DeleteConnectedLines(block.Inputs, block.Outputs);
            }
            else if (element is Line)
            {
                var line = element as Line;
                // A line is removed through the input or branch point at its downstream end, so
                // the connection is cleared from the pin's side.
                var connectable = GetInputOrBranchPointForConnectableElement(line);
                DeleteConnectedLineToInput(connectable);
            }
            else if (element is Classes.Drawable.Constant)
            {
                var constant = element as Classes.Drawable.Constant;
                DeleteConnectedLinesToOutputs(new List<IConnectable>() { constant.Output });
            }
            else if (element is Drawable.InputVariable)
            {
                var inVar = element as Drawable.InputVariable;
                DeleteConnectedLinesToOutputs(new List<IConnectable>() { inVar.Output });
            }
            else if (element is Drawable.OutputVariable)
            {
                var outVar = element as Drawable.OutputVariable;
                DeleteConnectedLinesToInputs(new List<IConnectable>() { outVar.Input });
            }
            else if (element is BranchPoint)
            {
                var branchpoint = element as BranchPoint;
                if (DeleteBranchPoint(branchpoint) == false) return;
            }
            base.DeleteElement(element);
        }
        /// <summary>
        /// Element types other than the ones checked here yield an empty list, never null.
        /// </summary>
        public override List<Input> GetInputsForElement(IDrawable element)
        {
            List<Input> inputs = new List<Input>();
            if (element is Block)
            {
                inputs.AddRange((element as Block).Inputs);               
            }
            else if (element is OutputVariable)
            {
                inputs.Add((element as OutputVariable).Input);                
            }
            return inputs;
        }

        /// <summary>
        /// Mirrors GetInputsForElement: blocks contribute all their outputs, input variables and
        /// constants contribute their single output, and anything else gets an empty list.
        /// </summary>
        public override List<Output> GetOutputsForElement(IDrawable element)
        {
            List<Output> outputs = new List<Output>();

            if (element is Block)
            {
                outputs.AddRange((element as Block).Outputs);
            }
            else if (element is InputVariable)
            {
                outputs.Add((element as InputVariable).Output);
            }
            else if (element is Classes.Drawable.Constant)
            {
                outputs.Add((element as Classes.Drawable.Constant).Output);
            }
            return outputs;
        }

        /// <summary>
        /// Walks PreviousElement from the input until it reaches an element with no predecessor.
        /// That last element is returned as output only if it is an Output, otherwise output is
        /// null. Lines are collected from the input side towards the source. Branch points get no
        /// special handling here.
        /// </summary>
        public List<Line> GetConnectionForInput(Input input, out Output output)
        {
            var lines = new List<Line>();
            IConnectable connectable;
            for (connectable = input; connectable.PreviousElement != null; 
                connectable = connectable.PreviousElement)
            {
                if (connectable is Line)
                {
                    lines.Add(connectable as Line);
                }
            }
            output = connectable as Output;
            return lines;
        }

        /// <summary>
        /// Unlike GetConnectionForInput, this walk stops at the first Output it meets. At a
        /// branch-point pin it jumps to whatever feeds the branch point's first input. If the
        /// branch point has no inputs, the walk ends with output left null.
        /// </summary>
        public List<Line> GetOutputForInput(Input input, out Output output)
        {
            var lines = new List<Line>();
            output = null;
            IConnectable connectable = input;
            while (connectable != null)
            {
                if (connectable is Line)
                {
                    lines.Add(connectable as Line);
                }
                if (connectable is BranchPointInputOrOutput)
                {
                    // Only index 0 is followed, so a branch point with several inputs is traced
                    // through its first one.
                    var branchPointInputs = GetBranchPointInputs((connectable as BranchPointInputOrOutput).BranchPoint);

                    if (branchPointInputs.Count > 0)
                    {
                        connectable = branchPointInputs[0].PreviousElement;
                    }
                    else connectable = null;
                }
                else
                {
                    if (connectable is Output)
                    {
                        output = (Output)connectable;
                        break;
                    }
                    else connectable = connectable.PreviousElement;
                }

            }
            return lines;
        }

        /// <summary>
        /// Undo history lives on the active form. With no active FBD form, the state is not
        /// recorded.
        /// </summary>
        protected override void SaveDiagramState()
        {
            FormFBDDiagram form = PelleRaBridge.GetActiveFormWithFBDDiagram();
            if (form != null)
            {
                form.OperationHistory.SaveDiagramState(this);
            }
        }

        #region Privates

        /// <summary>
        /// Refuses the deletion when the branch point has more than one input or more than one
        /// output. For example, one input and two outputs returns false and deletes nothing. Pins
        /// that are not BranchPointInputOrOutput are ignored. A branch point with no pins at all
        /// returns true.
        /// </summary>
        private bool DeleteBranchPoint(BranchPoint branchPoint)
        {
            IConnectable inputElement = null;
            IConnectable outputElement = null;

            bool wasConnected = true;
            foreach (var io in branchPoint.InputsOrOutputs)
            {
                var branchPointInput = io as BranchPointInputOrOutput;
                if (branchPointInput != null)
                {
                    switch (branchPointInput.InputOrOutputType)
                    {
                        case BranchPointInputOrOutput.TypeEnum.Input:
                            {
                                if (inputElement == null)
                                    inputElement = branchPointInput;
                                else wasConnected = false; //more then one input, can not delete branch point
                            }
                            break;
                        case BranchPointInputOrOutput.TypeEnum.Output:
                            {
                                if (outputElement == null)
                                    outputElement = branchPointInput;
                                else wasConnected = false; //more then one output, can not delete branch point
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            if (wasConnected)
            {
                IConnectable outputConnectable = null;
                IConnectable inputConnectable = null;
                if (inputElement != null)
                {
                    // The upstream element is captured before its line is deleted, because
                    // deleting the line breaks the link needed to find it.
                    outputConnectable = GetOutputOrBranchPointForConnectableElement(inputElement);
                    DeleteConnectedLineToInput(inputElement);                   
                }
                if (outputElement != null)
                {
                    // The downstream element is likewise read before its line is removed.
                    inputConnectable = GetInputOrBranchPointForConnectableElement(outputElement);
                    DeleteConnectedLineToOutput(outputElement);
                }

                // Reconnection needs both ends. With only an input side or only an output side,
                // the lines are removed and nothing is joined.
                if (outputConnectable != null && inputConnectable != null)
                {
                    var form = PelleRaBridge.GetActiveFormWithFBDDiagram();
                    if (form != null)
                    {
                        // The new connection is made on the active form's diagram, using that
                        // form's map provider and element factory.
                        form.Diagram.ConnectElements(outputConnectable, inputConnectable, this.GetAllDrawableElements(), form.MapProvider, form.ElementsFactory);
                    }
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The base check must pass first. A configured value other than 0 (the default is 1)
        /// accepts any version the base accepts. A value of 0 additionally requires equal VMCode.
        /// If either VMCode is null, control falls through to the final return, so the result is
        /// false.
        /// </summary>
        protected override bool IsCorrectFunctionVersion(Function currentVersion, FunctionInfo version)
        {
            if(base.IsCorrectFunctionVersion(currentVersion, version))
            {
                int result = PelleRa.SADlg.ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.FBDEditor.1.AutomaticFunctionVariants", 1);
                if (result == 0) 
                {
                    if (currentVersion.VMCode != null && version.VMCode != null)
                        return (currentVersion.VMCode == version.VMCode);
                }
                else return true;  
            }

            return false;
        }
        /// <summary>
        /// Scans every element without breaking, so when several variables share the name and have
        /// non-empty values, the last one's value wins. Names are compared with string Equals,
        /// which is case-sensitive. Returns false and leaves variable unchanged when no match has a
        /// value.
        /// </summary>
        internal bool SetValue(Variable variable)
        {
            bool found = false;

            foreach (var element in this.Elements)
            {
                Variable v = element as Variable;
                if (v != null && v.Name.Equals(variable.Name) &&
                    (String.IsNullOrEmpty(v.Value) == false))
                {
                    variable.Value = v.Value;
                    found = true;
                }
            }

            return found;
        }
        #endregion
    }
}
