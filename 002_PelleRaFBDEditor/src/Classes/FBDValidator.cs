/*
 * Checks an FBD diagram and collects problems into Errors and Warnings. IsValid depends only on
 * Errors, so warnings alone never make a diagram invalid. Validate clears both lists, casts the
 * diagram to FBDDiagram and runs a fixed sequence of checks, each adding ValidationMessage entries
 * that point at the elements involved. Constant checking needs ParentForm to be a FormDiagram
 * whose MdiParent implements ICPDevAppMainWindow, because only then can the project's compiler
 * setting be read to build a tokenizer. Otherwise constants go unchecked and a warning is added
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PelleRa.FBDEditor.Classes.Drawable;
using PelleRa.FBDEditor.Resources;
using PelleRa.GraphicEditor.Forms;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Interfaces;
using PelleRa.Public;
using PelleRa.STComp05;
using System.Windows.Forms;

namespace PelleRa.FBDEditor.Classes 
{
    public class FBDValidator : IValidator 
    {
        public FBDValidator() 
		{
            Errors = new List<ValidationMessage>();
            Warnings = new List<ValidationMessage>();
        }
		
        public List<ValidationMessage> Errors { get; private set; }
        public List<ValidationMessage> Warnings { get; private set; }
        public bool IsValid { get { return Errors.Count == 0; } }
        /// <summary>
        /// Must be set before Validate for the constant checks in CheckGeneratedVariableNames to
        /// run.
        /// </summary>
        public Form ParentForm { get; set; }
        /// <summary>
        /// The diagram must be an FBDDiagram, since the cast throws InvalidCastException for any
        /// other GraphicDiagram. Clearing first means the lists hold only this call's results.
        /// </summary>
        public void Validate(GraphicDiagram diagram) 
		{
            Warnings.Clear();
            Errors.Clear();

            FBDDiagram fbd = (FBDDiagram)diagram;
            CheckGeneratedVariableNames(fbd);
            CheckWhetherLinesHaveConnectedBothEnds(fbd);
            CheckWhetherBranchPointsHaveOneInput(fbd);
            CheckWhetherInputVariablesAreConnected(fbd);
            CheckWhetherOutputVariablesAreConnected(fbd);
            CheckWhetherMoreThanOneOutputExists(fbd);
            CheckWhetherTypesAreCorrect(fbd);
            CheckWhetherMoreThanOneElementWithTheSameNameExists(fbd);
            CheckWhetherProductNameExists(fbd);
            CheckWhetherExecutionNumbersAreUnique(fbd);
            CheckWhetherNoEmptyExecutionNumbersExist(fbd);
            CheckWhetherFunctionsHaveInputsAndOutputsConnected(fbd);
            CheckIfFunctionHasAnOutput(fbd);
        }

        /// <summary>
        /// Tests the POU name and each input and output variable name with
        /// STUtils.IsValidIdentificatorName. Then, when compiler settings are reachable, it
        /// tokenizes each constant's value and requires an immediate constant whose type matches
        /// the type chosen for that constant.
        /// </summary>
        private void CheckGeneratedVariableNames(FBDDiagram diagram) 
		{
            if (!STUtils.IsValidIdentificatorName(diagram.ProductName, false, false))
                Errors.Add(new ValidationMessage("POU name is not valid identifier",null));

            foreach (InputVariable v in diagram.GetElements<InputVariable>())
                if (!STUtils.IsValidIdentificatorName(v.Name, false, false))
                    Errors.Add(new ValidationMessage(String.Format("Variable name '{0}' is not valid identifier", v.Name), v));

            foreach (OutputVariable v in diagram.GetElements<OutputVariable>())
                if (!STUtils.IsValidIdentificatorName(v.Name, false, false))
                    Errors.Add(new ValidationMessage(String.Format("Variable name '{0}' is not valid identifier", v.Name), v));



            // Stays false if ParentForm is null or either cast fails. That leads to the warning at
            // the end rather than an error.
            bool cp = false;
            if (ParentForm != null)
            {
                FormDiagram parentFormFBDDiagram = ParentForm as FormDiagram;
                if (parentFormFBDDiagram != null)
                {
                    var mainWindow = parentFormFBDDiagram.MdiParent as ICPDevAppMainWindow;
                    if (mainWindow != null)
                    {
                        int projKind = mainWindow.GetCompilerSettingForProject(1, parentFormFBDDiagram.MasterProject);
                        // The tokenizer is built from the compiler setting of the form's
                        // MasterProject, so one tokenizer serves every constant in the diagram.
                        STTokenizer tok = new STTokenizer(projKind);
                        foreach (Constant con in diagram.GetElements<Constant>())
                        {
                            TokenList tokens = tok.TokenizeSTStream(con.Value.ToCharArray(), 1);
                            // A false result is reported as an empty constant. Otherwise tokens.it
                            // is the token the checks below examine.
                            if(tokens.AdjustToZeroItem())
                            {
                                // Extra tokens only raise a warning; the immediate-value and type
                                // checks still run on tokens.it.
                                if (tokens.Lista.Count > 1) Warnings.Add(new ValidationMessage(String.Format("Constant '{0}' produces more than one token", con.Value), con));
                                if (tokens.it.Typ != STTokenType.ttImmConstant)
                                    Errors.Add(new ValidationMessage(String.Format("Constant '{0}' is not an immediate value", con.Value), con));
                                else
                                {
                                    string cmpstr;
                                    // Short literal type prefixes are mapped to full type names
                                    // before comparing. For example, a token typed T compares as
                                    // TIME against con.Type.Name, and DT compares as
                                    // DATE_AND_TIME. Other names are compared as they are.
                                    switch (tokens.it.BuildInTypeName.ToUpper(CultureInfo.CurrentCulture))
                                    {
                                        case "T":
                                            cmpstr = "TIME";
                                            break;
                                        case "D":
                                            cmpstr = "DATE";
                                            break;
                                        case "DT":
                                            cmpstr = "DATE_AND_TIME";
                                            break;
                                        case "TOD":
                                            cmpstr = "TIME_OF_DAY";
                                            break;
                                        default:
                                            cmpstr = tokens.it.BuildInTypeName;
                                            break;
                                    }                            

                                    // Comparison ignores case. The message shows the token's
                                    // unmapped type name, so a T literal in a DATE field reports
                                    // type 'T'.
                                    if (String.Compare(cmpstr, con.Type.Name, StringComparison.CurrentCultureIgnoreCase) != 0)
                                        Errors.Add(new ValidationMessage(string.Format("Constant '{0}' has type '{1}' which is different than '{2}' selected by properties window", con.Value, tokens.it.BuildInTypeName, con.Type.Name), con));
                                }
                            }
                            else
                                Errors.Add(new ValidationMessage("Empty constant", con));
                        }
                        cp = true;
                    }
                }
            }
            if (!cp)
                Warnings.Add(new ValidationMessage("Unable to obtain compilation parameters for POU", null));
        }

        private void CheckWhetherLinesHaveConnectedBothEnds(FBDDiagram diagram) 
		{
            // A line is an error when the diagram finds neither an output nor a branch point
            // feeding it. The message gives its From and To coordinates.
            foreach (Line l in diagram.GetElements<Line>().FindAll(l => diagram.GetOutputOrBranchPointForConnectableElement(l) == null)) 
			{
                Errors.Add(new ValidationMessage(string.Format(Strings.IncorrectLineConnection, l.From.X, l.From.Y, l.To.X, l.To.Y), l));
            }
        }

        private void CheckWhetherBranchPointsHaveOneInput(FBDDiagram diagram) 
		{
            // Two or more inputs into one branch point is an error. A branch point with no input
            // passes this check.
            foreach (BranchPoint p in diagram.GetElements<BranchPoint>().FindAll(p => diagram.GetBranchPointInputs(p).Count >= 2)) 
			{
                Errors.Add(new ValidationMessage(Strings.IncorrectBranchPointConnection, p));
            }
        }

        private void CheckWhetherInputVariablesAreConnected(FBDDiagram diagram) 
		{
            // An input variable whose output leads nowhere is only a warning.
            foreach (InputVariable v in diagram.GetElements<InputVariable>().FindAll(v => v.Output.NextElement == null)) 
			{
                Warnings.Add(new ValidationMessage(string.Format(Strings.NoConnectionWithInputVariable, v.Name), v));
            }
        }

        private void CheckWhetherOutputVariablesAreConnected(FBDDiagram diagram) 
		{
            // An output variable with nothing feeding its input is only a warning.
            foreach (OutputVariable v in diagram.GetElements<OutputVariable>().FindAll(v => v.Input.PreviousElement == null)) 
			{
                Warnings.Add(new ValidationMessage(string.Format(Strings.NoConnectionWithOutputVariable, v.Name), v));
            }
        }

        private void CheckWhetherTypesAreCorrect(FBDDiagram diagram) 
		{
            // For each input, the source output is taken from the traced connection o. When no
            // such connection is found, the output directly attached to the input, o2, is used
            // instead. A type mismatch with whichever source applies is an error.
            foreach (Input i in diagram.GetAllInputs()) 
			{
                Output o;
                List<Line> l = diagram.GetConnectionForInput(i, out o);
                Output o2 = diagram.GetOutputForConnectableElement(i);

                if ((o != null && o.Type != i.Type) || (o == null && o2 != null && o2.Type != i.Type)) 
				{
                    // The message links the input, every line of its traced connection and o, so
                    // the whole path can be highlighted.
                    ValidationMessage m = new ValidationMessage(Strings.IncompatibleTypes);
                    m.RelatedElements.Add(i);
                    m.RelatedElements.AddRange(l.ToArray());
                    m.RelatedElements.Add(o);
                    Errors.Add(m);
                }
            }
        }

        private void CheckWhetherMoreThanOneElementWithTheSameNameExists(FBDDiagram diagram) 
		{
            List<FunctionBlock> blocks = diagram.GetElements<FunctionBlock>();
            foreach (FunctionBlock block in blocks) 
			{
                // Each block is compared against all blocks by name. A name shared by n blocks
                // therefore yields n identical errors, each listing all n blocks; for example,
                // three blocks named X give three errors.
                List<FunctionBlock> blocksWithTheSameName = blocks.FindAll(e => e.Name == block.Name);
                if (blocksWithTheSameName.Count > 1) 
				{
                    ValidationMessage m = new ValidationMessage(string.Format(Strings.MoreThanOneBlockWithTheSameName, block.Name));
                    m.RelatedElements.AddRange(blocksWithTheSameName.ToArray());
                    Errors.Add(m);
                }
            }
        }

        private void CheckWhetherMoreThanOneOutputExists(FBDDiagram diagram) 
		{
            List<OutputVariable> outputVariables = diagram.GetElements<OutputVariable>();
            foreach (OutputVariable output in outputVariables) 
			{
                // This works the same way as the block-name check, but duplicate output variable
                // names are warnings, not errors.
                List<OutputVariable> outputsWithTheSameName = outputVariables.FindAll(e => e.Name == output.Name);
                if (outputsWithTheSameName.Count > 1) 
				{
                    ValidationMessage m = new ValidationMessage(string.Format(Strings.MoreThanOneOutputWithTheSameName, output.Name));
                    m.RelatedElements.AddRange(outputsWithTheSameName.ToArray());
                    Warnings.Add(m);
                }
            }
        }

        private void CheckIfFunctionHasAnOutput(FBDDiagram diagram) 
		{
            List<OutputVariable> outputVariables = diagram.GetElements<OutputVariable>();
            // Applies only when the content is a Function. It warns if no output variable has the
            // POU's own name, using the GraphicEditor resource string rather than this project's
            // Strings.
            if (diagram.ContentType == ContentTypeEnum.Function &&  !outputVariables.Exists(e => e.Name == diagram.ProductName)) 
			{
                ValidationMessage message = new ValidationMessage(string.Format(PelleRa.GraphicEditor.Resources.Strings.NoConnectionWithOutputVariable, diagram.ProductName));
                Warnings.Add(message);
            }
        }

        private void CheckWhetherProductNameExists(FBDDiagram diagram) 
		{
            // An empty name is only a warning here. CheckGeneratedVariableNames separately adds an
            // error when the same name is not a valid identifier.
            if (String.IsNullOrEmpty(diagram.ProductName)) 
			{
                Warnings.Add(new ValidationMessage(Strings.NoProductName));
            }
        }

        private void CheckWhetherNoEmptyExecutionNumbersExist(FBDDiagram diagram) 
		{
            // Looks only for a block numbered 1 and a block numbered with the block count, and no
            // blocks means no warning. For example, blocks numbered 1, 2, 4 warn because none has
            // 3, while 1, 1, 3 passes here; the duplicate is reported by
            // CheckWhetherExecutionNumbersAreUnique.
            List<Block> blocks = diagram.GetElements<Block>();
            if (blocks.Count > 0)
			{
                Block firstBlock = blocks.Find(b => b.ExecutionNumber == 1);
                Block lastBlock = blocks.Find(b => b.ExecutionNumber == blocks.Count);

                if (firstBlock == null || lastBlock == null) 
				{
                    Warnings.Add(new ValidationMessage(Strings.EmptyExecutionNumbersExist));
                }
            }
        }

        private void CheckWhetherExecutionNumbersAreUnique(FBDDiagram diagram) 
		{
            List<Block> blocks = diagram.GetElements<Block>();
            foreach (Block block in blocks) 
			{
                // Like the name checks, a number shared by n blocks produces n errors, each
                // listing all n blocks.
                List<Block> blocksWithTheSameExecutionNumber = blocks.FindAll(b => b.ExecutionNumber == block.ExecutionNumber);
                if (blocksWithTheSameExecutionNumber.Count > 1) 
				{
                    ValidationMessage message = new ValidationMessage(Strings.MoreThanOneElementWithTheSameExecutionNumber);
                    foreach (Block b in blocksWithTheSameExecutionNumber) 
					{
                        message.RelatedElements.Add(b);
                    }
                    Errors.Add(message);
                }
            }
        }

        private void CheckWhetherFunctionsHaveInputsAndOutputsConnected(FBDDiagram diagram) 
		{
            // Each function gets at most one warning for any unconnected input and one for any
            // unconnected output. The variable-connection message strings are reused with the
            // function's name.
            List<Function> functions = diagram.GetElements<Function>();
            foreach (Function function in functions) 
			{
                if (function.Inputs.Exists(i => i.PreviousElement == null)) 
				{
                    Warnings.Add(new ValidationMessage(String.Format(Strings.NoConnectionWithInputVariable, function.Name), function));
                }
                if (function.Outputs.Exists(i => i.NextElement == null)) 
				{
                    Warnings.Add(new ValidationMessage(String.Format(Strings.NoConnectionWithOutputVariable, function.Name), function));
                }
            }
        }
    }
}
