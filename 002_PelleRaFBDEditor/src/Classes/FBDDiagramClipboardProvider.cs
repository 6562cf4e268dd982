/*
 * Copies and pastes selections of function-block-diagram elements through a static clipboard list
 * that is shared by every provider instance. Copy gathers the selected parent elements and their
 * connectors. It adds the wires that run between two selected elements and drops the connectors,
 * then clones the result into the clipboard. Finally it cuts any cloned link that points outside
 * the clipboard. Paste works only when the editor language code matches the one recorded at copy
 * time. It moves the clipboard elements to the screen centre, renumbers them, adds them to the
 * diagram and cuts links to elements that were not pasted, then replaces the clipboard with a
 * fresh clone.
 */
namespace PelleRa.FBDEditor.Classes
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using PelleRa.FBDEditor.Classes.Drawable;
	using PelleRa.GraphicEditor.Classes;
	using PelleRa.GraphicEditor.Classes.Diagram;
	using PelleRa.GraphicEditor.Forms;

	/// <summary>
	/// Clipboard provider for Graphic Editor diagrams.
	/// </summary>
	public class FBDDiagramClipboardProvider : DiagramClipboardProvider
	{		
		/// <summary>
		/// Initializes a new instance of the <see cref="FBDDiagramClipboardProvider"/> class.
		/// </summary>
		/// <param name="form">Form.</param>
		public FBDDiagramClipboardProvider(FormDiagram form) : base(form) { }

		/// <summary>
		/// Copy selected elements to clipboard.
		/// </summary>
		public override void Copy()
		{
			// Recorded so that Paste can refuse elements copied from an editor with a different
			// language code.
			SourceEditorLanguageCode = this._form.EditorLanguageCode;
			
			List<IDrawable> selectedElements = new List<IDrawable>();

			// Find parents
			List<IDrawable> elements = this._form.Diagram.GetSelectedElements().FindAll(e => e is IParent);
			// Each selected parent is collected together with its connectors: branch points
			// through their input and output queries, all other parents through
			// GetInputsForElement and GetOutputsForElement.
			foreach (IParent element in elements)
			{
				selectedElements.Add((IDrawable)element);
				
				if (element is BranchPoint)
				{
					BranchPoint bp = (BranchPoint)element;
				
					// Add all branch point inputs and outputs
					selectedElements.AddRange(this._form.Diagram.GetBranchPointInputs(bp).ToArray());
					selectedElements.AddRange(this._form.Diagram.GetBranchPointOutputs(bp).ToArray());
				}
				else
				{
					// Add all inputs from selected elements
					selectedElements.AddRange(this._form.Diagram.GetInputsForElement((IDrawable)element).ToArray());
				
					// Add all outputs from selected elements
					selectedElements.AddRange(this._form.Diagram.GetOutputsForElement((IDrawable)element).ToArray());
				}
			}

			// Take all single line blocks.
			{
				List<Line> linesToAdd = new List<Line>();
				
				// For every input-side connector (an Input or a branch-point input), the wire
				// chain behind it is copied only when the output or branch point feeding it is
				// also collected, so only wires with both ends selected are kept.
				foreach (IConnectable i in selectedElements.FindAll(i => i is Input || i is BranchPointInputOrOutput && ((BranchPointInputOrOutput)i).InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Input))
				{
					IConnectable o = this._form.Diagram.GetOutputOrBranchPointForConnectableElement(i);
					if (selectedElements.Contains((IDrawable)o))
					{
						// Walks backwards through the Line segments and stops at the first
						// previous element that is not a Line, which is the source end of the
						// wire.
						for (Line l = i.PreviousElement as Line; l != null; l = l.PreviousElement as Line)
						{
							linesToAdd.Add(l);
						}
					}
				}
				
				// A segment reached from more than one input is added only once.
				foreach (Line l in linesToAdd)
				{
					if (!selectedElements.Contains(l))
					{
						selectedElements.Add(l);
					}
				}
			}
			
			// Connectors are removed here, so only parents and lines are passed to the cloner.
			selectedElements.RemoveAll(e => e is BranchPointInputOrOutput);
			selectedElements.RemoveAll(e => e is Input);
			selectedElements.RemoveAll(e => e is Output);
			
			// Clone all selected elements
			DiagramClipboardProvider.Elements = this._form.Cloner.CloneElements(selectedElements, this._form.Diagram);

			{
				// Delete unsupported previous elements
				List<IDrawable> linesInputs = DiagramClipboardProvider.Elements.FindAll(e => ((e is Input) || (e is BranchPointInputOrOutput && ((BranchPointInputOrOutput)e).InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Input)) && ((IConnectable)e).PreviousElement != null);
				// Any cloned input whose previous element is not in the clipboard is detached, so
				// no copied link points to an element that was left out.
				foreach (IConnectable input in linesInputs)
				{
					if (!DiagramClipboardProvider.Elements.Contains((IDrawable)input.PreviousElement))
					{				
						input.PreviousElement = null;
					}
				}
				
				// Delete unsupported next elements
				List<IDrawable> linesOutputs = DiagramClipboardProvider.Elements.FindAll(e => ((e is Output) || (e is BranchPointInputOrOutput && ((BranchPointInputOrOutput)e).InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Output)) && ((IConnectable)e).NextElement != null);
				// The same applies on the output side to next elements that are missing from the
				// clipboard.
				foreach (IConnectable output in linesOutputs)
				{
					if (!DiagramClipboardProvider.Elements.Contains((IDrawable)output.NextElement))
					{				
						output.NextElement = null;
					}
				}
			}
		}

		/// <summary>
		/// Paste clipboard to diagram.
		/// </summary>
		public override void Paste()
		{
			// Nothing happens when nothing has been copied yet or when the language codes differ.
			if (DiagramClipboardProvider.Elements != null)
			{
				if (this._form.EditorLanguageCode == DiagramClipboardProvider.SourceEditorLanguageCode)
				{
					// After this, the only selection is whatever the paste itself sets up.
					this._form.Diagram.DeselectAllElements();
					
					// Clone again to avoid copyng twice
					// Use the same list to keep all references
					List<IDrawable> elements = this._form.Cloner.CloneElements(DiagramClipboardProvider.Elements, this._form.Diagram);

					// Calculate the center of the screen
					Point center = Coordinate.Round(-this._form.DrawingPanel.DisplayRectangle.X + this._form.DrawingPanel.Width / 2, -this._form.DrawingPanel.DisplayRectangle.Y + this._form.DrawingPanel.Height / 2, FormDiagram.GridSize);

					// Calculate top and left coordinate of all elements to paste
					int relativeX = int.MaxValue;
					// Both values start at int.MaxValue, so the first element always sets them;
					// together they end up as the top-left corner of the clipboard contents.
					int relativeY = int.MaxValue;
					
					foreach (IDrawable element in DiagramClipboardProvider.Elements)
					{
						if (element.Rectangle.Top < relativeY)
						{
							relativeY = element.Rectangle.Top;
						}
						
						if (element.Rectangle.Left < relativeX)
						{
							relativeX = element.Rectangle.Left;
						}
					}
					
					// Worked example: with center (400,300), relativeX 120 and relativeY 80, an
					// element at (150,90) moves to (430,310), so the top-left element lands at the
					// snapped centre.
					relativeX = Coordinate.Round(relativeX, FormDiagram.GridSize);
					relativeY = Coordinate.Round(relativeY, FormDiagram.GridSize);

					// Paste all elements relative to the center of the screen
					foreach (IDrawable element in DiagramClipboardProvider.Elements)
					{
						// Lines are moved through their From and To endpoints; every other element
						// gets a shifted Rectangle of the same size.
						if (element is Line)
						{
							Line line = (Line)element;
							line.From = new Point(center.X + line.From.X - relativeX, center.Y + line.From.Y - relativeY);
							line.To = new Point(center.X + line.To.X - relativeX, center.Y + line.To.Y - relativeY);
						}
						else
						{
							element.Rectangle = new Rectangle(center.X + element.Rectangle.X - relativeX, center.Y + element.Rectangle.Y - relativeY, element.Rectangle.Width, element.Rectangle.Height);
						}
					}
					
					// Get Local ID
					foreach (IParent parent in DiagramClipboardProvider.Elements.FindAll(e => e is IParent))
					{
						// Each pasted parent gets a new local ID from the diagram, so it does not
						// clash with the elements already there.
						parent.LocalId = this._form.Diagram.GetNextLocalId();
					}

					// Get Execution number
					{
						// Pasted block execution numbers are shifted so that the lowest one
						// becomes the diagram's next number, keeping their relative order.
						int numberToAdd = this._form.Diagram.GetNextExecutionNumber();
						
						// Get minimum execution number in these elements
						int minimum = 32000;
						{
							List<IDrawable> blocksToPaste = DiagramClipboardProvider.Elements.FindAll(e => e is Block);
							// minimum starts at 32000, so with no blocks both loops do nothing.
							foreach (Block block in blocksToPaste)
							{
								minimum = Math.Min(minimum, block.ExecutionNumber);
							}
							
							// Calculate execution number for speicific block
							foreach (Block block in blocksToPaste)
							{
								// Example: next number 12 and blocks numbered 3 and 5 give 12 and
								// 14.
								block.ExecutionNumber += numberToAdd - minimum;
							}
						}
					}
					
					// Add elements to diagram
					{						
						foreach (IDrawable e in DiagramClipboardProvider.Elements)
						{
							// The clipboard objects themselves go into the diagram; the copy made
							// above replaces them in the clipboard later.
							this._form.Diagram.AddElement(e, false);
						}
						
						// A branch-point connector keeps its links only if every element at the
						// other end belongs to the pasted set; otherwise both links are cleared.
						// TrueForAll on an empty list is true, so an unconnected connector is left
						// unchanged.
						foreach (BranchPoint branchPoint in DiagramClipboardProvider.Elements.FindAll(e => e is BranchPoint))
						{
							foreach (IConnectable inputOutput in branchPoint.InputsOrOutputs)
							{
								BranchPointInputOrOutput bpInputOutput = (BranchPointInputOrOutput)inputOutput;
								if (bpInputOutput.InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Input)
								{
									List<Output> outputElements = this._form.Diagram.GetOutputsForConnectableElement(bpInputOutput);
																		
									if (!outputElements.TrueForAll(o => DiagramClipboardProvider.Elements.Contains((IDrawable)o.Parent)))
									{
										bpInputOutput.PreviousElement = null;
										bpInputOutput.NextElement = null;
									}
								}
								else if (bpInputOutput.InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Output)
								{
									List<Input> inputElements = this._form.Diagram.GetInputsForConnectableElement(bpInputOutput);
									
									if (!inputElements.TrueForAll(i => DiagramClipboardProvider.Elements.Contains((IDrawable)i.Parent)))
									{
										bpInputOutput.PreviousElement = null;
										bpInputOutput.NextElement = null;
									}
								}
							}
						}
						
						// The same check runs over every input and output of each pasted block.
						foreach (Block block in DiagramClipboardProvider.Elements.FindAll(e => e is Block))
						{
							foreach (Input input in block.Inputs)
							{
								List<Output> outputElements = this._form.Diagram.GetOutputsForConnectableElement(input);

								if (!outputElements.TrueForAll(o => DiagramClipboardProvider.Elements.Contains((IDrawable)o.Parent)))
								{
									input.PreviousElement = null;
									input.NextElement = null;
								}
							}
								
							foreach (Output output in block.Outputs)
							{
								List<Input> inputElements = this._form.Diagram.GetInputsForConnectableElement(output);
								
								if (!inputElements.TrueForAll(i => DiagramClipboardProvider.Elements.Contains((IDrawable)i.Parent)))
								{
									output.PreviousElement = null;
									output.NextElement = null;
								}
							}
						}

						// Output variables have a single input, which is checked in the same way.
						foreach (OutputVariable variable in DiagramClipboardProvider.Elements.FindAll(e => e is OutputVariable))
						{
							Input input = variable.Input;
							List<Output> outputElements = this._form.Diagram.GetOutputsForConnectableElement(input);

							if (!outputElements.TrueForAll(o => DiagramClipboardProvider.Elements.Contains((IDrawable)o.Parent)))
							{
								input.PreviousElement = null;
								input.NextElement = null;
							}
						}
						
						// Input variables and constants have a single output, which is checked
						// against the inputs it feeds.
						foreach (InputVariable variable in DiagramClipboardProvider.Elements.FindAll(e => e is InputVariable))
						{
							Output output = variable.Output;
							List<Input> inputElements = this._form.Diagram.GetInputsForConnectableElement(output);

							if (!inputElements.TrueForAll(i => DiagramClipboardProvider.Elements.Contains((IDrawable)i.Parent)))
							{
								output.PreviousElement = null;
								output.NextElement = null;
							}
						}
						
						foreach (Constant variable in DiagramClipboardProvider.Elements.FindAll(e => e is Constant))
						{
							Output output = variable.Output;
							List<Input> inputElements = this._form.Diagram.GetInputsForConnectableElement(output);

							if (!inputElements.TrueForAll(i => DiagramClipboardProvider.Elements.Contains((IDrawable)i.Parent)))
							{
								output.PreviousElement = null;
								output.NextElement = null;
							}
						}
					}
					
					// The fresh clone becomes the clipboard, so the next Paste inserts new objects
					// instead of re-adding the ones now in the diagram.
					DiagramClipboardProvider.Elements = elements;
					
					// Refresh diagram
					this._form.RefreshDiagram();
					// The diagram state is saved to the operation history only after all
					// positions, numbers and links have been settled.
					this._form.OperationHistory.SaveDiagramState(this._form.Diagram);
				}
			}
		}
	}
}
