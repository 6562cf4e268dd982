/*
 * Supplies the SFC editor with its element classes and its toolbox tree. CreateInstance maps a
 * requested generic diagram type to its SFC subclass. GetTreeItems builds the palette tree, where
 * each node's Tag holds an info object with the defaults for the element it creates.
 */
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.SFCEditor.Classes.Drawable;
using PelleRa.SFCEditor.Classes.Menu;
using PelleRa.SFCEditor.Resources;
using System.Windows.Forms;

namespace PelleRa.SFCEditor.Classes
{
    public class SFCElementsFactory : GraphicEditor.Interfaces.IElementsFactory
    {
        /// <summary>
        /// Always false for this editor.
        /// </summary>
        public bool AreNamespacesShown => false;

        /// <summary>
        /// Types are matched by exact equality through IsType, so a class derived from Line, Input,
        /// Output or Comment does not match. Any type other than these four gives null.
        /// </summary>
        public IDrawable CreateInstance<T>()
        {
            if (this.IsType<T, Line>())
            {
                return new SFCLine();
            }
            else if (this.IsType<T, Input>())
            {
                return new SFCInput();
            }
            else if (this.IsType<T, Output>())
            {
                return new SFCOutput();
            }
            else if (this.IsType<T, GraphicEditor.Classes.Diagram.Comment>())
            {
                return new SFCComment();
            }

            return null;
        }

        public TreeNode GetTreeItems()
        {
            // The two numbers on each node are its image index and selected image index. Each node
            // uses the same value for both.
            var sfcItems = new TreeNode(Strings.Elements, new[]
                    {
                        new TreeNode(Strings.Step, 10, 10)
                        {
                            // The Step and InitialStep tags differ only in IsInitialStep. Both use
                            // the default name "step"; Transition starts with the name "trans" and
                            // the condition "TRUE".
                            Tag = new StepInfo()
                            {
                                Name = "step"
                            }
                        },
                        new TreeNode(Strings.InitialStep, 11, 11)
                        {
                            Tag = new StepInfo()
                            {
                                Name = "step",
                                IsInitialStep = true
                            }
                        },
                        new TreeNode(Strings.Transition, 12, 12)
                        {
                            Tag = new TransitionInfo()
                            {
                                Name = "trans",
                                Condition = "TRUE"
                            }
                        },
                        new TreeNode(Strings.SequenceStart, 13, 13)
                        {
                            Tag = new SequenceInfo()
                            {
                                SequenceType = SequenceTypeEnum.SelectionDivergence
                            }
                        },
                        new TreeNode(Strings.SequenceEnd, 14, 14)
                        {
                            Tag = new SequenceInfo()
                            {
                                SequenceType = SequenceTypeEnum.SelectionConvergence
                            }
                        },
                        new TreeNode(Strings.SimultaneousSequenceStart, 15, 15)
                        {
                            Tag = new SequenceInfo()
                            {
                                SequenceType = SequenceTypeEnum.SimultaneousDivergence
                            }
                        },
                        new TreeNode(Strings.SimultaneousSequenceEnd, 16, 16)
                        {
                            Tag = new SequenceInfo()
                            {
                                SequenceType = SequenceTypeEnum.SimultaneousConvergence
                            }
                        },
                        new TreeNode(Strings.Jump, 18, 18)
                        {
                            Tag = new JumpInfo()
                        },
                        new TreeNode(GraphicEditor.Resources.Strings.Comment, 19, 19)
                        {
                            Tag = new CommentInfo()
                            {
                                Name = "comment"
                            }
                        }
                    });
            // The palette has one root node holding nine element nodes.
            return sfcItems;
        }

        /// <summary>
        /// Compares exact Type identity, not assignability.
        /// </summary>
        private bool IsType<T1, T2>()
        {
            return typeof(T1).Equals(typeof(T2));
        }
    }
}
