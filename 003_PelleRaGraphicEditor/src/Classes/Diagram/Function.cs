/*
 * Abstract diagram block for a function call: a box titled with the type name, a column of inputs
 * on the left and one result output on the right, plus an optional ENO control output listed
 * first. Constructors take the signature from a FunctionInfo, or from the version of a
 * FunctionsInfo matching a VM code. They build the inputs, then the output, then size the
 * rectangle from the input count, in that order. Arguments whose names end in '*' are variadic:
 * ChangeNumberOfInputs adds or drops copies of them, and UpdateFunctionVersion retypes the
 * existing inputs. Subclasses supply the menu, cloning and the input and output factories.
 */
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Classes.ExtensionMethods;
using PelleRa.GraphicEditor.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelleRa.GraphicEditor.Controls;
using System.Windows.Forms;
//using OfflineCompiler;
using PelleRa.GraphicEditor.Forms;
//using PelleRa.GraphicEditor.Classes.Commands.ElementCommands;
//using PelleRa.GraphicEditor.Classes.FunctionsInfo;

namespace PelleRa.GraphicEditor.Classes.Diagram
{
    public abstract class Function : Block
    {
        public abstract override ElementContextMenu Menu { get; }
        public abstract override IDrawable CloneElement(Clones clones, GraphicDiagram diagram);
        protected abstract Output PrepareOutput(FunctionInfo returnType, Function function);
        protected abstract Input PrepareInput(string name, BuildInTypeInfo type, string comment, Function function, int inputsCount);
        protected abstract Input PrepareInput(ArgumentInfo argumentInfo, Function function, int number);

        /// <summary>
        /// When set, Outputs lists it before Output and renumbers Output to 1.
        /// </summary>
        public Output ENOControlOutput;
        protected FunctionInfo functionInfo;

        protected readonly Font fontCaption = Settings.Default.FontBold;
        protected readonly Font fontExecutionNumber = Settings.Default.FontRegular;

        public Function() { }
        public Function(FunctionInfo info,int executionNumber)
            : this()
        {
            // Spaces become underscores in Name, while TypeName keeps the original text for
            // display.
            Name = info.Name.Replace(' ', '_');
            functionInfo = info;
            Comment = info.Comment;
            this.ExecutionNumber = executionNumber;
            TypeName = info.Name;
            VMCode = info.VMCode;
            PrepareInputs(info);
            Output = PrepareOutput(info, this);
            Rectangle = PrepareRectangle();
        }

        public Function(FunctionsInfo info, int executionNumber)
            : this(info, executionNumber, null)
        { }

        public Function(FunctionsInfo info, int executionNumber, string vmcode)
            : this()
        {
            FunctionInfo elementInfo = info.Versions[0];
            // Without vmcode, or when no version matches, the first version is used.
            if (vmcode != null) elementInfo = info.Versions.Find(v => v.VMCode == vmcode) ?? info.Versions[0];

            // since names chan't contain spaces
            Name = info.Name.Replace(' ', '_');
            Comment = info.Comment;
            this.ExecutionNumber = executionNumber;
            // VMCode is the argument itself, so it stays null when none was passed, even though
            // the first version was used.
            VMCode = vmcode;

            PrepareInputs(elementInfo);

            Output = PrepareOutput(elementInfo, this);
            TypeName = info.Name;
            Rectangle = PrepareRectangle();
            // Only this constructor sets Versions; the FunctionInfo constructor leaves it null.
            Versions = info.Versions;
        }

        private void PrepareInputs(FunctionInfo info)
        {
            // Each argument gets one input numbered by a running index, and a name ending in '*'
            // adds a second copy right after it; e.g. args A, B* give inputs 0 A, 1 B*, 2 B*.
            // NumberOfInputs becomes 2 whenever any star argument exists.
            var i = 0;
            foreach (var a in info.Args)
            {

                Inputs.Add(PrepareInput(a, this, i++));
                if (a.Name!=null && a.Name.EndsWith("*"))
                {
                    Inputs.Add(PrepareInput(a, this, i++));
                    this.NumberOfInputs = 2;
                }
            }
        }
        public Output Output { get; set; }

        public override List<Output> Outputs
        {
            get
            {
                // A new list is built on each read, and reading it with ENO present also sets
                // Output.Number to 1.
                var l = new List<Output>();
                if (ENOControlOutput != null)
                {
                    l.Add(ENOControlOutput);
                    Output.Number = 1;
                }
                l.Add(Output);
                return l;
            }
        }

        public FunctionInfo CompilerFunctionInfo
        {
            get { return this.functionInfo; }
        }

        public string FullTypeName
        {
            get
            {
                // Without a FunctionInfo, and for names under the "$DEFAULT." prefix, the short
                // TypeName is used; other functions use the qualified FullName.
                if (functionInfo == null) return this.TypeName;
                else return functionInfo.FullName.StartsWith("$DEFAULT.") ? this.TypeName : functionInfo.FullName;
            }
        }

        public string TypeName { get; set; }
        public string VMCode { get; set; }
        public int NumberOfInputs { get; set; }

        public List<FunctionInfo> Versions { get; private set; }

        public override void Draw(Graphics graphics, double scale, DiagramModeEnum mode)
        {
            Brush brush = this.IsMissingImport ? (IsSelected ? Brushes.Brown : Brushes.LightPink) :(IsSelected ? Brushes.LightGray : Brushes.White);
            graphics.FillRectangle(brush, Rectangle.WithScale(scale));

            graphics.DrawRectangle(IsInvalid ? Pens.Red : Pens.Black, Rectangle.WithScale(scale));
                
            Font font = fontCaption.WithScale(scale);
            SizeF titleSize = graphics.MeasureString(TypeName, font);
            // The title is centred in the area above the bottom 20-unit band, which is kept for
            // the execution number; e.g. at scale 1, height 60 and a title 14 high give y = (40 -
            // 14) / 2 = 13.
            int x, y = ((Rectangle.Height - 20).WithScale(scale) - (int)titleSize.Height) / 2;
            x = (Rectangle.Width.WithScale(scale) - (int)titleSize.Width) / 2;
            graphics.DrawString(TypeName, font, Brushes.Black, new PointF(
                Rectangle.X.WithScale(scale) + x, 
                Rectangle.Y.WithScale(scale) + y));

            if (ShowNumbers)
            {
                SizeF s = graphics.MeasureString(ExecutionNumber.ToString(), fontExecutionNumber);
                // Offsets here are computed unscaled and the whole point is scaled afterwards,
                // with the number measured in the unscaled font.
                x = (Rectangle.Width - (int)s.Width) / 2;
                y = (20 - (int)s.Height) / 2;
                graphics.DrawString(ExecutionNumber.ToString(), fontExecutionNumber.WithScale(scale), Brushes.Black, new PointF(
                    Rectangle.Left + x,
                    Rectangle.Bottom - 20 + y).WithScale(scale));
            }
        }

        public override IDrawable GetElement(Point point)
        {
            if (point.IsInRectangle(Rectangle))
                return this;
            // Pins sit in 10-unit strips outside each side edge, and the body test runs first, so
            // these strips only catch points outside the box.
            var leftRectangle = new Rectangle(Rectangle.Left - 10, Rectangle.Y, 10, Rectangle.Height);
            var rightRectangle = new Rectangle(Rectangle.Right, Rectangle.Y, 10, Rectangle.Height);
            if (point.IsInRectangle(leftRectangle))
            {
                // There is one input per 20-unit row from the top, so a point 45 below the top
                // gives index 2.
                int index = (point.Y - Rectangle.Top) / 20;
                if (index < Inputs.Count)
                    return Inputs[index];
            }
            else if (point.IsInRectangle(rightRectangle))
            {
                // Only the single Output is reachable, for points less than 30 below the top; the
                // ENO output is not hit-tested here.
                int index = (point.Y - Rectangle.Top - 10) / 20;
                if (index < 1)
                    return Output;
            }
            return null;
        }

        /// <summary>
        /// Adds or removes inputs if needed
        /// </summary>
        public void ChangeNumberOfInputs(int oldValue, int newValue)
        {
            if (oldValue != newValue)
            {
                if (newValue > oldValue)
                {
                    // prepare new input
                    Input newInput = Inputs.Find(i => i.Name.Contains("*"));
                    if (newInput != null)
                    {
                        // New copies reuse the first star input's name, cut just after its first
                        // '*', along with its type and comment, and are appended at the end
                        // numbered by the current count; with no star input nothing is added.
                        string Name = newInput.Name.Remove(newInput.Name.IndexOf('*') + 1);
                        for (int i = 0; i < newValue - oldValue; i++)
                            Inputs.Add(PrepareInput(Name, newInput.Type, newInput.Comment, this, Inputs.Count));
                    }
                }
                else
                {
                    // Star inputs are removed from the last one backwards, at most oldValue -
                    // newValue of them, and the loop stops at the first wired one, so it and every
                    // star input before it stay; e.g. with four star inputs, going from 4 to 2
                    // with the last one wired removes nothing.
                    int count = oldValue - newValue;
                    List<Input> inputsToRemove = Inputs.FindAll(i => i.Name.Contains("*"));
                    inputsToRemove.Reverse();

                    foreach (var input in inputsToRemove)
                    {
                        if (input.PreviousElement != null) break;
                        Inputs.Remove(input);
                        if (--count <= 0) break;
                    }
                }
            }

            // The size is recomputed even when the count is unchanged.
            Rectangle = PrepareRectangle();
        }

        /// <summary>
        /// Gets number of inputs with star "any" after type
        /// </summary>
        public int GetNumberOfInputsWithStar()
        {
            // The count includes the original star argument, not just the added copies.
            return Inputs.FindAll(i => i.Name.Contains("*")).Count;
        }

        public override Rectangle PrepareRectangle()
        {
            // Height is 20 per input, at least 40, and width is the bold title width plus 10 run
            // through Round(10), at least MinFunctionWidth; e.g. 3 inputs give 60 and 1 input
            // gives 40.
            int inputHeight = Math.Max(20 * Inputs.Count, 40);
            int titleWidth = Math.Max((TextRenderer.MeasureText(TypeName, Settings.Default.FontBold).Width + 10).Round(10), Settings.Default.MinFunctionWidth);
            return new Rectangle(Rectangle.X, Rectangle.Y, titleWidth, inputHeight);
        }

        public void UpdateFunctionVersion(FunctionInfo version)
        {
            functionInfo = version;
            VMCode = version.VMCode;
            int i = 0;
            foreach (var input in Inputs)
            {
                // Inputs beyond the new version's argument count take the last argument's type, so
                // extra star copies stay typed; e.g. 4 inputs and 2 args give inputs 2 and 3 the
                // type of Args[1]. No inputs are added or removed.
                input.Type = version.Args[i < version.Args.Count ? i : version.Args.Count - 1].Type;
                i++;
            }
            Output.Type = version.Return;
        }

        protected virtual void CloneFunction(Function function, Clones clones, GraphicDiagram diagram)
        {
            function.Rectangle = Rectangle;
            function.IsSelected = IsSelected;
            // The copy gets a fresh input list filled with clones made through the shared clones
            // map, so an element cloned twice resolves to the same copy.
            function.Inputs = new List<Input>();
            Inputs.ForEach(i=>function.Inputs.Add((Input)i.CloneElement(clones, diagram)));
            function.Output = (Output)Output.CloneElement(clones, diagram);

            // The copy takes the diagram's next local id and a name suffixed with it, e.g. Name
            // ADD and id 7 give ADD_7.
            function.LocalId = diagram.GetNextLocalId();
            function.TypeName = TypeName;
            function.Name = Name + "_" + function.LocalId;
            function.VMCode = VMCode;
            function.NumberOfInputs = NumberOfInputs;
            function.ExecutionNumber = this.ExecutionNumber;
        }
    }
}
