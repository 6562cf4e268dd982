/*
 * Converts a ladder diagram into Structured Text source and records which output lines each
 * diagram element produced. Translate resets the builder, line counter and mapping list, then
 * writes the header for the diagram's content type, a VAR_EXTERNAL block for names listed in the
 * diagram's global variables, and a VAR block. When code is requested it then writes precondition
 * lines, the rung logic, the edge-memory updates and postcondition lines before the closing
 * keyword. Rung logic comes from AnalysePartOfDiagram, which walks recursively from each left-rail
 * line through contacts, branch points, functions and blocks, assigning each step to a generated
 * variable named by GetVariableNameForElement. Every write goes through AddLine or AddEmptyLine,
 * which keep _linePos in step with the text so each Map_FileLine_POU entry brackets its element's
 * lines; GetMapper hands that list out after a translation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
//using PelleRa.GraphicEditor.Classes.FBDNetwork;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Forms;
using PelleRa.GraphicEditor.Interfaces;
using PelleRa.LDEditor.Classes.Drawable;
using PelleRa.Public;
using PelleRa.STComp05;

namespace PelleRa.LDEditor.Classes
{
    /// <summary>
    /// Builder, line counter and mapping list are instance fields that Translate and ErrorMsg reset
    /// before writing, so one instance produces one output at a time and GetMapper describes the
    /// most recent one.
    /// </summary>
    public class LDTranslator : ITranslator
    {
        #region Fields
        /// <summary>
        /// Accumulates the generated text; a new builder is created at the start of each Translate
        /// or ErrorMsg call.
        /// </summary>
        private StringBuilder _builder = new StringBuilder();
        private LDDiagram _diagram;
        /// <summary>
        /// Line number that the next written text will start on, beginning at 1; it moves forward
        /// through STTokenizer.CalcLineOffset for each text AddLine appends, and by one for each
        /// empty line. Mapping entries read it before and after writing to get their MinRange and
        /// MaxRange.
        /// </summary>
        private Int32 _linePos;
        /// <summary>
        /// One entry per written declaration or statement group, pairing the element in ItemContent
        /// with the line range its text occupies.
        /// </summary>
        private List<Map_FileLine_POU> _mapping = new List<Map_FileLine_POU>();
        /// <summary>
        /// Branch point sides, functions and blocks, and contacts already written by
        /// AnalysePartOfDiagram; they are checked before writing so an element reached along
        /// several paths is emitted once and the recursion stops when it meets a visited element.
        /// </summary>
        private List<BranchPointInputOrOutput> _analysedBranchPointInputsOrOutputs = new List<BranchPointInputOrOutput>();
        private List<Block> _analysedFunctionsAndBlocks = new List<Block>();
		private List<Contact> _analysedContacts = new List<Contact>();
        /// <summary>
        /// True only while TranslateMainPart walks the rungs; it switches AddLine into the mode
        /// that skips repeated lines.
        /// </summary>
        private Boolean _analyse = false;
        /// <summary>
        /// Set by every AddLine call; TranslateMainPart clears it before each rung and uses it to
        /// decide whether to put a blank line after the rung.
        /// </summary>
        private Boolean IsLineAdded = false;
		/// <summary>
		/// Created on first use in TranslateVarPart and reused afterwards, only to check whether a
		/// constant's value begins with an identifier.
		/// </summary>
		private STTokenizer _tokenizer;
        /// <summary>
        /// Lines written during the current rung that start with out_bp_ or out_contact_; AddLine
        /// skips any new line whose text is already in this list.
        /// </summary>
        private List<String> _linesAdded = new List<String>();
        /// <summary>
        /// Holds the most recently formatted line, including its indent and trailing newline, for
        /// the duplicate check in AddLine.
        /// </summary>
        private String _test = String.Empty;
        #endregion

        #region Public methods
        /// <summary>
        /// Returns the ST name for a connectable element: "out_contact_S1_120_40" for the output of
        /// contact S1 at connection point (120, 40), "out_coil_..." likewise for coils, "out_T1_Q"
        /// for output Q of block T1, "out_F1" for function F1, the constant's Value for a constant,
        /// "out_bp_200_80" for a branch point at (200, 80), and "T1.IN" for input IN of block T1.
        /// </summary>
        public static String GetVariableNameForElement(IConnectable element)
        {
            if (element is Output)
            {
                Output output = (Output)element;
                IParent parent = output.Parent;
                if (parent is Contact)
                {
                    // The connection point's coordinates are part of the name, so two contacts
                    // that read the same variable at different places get separate helper
                    // variables.
                    return String.Format("out_contact_{0}_{1}_{2}", parent.Name, output.GetConnectionPoint().X, output.GetConnectionPoint().Y);
                }
                else if (parent is Coil)
                {
                    return String.Format("out_coil_{0}_{1}_{2}", parent.Name, output.GetConnectionPoint().X, output.GetConnectionPoint().Y);
                }
                else if (parent is FunctionBlock)
                {
                    // Block outputs are named from the instance and output name, so each connected
                    // output of each instance has its own variable.
                    return String.Format("out_{0}_{1}", parent.Name, output.Name);
                }
                else if (parent is Function)
                {
                    // A function's name alone identifies its result variable, so the output's own
                    // name does not enter the result.
                    return String.Format("out_{0}", parent.Name);
                }
                else if (parent is Constant)
                {
                    // The constant's text is returned as is, so a literal or a variable name is
                    // placed directly where the value is used.
                    return ((Constant)parent).Value;
                }
            }
            else if (element is BranchPointInputOrOutput)
            {
                BranchPointInputOrOutput branchPointInputOrOutput = (BranchPointInputOrOutput)element;
                // The name depends only on the branch point's rectangle position, so every input
                // and output side of one branch point resolves to the same variable.
                return String.Format("out_bp_{0}_{1}", branchPointInputOrOutput.BranchPoint.Rectangle.X, branchPointInputOrOutput.BranchPoint.Rectangle.Y);
            }
            else if (element is Input)
            {
                var input = element as Input;
                if (input.Parent != null && input.Parent is FunctionBlock)
                {
                    // Inputs are only named when they belong to a function block, and then as
                    // member access on the instance.
                    return String.Format("{0}.{1}", input.Parent.Name, input.Name);
                }
            }
            else if (element is Output)
            {
                var output = element as Output;
                if (output.Parent != null && output.Parent is FunctionBlock)
                {
                    return String.Format("{0}.{1}", output.Parent.Name, output.Name);
                }
            }
            // Any element not matched above, such as an input whose parent is not a function
            // block, yields an empty string.
            return String.Empty;
        }

        /// <summary>
        /// Writes, in order, header, VAR_EXTERNAL and VAR blocks, then with withCode the
        /// preconditions, rungs, edge memories and postconditions, and finally the closing keyword;
        /// without withCode the result holds declarations only.
        /// </summary>
        public String Translate(LDDiagram diagram, bool withCode)
        {
            // Declarations and header are written with duplicate skipping off, so every line they
            // produce reaches the output.
            _analyse = false;
            _diagram = diagram;
            _builder = new StringBuilder();
            _linePos = 1; //First line
            _mapping = new List<Map_FileLine_POU>();
            TranslateHeader();
            TranslateVarExternalPart();
            // withCode also decides whether the hidden helper variables for connections are
            // declared, since only the body reads them.
            TranslateVarPart(withCode);
            if (withCode)
            {
                TranslatePreConditions();
                TranslateMainPart();
                // Edge memories are updated after every rung has read them, so during a cycle each
                // edge contact compares the current value with the value stored in the previous
                // cycle.
                TranslateTransitions();
                TranslatePostConditions();
            }
            TranslateEndProgram();
            return _builder.ToString();
        }

        /// <summary>
        /// Produces a skeleton with the header and external declarations, a marker comment saying
        /// no code was generated, and the closing keyword; no VAR block or body is written.
        /// </summary>
        public String ErrorMsg(LDDiagram diagram)
        {
            _analyse = false;
            _diagram = diagram;
            _builder = new StringBuilder();
            _linePos = 1; //First line
            _mapping = new List<Map_FileLine_POU>();
            TranslateHeader();
            TranslateVarExternalPart();
            AddLine("(*$ERROR Validate error - no code generated.*)");
            TranslateEndProgram();
            return _builder.ToString();
        }

        public String Translate(String xmlString, LoaderList loaderNamespaces, bool withCode)
        {
            List<MessageNotifier> messages;
            // The XML is converted to a diagram first; conversion messages are collected in a
            // local list and not passed on.
            string result = Translate((LDDiagram)new LDConverter().ToDiagram(xmlString, loaderNamespaces, loaderNamespaces, out messages), withCode);
            return result;
        }

        public String ErrorMsg(String xmlString, LoaderList loaderNamespaces)
        {
            List<MessageNotifier> messages;
            // Same conversion as the Translate overload, then only the error skeleton is written.
            string result = ErrorMsg((LDDiagram)new LDConverter().ToDiagram(xmlString, loaderNamespaces, loaderNamespaces, out messages));
            return result;
        }

        #endregion

        #region Private methods
        #region Translation
        #region Header
        /// <summary>
        /// Content types other than Program, Function and FunctionBlock get no header line.
        /// </summary>
        private void TranslateHeader()
        {
            switch (_diagram.ContentType)
            {
                case ContentTypeEnum.Program:
                    TranslateHeaderProgram();
                    break;
                case ContentTypeEnum.Function:
                    TranslateHeaderFunction();
                    break;
                case ContentTypeEnum.FunctionBlock:
                    TranslateHeaderFunctionBlock();
                    break;
                default:
                    break;
            }
        }

        private void TranslateHeaderProgram()
        {
            AddLine("PROGRAM {0}", _diagram.ProductName);
            AddEmptyLine();
        }

        /// <summary>
        /// Writes the FUNCTION line and a VAR_INPUT block; the return type is taken from the first
        /// coil returned by GetElements, and with no coils the line carries no type.
        /// </summary>
        private void TranslateHeaderFunction()
        {
            List<Coil> coils = _diagram.GetElements<Coil>();
            if (coils.Count > 0)
            {
				AddLine("FUNCTION {0} : {1}", _diagram.ProductName, coils[0].Type); //Pak het type van de eerste coil
            }
            else
            {
                AddLine("FUNCTION {0}", _diagram.ProductName);
            }
            AddEmptyLine();
            AddLine("VAR_INPUT");
            //Dan alle contacts die nog niet aan bod zijn gekomen
			List<String> names = new List<String>(_diagram.GlobalVariables.GetNames()); //Dit zijn de globale variabelen die niet mogen voorkomen, er bestaat een externe variablen waar elke element inzit.
            if (_diagram.ContentType == ContentTypeEnum.Function)
            {
                // The function's own name is reserved so a contact that reads the function result
                // is not declared as an input.
                names.Add(_diagram.ProductName);
            }
            foreach (Contact contact in _diagram.GetElements<Contact>())
			{
                // Only contacts flagged IsPOUInputOrOutput become inputs, and the exact-case name
                // check keeps a contact placed twice from being declared twice.
                if (!names.Contains(contact.Name) && contact.IsPOUInputOrOutput)
                {
                    Map_FileLine_POU mapping = new Map_FileLine_POU();
                    // MinRange and MaxRange bracket the declaration line: with _linePos at 5
                    // before a one-line declaration, the entry covers 5 to 6.
                    mapping.MinRange = _linePos;
					AddVariableDeclarationLine(contact);
                    mapping.MaxRange = _linePos; ;
					mapping.ItemContent = contact;
					_mapping.Add(mapping);
					names.Add(contact.Name);
				}
			}
            AddLine("END_VAR");
        }

        /// <summary>
        /// Writes the FUNCTION_BLOCK line, a VAR_INPUT block from flagged contacts and a VAR_OUTPUT
        /// block from flagged coils; both loops share one names list, so a coil whose name already
        /// appeared as an input is not declared again as an output.
        /// </summary>
        private void TranslateHeaderFunctionBlock()
        {
            AddLine("FUNCTION_BLOCK {0}", _diagram.ProductName);
            AddEmptyLine();
            AddLine("VAR_INPUT");
            List<String> names = new List<String>(_diagram.GlobalVariables.GetNames()); //Dit zijn de globale variabelen die niet mogen voorkomen, er bestaat een externe variablen waar elke element inzit.
            foreach (Contact contact in _diagram.GetElements<Contact>())
            {
                if (!names.Contains(contact.Name) && contact.IsPOUInputOrOutput)
                {
                    Map_FileLine_POU mapping = new Map_FileLine_POU();
                    mapping.MinRange = _linePos;
                    AddVariableDeclarationLine(contact);
                    mapping.MaxRange = _linePos;
                    mapping.ItemContent = contact;
                    _mapping.Add(mapping);
                    names.Add(contact.Name);
                }
            }
            AddLine("END_VAR");
            AddLine("VAR_OUTPUT");
            foreach (Coil coil in _diagram.GetElements<Coil>())
            {
                if (!names.Contains(coil.Name) && coil.IsPOUInputOrOutput)
                {
                    Map_FileLine_POU mapping = new Map_FileLine_POU();
                    mapping.MinRange = _linePos;
                    AddVariableDeclarationLine(coil);
                    mapping.MaxRange = _linePos;
                    mapping.ItemContent = coil;
                    _mapping.Add(mapping);
                    names.Add(coil.Name);
                }
            }
            AddLine("END_VAR");
        }
        #endregion

        #region VarExternal
        /// <summary>
        /// Declares each global variable the diagram uses, from contacts, coils, constants and
        /// output variables in that order; names are compared ignoring case, so the first element
        /// found with a name sets its declared type.
        /// </summary>
        private void TranslateVarExternalPart()
        {
            AddLine("VAR_EXTERNAL");
			List<String> names = new List<String>();
			//Eerst alle contacts die globaal zijn
			List<Contact> contacts = _diagram.GetElements<Contact>();
			// Only contacts whose Name is in the diagram's global variables are declared here; the
			// rest are locals in TranslateVarPart.
			contacts = contacts.FindAll(v => _diagram.GlobalVariables.Contains(v.Name) );
			foreach (Contact contact in contacts)
			{
				if (!names.Exists(n => String.Equals(n, contact.Name, StringComparison.OrdinalIgnoreCase)))
				{
                    Map_FileLine_POU mapping = new Map_FileLine_POU();
                    mapping.MinRange = _linePos;
                    AddLine(1, "{0}: {1};", contact.Name, contact.Type);
                    mapping.MaxRange = _linePos;
                    mapping.ItemContent = contact;
                    _mapping.Add(mapping);
					names.Add(contact.Name);
				}
			}
			//Nu alle coils die globaal zijn
			List<Coil> coils = _diagram.GetElements<Coil>();
			coils = coils.FindAll(v => _diagram.GlobalVariables.Contains(v.Name) );
			foreach (Coil coil in coils)
			{
				if (!names.Exists(n => String.Equals(n, coil.Name, StringComparison.OrdinalIgnoreCase)))
				{
                    Map_FileLine_POU mapping = new Map_FileLine_POU();
                    mapping.MinRange = _linePos;
                    AddLine(1, "{0}: {1};", coil.Name, coil.Type);
                    mapping.MaxRange = _linePos;
                    mapping.ItemContent = coil;
                    _mapping.Add(mapping);
					names.Add(coil.Name);
				}
			}
			//Hetzelfde met constants
			List<Constant> inputvariables = _diagram.GetElements<Constant>();
            // Constants are matched on their Value, since the value is the name of the variable
            // the constant reads.
            inputvariables = inputvariables.FindAll(v => _diagram.GlobalVariables.Contains(v.Value));
            foreach (Constant inputVariable in inputvariables)
            {
                // Constants whose Name starts with "cnstvar" are left out of this block.
                if (!inputVariable.Name.StartsWith("cnstvar"))
                {
                    if (!names.Exists(n => String.Equals(n, inputVariable.Value, StringComparison.OrdinalIgnoreCase)))
                    {
                        Map_FileLine_POU mapping = new Map_FileLine_POU();
                        mapping.MinRange = _linePos;
                        AddLine(1, "{0}: {1};", inputVariable.Value, inputVariable.Type);
                        mapping.MaxRange = _linePos;
                        mapping.ItemContent = inputVariable;
                        _mapping.Add(mapping);
                        names.Add(inputVariable.Value);
                    }
                }
            }
            //En op het laatste, alle uitgangsvariablen
			List<OutputVariable> outputvariables = _diagram.GetElements<OutputVariable>();
			outputvariables = outputvariables.FindAll(v => _diagram.GlobalVariables.Contains(v.Name));
			foreach (OutputVariable outputVariable in outputvariables)
			{
				if (!names.Exists(n => String.Equals(n, outputVariable.Name, StringComparison.OrdinalIgnoreCase)))
				{
                    Map_FileLine_POU mapping = new Map_FileLine_POU();
                    mapping.MinRange = _linePos;
                    AddLine(1, "{0}: {1};", outputVariable.Name, outputVariable.Type);
                    mapping.MaxRange = _linePos;
                    mapping.ItemContent = outputVariable;
                    _mapping.Add(mapping);
					names.Add(outputVariable.Name);
				}
            }
            
			AddLine("END_VAR");
            AddEmptyLine();
        }
        #endregion

        #region VarPart

        /// <summary>
        /// Writes the VAR block. The first pass only fills names with entries that must not be
        /// declared here (the function result, header inputs and outputs, and global constants and
        /// output variables); the second pass declares the remaining contacts, coils, output
        /// variables and identifier-valued constants, then the hidden helper variables, then
        /// function block instances.
        /// </summary>
        private void TranslateVarPart(Boolean withConnectionVariables = false)
        {
            AddLine("VAR");
			//Eerst alles behalve globale variabelen -> die komen al in het externe part
			List<String> names = new List<String>();
            // A function's result variable is implicit in the FUNCTION header, so its name is
            // reserved.
            if (_diagram.ContentType == ContentTypeEnum.Function)
            {
                names.Add(_diagram.ProductName);
            }
			// Flagged contacts and coils were already declared in the header, so their names are
			// reserved and not repeated here.
			foreach (Contact contact in _diagram.GetElements<Contact>())
			{
				if(!names.Contains(contact.Name) && contact.IsPOUInputOrOutput)
				{
					names.Add(contact.Name);
				}
			}
			foreach (Coil coil in _diagram.GetElements<Coil>())
			{
				if (!names.Contains(coil.Name) && coil.IsPOUInputOrOutput)
				{
					names.Add(coil.Name);
				}
			}
            List<Constant> inputvariables = _diagram.GetElements<Constant>();
            inputvariables = inputvariables.FindAll(v => _diagram.GlobalVariables.Contains(v.Name));
            foreach (Constant inputVariable in inputvariables)
            {
                // Find returns null when no reserved name equals the constant's Name ignoring
                // case, and only then is the name added.
                if (names.Find(new Predicate<string>(v => {return v.Equals(inputVariable.Name, StringComparison.CurrentCultureIgnoreCase); })) == null)
                {
                    names.Add(inputVariable.Name);
                }
            }
            //En op het laatste, alle uitgangsvariablen
			List<OutputVariable> outputvariables = _diagram.GetElements<OutputVariable>();
			outputvariables = outputvariables.FindAll(v => _diagram.GlobalVariables.Contains(v.Name));
			foreach (OutputVariable outputVariable in outputvariables)
			{
				if (names.Find(new Predicate<string>(v => { return v.Equals(outputVariable.Name, StringComparison.CurrentCultureIgnoreCase); })) == null)
				{
					names.Add(outputVariable.Name);
				}
			}
			//Dan alle constants die niet variabelen zijn
			foreach (Constant inputVariable in _diagram.GetElements<Constant>())
			{
				if (!names.Contains(inputVariable.Name) && inputVariable.IsPOUInputOrOutput)
				{
					names.Add(inputVariable.Name);
				}
			}
			foreach (OutputVariable outputVariable in _diagram.GetElements<OutputVariable>())
			{
				if (!names.Contains(outputVariable.Name) && outputVariable.IsPOUInputOrOutput)
				{
					names.Add(outputVariable.Name);
				}
			}
			//Dan alle contacts die nog niet aan bod zijn gekomen
			List<Contact> contacts = _diagram.GetElements<Contact>();
			// Non-global contacts are declared as locals; the case-insensitive check lets the
			// first contact with a name set the type and initial value.
			contacts = contacts.FindAll(v =>!_diagram.GlobalVariables.Contains(v.Name));
			foreach (Contact contact in contacts)
			{
				if (!names.Exists(n => String.Equals(n, contact.Name, StringComparison.OrdinalIgnoreCase)))
				{
					Map_FileLine_POU mapping = new Map_FileLine_POU();
					mapping.MinRange = _linePos;
					AddVariableDeclarationLine(contact);
					mapping.MaxRange = _linePos;
					mapping.ItemContent = contact;
					_mapping.Add(mapping);
					names.Add(contact.Name);
				}
			}
			//Dan alle coils die nog niet aan bod zijn gekomen
			List<Coil> coils = _diagram.GetElements<Coil>();
			coils = coils.FindAll(v => !_diagram.GlobalVariables.Contains(v.Name));
			foreach (Coil coil in coils)
			{
				// A coil sharing a name with a contact is skipped, since the contact's declaration
				// already covers that variable.
				if (!names.Exists(n => String.Equals(n, coil.Name, StringComparison.OrdinalIgnoreCase)))
				{
                    Map_FileLine_POU mapping = new Map_FileLine_POU();
                    mapping.MinRange = _linePos;
                    AddVariableDeclarationLine(coil);
                    mapping.MaxRange = _linePos;
                    mapping.ItemContent = coil;
                    _mapping.Add(mapping);
                    names.Add(coil.Name); 
                }
            }
			//En op het laatste, alle uitgangsvariablen
			outputvariables = _diagram.GetElements<OutputVariable>();
			outputvariables = outputvariables.FindAll(v => !_diagram.GlobalVariables.Contains(v.Name));
			foreach (OutputVariable outputVariable in outputvariables)
			{
				if (!names.Exists(n => String.Equals(n, outputVariable.Name, StringComparison.OrdinalIgnoreCase)))
				{
                    Map_FileLine_POU mapping = new Map_FileLine_POU();
                    mapping.MinRange = _linePos;
                    AddVariableDeclarationLine(outputVariable);
                    mapping.MaxRange = _linePos;
                    mapping.ItemContent = outputVariable;
                    _mapping.Add(mapping);
					names.Add(outputVariable.Name);
				}
			}
			//Dan alle constants die nog niet aan bod zijn gekomen
			List<Constant> constants = _diagram.GetElements<Constant>();
			// Constants are filtered on Value, matching VAR_EXTERNAL, so a value that names a
			// global is not declared again.
			constants = constants.FindAll(v => !_diagram.GlobalVariables.Contains(v.Value));
			foreach (Constant inputVariable in constants)
			{
				String constantValue = inputVariable.Value;
				// Null or empty values are skipped, as are values already declared under any case.
				if (!String.IsNullOrEmpty(constantValue) && constantValue.Length > 0 && !names.Exists(n => String.Equals(n, constantValue, StringComparison.OrdinalIgnoreCase)))
				{
					// Options are reset to 0 on each use, because the shared tokenizer may still
					// carry earlier settings.
					int tokenizerOptions = 0;
                    if (_tokenizer == null)
                    {
                        _tokenizer = new STTokenizer(tokenizerOptions);
                    }
                    else
                    {
                        _tokenizer.TokenizerOptions = tokenizerOptions;
                    }
					var tokens = _tokenizer.TokenizeSTStream(constantValue.ToCharArray(), 0);
					// Only a value whose first token is an identifier is declared as a variable;
					// literals such as TRUE or numbers are left out.
					if (tokens.AdjustToZeroItem())
					{
						if(tokens.it.Typ == STTokenType.ttIdentifier)
						{
							//Het is een constant -> dus een naam bv true is geen constant
							Map_FileLine_POU mapping = new Map_FileLine_POU();
							mapping.MinRange = _linePos;
							// The declaration is written for a new Constant whose Name is the
							// value text, so the identifier is declared with the constant's type;
							// the mapping entry still points to the diagram's constant.
							AddVariableDeclarationLine(new Constant(){Name = constantValue, Type=inputVariable.Type});
							mapping.MaxRange = _linePos;
							mapping.ItemContent = inputVariable;
							_mapping.Add(mapping);
							names.Add(constantValue);
						}
					}
				}
			}
			
            //Dan ook als hij van toepassing is alle variabelen van connections
            if (withConnectionVariables)
            {
                foreach (Contact contact in _diagram.GetElements<Contact>())
                {
                    Map_FileLine_POU mapping = new Map_FileLine_POU();
                    mapping.MinRange = _linePos;
                    // Every contact gets its own output variable without a duplicate check,
                    // because the position in the name makes each one distinct.
                    AddLine(1, "{0} (*$HIDDENONLINE*) : {1};", GetVariableNameForElement(contact.Output), contact.Type);
                    mapping.MaxRange = _linePos;
                    mapping.ItemContent = contact;
                    _mapping.Add(mapping);
                    // Edge-sensing contacts also need a "_prev" variable that holds the contact's
                    // value from the previous cycle.
                    switch (contact.ContactType)
                    {
                        case ContactEnum.PositiveTransitionSensingContact:
							mapping = new Map_FileLine_POU();
							mapping.MinRange = _linePos;
                            AddLine(1, "{0}(*$HIDDENONLINE*) : {1};", GetVariableNameForElement(contact.Output) + "_prev", contact.Type);
							mapping.MaxRange = _linePos;
							mapping.ItemContent = contact;
							_mapping.Add(mapping);
                            break;
                        case ContactEnum.NegativeTransitionSensingContact:
							mapping = new Map_FileLine_POU();
							mapping.MinRange = _linePos;
                            AddLine(1, "{0}(*$HIDDENONLINE*) : {1};", GetVariableNameForElement(contact.Output) + "_prev", contact.Type);
							mapping.MaxRange = _linePos;
							mapping.ItemContent = contact;
							_mapping.Add(mapping);
                            break;
                    }
                }
                foreach (Coil coil in _diagram.GetElements<Coil>())
                {
                    // The entry is added first and removed again for coils that are not
                    // edge-sensing, so only edge coils keep a mapping entry; MaxRange is set
                    // afterwards in both cases.
                    Map_FileLine_POU mapping = new Map_FileLine_POU();
					mapping.MinRange = _linePos;
					mapping.ItemContent = coil;
					_mapping.Add(mapping);
                    
                        switch (coil.CoilType)
                        {
                            case CoilEnum.PositiveTransitionSensingCoil:
                                // Edge coils need their out_coil_ variable to store the previous
                                // input value that GetValueSetStatementForCoil compares against.
                                AddLine(1, "{0} (*$HIDDENONLINE*) : {1};", GetVariableNameForElement(coil.Output), coil.Type);
                                break;
                            case CoilEnum.NegativeTransitionSensingCoil:
                                AddLine(1, "{0} (*$HIDDENONLINE*) : {1};", GetVariableNameForElement(coil.Output), coil.Type);
                                break;
                            default:
                            _mapping.Remove(mapping);
                            break;
                    }
                    mapping.MaxRange = _linePos;
                }
                foreach (BranchPoint branchPoint in _diagram.GetElements<BranchPoint>())
                {
                    Map_FileLine_POU mapping = new Map_FileLine_POU();
                    mapping.MinRange = _linePos;
                    // Each branch point gets a single BOOL named from its first side, which is the
                    // name every side resolves to; this reads InputsOrOutputs[0], so a branch
                    // point needs at least one side.
                    AddLine(1, "{0} (*$HIDDENONLINE*) : {1};", GetVariableNameForElement(branchPoint.InputsOrOutputs[0]), BuildInTypeInfo.BOOL);
                    mapping.MaxRange = _linePos;
                    mapping.ItemContent = branchPoint;
                    _mapping.Add(mapping);
                }
                foreach (Function function in _diagram.GetElements<Function>())
                {
                    Map_FileLine_POU mapping = new Map_FileLine_POU();
                    mapping.MinRange = _linePos;
                    // A function's result variable takes the type of its output.
                    AddLine(1, "{0} (*$HIDDENONLINE*) : {1};", GetVariableNameForElement(function.Output), function.Output.Type);
                    mapping.MaxRange = _linePos;
                    mapping.ItemContent = function;
                    _mapping.Add(mapping);
                }
            }

            // Block instances are declared even without code, using the full type name; connected
            // outputs then get hidden variables that the call fills with "=>".
            foreach (FunctionBlock fb in _diagram.GetElements<FunctionBlock>())
            {
                Map_FileLine_POU mapping = new Map_FileLine_POU();
                mapping.MinRange = _linePos;
                AddLine(1, "{0}: {1};", fb.Name, fb.FullTypeName);
                mapping.MaxRange = _linePos;
                mapping.ItemContent = fb;
                _mapping.Add(mapping);

                if (withConnectionVariables)
                {
                    // Only outputs with a NextElement are bound in the call, so only those need a
                    // variable.
                    foreach (Output output in fb.Outputs.FindAll(o => o.NextElement != null))
                    {
                        mapping = new Map_FileLine_POU();
                        mapping.MinRange = _linePos;
                        AddLine(1, "{0} (*$HIDDENONLINE*) : {1};", GetVariableNameForElement(output), output.Type);
                        mapping.MaxRange = _linePos;
                        mapping.ItemContent = output;
                        _mapping.Add(mapping);
                    }
                }
            }

            AddLine("END_VAR");
            AddEmptyLine();
        }
        #endregion

        #region TranslatePreConditions

        private void TranslatePreConditions()
        {
            // Condition lines come ready-made from ConditionTranslator and are written unindented,
            // before any rung.
            List<String> preconditions = ConditionTranslator.TranslatePreConditions(_diagram.Conditions);
            preconditions.ForEach(l =>
            {
                AddLine(l);
            });
        }

        #endregion

        #region TranslatePostConditions

        private void TranslatePostConditions()
        {
            // Postconditions also receive the diagram's safe-state values and are written after
            // the edge-memory updates.
            List<String> postconditions = ConditionTranslator.TranslatePostConditions(_diagram.Conditions, _diagram.SafeStateValues);
            postconditions.ForEach(l =>
            {
                AddLine(l);
            });
        }

        #endregion

        #region MainPart
        /// <summary>
        /// Collects the rung ends: lines into the right rail, lines into function inputs, and lines
        /// into inputs of blocks with EN. Each end is mapped to the topmost line leaving the left
        /// rail, and each of those is walked with duplicate skipping on; a rung that writes
        /// anything is followed by a blank line.
        /// </summary>
        private void TranslateMainPart()
        {
            List<Line> linesConnectedToRightPowerRail = _diagram.GetLinesConnectedToRightPowerRail();

            foreach (Function function in _diagram.GetElements<Function>())
            {
                foreach (Input input in function.Inputs)
                {
                    if (input != null && input.PreviousElement is Line)
                    {
                        // Function inputs count as rung ends because a function's result may feed
                        // nothing on the right rail but must still be computed.
                        linesConnectedToRightPowerRail.Add((Line)input.PreviousElement);
                    }
                }
            }

            foreach (FunctionBlock functionBlock in _diagram.GetElements<FunctionBlock>())
            {
                // Blocks with EN/ENO (the "Name " variants) are added as rung ends here, as their
                // ENO may stay unconnected.
                if (functionBlock.CompilerBlockInfo.HasEnoAttribute == EnoAttribute.WithEN)
                {
                    foreach (Input input in functionBlock.Inputs)
                    {
                        if (input != null && input.PreviousElement is Line)
                        {
                            linesConnectedToRightPowerRail.Add((Line)input.PreviousElement);
                        }
                    }
                }
            }

            // Sorting by the start point's Y orders rungs top to bottom, so a rung starting at
            // Y=40 is written before one at Y=120.
            linesConnectedToRightPowerRail.Sort((a, b) => { return (a.From.Y.CompareTo(b.From.Y)); });

            List<Line> polishedLines = new List<Line>();
            foreach (Line currentLine in linesConnectedToRightPowerRail)
            {
                List<Line> linesConnectedToLeftPowerRail = _diagram.GetLinesConnectedToLeftPowerRail(currentLine);
                linesConnectedToLeftPowerRail.Sort((a, b) => { return (a.From.Y.CompareTo(b.From.Y)); });
                // When several left-rail lines reach the same end, the topmost one is walked; an
                // end that reaches no left-rail line gets null and is skipped below.
                Line polishedLine = (linesConnectedToLeftPowerRail.Count > 0) ? linesConnectedToLeftPowerRail[0] : null;
                polishedLines.Add(polishedLine);
            }

            // Duplicate skipping in AddLine applies only while rungs are written.
            _analyse = true;
            foreach (Line line in polishedLines)
            {
                if (line != null)
                {
                    IsLineAdded = false;
                    // The duplicate list is cleared per rung, so a contact or branch assignment
                    // may appear again in a later rung but not twice in the same one.
                    _linesAdded.Clear();
                    AnalysePartOfDiagram(line, String.Empty);
                    if (IsLineAdded)
                    {
                        AddEmptyLine();
                    }
                }
            }
            _analyse = false;
        }

        /// <summary>
        /// Follows the connection from startElement to the input or branch point it reaches and
        /// writes the statement for that element's parent: an output-variable assignment, a block
        /// call, a function call, a contact AND step, a coil statement or a branch point OR. It
        /// then recurses along the element's outputs; contacts, blocks, functions and branch point
        /// sides carry visited marks that end the recursion.
        /// </summary>
        private void AnalysePartOfDiagram(IConnectable startElement, String lastVariableName)
        {
            IConnectable inputOrBranchPoint = _diagram.GetInputOrBranchPointForConnectableElement(startElement);

            if (inputOrBranchPoint != null)
            {
                if (inputOrBranchPoint is Input)
                {
                    IParent parentElement = ((Input)inputOrBranchPoint).Parent;
                    if (parentElement is OutputVariable)
                    {
                        _diagram.GetOutputForConnectableElement(inputOrBranchPoint);

                        OutputVariable outputVariable = (OutputVariable)parentElement;

                        // Any breakpoint call is written just before the element's own statement,
                        // so it runs before that statement.
                        TranslateBreakpoint(parentElement);

                        Map_FileLine_POU mapping = new Map_FileLine_POU();
                        mapping.MinRange = _linePos;
                        // Produces a line such as "Y := out_contact_S1_120_40;", using the value
                        // GetValueForInput resolves for the output variable's input.
                        String tmpStr = String.Format("{0} := {1};", outputVariable.Name, GetValueForInput((Input)inputOrBranchPoint));
                        mapping.MaxRange = _linePos;
                        mapping.ItemContent = outputVariable;
                        _mapping.Add(mapping);
                        AddLine("{0}", tmpStr);
                    }
                    else if (parentElement is FunctionBlock)
                    {
                        FunctionBlock functionBlock = (FunctionBlock)parentElement;
                        // The block is marked visited before its inputs are walked, so a path that
                        // leads back to it does not emit a second call.
                        if (!_analysedFunctionsAndBlocks.Contains(functionBlock))
                        {
                            _analysedFunctionsAndBlocks.Add(functionBlock);
                            // the rungs feeding its other inputs are written first, so the call reads this cycle's values
                            functionBlock.Inputs.FindAll(i => i.Name != "EN " && i.PreviousElement is Line).ForEach(i => _diagram.GetLinesConnectedToLeftPowerRail(i).ForEach(l => AnalysePartOfDiagram(l, String.Empty)));
                            TranslateBreakpoint(parentElement);

                            Boolean openedIfStatement = false;

                            Map_FileLine_POU mapping = new Map_FileLine_POU();
                            mapping.MinRange = _linePos;

                            // Only connected inputs are passed in the call and only connected
                            // outputs are bound, so unconnected inputs keep their previous values.
                            List<Input> inputs = functionBlock.Inputs.FindAll(i => i.PreviousElement != null);
                            List<Output> outputs = functionBlock.Outputs.FindAll(o => o.NextElement != null);

                            String statement = "";
                            // For blocks with EN, a connected enable opens "IF enable THEN" around
                            // the call; when the enable resolves to TRUE no IF is opened.
                            if (functionBlock.CompilerBlockInfo.HasEnoAttribute == EnoAttribute.WithEN) //-1==false
                            {
                                foreach (Input input in inputs)
                                {
                                    // The EN input's name carries a trailing space, and the
                                    // comparison includes it.
                                    if (input.Name.Equals("EN ", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        openedIfStatement = true;
                                        String inputValue = GetValueForInput(input);
                                        if (inputValue.Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            openedIfStatement = false;
                                        }
                                        else
                                        {
                                            statement = String.Format("IF {0} THEN ", inputValue);
                                        }
                                        AddLine("{0}", statement);
                                        // The call text is started only after the IF line has been
                                        // written, so the IF and the call are on separate lines.
                                        statement = functionBlock.Name + "(";
                                    }
                                    else
                                    {
                                        statement += String.Format("{0}:={1},", input.Name, GetValueForInput(input));
                                    }
                                }
                            }
                            else
                            {
                                statement = functionBlock.Name + "(";
                                foreach (Input input in inputs)
                                {
                                    statement += String.Format("{0}:={1},", input.Name, GetValueForInput(input));
                                }
                            }
                            foreach (Output output in outputs.FindAll(o => o.Name != "ENO "))
                            {
                                // Outputs other than ENO are bound to their helper variables,
                                // giving for example "T1(IN:=out_contact_S1_10_20,Q=>out_T1_Q);".
                                statement += String.Format("{0}=>{1},", output.Name, GetVariableNameForElement(output));
                            }
                            // Removes the comma after the last argument; a block with no connected
                            // inputs or outputs gives "T1();".
                            statement = statement.TrimEnd(',');
                            statement += ");";
                            AddLine("{0}", statement);
                            // ENO is no output of the call: it is TRUE where the block ran
                            outputs.FindAll(o => o.Name == "ENO ").ForEach(o => AddLine("{0} := TRUE;", GetVariableNameForElement(o)));
                            // Whatever each connected output drives is walked before END_IF is
                            // written, so those statements end up inside the IF body.
                            outputs.ForEach(o => AnalysePartOfDiagram(o, GetVariableNameForElement(o)));

                            if (openedIfStatement)
                            {
                                AddLine("END_IF");
                            }

                            mapping.MaxRange = _linePos;
                            mapping.ItemContent = functionBlock;
                            _mapping.Add(mapping);
                            // The walk ends here; everything downstream of the block has been
                            // reached through its outputs.
                            return;
                        }
                    }
                    else if (parentElement is Function)
                    {
                        Function function = (Function)parentElement;
                        // A function is written once per translation; a second path reaching it
                        // only ends here.
                        if (!_analysedFunctionsAndBlocks.Contains(function))
                        {
                            Map_FileLine_POU mapping = new Map_FileLine_POU();
                            mapping.MinRange = _linePos;

                            String variableName = GetVariableNameForElement(function.Output);

                            TranslateBreakpoint(parentElement);

                            _analysedFunctionsAndBlocks.Add(function);
                            String typeName = function.TypeName;
                            // A function from a namespace gets a prefix: FullTypeName "Lib.ADD"
                            // with TypeName "ADD" becomes "(*$NS Lib*)ADD".
                            if (function.FullTypeName != function.TypeName && function.FullTypeName.IndexOf('.') != -1)
                            {
                                typeName = String.Format("(*$NS {0}*){1}", function.FullTypeName.Split('.')[0], function.TypeName);
                            }
                            String statement = string.Format("{0} := {1}(", variableName, typeName);
                            List<Input> inputs = function.Inputs.FindAll(i => i.PreviousElement != null); ;
                            inputs.FindAll(i => i != (Input)inputOrBranchPoint);
                            Boolean openedIfStatement = false;
                            List<String> inputValues = new List<String>();
                            // Connected inputs are visited in declaration order; an EN input opens
                            // an IF unless it resolves to TRUE, and every other input is added as
                            // a positional argument and remembered for the MOVE case.
                            for (int i = 0; i < inputs.Count; i++)
                            {
                                Input input = inputs[i];
                                if (input.Name.Equals("EN ", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    openedIfStatement = true;
                                    String inputValue = GetValueForInput(input);
                                    if (inputValue.Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        openedIfStatement = false;
                                    }
                                    else
                                    {
                                        AddLine("IF {0} THEN ", inputValue);
                                    }
                                }
                                else
                                {
                                    string inputvalue = GetValueForInput(input);
                                    inputValues.Add(inputvalue);
                                    statement += String.Format("{0}, ", inputvalue);
                                }
                            }
                            // "out_F1 := ADD(x, y, " becomes "out_F1 := ADD(x, y" after trimming
                            // the space and comma, then ");" closes the call.
                            statement = statement.Trim().TrimEnd(',');
                            statement += ");";
                            // For MOVE the first collected input is treated as the enable and the
                            // second as the value; when only the value is connected, the enable
                            // reads as TRUE.
                            if (function.TypeName == "MOVE")
                            {
                                if (inputValues.Count == 1 && inputs[0].Name != "EN")
                                {
                                    inputValues.Insert(0, "TRUE");
                                }
                                openedIfStatement = true;
                                if (inputValues[0].Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    openedIfStatement = false;
                                    statement = String.Format("{0} := {1};", variableName, inputValues[1]);
                                }
                                else
                                {
                                    // The IF and the assignment go out as one text with an
                                    // embedded line break; END_IF is added after the downstream
                                    // elements.
                                    statement = String.Format("IF {0} THEN\n{1} := {2};", inputValues[0], variableName, inputValues[1]);
                                }
                            }
                            AddLine("{0}", statement);
                            // Downstream elements are walked before END_IF is written, so they end
                            // up inside the IF body when one is open.
                            function.Outputs.ForEach(o => AnalysePartOfDiagram(o, GetVariableNameForElement(o)));

                            if (openedIfStatement)
                            {
                                AddLine("END_IF");
                            }

                            mapping.MaxRange = _linePos;
                            mapping.ItemContent = function;
                            _mapping.Add(mapping);
                            return;
                        }
                    }
                    else
                    {
                        // Any other parent is a contact or a coil; its first output carries the
                        // result on.
                        Output output = _diagram.GetOutputsForElement(parentElement)[0];
                        if (parentElement is Contact)
                        {
                            Contact contact = (Contact)output.Parent;
                            // A contact's assignment is written once, but the walk below continues
                            // even when the contact was already visited, so every path leaving a
                            // shared contact is followed.
                            if (!_analysedContacts.Contains(contact))
                            {
                                _analysedContacts.Add(contact);
                                Map_FileLine_POU mapping = new Map_FileLine_POU();
                                mapping.MinRange = _linePos;
                                // The contact ANDs what drives its input with its own state; a
                                // contact whose input resolves to TRUE gives "out_contact_S1_10_20
                                // := S1;", and a normally closed S2 after it gives
                                // "out_contact_S2_60_20 := out_contact_S1_10_20 AND NOT S2;".
                                String tmpString = GetValueForInput(((Contact)parentElement).Input);
                                if (tmpString == "TRUE")
                                {
                                    AddLine("{0} := {1};", GetVariableNameForElement(output), GetValueForOutput(output));
                                }
                                else
                                {
                                    AddLine("{0} := {1} AND {2};", GetVariableNameForElement(output), tmpString, GetValueForOutput(output));
                                }
                                mapping.MaxRange = _linePos;
                                mapping.ItemContent = parentElement;
                                _mapping.Add(mapping);
                            }
                            AnalysePartOfDiagram(output, lastVariableName);
                            return;
                        }//Als het ook, geen functie, functieblok bekend is dan moet er naar een enkele coil worden gekeken
                        else if (parentElement is Coil)
                        {
                            // A coil ends the path: its breakpoint and set statement are written
                            // and nothing beyond it is walked.
                            TranslateBreakpoint(parentElement);
                            Map_FileLine_POU mapping = new Map_FileLine_POU();
                            mapping.MinRange = _linePos;
                            AddLine(GetValueSetStatementForCoil((Coil)parentElement));
                            mapping.MaxRange = _linePos;
                            mapping.ItemContent = parentElement;
                            _mapping.Add(mapping);
                            return;
                        }

                    }
                }
                else if (inputOrBranchPoint is BranchPointInputOrOutput)
                {
                    BranchPointInputOrOutput branchPointInputOrOutput = (BranchPointInputOrOutput)inputOrBranchPoint;
                    BranchPoint branchPoint = branchPointInputOrOutput.BranchPoint;
                    // Each side of a branch point is handled once; the sides reached later only
                    // continue along the outputs.
                    if (!_analysedBranchPointInputsOrOutputs.Contains(branchPointInputOrOutput))
                    {
                        _analysedBranchPointInputsOrOutputs.Add(branchPointInputOrOutput);

                        Map_FileLine_POU mapping = new Map_FileLine_POU();
                        mapping.MinRange = _linePos;
                        BranchPointInputOrOutput branchPointOutput = (BranchPointInputOrOutput)inputOrBranchPoint;
                        String branchPointOutputVariableName = GetVariableNameForElement(branchPointOutput);

                        List<BranchPointInputOrOutput> outputs = _diagram.GetBranchPointOutputs(branchPointOutput.BranchPoint);

                        List<BranchPointInputOrOutput> inputs = _diagram.GetBranchPointInputs(branchPoint);
                        // Paths feeding the branch point that have not been walked yet are written
                        // first, so their variables already hold this cycle's values when the OR
                        // is computed.
                        foreach (BranchPointInputOrOutput input in inputs)
                        {
                            if (!_analysedBranchPointInputsOrOutputs.Contains(input))
                            {
                                /*
                                * Als de lijn eindigt op een contact, merk op dat als de lijn langs de nodes -> hier zal eindigen
                                * We sorteren de lijnen van boven naar beneden en we nemen de eerste lijn en gaan ervan uit dat deze voorrang heeft boven alle andere, dus vanuit die lijn gaan we analyseren
                                */
                                List<Line> linesConnectedToBPorLPR = _diagram.GetLinesConnectedToBPorLPR(input);
                                linesConnectedToBPorLPR.ForEach(l => AnalysePartOfDiagram(l, String.Empty));
                            }
                        }

                        List<BranchPointInputOrOutput> ios = _diagram.GetBranchPointInputs(branchPointOutput.BranchPoint);
                        String inputOfBranchPoint = String.Empty;
                        // Builds the OR of every feeding side, prefixing NOT where the source
                        // output is negated; two contacts A and B feeding a branch point at (200,
                        // 80) give "out_bp_200_80 := out_contact_A_.. OR out_contact_B_..;". The
                        // feeding lines are walked again here; visited marks and duplicate
                        // skipping keep their statements from repeating.
                        for (int i = 0; i < ios.Count; i++)
                        {
                            IConnectable value = _diagram.GetOutputOrBranchPointForConnectableElement(ios[i]);
                            List<Line> linesConnectedToBPorLPR = _diagram.GetLinesConnectedToBPorLPR(ios[i]);
                            linesConnectedToBPorLPR.ForEach(l => AnalysePartOfDiagram(l, String.Empty));
                            if (value is Output)
                            {
                                Output tmpOutput = (Output)value;
                                if (tmpOutput.Negated)
                                {
                                    inputOfBranchPoint += "NOT ";
                                }
                            }
                            inputOfBranchPoint += GetVariableNameForElement(value);
                            if (i < ios.Count - 1)
                            {
                                inputOfBranchPoint += " OR ";
                            }
                        }
                        AddLine("{0} := {1};", branchPointOutputVariableName, inputOfBranchPoint);

                        mapping.MaxRange = _linePos;
                        mapping.ItemContent = branchPointInputOrOutput;
                        _mapping.Add(mapping);
                        // Each outgoing side is marked and walked with the branch variable as its
                        // source.
                        foreach (BranchPointInputOrOutput input in outputs)
                        {
                            if (!_analysedBranchPointInputsOrOutputs.Contains(input))
                            {
                                _analysedBranchPointInputsOrOutputs.Add(input);
                                AnalysePartOfDiagram(input, branchPointOutputVariableName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each edge-sensing contact's current variable into its "_prev" memory, for example
        /// "out_contact_S1_10_20_prev := S1;"; positive and negative contacts store the same way
        /// and differ only in GetValueForOutput.
        /// </summary>
        private void TranslateTransitions()
        {
            foreach (Contact contact in _diagram.GetElements<Contact>())
            {
                switch (contact.ContactType)
                {
                    case ContactEnum.PositiveTransitionSensingContact:
                        Map_FileLine_POU mapping = new Map_FileLine_POU();
                        mapping.MinRange = _linePos;
                        AddLine(0, "{0} := {1};", GetVariableNameForElement(contact.Output) + "_prev", contact.Name);
                        mapping.MaxRange = _linePos;
                        mapping.ItemContent = contact;
                        _mapping.Add(mapping);
                        break;
                    case ContactEnum.NegativeTransitionSensingContact:
						mapping = new Map_FileLine_POU();
						mapping.MinRange = _linePos;
                        AddLine(0, "{0} := {1};", GetVariableNameForElement(contact.Output) + "_prev", contact.Name);
						mapping.MaxRange = _linePos;
						mapping.ItemContent = contact;
						_mapping.Add(mapping);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the expression for an element's own contribution: a contact's variable, "NOT
        /// name" for normally closed, "(S1 AND NOT ..._prev)" for a rising edge and "(NOT S1 AND
        /// ..._prev)" for a falling edge. A coil gives whatever drives it, or TRUE when nothing
        /// does; blocks and functions give the same names GetVariableNameForElement builds.
        /// </summary>
        private String GetValueForOutput(Output output)
        {
            IParent outputParent = output.Parent;

            if (outputParent is Contact)
            {
                Contact contact = (Contact)outputParent;
                switch (contact.ContactType)
                {
                    case ContactEnum.NormallyOpenContact:
                        return String.Format("{0}", contact.Name);
                    case ContactEnum.NormallyClosedContact:
                        return String.Format("NOT {0}", contact.Name);
                    case ContactEnum.PositiveTransitionSensingContact:
                        return String.Format("({0} AND NOT {1})", contact.Name, GetVariableNameForElement(contact.Output) + "_prev");
                    case ContactEnum.NegativeTransitionSensingContact:
                        return String.Format("(NOT {0} AND {1})", contact.Name, GetVariableNameForElement(contact.Output) + "_prev");
                }
                // Contact types without a case of their own read as their plain variable.
                return contact.Name;
            }
            else if (outputParent is Coil)
            {
                Coil coil = (Coil)outputParent;
                IConnectable coilInput = _diagram.GetOutputOrBranchPointForConnectableElement(coil.Input);
                if (coilInput != null)
                {
                    return GetVariableNameForElement(coilInput);
                }
                return "TRUE";
            }
            else if (outputParent is FunctionBlock)
            {
                FunctionBlock functionBlock = (FunctionBlock)outputParent;
                return String.Format("out_{0}_{1}", functionBlock.Name, output.Name);
            }
            else if (outputParent is Function)
            {
                Function function = (Function)outputParent;
                return String.Format("out_{0}", function.Name);
            }

            return String.Empty;
        }

        /// <summary>
        /// Resolves what drives an input: the source output's variable, with NOT when exactly one
        /// of input and output is negated; a branch point's variable, with NOT when the input is
        /// negated; or, with no source found, "TRUE", which becomes "FALSE" on a negated input.
        /// </summary>
        private String GetValueForInput(Input input)
        {
            String returnValue = String.Empty;
            IConnectable connectInput = _diagram.GetOutputOrBranchPointForConnectableElement(input);
            if (connectInput != null && connectInput is Output)
            {
                Output output = (Output)connectInput;

                // Negation on both ends cancels out: a negated input on a negated output reads the
                // plain variable.
                if ((input.Negated && !output.Negated) || (!input.Negated && output.Negated))
                {
                    returnValue = "NOT ";
                }
                returnValue += GetVariableNameForElement(output);

            }
            else if (connectInput != null && connectInput is BranchPointInputOrOutput)
            {
                BranchPointInputOrOutput branchInput = (BranchPointInputOrOutput)connectInput;
                if (input.Negated)
                {
                    returnValue = "NOT ";
                }
                returnValue += GetVariableNameForElement(branchInput);
            }
            else
            {
                returnValue = input.Negated ? "FALSE" : "TRUE";
            }

            return returnValue;
        }

        /// <summary>
        /// Builds the statement that drives a coil. Plain coils assign their input, negated coils
        /// assign its inverse, set and reset coils write TRUE or FALSE only when the input holds.
        /// Edge coils keep the previous input in their out_coil_ variable: a rising coil C gives "C
        /// := in = TRUE AND out_coil_C_.. = FALSE;" followed by "out_coil_C_.. := in;". With no
        /// source found, the coil is set to TRUE.
        /// </summary>
        private String GetValueSetStatementForCoil(Coil coil)
        {
            IConnectable coilInput = _diagram.GetOutputOrBranchPointForConnectableElement(coil.Input);
            if (coilInput != null)
            {
                String coilInputValue = GetVariableNameForElement(coilInput);
                String retValue = null;
                if (coilInput is Output)
                {
                    Output output = (Output)coilInput;
                    String outputCoilValue = GetVariableNameForElement(coil.Output);
                    if (!output.Negated)
                    {
                        switch (coil.CoilType)
                        {
                            case CoilEnum.NegatedCoil:
                                return String.Format("{0} := NOT {1};", coil.Name, coilInputValue);
                            case CoilEnum.SetCoil:
                                return String.Format("IF ({0}) THEN {1} := TRUE; END_IF;", coilInputValue, coil.Name);
                            case CoilEnum.ResetCoil:
                                return String.Format("IF ({0}) THEN {1} := FALSE; END_IF;", coilInputValue, coil.Name);
                            case CoilEnum.PositiveTransitionSensingCoil:
                                retValue = String.Format("{0} := {1} = TRUE AND {2} = FALSE;", coil.Name, coilInputValue, outputCoilValue);
                                retValue += String.Format("\n");
                                retValue += String.Format("{0} := {1};", outputCoilValue, coilInputValue);
                                return retValue;
                            case CoilEnum.NegativeTransitionSensingCoil:
                                retValue = String.Format("{0} := {1} = FALSE AND {2} = TRUE;", coil.Name, coilInputValue, outputCoilValue);
                                retValue += String.Format("\n");
                                retValue += String.Format("{0} := {1};", outputCoilValue, coilInputValue);
                                return retValue;
                            default:
                                return String.Format("{0} := {1};", coil.Name, coilInputValue);
                        }
                    }
                    else
                    {
                        // A negated source output inverts every case: plain coils assign NOT,
                        // negated coils assign the plain value, and set, reset and edge tests
                        // check for FALSE where the branch above checks for TRUE.
                        switch (coil.CoilType)
                        {
                            case CoilEnum.NegatedCoil:
                                return String.Format("{0} := {1};", coil.Name, coilInputValue);
                            case CoilEnum.SetCoil:
                                return String.Format("IF ({0} = FALSE) THEN {1} := TRUE; END_IF;", coilInputValue, coil.Name);
                            case CoilEnum.ResetCoil:
                                return String.Format("IF ({0} = FALSE) THEN {1} := FALSE; END_IF;", coilInputValue, coil.Name);
                            case CoilEnum.PositiveTransitionSensingCoil:
                                retValue = String.Format("{0} := {1} = FALSE AND {2} = FALSE;", coil.Name, coilInputValue, outputCoilValue);
                                retValue += String.Format("\n");
                                retValue += String.Format("{0} := NOT {1};", outputCoilValue, coilInputValue);
                                return retValue;
                            case CoilEnum.NegativeTransitionSensingCoil:
                                retValue = String.Format("{0} := {1} = TRUE AND {2} = TRUE;", coil.Name, coilInputValue, outputCoilValue);
                                retValue += String.Format("\n");
                                retValue += String.Format("{0} := NOT {1};", outputCoilValue, coilInputValue);
                                return retValue;
                            default:
                                return String.Format("{0} := NOT {1};", coil.Name, coilInputValue);
                        }
                    }
                }
                else
                {
                    // A branch point source has no negation flag, so the cases match the
                    // non-negated output branch.
                    String outputCoilValue = GetVariableNameForElement(coil.Output);
                    switch (coil.CoilType)
                    {
                        case CoilEnum.NegatedCoil:
                            return String.Format("{0} := NOT {1};", coil.Name, coilInputValue);
                        case CoilEnum.SetCoil:
                            return String.Format("IF ({0}) THEN {1} := TRUE; END_IF;", coilInputValue, coil.Name);
                        case CoilEnum.ResetCoil:
                            return String.Format("IF ({0}) THEN {1} := FALSE; END_IF;", coilInputValue, coil.Name);
                        case CoilEnum.PositiveTransitionSensingCoil:
                            retValue = String.Format("{0} := {1} = TRUE AND {2} = FALSE;", coil.Name, coilInputValue, outputCoilValue);
                            retValue += String.Format("\n");
                            retValue += String.Format("{0} := {1};", outputCoilValue, coilInputValue);
                            return retValue;
                        case CoilEnum.NegativeTransitionSensingCoil:
                            retValue = String.Format("{0} := {1} = FALSE AND {2} = TRUE;", coil.Name, coilInputValue, outputCoilValue);
                            retValue += String.Format("\n");
                            retValue += String.Format("{0} := {1};", outputCoilValue, coilInputValue);
                            return retValue;
                        default:
                            return String.Format("{0} := {1};", coil.Name, coilInputValue);
                    }
                }
            }
            return String.Format("{0} := TRUE;", coil.Name);
        }
        #endregion

        #region TranslateEndProgram
        /// <summary>
        /// Writes the keyword that closes the header written by TranslateHeader for the same
        /// content type; other types get none.
        /// </summary>
        private void TranslateEndProgram()
        {
            switch (_diagram.ContentType)
            {
                case ContentTypeEnum.Program:
                    AddLine("END_PROGRAM");
                    break;
                case ContentTypeEnum.Function:
                    AddLine("END_FUNCTION");
                    break;
                case ContentTypeEnum.FunctionBlock:
                    AddLine("END_FUNCTION_BLOCK");
                    break;
                default:
                    break;
            }
        }
        #endregion
        #endregion

        #region Writing
        /// <summary>
        /// Writes an unindented line.
        /// </summary>
        private void AddLine(String format, params object[] args)
        {
            AddLine(0, format, args);
        }

        /// <summary>
        /// Formats the text with args, indents three spaces per tab and appends a newline. While
        /// rungs are written, a text already in _linesAdded is skipped, and only texts starting
        /// with out_bp_ or out_contact_ are recorded there, so other statements are never skipped.
        /// IsLineAdded is set even when the text is skipped.
        /// </summary>
        private void AddLine(Int32 tabCount, String format, params object[] args)
        {
            String tabString = String.Empty;
            IsLineAdded = true;
            for (int i = 0; i < tabCount; i++)
            {
                tabString += "   ";
            }
            _test = String.Format(tabString + format + Environment.NewLine, args);
            if (_analyse)
            {
                if (!_linesAdded.Contains(_test))
				{
                    if (_test.StartsWith("out_bp_") || _test.StartsWith("out_contact_"))
                    {
                        _linesAdded.Add(_test);
                    }
					string linesadded = String.Format(tabString + format  + Environment.NewLine, args);
					// The line counter is advanced by CalcLineOffset before the text is appended,
					// so mapping ranges follow the text that is actually written.
					STTokenizer.CalcLineOffset(linesadded, ref _linePos);
					_builder.Append(linesadded);
                }
            }
            else
            {
				string lineadded = String.Format(tabString + format + Environment.NewLine, args);
				STTokenizer.CalcLineOffset(lineadded, ref _linePos);
                _builder.Append(lineadded);
            }
        }

        /// <summary>
        /// Writes a line break and advances the counter by one; this skips the duplicate check and
        /// leaves IsLineAdded unchanged.
        /// </summary>
        private void AddEmptyLine()
        {
            _linePos++;
            _builder.Append(Environment.NewLine);
        }
        #endregion

        #region Debugging Breakpoints
        /// <summary>
        /// Writes a breakpoint call when the element has one: number 3 with condition "x &gt; 5"
        /// gives "IF x &gt; 5 THEN (*$SYSPROCCALL*)SCNTF(3); END_IF", and without a condition just
        /// the call.
        /// </summary>
        private void TranslateBreakpoint(IParent element)
        {
            if (_diagram.Breakpoints.ContainsKey(element))
            {
                Breakpoint breakpoint = _diagram.Breakpoints[element];
                bool conditionExists = !string.IsNullOrEmpty(breakpoint.Condition);
                AddLine("{0}(*$SYSPROCCALL*)SCNTF({1});{2}", conditionExists == true ? string.Format("IF {0} THEN ", breakpoint.Condition) : string.Empty, breakpoint.Number, conditionExists == true ? " END_IF" : string.Empty);
            }
        }
        #endregion

        /// <summary>
        /// Returns the mapping list built by the last Translate or ErrorMsg call; the next call
        /// replaces it with a new list.
        /// </summary>
        public List<Map_FileLine_POU> GetMapper()
        {
            return _mapping;
        }

        /// <summary>
        /// Declares a variable, adding an initial value when _diagram.SetValue returns true; STRING
        /// values are wrapped in single quotes, giving for example "Msg: STRING := 'Hi';", while
        /// other types give "Count: INT := 5;".
        /// </summary>
        private void AddVariableDeclarationLine(VarConst variable)
        {
            if (_diagram.SetValue(variable))
            {
                if (String.Compare(variable.Type.Name, "STRING", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    AddLine(1, "{0}: {1} := '{2}';", variable.Name, variable.Type, variable.Value);
                }
                else
                {
                    AddLine(1, "{0}: {1} := {2};", variable.Name, variable.Type, variable.Value);
                }
            }
            else
            {
                AddLine(1, "{0}: {1};", variable.Name, variable.Type);
            }
        }
        #endregion
    }
}
