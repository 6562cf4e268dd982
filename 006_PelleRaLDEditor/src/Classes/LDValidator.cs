/*
 * Checks a ladder diagram for naming, typing and wiring problems and records each finding as a
 * ValidationMessage in either Errors or Warnings. Validate clears both lists, casts the diagram to
 * LDDiagram and runs a fixed sequence of private checks, each of which only appends messages, so
 * the lists hold the results of the latest call until the next one. Most connection checks ask the
 * diagram for the outputs feeding an element or the inputs it feeds, and whether the route passes
 * through a branch point. They report with Strings.IncorrectLineConnection plus a bracketed
 * "[source : target]" tag. ParentForm is read only to find the compiler setting used to tokenize
 * constants.
 */
namespace PelleRa.LDEditor.Classes
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Forms;
    using STComp05;
    using PelleRa.GraphicEditor.Classes;
    using PelleRa.GraphicEditor.Classes.Diagram;
    using PelleRa.GraphicEditor.Classes.Menu;
    using PelleRa.GraphicEditor.Forms;
    using PelleRa.GraphicEditor.Interfaces;
    using PelleRa.LDEditor.Classes.Drawable;
    using PelleRa.LDEditor.Resources;
    using PelleRa.LDEditor.Properties;
    using PelleRa.Public;

    /// <summary>
    /// Keeps one list of blocking findings and one of advisory findings, which callers read after
    /// Validate returns.
    /// </summary>
    public class LDValidator : IValidator
    {
        /// <summary>
        /// Both lists are created here and never replaced, because their setters are private, so
        /// callers may keep references to them across validations.
        /// </summary>
        public LDValidator()
        {
            this.Errors = new List<ValidationMessage>();
            this.Warnings = new List<ValidationMessage>();
        }

        /// <summary>
        /// Findings that make IsValid false; messages are appended in the order the checks run
        /// within Validate.
        /// </summary>
        public List<ValidationMessage> Errors { get; private set; }

        public List<ValidationMessage> Warnings { get; private set; }

        /// <summary>
        /// Warnings never affect this result: a diagram with only warnings still counts as valid.
        /// </summary>
        public bool IsValid
        {
            get { return this.Errors.Count == 0; }
        }

        /// <summary>
        /// Must be a FormDiagram whose MdiParent implements ICPDevAppMainWindow for constants to be
        /// type-checked; any other value, including null, only adds the warning about missing
        /// compilation parameters.
        /// </summary>
        public Form ParentForm { get; set; }

        /// <summary>
        /// Clearing both lists first makes each call start fresh, so running it twice on the same
        /// diagram does not double the messages.
        /// </summary>
        public void Validate(GraphicDiagram diagram)
        {
            this.Warnings.Clear();
            this.Errors.Clear();

            // An explicit cast, so a diagram that is not an LDDiagram throws InvalidCastException
            // here before any check runs.
            LDDiagram LDDiagram = (LDDiagram)diagram;
            this.CheckGeneratedVariableNames(LDDiagram);
            this.CheckWhetherTypesAreCorrect(LDDiagram);
            this.CheckWhetherFunctionInputOutputConnectionsAreCorrect(LDDiagram);
            this.CheckWhetherFunctionBlockInputOutputConnectionsAreCorrect(LDDiagram);
            this.CheckAllConnectionsToRightPowerRail(LDDiagram);
            this.CheckAllConnectionsToLeftPowerRail(LDDiagram);
            this.CheckWhetherConstantConnectionsAreCorrect(LDDiagram);
            this.CheckWhetherOutputVariableConnectionsAreCorrect(LDDiagram);
            this.CheckWhetherAtLeastOneContactAndCoilExist(LDDiagram);
            this.CheckWhetherContactsCoilsAndConstantsAreConnected(LDDiagram);
            this.CheckWhetherMoreThanOneElementWithTheSameNameExists(LDDiagram);
            this.CheckWhetherProductNameExists(LDDiagram);
            this.CheckIfFunctionHasAnOutput(LDDiagram);
        }

        /// <summary>
        /// Produces errors for names that fail STUtils.IsValidIdentificatorName and, when compiler
        /// settings are reachable, tokenizes generated constants to confirm each is a single
        /// immediate value of the type chosen in the properties window.
        /// </summary>
        private void CheckGeneratedVariableNames(LDDiagram diagram)
        {
            // The POU name error carries a null element, so it points at no item on the canvas;
            // contacts, coils and output variables below attach themselves.
            if (!STUtils.IsValidIdentificatorName(diagram.ProductName, false, false))
                this.Errors.Add(new ValidationMessage("POU name is not valid identifier", null));

            foreach (Contact contact in diagram.GetElements<Contact>())
                if (!STUtils.IsValidIdentificatorName(contact.Name, false, false))
                    this.Errors.Add(new ValidationMessage(string.Format("Variable name '{0}' is not valid identifier", contact.Name), contact));

            foreach (Coil coil in diagram.GetElements<Coil>())
                if (!STUtils.IsValidIdentificatorName(coil.Name, false, false))
                    this.Errors.Add(new ValidationMessage(string.Format("Variable name '{0}' is not valid identifier", coil.Name), coil));

            foreach (OutputVariable output in diagram.GetElements<OutputVariable>())
                if (!STUtils.IsValidIdentificatorName(output.Name, false, false))
                    this.Errors.Add(new ValidationMessage(string.Format("Variable name '{0}' is not valid identifier", output.Name), output));

            // Set only once the main window is found; it stays true even if the diagram holds no
            // constants, so the warning below reports missing settings, not missing constants.
            bool bFound = false;
            if (this.ParentForm != null)
            {
                FormDiagram form = this.ParentForm as FormDiagram;
                if (form != null)
                {
                    ICPDevAppMainWindow mainWindow = form.MdiParent as ICPDevAppMainWindow;
                    if (mainWindow != null)
                    {
                        // The compiler setting of the owning project configures the tokenizer, so
                        // the same constant text may tokenize differently in projects with
                        // different settings.
                        int iCompilerSetting = mainWindow.GetCompilerSettingForProject(1, form.MasterProject);
                        STTokenizer tokenizer = new STTokenizer(iCompilerSetting);
                        // Only constants whose Name begins with "cnstvar" are tokenized; constants
                        // with other names are skipped by this check entirely.
                        foreach (Constant constant in diagram.GetElements<Constant>())
                            if (constant.Name.StartsWith("cnstvar"))
                            {
                                // AdjustToZeroItem returning false is treated as an empty token
                                // stream, giving the "Empty constant" error in the else branch.
                                TokenList tlist = tokenizer.TokenizeSTStream(constant.Value.ToCharArray(), 1);
                                if (tlist.AdjustToZeroItem())
                                {
                                    // Extra tokens only warn; the checks below still run on the
                                    // first token, so "5 6" can pass as a valid constant with one
                                    // warning.
                                    if (tlist.Lista.Count > 1)
                                        this.Warnings.Add(new ValidationMessage(string.Format("Constant '{0}' produces more than one token", constant.Value), constant));
                                    // An error here skips the type comparison, so a constant that
                                    // is not an immediate value gets exactly one error from this
                                    // block, plus the extra-token warning when it applies.
                                    if (tlist.it.Typ != STTokenType.ttImmConstant)
                                        this.Errors.Add(new ValidationMessage(string.Format("Constant '{0}' is not an immediate value", constant.Value), constant));
                                    else
                                    {
                                        string strType;
                                        // Maps short time and date prefixes to full type names.
                                        // Example: a token typed "t" becomes "T" after ToUpper and
                                        // then "TIME", which equals a constant typed TIME; any
                                        // other type name passes through unchanged.
                                        switch (tlist.it.BuildInTypeName.ToUpper(CultureInfo.CurrentCulture))
                                        {
                                            case "T":
                                                strType = "TIME";
                                                break;
                                            case "D":
                                                strType = "DATE";
                                                break;
                                            case "DT":
                                                strType = "DATE_AND_TIME";
                                                break;
                                            case "TOD":
                                                strType = "TIME_OF_DAY";
                                                break;
                                            default:
                                                strType = tlist.it.BuildInTypeName;
                                                break;
                                        }

                                        // The comparison ignores case, so "int" and "INT" match,
                                        // while the error text shows the raw token type name, such
                                        // as "T" rather than "TIME".
                                        if (String.Compare(strType, constant.Type.Name, StringComparison.CurrentCultureIgnoreCase) != 0)
                                            this.Errors.Add(new ValidationMessage(string.Format("Constant '{0}' has type '{1}' which is different than '{2}' selected by properties window", constant.Value, tlist.it.BuildInTypeName, constant.Type.Name), constant));
                                    }
                                }
                                else
                                    this.Errors.Add(new ValidationMessage("Empty constant", constant));
                            }
                        bFound = true;
                    }
                }
            }
            // One warning per validation at most, with no related element.
            if (!bFound)
                this.Warnings.Add(new ValidationMessage("Unable to obtain compilation parameters for POU", null));
        }

        /// <summary>
        /// Reports an error for each line with no output or branch point feeding it, except lines
        /// whose From.X equals 10; the message gives both end points of the line.
        /// </summary>
        private void CheckWhetherLinesHaveConnectedBothEnds(LDDiagram diagram)
        {
            foreach (Line line in diagram.GetElements<Line>().FindAll(l => diagram.GetOutputOrBranchPointForConnectableElement(l) == null && l.From.X != 10))
                this.Errors.Add(new ValidationMessage(string.Format(Strings.IncorrectLineConnectionPts, line.From.X, line.From.Y, line.To.X, line.To.Y), line));
        }

        /// <summary>
        /// Compares every input with each output that feeds it and reports one error per mismatched
        /// pair, so an input fed by two wrongly typed outputs produces two errors.
        /// </summary>
        private void CheckWhetherTypesAreCorrect(LDDiagram diagram)
        {
            foreach (Input input in diagram.GetAllInputs())
            {
                List<Output> outputs = diagram.GetOutputsForConnectableElement(input);

                foreach (Output o in outputs)
                {
                    // Types are compared with !=, and a null entry in the output list is skipped
                    // rather than reported.
                    if (o != null && o.Type != input.Type)
                    {
                        List<Line> lines = diagram.GetLinesFromOutputToInputOrBranchPoint(o, input);
                        // Related elements are added as input, then the connecting lines, then the
                        // output, so the whole path can be highlighted.
                        ValidationMessage message = new ValidationMessage(string.Format("{0} {1}<>{2}", Strings.IncompatibleTypes, input.Type.Name, o.Type.Name));
                        message.RelatedElements.Add(input);
                        message.RelatedElements.AddRange(lines.ToArray());
                        message.RelatedElements.Add(o);
                        this.Errors.Add(message);
                    }
                }
            }
        }

        /// <summary>
        /// Reports function blocks that share a name; names are compared with ==, which is ordinal
        /// and case-sensitive.
        /// </summary>
        private void CheckWhetherMoreThanOneElementWithTheSameNameExists(LDDiagram diagram)
        {
            List<FunctionBlock> functionBlocks = diagram.GetElements<FunctionBlock>();

            foreach (FunctionBlock block in functionBlocks)
            {
                // A scan of the whole list for each block, so k blocks sharing one name give k
                // identical errors, each listing all k blocks. Example: three blocks named "B"
                // give three errors naming the same three blocks.
                List<FunctionBlock> blocksWithTheSameName = functionBlocks.FindAll(e => e.Name == block.Name);

                if (blocksWithTheSameName.Count > 1)
                {
                    ValidationMessage message = new ValidationMessage(string.Format(Strings.MoreThanOneBlockWithTheSameName, block.Name));
                    message.RelatedElements.AddRange(blocksWithTheSameName.ToArray());
                    this.Errors.Add(message);
                }
            }
        }

        /// <summary>
        /// Checks only that required sides are wired at all; whether the partner on the other end
        /// is the right kind of element is left to the connection checks above.
        /// </summary>
        private void CheckWhetherContactsCoilsAndConstantsAreConnected(LDDiagram diagram)
        {
            // Contacts and coils need both an incoming and an outgoing connection; an element
            // missing both still gets only one error.
            foreach (Contact contact in diagram.GetElements<Contact>().FindAll(v => v.Input.PreviousElement == null || v.Output.NextElement == null))
                this.Errors.Add(new ValidationMessage(string.Format(PelleRa.GraphicEditor.Resources.Strings.NoConnectionWithInputVariable, contact.Name), contact));

            foreach (Coil coil in diagram.GetElements<Coil>().FindAll(v => v.Input.PreviousElement == null || v.Output.NextElement == null))
                this.Errors.Add(new ValidationMessage(string.Format(PelleRa.GraphicEditor.Resources.Strings.NoConnectionWithOutputVariable, coil.Name), coil));

            // Output variables are only checked on their input side, and constants below only on
            // their output side, because each has just one connection point here.
            foreach (OutputVariable output in diagram.GetElements<OutputVariable>().FindAll(v => v.Input.PreviousElement == null))
                this.Errors.Add(new ValidationMessage(string.Format(PelleRa.GraphicEditor.Resources.Strings.NoConnectionWithOutputVariable, output.Name), output));

            // Constants reuse the "no connection with input variable" text, as contacts do.
            foreach (Constant constant in diagram.GetElements<Constant>().FindAll(v => v.Output.NextElement == null))
                this.Errors.Add(new ValidationMessage(string.Format(PelleRa.GraphicEditor.Resources.Strings.NoConnectionWithInputVariable, constant.Name), constant));
        }

        /// <summary>
        /// Requires each constant to drive exactly one input that belongs to a Function or
        /// FunctionBlock, over a route that does not pass through a branch point; any other case
        /// adds one error tagged with the constant's name and value.
        /// </summary>
        private void CheckWhetherConstantConnectionsAreCorrect(LDDiagram diagram)
        {
            // Shared across iterations, so it is reset to false after each report; otherwise one
            // bad constant would mark every later one bad.
            bool f = false;
            List<Constant> constants = diagram.GetElements<Constant>();

            foreach (Constant c in constants)
            {
                Output o = c.Output;
                string properties = String.Format("  [{0} : {1}] ", c.Name, c.Value);

                if (o.NextElement == null)
                {
                    f = true;
                }
                else
                {
                    // A constant whose line reaches several inputs or none is rejected, since only
                    // the single-input case is inspected further.
                    List<Input> IList = diagram.GetInputsForConnectableElement(o.NextElement);
                    if (IList.Count == 1)
                    {
                        // A null parent is also rejected, so an input not owned by any element
                        // fails the check.
                        IParent pIPar = diagram.GetInputsForConnectableElement(o.NextElement)[0].Parent;
                        if (pIPar == null || !((pIPar is PelleRa.GraphicEditor.Classes.Diagram.Function) || (pIPar is FunctionBlock)))
                        {
                            f = true;
                        }
                        else
                        {
                            // Even with a correct target, a route through a branch point is
                            // rejected, because the constant would then be shared by more than one
                            // consumer.
                            IConnectable Ico = diagram.GetInputOrBranchPointForConnectableElement(o);
                            if (Ico is BranchPointInputOrOutput)
                                f = true;
                        }
                    }
                    else
                    {
                        f = true;
                    }
                }

                // These errors carry no related element, so the bracketed tag is the only pointer
                // to the faulty constant.
                if (f)
                {
                    this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                    f = false;
                }

            }
        }

        /// <summary>
        /// Mirrors the constant check from the other side: each output variable must be fed by
        /// exactly one output belonging to an LDFunction or LDFunctionBlock, over a route with no
        /// branch point.
        /// </summary>
        private void CheckWhetherOutputVariableConnectionsAreCorrect(LDDiagram diagram)
        {
            bool f = false;
            List<OutputVariable> outputVars = diagram.GetElements<OutputVariable>();

            foreach (OutputVariable ov in outputVars)
            {
                // The tag uses the variable's name in both slots, giving "[name : name]".
                string properties = String.Format("  [{0} : {1}] ", ov.Name, ov.Name);
                Input i = ov.Input;

                if (i.PreviousElement == null)
                {
                    f = true;
                }
                else
                {
                    // The list is used only for its count; the single source is then fetched with
                    // GetOutputForConnectableElement.
                    List<Output> oList = diagram.GetOutputsForConnectableElement(i.PreviousElement);
                    if (oList.Count == 1)
                    {
                        IParent pOut = diagram.GetOutputForConnectableElement(i.PreviousElement).Parent;
                        // Checks the LD-specific LDFunction and LDFunctionBlock types, unlike the
                        // constant check, which tests Function and FunctionBlock.
                        if (pOut == null || !((pOut is LDFunction) || (pOut is LDFunctionBlock)))
                        {
                            f = true;
                        }
                        else
                        {
                            IConnectable Ico = diagram.GetOutputOrBranchPointForConnectableElement(i);
                            if (Ico is BranchPointInputOrOutput)
                                f = true;
                        }
                    }
                    else
                    {
                        f = true;
                    }
                }

                if (f)
                {
                    this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                    f = false;
                }

            }
        }

        /// <summary>
        /// Rejects each left-rail line whose downstream end resolves to a branch point, adding one
        /// "[LPR : BP]" error per such line; an empty list yields nothing.
        /// </summary>
        private void CheckAllConnectionsToLeftPowerRail(LDDiagram diagram)
        {
            List<Line> leftLines = diagram.GetLinesConnectedToLeftPowerRail();
            if (leftLines.Count > 0)
            {
                foreach (Line l in leftLines)
                {
                    // Resolving from the line finds where it ends downstream; only a branch point
                    // at that end is an error, any other target passes here.
                    IConnectable Ico = diagram.GetInputOrBranchPointForConnectableElement(l);
                    if (Ico is BranchPointInputOrOutput)
                    {
                        string properties = String.Format("  [LPR : BP] ");
                        this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                    }
                }

            }
        }

        /// <summary>
        /// Requires that only coils feed the right power rail, that no single-source rail line
        /// comes from a branch point, and that every coil in the diagram reaches the rail through
        /// at least one of these lines.
        /// </summary>
        private void CheckAllConnectionsToRightPowerRail(LDDiagram diagram)
        {
            List<Line> rightLines = diagram.GetLinesConnectedToRightPowerRail();

            // Collects coils seen feeding the rail; a coil reached by several rail lines appears
            // several times, which the membership test below tolerates.
            List<Coil> connCoils = new List<Coil>();
            List<Coil> coils = diagram.GetElements<Coil>();

            if (rightLines.Count > 0)
            {
                foreach (Line rL in rightLines)
                {
                    List<Output> OLst = diagram.GetOutputsForConnectableElement(rL);

                    // The branch-point test runs only when the line has exactly one source; the
                    // per-output loop below runs in every case.
                    if (OLst.Count == 1)
                    {
                        IConnectable Ico = diagram.GetOutputOrBranchPointForConnectableElement(rL);
                        if (Ico != null && Ico is BranchPointInputOrOutput)
                        {
                            string properties = String.Format("  [BP : RPR] ");
                            this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                        }
                    }

                    // Each non-coil source adds an error naming its parent, so one line fed by two
                    // contacts produces two errors.
                    foreach (Output o in OLst)
                    {
                        if (!(o.Parent is Coil))
                        {
                            string properties = String.Format("  [{0} : RPR] ", o.Parent.Name);
                            this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                            continue;
                        }
                        else
                        {
                            connCoils.Add((Coil)o.Parent);
                        }
                    }
                }


                // Three outcomes: no coils means nothing more to report; coils but none connected
                // reports every coil; otherwise only the coils missing from connCoils are
                // reported.
                if (coils.Count > 0)
                {
                    if (connCoils.Count > 0)
                    {
                        foreach (Coil c in coils)
                        {
                            // Starts true and turns false when the coil is found in connCoils, so
                            // true here means the coil never reached the rail. Example: coils A
                            // and B with only A wired to the rail yields "[B : ???]".
                            bool bInConnCoils = true;

                            for (int i = 0; i < connCoils.Count; i++)
                            {
                                if (c == connCoils[i])
                                {
                                    bInConnCoils = false;
                                }
                            }

                            if (bInConnCoils)
                            {
                                string properties = String.Format("  [{0} : ???] ", c.Name);
                                this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                            }
                        }
                    }
                    else
                    {
                        foreach (Coil c in coils)
                        {
                            string properties = String.Format("  [{0} : ???] ", c.Name);
                            this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                        }
                    }
                }

            }
            else
            {
                // With no lines at the right rail at all, every coil is reported, each with the
                // "???" target.
                foreach (Coil c in coils)
                {
                    string properties = String.Format("  [{0} : ???] ", c.Name);
                    this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                }
            }
        }

        /// <summary>
        /// Finds branch points with more than one outgoing path and reports each outgoing path that
        /// ends at an input belonging to something other than a coil, so splitting a rung is
        /// allowed only toward coils.
        /// </summary>
        private void CheckWhetherBranchPointHasOnlyOneOutput(LDDiagram diagram)
        {
            List<BranchPoint> bPoints = diagram.GetElements<BranchPoint>();

            foreach (BranchPoint bp in bPoints)
            {
                List<BranchPointInputOrOutput> bi = diagram.GetBranchPointOutputs(bp);

                // A branch point with one output is never inspected, whatever it feeds.
                if (bi.Count > 1)
                {
                    foreach (BranchPointInputOrOutput o in bi)
                    {
                        IConnectable Ico = diagram.GetInputOrBranchPointForConnectableElement(o);

                        // The is test already fails on null, so a path that resolves to nothing is
                        // skipped here.
                        if ((Ico != null) &&
                            (Ico is LDInput))
                        {
                            IParent pIPa = ((LDInput)Ico).Parent;
                            // An input with no parent is also skipped, and each offending output
                            // adds its own identical error, so three non-coil targets give three
                            // errors.
                            if ((pIPa != null) && !(pIPa is Coil))
                            {
                                string properties = String.Format("  [BranchPoint : more than one output] ");
                                this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks every LD function block input by input and then output by output, adding one
        /// error per faulty pin; some rules apply only when Settings.Default.SingleRailForFuncs is
        /// on.
        /// </summary>
        private void CheckWhetherFunctionBlockInputOutputConnectionsAreCorrect(LDDiagram diagram)
        {
            // Shared by the input and output loops and reset after every report, so it is always
            // false when a new pin starts.
            bool f = false;
            string properties = null;
            List<LDFunctionBlock> LDFuncBlocks = diagram.GetElements<LDFunctionBlock>();

            foreach (LDFunctionBlock LDFuncBlock in LDFuncBlocks)
            {
                List<Input> inputs = LDFuncBlock.Inputs;
                List<Output> outputs = LDFuncBlock.Outputs;

                for (int i = 0; i < inputs.Count; i++)
                {
                    properties = String.Format("  [{0} : {1}] ", LDFuncBlock.Name, inputs[i].Name);
                    // The first input gets its own rules: it must be connected, and with
                    // SingleRailForFuncs on and the name exactly "EN " (with the trailing space)
                    // it must have one source that is not a VarConst.
                    if (i == 0)
                    {
                        if (inputs[0].PreviousElement == null)
                        {
                            f = true;
                        }
                        else
                            if (Settings.Default.SingleRailForFuncs && inputs[0].Name.Equals("EN "))
                            {
                                // With several sources the EN pin is rejected outright; with
                                // SingleRailForFuncs off, a connected first input passes without
                                // looking at its source.
                                List<Output> outList = diagram.GetOutputsForConnectableElement(inputs[i].PreviousElement);
                                if (outList.Count == 1)
                                {
                                    IParent p = diagram.GetOutputForConnectableElement(inputs[i].PreviousElement).Parent;
                                    if (p != null && p is VarConst)
                                    {
                                        f = true;
                                    }
                                }
                                else
                                {
                                    f = true;
                                }
                            }
                    }
                    else
                    {
                        // Every later input must be connected; with SingleRailForFuncs on it must
                        // also be fed by exactly one output whose parent is a VarConst.
                        if (inputs[i].PreviousElement == null)
                        {
                            f = true;
                        }
                        else
                            if (Settings.Default.SingleRailForFuncs)
                            {
                                List<Output> outList = diagram.GetOutputsForConnectableElement(inputs[i].PreviousElement);
                                if (outList.Count == 1)
                                {
                                    IParent p = diagram.GetOutputForConnectableElement(inputs[i].PreviousElement).Parent;
                                    if (p == null || !(p is VarConst))
                                    {
                                        f = true;
                                    }
                                }
                                else
                                {
                                    f = true;
                                }
                            }
                    }

                    if (f)
                    {
                        this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                        f = false;
                    }
                }

                // Set by any output that passes its check; its final value decides the block-level
                // "???" error after the loop.
                bool boolENO = false;

                for (int i = 0; i < outputs.Count; i++)
                {
                    properties = String.Format("  [{0} : {1}] ", LDFuncBlock.Name, outputs[i].Name);
                    // Output 0 counts as ENO only when CompilerBlockInfo exists and its
                    // HasEnoAttribute is WithEN (the "ENO " variant). An unconnected ENO is allowed and skipped.
                    if (i == 0 && LDFuncBlock.CompilerBlockInfo != null && LDFuncBlock.CompilerBlockInfo.HasEnoAttribute == EnoAttribute.WithEN)
                    {
                        if (outputs[0].NextElement == null)
                            continue;

                        // With SingleRailForFuncs on, an ENO that drives exactly one input owned
                        // by an OutputVariable is an error and does not count; driving several
                        // inputs falls through and counts as connected.
                        if (Settings.Default.SingleRailForFuncs)
                        {
                            List<Input> inList = diagram.GetInputsForConnectableElement(outputs[i].NextElement);
                            if (inList.Count == 1)
                            {
                                IParent p = diagram.GetInputsForConnectableElement(outputs[i].NextElement)[0].Parent;
                                if (p != null && p is OutputVariable)
                                {
                                    this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                                    continue;
                                }
                                else
                                    boolENO = true;
                            }
                        }
                        // Reached when SingleRailForFuncs is off or when the rail check above did
                        // not reject the ENO, so a connected ENO always counts then.
                        boolENO = true;
                        continue;
                    }
                    // An unconnected ordinary output is skipped without error; only the
                    // block-level "???" check notices when nothing at all is wired.
                    if (outputs[i].NextElement == null)
                        continue;

                    // With SingleRailForFuncs on, an ordinary output must drive exactly one input
                    // owned by an OutputVariable, the reverse of the ENO rule above.
                    if (Settings.Default.SingleRailForFuncs)
                    {
                        List<Input> inList = diagram.GetInputsForConnectableElement(outputs[i].NextElement);
                        if (inList.Count == 1)
                        {
                            IParent p = diagram.GetInputsForConnectableElement(outputs[i].NextElement)[0].Parent;
                            if (p == null || !(p is OutputVariable))
                            {
                                f = true;
                            }
                            else
                                boolENO = true;
                        }
                        else
                        {
                            f = true;
                        }
                    }
                    else
                        boolENO = true;

                    if (f)
                    {
                        this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                        f = false;
                    }
                }

                // boolENO stays false unless some output passed its check. With SingleRailForFuncs
                // off, any connected output sets it (LD draws no ENO of a block to wire). Otherwise a block with no such output gets
                // one "[name : ???]" error.
                if (!boolENO)
                {
                    properties = String.Format("  [{0} : ???] ", LDFuncBlock.Name);
                    this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                    f = false;
                }

            }
        }

        /// <summary>
        /// Checks function inputs and the single function output. Unlike the block check, these
        /// rules apply whatever SingleRailForFuncs says, and the output must always be wired.
        /// </summary>
        private void CheckWhetherFunctionInputOutputConnectionsAreCorrect(LDDiagram diagram)
        {
            bool f = false;
            string properties = null;
            List<PelleRa.GraphicEditor.Classes.Diagram.Function> Funcs = diagram.GetElements<PelleRa.GraphicEditor.Classes.Diagram.Function>();

            foreach (PelleRa.GraphicEditor.Classes.Diagram.Function Func in Funcs)
            {
                List<Input> inputs = Func.Inputs;
                Output output = Func.Output;

                for (int i = 0; i < inputs.Count; i++)
                {
                    properties = String.Format("  [{0} : {1}] ", Func.Name, inputs[i].Name);

                    if (i == 0)
                    {
                        if (inputs[0].PreviousElement == null)
                        {
                            f = true;
                        }
                        else
                            if (inputs[0].Name.Equals("EN ") || inputs[0].Name.Equals("EN"))
                            {
                                // For an EN or "EN " first input, one VarConst source is an error;
                                // several sources are accepted, since there is no else branch for
                                // that count.
                                List<Output> outList = diagram.GetOutputsForConnectableElement(inputs[i].PreviousElement);
                                if (outList.Count == 1)
                                {
                                    IParent p = diagram.GetOutputForConnectableElement(inputs[i].PreviousElement).Parent;
                                    if (p != null && p is VarConst)
                                    {
                                        f = true;
                                    }
                                 }
                            }
                            else
                            {
                                // A first input not named EN must be fed by exactly one output
                                // whose parent is a VarConst, the same rule later inputs follow.
                                List<Output> outList = diagram.GetOutputsForConnectableElement(inputs[i].PreviousElement);
                                if (outList.Count != 1 || !(diagram.GetOutputForConnectableElement(inputs[i].PreviousElement).Parent is VarConst))
                                    f = true;
                            }
                    }
                    else
                    {
                        // Every input after the first must be connected and fed by exactly one
                        // VarConst-owned output; an unconnected one gives a single error.
                        if (inputs[i].PreviousElement == null)
                        {
                            f = true;
                        }
                        else
                        {
                            List<Output> outList = diagram.GetOutputsForConnectableElement(inputs[i].PreviousElement);
                            if (outList.Count == 1)
                            {
                                IParent p = diagram.GetOutputForConnectableElement(inputs[i].PreviousElement).Parent;
                                if (p == null || !(p is VarConst))
                                {
                                    f = true;
                                }
                            }
                            else
                            {
                                f = true;
                            }
                        }
                    }

                    if (f)
                    {
                        this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                        f = false;
                    }
                }

                // The output must reach exactly one input, and that input must belong to an
                // OutputVariable; an unconnected output, several targets or any other owner each
                // add one error.
                properties = String.Format("  [{0} : {1}] ", Func.Name, output.Name);
                if (output.NextElement == null)
                {
                    f = true;
                }
                else
                {
                    // Only the count is used from this list; the owner is then read from the first
                    // input of a second lookup.
                    List<Input> inList = diagram.GetInputsForConnectableElement(output.NextElement);
                    if (inList.Count == 1)
                    {
                        IParent p = diagram.GetInputsForConnectableElement(output.NextElement)[0].Parent;
                        if (p == null || !(p is OutputVariable))
                        {
                            f = true;
                        }
                    }
                    else
                    {
                        f = true;
                    }
                }

                if (f)
                {
                    this.Errors.Add(new ValidationMessage(Strings.IncorrectLineConnection + properties));
                    f = false;
                }
            }

        }

        /// <summary>
        /// Produces warnings only, so a diagram with no contacts or no coils can still pass
        /// IsValid.
        /// </summary>
        private void CheckWhetherAtLeastOneContactAndCoilExist(LDDiagram diagram)
        {
            if (diagram.GetElements<Contact>().Count == 0)
                this.Warnings.Add(new ValidationMessage(Strings.NoContacts, null));

            if (diagram.GetElements<Coil>().Count == 0)
                this.Warnings.Add(new ValidationMessage(Strings.NoCoils, null));
        }

        /// <summary>
        /// Warns about output variables that share a name; as with function blocks, k duplicates of
        /// one name give k identical warnings, each listing all k variables.
        /// </summary>
        private void CheckWhetherMoreThanOneOutputExists(LDDiagram diagram)
        {
            List<OutputVariable> outputs = diagram.GetElements<OutputVariable>();

            foreach (OutputVariable output in outputs)
            {
                // Names are compared with ==, so "Out" and "OUT" are not duplicates.
                List<OutputVariable> outputsWithTheSameName = outputs.FindAll(e => e.Name == output.Name);

                if (outputsWithTheSameName.Count > 1)
                {
                    ValidationMessage message = new ValidationMessage(string.Format(Strings.MoreThanOneOutputWithTheSameName, output.Name));
                    message.RelatedElements.AddRange(outputsWithTheSameName.ToArray());
                    this.Warnings.Add(message);
                }
            }
        }

        /// <summary>
        /// A null or empty product name adds a warning here, separate from the identifier check at
        /// the start of validation.
        /// </summary>
        private void CheckWhetherProductNameExists(LDDiagram diagram)
        {
            if (String.IsNullOrEmpty(diagram.ProductName))
                this.Warnings.Add(new ValidationMessage(Strings.NoProductName));
        }

        /// <summary>
        /// Applies only to diagrams whose ContentType is Function: one output variable or coil must
        /// carry the product name as its result, and otherwise a warning is added.
        /// </summary>
        private void CheckIfFunctionHasAnOutput(LDDiagram diagram)
        {
            if (diagram.ContentType == ContentTypeEnum.Function)
            {
                List<OutputVariable> outputVars;
                List<Coil> coils;

                outputVars = diagram.GetElements<OutputVariable>();
                coils = diagram.GetElements<Coil>();

                // Matching is exact and case-sensitive. Example: a function named "ADD3" passes
                // only with an output variable or coil named "ADD3"; one named "add3" does not
                // count.
                if (outputVars.Exists(delegate(OutputVariable e) { return e.Name == diagram.ProductName; }))
                    return;

                if (coils.Exists(delegate(Coil e) { return e.Name == diagram.ProductName; }))
                    return;

                ValidationMessage valMess = new ValidationMessage(String.Format(PelleRa.GraphicEditor.Resources.Strings.NoConnectionWithOutputVariable, diagram.ProductName));
                this.Warnings.Add(valMess);
            }
        }
    }
}
