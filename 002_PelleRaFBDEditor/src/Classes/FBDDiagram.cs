/*
 * Specializes GraphicDiagram for function block diagrams. It answers connectivity questions (which
 * inputs and which output a wire or element links to) by walking recursive connections, and
 * FBDLine uses these answers to style wires. Cloning runs each element through one shared clones
 * map, so cross-references between elements point to the copies. Code generation is passed to
 * FBDConverter.
 */
namespace PelleRa.FBDEditor.Classes
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using PelleRa.DataExchange;
    using PelleRa.FBDEditor.Classes.Collections;
    using PelleRa.FBDEditor.Classes.Drawable;
    using PelleRa.FBDEditor.Forms;
    using PelleRa.GraphicEditor.Classes;
    using PelleRa.GraphicEditor.Classes.Diagram;
    using PelleRa.GraphicEditor.Classes.Exceptions;
    using PelleRa.GraphicEditor.Classes.Menu;
    using PelleRa.Std;

    public class FBDDiagram : GraphicDiagram
    {
        /// <summary>
        /// Runs one recursive walk from every Input in the diagram and keeps the inputs whose walk
        /// reaches element. Since FBDLine.Style calls this on every read, the cost grows with the
        /// number of inputs. The result is empty when nothing reaches element.
        /// </summary>
        public List<PelleRa.GraphicEditor.Classes.Diagram.Input> GetInputsForConnectableElement(PelleRa.GraphicEditor.Classes.Diagram.IConnectable element)
        {
            List<PelleRa.GraphicEditor.Classes.Diagram.Input> inputsList = new List<PelleRa.GraphicEditor.Classes.Diagram.Input>();
            foreach (IDrawable el in Collection.Where(el => el is PelleRa.GraphicEditor.Classes.Diagram.Input))
            {
                PelleRa.GraphicEditor.Classes.Diagram.Input input = (PelleRa.GraphicEditor.Classes.Diagram.Input)el;
                // Block inputs owned by a Connector are left out of the search.
                if (input.IsBlockInput && ((PelleRa.GraphicEditor.Classes.Diagram.Input)el).Parent is Connector)
                {
                    continue;
                }
                Diagram.GetRecursiveConnections((PelleRa.GraphicEditor.Classes.Diagram.IConnectable)input, out List<PelleRa.GraphicEditor.Classes.Diagram.IConnectable> elementsList, true);
                if (elementsList.Contains(element))
                {
                    inputsList.Add(input);
                }
            }
            return inputsList;
        }

        public PelleRa.GraphicEditor.Classes.Diagram.Output GetOutputForConnectableElement(PelleRa.GraphicEditor.Classes.Diagram.IConnectable element)
        {
            // Walks only the reverse connections from element, then returns the first Output in
            // Collection order that the walk reached, or null if it reached none.
            Diagram.GetRecursiveConnections(element, out List<PelleRa.GraphicEditor.Classes.Diagram.IConnectable> elementsList, reverseConnections: false, onlyReverse: true);
            return (from el in Collection
                    where el is PelleRa.GraphicEditor.Classes.Diagram.Output && elementsList.Contains(el)
                    select el).FirstOrDefault() as PelleRa.GraphicEditor.Classes.Diagram.Output;
        }

        public override GraphicDiagram Clone(GraphicEditor.Classes.Clones clones)
        {
            GraphicDiagram diagram = new FBDDiagram();
            // One clones map is used for every element, so an element already cloned as another's
            // parent or neighbour is reused rather than copied twice. The source diagram is passed
            // in, so ids such as a Constant's LocalId are taken from it.
            foreach (IDrawable el in Collection)
            {
                IDrawable clonedElement = el.CloneElement(clones, this);
                diagram.AddChild(clonedElement, false);
            }
            return diagram;
        }

        public override GraphicDiagram CloneInto(GraphicEditor.Classes.Clones clones)
        {
            return Clone(clones);
        }

        public override CodeCompileUnit GenerateCode(bool activationEnabled, out string mainFunction, PelleRa.STComp05.Compiler.IncludeManager includeManager, Project prj, out string PythonData)
        {
            FBDConverter converter = new FBDConverter(includeManager);
            // The converter builds the unit from the whole collection. Its function name is read
            // once CreateGraphifyFunction has run.
            CodeCompileUnit unit = converter.CreateGraphifyFunction(Collection, activationEnabled, prj, out PythonData);
            mainFunction = converter.GetGraphifyFunctionName();
            return unit;
        }

        public List<DiagramFunctionBlock> GetFunctionBlocksInNetwork()
        {
            // Returns the function blocks in Collection order, including instances of any subclass
            // of DiagramFunctionBlock.
            List<DiagramFunctionBlock> list = new List<DiagramFunctionBlock>();
            foreach (IDrawable item in Collection)
            {
                if (item is DiagramFunctionBlock)
                {
                    list.Add((DiagramFunctionBlock)item);
                }
            }
            return list;
        }
    }
}
