/*
 * Edits the node tree behind a sequential function chart in place, working on the selection held
 * in selBox. That selection is a container node (boxNode) plus a first and a last selected child
 * (Node1, Node2), which the code treats as a run of siblings from Node1.Index to Node2.Index. The
 * commands insert jumps, wrap items into selective or simultaneous branches, move blocks up or
 * down, swap the items around a block, and shift branches sideways. Nodes are moved by inserting a
 * new node at the target index, filling it with RefTreeData from the source, then removing the
 * source, so every later index must allow for the shift that insertion caused. After an edit the
 * methods call RecalculateNodeSize, RecalcDiagram and AddToUndo in that order, and each editing
 * method ends by refreshing pictureBox1.
 */
using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Xml.Serialization;
using PelleRa;
using PelleRa.Public;
using PelleRa.SFCEditor.Resources;

namespace PelleRa.SFCEditor
{
    public partial class FormSFC : CPDIChild
    {
        /// <summary>
        /// Adds a Jump directly after the selection. The selection must start and end on
        /// transitions, and its last transition must be the last child of the container. Inside a
        /// rung of a selective sequence the jump is allowed only when at least two rungs of that
        /// sequence end on a transition. Refused cases beep and show an error message.
        /// </summary>
        private void Jump_Click(object sender, EventArgs e)
        {
            if (selBox.boxNode != null)
            {
                if (selBox.boxNode.Nodes.Count > 0)
                {
                    SimpleTreeNode<Item> node;
                    
                    // For any other pair of selected types nothing is inserted, but the code still
                    // reaches the recalculation and undo steps below.
                    if (selBox.Node1.Data.type == itemType.Tran && selBox.Node2.Data.type == itemType.Tran)
                    {
                        // Node2 must be the final child, so the jump always ends the chain it is
                        // added to.
                        if (selBox.Node2.Index == selBox.boxNode.Nodes.Count - 1)
                        {
                            // A rung of a selective sequence needs the branch count below; any
                            // other container takes the direct insert in the else branch.
                            if (selBox.boxNode.Data.type == itemType.SelectSeqRung)
                            {
                                if (selBox.boxNode.Parent != null && selBox.boxNode.Parent.Nodes.Count > 0)
                                {
                                    // Counts the rungs of the parent sequence, this one included,
                                    // whose last item is a transition. Example: three rungs, two
                                    // ending in Tran, gives 2 and the jump is allowed; if only the
                                    // selected rung ends in Tran the count is 1 and the action is
                                    // refused. cnt is used as an index, so each rung must have at
                                    // least one child here.
                                    int numOfBranches = 0;

                                    for (int i = 0; i < selBox.boxNode.Parent.Nodes.Count; i++)
                                    {
                                        int cnt = selBox.boxNode.Parent.Nodes[i].Nodes.Count - 1;

                                        if (selBox.boxNode.Parent.Nodes[i].Nodes[cnt].Data.type == itemType.Tran)
                                            numOfBranches++;
                                    }

                                    if (numOfBranches > 1)
                                    {
                                        // The name uses the next value of jumpNum: if jumpNum is 3
                                        // it becomes 4 and the name is JumpPrefix followed by "4".
                                        // The jump record gets the same name, and its nextStep is
                                        // set to StepPrefix followed by "?".
                                        node = selBox.boxNode.Nodes.Insert(selBox.Node2.Index + 1, new Item(itemType.Jump));
                                        node.Data.name = propPOU.JumpPrefix + (++jumpNum).ToString();
                                        node.Data.jump.name = node.Data.name;
                                        node.Data.jump.nextStep = (propPOU.StepPrefix + "?");
                                    }
                                    else
                                    {
                                        System.Media.SystemSounds.Beep.Play();
                                        MessageBox.Show(Strings.ActionDenied, Strings.Jump, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }
                                else
                                {
                                    // Reached when the rung has no parent or the parent has no
                                    // children, so there are no branches to count.
                                    System.Media.SystemSounds.Beep.Play();
                                    MessageBox.Show(Strings.UnresolvedAction, Strings.Jump, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                            else
                            {
                                // Outside a selective-sequence rung no branch count is needed; the
                                // jump is built the same way as above.
                                node = selBox.boxNode.Nodes.Insert(selBox.Node2.Index + 1, new Item(itemType.Jump));
                                node.Data.name = propPOU.JumpPrefix + (++jumpNum).ToString();
                                node.Data.jump.name = node.Data.name;
                                node.Data.jump.nextStep = (propPOU.StepPrefix + "?");
                            }
                        }
                        else
                        {
                            System.Media.SystemSounds.Beep.Play();
                            MessageBox.Show(Strings.ActionDeniedJump, Strings.Jump, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }

                    // Runs on every path once the container has children, refused ones included,
                    // so an undo entry is recorded even when the tree did not change.
                    RecalculateNodeSize(tree);
                    RecalcDiagram(tree);
                    AddToUndo();
                }
                else
                {
                    MessageBox.Show(Strings.NoItemSelected, Strings.InsertJump, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show(Strings.NullItemType, Strings.InsertJump, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The refresh runs on every path, including the error-message paths.
            pictureBox1.Refresh();
        }

        /// <summary>
        /// Wraps the selected run of transitions, or existing selective sequences, into a new
        /// SelectSeq. Its first rung holds the selected items and its second rung holds a single
        /// new transition. When rungs are selected instead, one more rung is appended after them.
        /// Root, Init and Step selections leave the tree unchanged.
        /// </summary>
        private void SelectSeq_Click(object sender, EventArgs e)
        {
            if (selBox.boxNode != null)
            {
                if (selBox.boxNode.Nodes.Count > 0)
                {
                    SimpleTreeNode<Item> node;

                    switch (selBox.Node1.Data.type)
                    {
                        case itemType.Tran:
                        case itemType.SelectSeq:
                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.Tran:
                                case itemType.SelectSeq:
                                    // The new SelectSeq is inserted at Node1's position, ahead of
                                    // the selected items. start and end are read from Node1 and
                                    // Node2 only after this insertion.
                                    node = selBox.boxNode.Nodes.Insert(selBox.Node1.Index, new Item(itemType.SelectSeq));
                                    var branch = node.Nodes.Add(new Item(itemType.SelectSeqRung));

                                    int start = selBox.Node1.Index;
                                    int end = selBox.Node2.Index;

                                    // Each selected item is rebuilt under the first rung with
                                    // RefTreeData, which makes new nodes but gives them the Data
                                    // of the originals. Then RemoveAt(start) is repeated once per
                                    // item, because each removal moves the next item into slot
                                    // start. Example: three selected items give three copies and
                                    // three removals at the same index.
                                    for (int count = 0; count <= end - start; count++)
                                    {
                                        branch.Nodes.Add(new Item(selBox.boxNode.Nodes[start + count].Data.type));
                                        branch.Nodes[count] = RefTreeData(selBox.boxNode.Nodes[start + count], branch.Nodes[count]);
                                    }
                                    for (int count = 0; count <= end - start; count++)
                                    {
                                        selBox.boxNode.Nodes.RemoveAt(start);
                                    }
                                                                        
                                    // The second rung starts with one new transition, named
                                    // TranPrefix plus the incremented tranNum; tranNum 5 gives
                                    // TranPrefix followed by "6".
                                    branch = node.Nodes.Add(new Item(itemType.SelectSeqRung));
                                    branch.Nodes.Add(new Item(itemType.Tran));
                                    branch.Nodes[0].Data.name = propPOU.TranPrefix + (++tranNum).ToString();

                                    // The selection moves onto the new sequence, with its second
                                    // rung as both Node1 and Node2. A second use of the command
                                    // therefore takes the SelectSeqRung case and appends another
                                    // rung.
                                    selBox.boxNode = node;
                                    selBox.Node1 = branch;
                                    selBox.Node2 = branch;
                                    break;
                            }
                            break;

                        case itemType.SelectSeqRung:
                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.SelectSeqRung:
                                    // Adds a rung right after the last selected rung, holding only
                                    // a new transition, and makes that rung the whole selection.
                                    node = selBox.boxNode.Nodes.Insert(selBox.Node2.Index + 1, new Item(itemType.SelectSeqRung));
                                    node.Nodes.Add(new Item(itemType.Tran));
                                    node.Nodes[0].Data.name = propPOU.TranPrefix + (++tranNum).ToString();

                                    selBox.Node1 = node;
                                    selBox.Node2 = node;
                                    break;
                            }
                            break;

                        // These selection types make no change, but the recalculation and undo
                        // steps below still run.
                        case itemType.Root:
                            break;
                        case itemType.Init:
                            break;
                        case itemType.Step:
                            break;
                    }
                    
                    // After a wrap, selBox.boxNode is already the new SelectSeq node, so its size
                    // is recalculated before the whole diagram is laid out again.
                    RecalculateNodeSize(selBox.boxNode);
                    RecalcDiagram(tree);
                    AddToUndo();
                }
                else
                {
                    MessageBox.Show(Strings.NoItemSelected, Strings.InsertSequenceSelection, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show(Strings.NullItemType, Strings.InsertSequenceSelection, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            pictureBox1.Refresh();
        }

        /// <summary>
        /// Rebuilds the subtree of srcNode under destNode and returns destNode. destNode takes
        /// srcNode.Data as it is, whereas CloneTreeData passes it through CopyData. destNode must
        /// have no children on entry, because for each count the child just added is assumed to sit
        /// at index count. A null srcNode returns destNode unchanged.
        /// </summary>
        public SimpleTreeNode<Item> RefTreeData(SimpleTreeNode<Item> srcNode, SimpleTreeNode<Item> destNode)
        {
            if (srcNode != null)
            {
                destNode.Data = srcNode.Data;

                for (int count = 0; count < srcNode.Nodes.Count; count++)
                {
                    // The new Item only sets the child's type, and the recursive call replaces its
                    // Data. The call returns the node it was given, so the assignment puts the
                    // same child back into its own slot.
                    destNode.Nodes.Add(new Item(srcNode.Nodes[count].Data.type));
                    destNode.Nodes[count] = RefTreeData(srcNode.Nodes[count], destNode.Nodes[count]);
                }
            }
            return destNode;
        }

        /// <summary>
        /// Walks the tree the same way as RefTreeData, but each destination Data comes from
        /// CopyData on the source, called with the destination's fresh Data. The same rule applies:
        /// destNode must start with an empty child list.
        /// </summary>
        public SimpleTreeNode<Item> CloneTreeData(SimpleTreeNode<Item> srcNode, SimpleTreeNode<Item> destNode)
        {
            if (srcNode != null)
            {
                destNode.Data = srcNode.Data.CopyData(destNode.Data);

                for (int count = 0; count < srcNode.Nodes.Count; count++)
                {
                    destNode.Nodes.Add(new Item(srcNode.Nodes[count].Data.type));
                    destNode.Nodes[count] = CloneTreeData(srcNode.Nodes[count], destNode.Nodes[count]);
                }
            }
            return destNode;
        }

        /// <summary>
        /// Counterpart of SelectSeq_Click for steps. It wraps the selected run of steps, or
        /// existing simultaneous sequences, into a new SimultSeq whose second rung holds one new
        /// step. When rungs are selected, it adds one more rung with a new step after them.
        /// </summary>
        private void SimultSeq_Click(object sender, EventArgs e)
        {
            if (selBox.boxNode != null)
            {
                if (selBox.boxNode.Nodes.Count > 0)
                {
                    SimpleTreeNode<Item> node;

                    switch (selBox.Node1.Data.type)
                    {
                        case itemType.Step:
                        case itemType.SimultSeq:
                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.Step:
                                case itemType.SimultSeq:
                                    var current = selBox.Node1;
                                    // As in SelectSeq_Click, the container is inserted first, so
                                    // start and end are read only after the insertion; the copy
                                    // loop and the repeated RemoveAt(start) then move the items
                                    // into the first rung.
                                    node = selBox.boxNode.Nodes.Insert(selBox.Node1.Index, new Item(itemType.SimultSeq));
                                    var branch = node.Nodes.Add(new Item(itemType.SimultSeqRung));

                                    int start = selBox.Node1.Index;
                                    int end = selBox.Node2.Index;

                                    for (int count = 0; count <= end - start; count++)
                                    {
                                        branch.Nodes.Add(new Item(selBox.boxNode.Nodes[start + count].Data.type));
                                        branch.Nodes[count] = RefTreeData(selBox.boxNode.Nodes[start + count], branch.Nodes[count]);
                                    }
                                    for (int count = 0; count <= end - start; count++)
                                    {
                                        selBox.boxNode.Nodes.RemoveAt(start);
                                    }
                                    
                                    branch = node.Nodes.Add(new Item(itemType.SimultSeqRung));
                                    // The new step gets StepPrefix plus the incremented stepNum,
                                    // and its step record gets the same name and number. Example:
                                    // stepNum 7 becomes 8, so the name is StepPrefix followed by
                                    // "8" and step.stepNum is 8.
                                    branch.Nodes.Add(new Item(itemType.Step));
                                    branch.Nodes[0].Data.name = propPOU.StepPrefix + (++stepNum).ToString();
                                    branch.Nodes[0].Data.step.name = branch.Nodes[0].Data.name;
                                    branch.Nodes[0].Data.step.stepNum = stepNum;

                                    // The selection moves to the new sequence with the added rung
                                    // selected, so the next use of the command appends a rung.
                                    selBox.boxNode = node;
                                    selBox.Node1 = branch;
                                    selBox.Node2 = branch;
                                    break;
                            }
                            break;

                        case itemType.SimultSeqRung:
                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.SimultSeqRung:
                                    // Appends one rung after the last selected rung, holding a new
                                    // step numbered like the one above, and selects it.
                                    node = selBox.boxNode.Nodes.Insert(selBox.Node2.Index + 1, new Item(itemType.SimultSeqRung));
                                    node.Nodes.Add(new Item(itemType.Step));
                                    node.Nodes[0].Data.name = propPOU.StepPrefix + (++stepNum).ToString();
                                    node.Nodes[0].Data.step.name = node.Nodes[0].Data.name;
                                    node.Nodes[0].Data.step.stepNum = stepNum;

                                    selBox.Node1 = node;
                                    selBox.Node2 = node;
                                    break;
                            }
                            break;

                        // Root and Init selections, and any type not listed, leave the tree
                        // unchanged while the steps below still run.
                        case itemType.Root:
                            break;
                        case itemType.Init:
                            break;
                    }
                    
                    RecalculateNodeSize(selBox.boxNode);
                    RecalcDiagram(tree);
                    AddToUndo();
                }
                else
                {
                    MessageBox.Show(Strings.NoItemSelected, Strings.InsertSimultaneousSequence, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show(Strings.NullItemType, Strings.InsertSimultaneousSequence, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            pictureBox1.Refresh();
        }

        /// <summary>
        /// Moves a selected block down by two places by moving the two items directly below it in
        /// front of it. The block must run from a step-like item to a transition-like item, or the
        /// other way round. Returns true on a move. A refused move only beeps, and only a
        /// successful one recalculates and records undo.
        /// </summary>
        private bool MoveDown()
        {
            bool ret = false;

            if (selBox.boxNode != null)
            {
                // The container needs at least four children before any move is tried.
                if (selBox.boxNode.Nodes.Count > 3)
                {
                    switch (selBox.Node1.Data.type)
                    {
                        case itemType.Step:
                        case itemType.SimultSeq:

                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.Tran:
                                case itemType.SelectSeq:

                                    int start = selBox.Node1.Index;
                                    int end = selBox.Node2.Index;

                                    // At least two items must follow the block, so end < Count -
                                    // 2. Example: with Count 6, end 3 passes (3 < 4) and end 4 is
                                    // refused.
                                    if ((end - start < selBox.boxNode.Nodes.Count - 2) && end < (selBox.boxNode.Nodes.Count - 2))
                                    {
                                        var current = selBox.Node1;

                                        // Example: [S0,T0,S1,T1,S2,T2] with S1..T1 selected (start
                                        // 2, end 3). Inserting at 2 pushes S2 to index 5. It is
                                        // copied into the new node and removed, giving
                                        // [S0,T0,S2,S1,T1,T2]. The type given to the new Item is
                                        // replaced when RefTreeData assigns Data.
                                        current = selBox.boxNode.Nodes.Insert(start, new Item(selBox.Node1.Data.type));
                                        current = RefTreeData(selBox.boxNode.Nodes[end + 2], current);
                                        selBox.boxNode.Nodes.RemoveAt(end + 2);
                                        // With start 3 and end 4, the second pass inserts at 3,
                                        // copies T2 from index 6 and removes it, giving
                                        // [S0,T0,S2,T2,S1,T1].
                                        start++;
                                        end++;

                                        current = selBox.boxNode.Nodes.Insert(start, new Item(selBox.Node1.Data.type));
                                        current = RefTreeData(selBox.boxNode.Nodes[end + 2], current);
                                        selBox.boxNode.Nodes.RemoveAt(end + 2);
                                        
                                        // The selection is now at start + 1 and end + 1 of the
                                        // updated indices, which are 4 and 5 in the example.
                                        selBox.Node1 = selBox.boxNode.Nodes[start + 1];
                                        selBox.Node2 = selBox.boxNode.Nodes[end + 1];
                                        ret = true;
                                    }
                                    break;
                            }
                            break;

                        case itemType.Tran:
                        case itemType.SelectSeq:

                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.Step:
                                case itemType.SimultSeq:

                                    int start = selBox.Node1.Index;
                                    int end = selBox.Node2.Index;

                                    // Here the second item below the block, index end + 2 before
                                    // any insertion, must not be a Jump, so a Jump is never moved
                                    // above the block.
                                    if ((end - start < selBox.boxNode.Nodes.Count - 2) && end < (selBox.boxNode.Nodes.Count - 2) &&
                                        selBox.boxNode.Nodes[end + 2].Data.type != itemType.Jump)
                                    {
                                        var current = selBox.Node1;

                                        // Same two insert, copy and remove passes as the case
                                        // above, each moving one item from below the block to in
                                        // front of it.
                                        current = selBox.boxNode.Nodes.Insert(start, new Item(selBox.Node1.Data.type));
                                        current = RefTreeData(selBox.boxNode.Nodes[end + 2], current);
                                        selBox.boxNode.Nodes.RemoveAt(end + 2);
                                        start++;
                                        end++;

                                        current = selBox.boxNode.Nodes.Insert(start, new Item(selBox.Node1.Data.type));
                                        current = RefTreeData(selBox.boxNode.Nodes[end + 2], current);
                                        selBox.boxNode.Nodes.RemoveAt(end + 2);

                                        selBox.Node1 = selBox.boxNode.Nodes[start + 1];
                                        selBox.Node2 = selBox.boxNode.Nodes[end + 1];
                                        ret = true;
                                    }
                                    break;

                            }
                            break;
                    }
                }
                // Only a successful move recalculates and records undo; a refused one just beeps.
                if (ret)
                {
                    RecalculateNodeSize(selBox.boxNode);
                    RecalcDiagram(tree);

                    AddToUndo();
                }
                else
                {
                    System.Media.SystemSounds.Beep.Play();
                }
            }
            pictureBox1.Refresh();
            return ret;
        }

        private void toolStripButtonMoveDn_Click(object sender, EventArgs e)
        {
            MoveDown();
        }

        /// <summary>
        /// Mirror of MoveDown: the two items directly above the block are moved behind it, so the
        /// block rises by two places. It returns true on a move, and a refused move beeps without
        /// recording undo.
        /// </summary>
        private bool MoveUp()
        {
            bool ret = false;

            if (selBox.boxNode != null)
            {
                if (selBox.boxNode.Nodes.Count > 3)
                {
                    switch (selBox.Node1.Data.type)
                    {
                        case itemType.Step:
                        case itemType.SimultSeq:

                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.Tran:
                                case itemType.SelectSeq:

                                    int start = selBox.Node1.Index;
                                    int end = selBox.Node2.Index;

                                    // start > 1 ensures two items above the block. For a block
                                    // starting on a step, the item two places above must not be
                                    // Init, so the block never rises past the initial step.
                                    // Example: start 2 with Init at index 0 is refused.
                                    if ((end - start < selBox.boxNode.Nodes.Count - 2) && (start > 1) && (selBox.boxNode.Nodes[start - 2].Data.type != itemType.Init))
                                    {
                                        var current = selBox.Node1;

                                        // Example: [I0,T0,S1,T1,S2,T2] with S2..T2 selected (start
                                        // 4, end 5). A node is inserted at 6, T1 at index 3 is
                                        // copied into it and removed, giving [I0,T0,S1,S2,T2,T1].
                                        current = selBox.boxNode.Nodes.Insert(end + 1, new Item(selBox.Node1.Data.type));
                                        current = RefTreeData(selBox.boxNode.Nodes[start - 1], current);
                                        selBox.boxNode.Nodes.RemoveAt(start - 1);
                                        // With start 3 and end 4, the second pass copies S1 from
                                        // index 2 to after the block, giving [I0,T0,S2,T2,S1,T1].
                                        start--;
                                        end--;

                                        current = selBox.boxNode.Nodes.Insert(end + 1, new Item(selBox.Node1.Data.type));
                                        current = RefTreeData(selBox.boxNode.Nodes[start - 1], current);
                                        selBox.boxNode.Nodes.RemoveAt(start - 1);

                                        // The selection is now at start - 1 and end - 1 of the
                                        // updated indices, which are 2 and 3 in the example.
                                        selBox.Node1 = selBox.boxNode.Nodes[start - 1];
                                        selBox.Node2 = selBox.boxNode.Nodes[end - 1];
                                        ret = true;
                                    }
                                    break;
                            }
                            break;

                        case itemType.Tran:
                        case itemType.SelectSeq:

                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.Step:
                                case itemType.SimultSeq:

                                    int start = selBox.Node1.Index;
                                    int end = selBox.Node2.Index;

                                    // A block that starts on a transition only needs two items
                                    // above it; there is no Init check here.
                                    if ((end - start < selBox.boxNode.Nodes.Count - 2) && (start > 1))
                                    {
                                        var current = selBox.Node1;

                                        // Same two passes as the case above, each moving the item
                                        // just above the block to just below it.
                                        current = selBox.boxNode.Nodes.Insert(end + 1, new Item(selBox.Node1.Data.type));
                                        current = RefTreeData(selBox.boxNode.Nodes[start - 1], current);
                                        selBox.boxNode.Nodes.RemoveAt(start - 1);
                                        start--;
                                        end--;

                                        current = selBox.boxNode.Nodes.Insert(end + 1, new Item(selBox.Node1.Data.type));
                                        current = RefTreeData(selBox.boxNode.Nodes[start - 1], current);
                                        selBox.boxNode.Nodes.RemoveAt(start - 1);

                                        selBox.Node1 = selBox.boxNode.Nodes[start - 1];
                                        selBox.Node2 = selBox.boxNode.Nodes[end - 1];
                                        ret = true;
                                    }
                                    break;
                            }
                            break;
                    }
                }

                if (ret)
                {
                    RecalculateNodeSize(selBox.boxNode);
                    RecalcDiagram(tree);

                    AddToUndo();
                }
                else
                {
                    System.Media.SystemSounds.Beep.Play();
                }
            }
            pictureBox1.Refresh();
            return ret;
        }

        private void toolStripButtonMoveUp_Click(object sender, EventArgs e)
        {
            MoveUp();
        }

        /// <summary>
        /// Swaps the item just above the selected block with the item just below it and leaves the
        /// block in place. Both ends of the selection must be of the same kind, either step-like or
        /// transition-like. Unlike the move methods, recalculation and undo run even when nothing
        /// was swapped.
        /// </summary>
        private void ExchangeVertically()
        {
            if (selBox.boxNode != null)
            {
                if (selBox.boxNode.Nodes.Count > 0)
                {
                    switch (selBox.Node1.Data.type)
                    {
                        case itemType.Step:
                        case itemType.SimultSeq:

                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.Step:
                                case itemType.SimultSeq:
                                    int start = selBox.Node1.Index;
                                    int end = selBox.Node2.Index;

                                    // There must be an item above and one below the selection, and
                                    // the selection must not cover the whole list.
                                    if ((end - start < selBox.boxNode.Nodes.Count - 1) && (start > 0) && (end < selBox.boxNode.Nodes.Count - 1))
                                    {
                                        // tmp keeps a rebuild of the lower item while that slot is
                                        // overwritten. Example: [S0,T0,S1,T1,S2] with T0..T1
                                        // selected (start 1, end 3). S2 goes into tmp, S0 is
                                        // copied into slot 4, and tmp into slot 0, giving
                                        // [S2,T0,S1,T1,S0].
                                        SimpleTreeNode<Item> tmp = new SimpleTreeNode<Item>();

                                        RefTreeData(selBox.boxNode.Nodes[end + 1], tmp);
                                        // Each existing node is cleared before RefTreeData writes
                                        // into it, because that method expects an empty child
                                        // list. The Data itself is replaced by the assignment
                                        // inside RefTreeData.
                                        selBox.boxNode.Nodes[end + 1].Nodes.Clear(); 
                                        RefTreeData(selBox.boxNode.Nodes[start - 1], selBox.boxNode.Nodes[end + 1]);
                                        selBox.boxNode.Nodes[start - 1].Nodes.Clear(); 
                                        RefTreeData(tmp, selBox.boxNode.Nodes[start - 1]);

                                        selBox.Node1 = selBox.boxNode.Nodes[start];
                                        selBox.Node2 = selBox.boxNode.Nodes[end];
                                    }
                                    break;
                            }
                            break;

                        case itemType.Tran:
                        case itemType.SelectSeq:

                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.Tran:
                                case itemType.SelectSeq:
                                    int start = selBox.Node1.Index;
                                    int end = selBox.Node2.Index;

                                    // Same bounds as the step case: there must be a neighbour on
                                    // both sides, and the block must not be the whole list.
                                    if ((end - start < selBox.boxNode.Nodes.Count - 1) && (start > 0) && (end < selBox.boxNode.Nodes.Count - 1))
                                    {
                                        SimpleTreeNode<Item> tmp = new SimpleTreeNode<Item>();

                                        // Same three-way swap through tmp as the step case.
                                        RefTreeData(selBox.boxNode.Nodes[end + 1], tmp);
                                        selBox.boxNode.Nodes[end + 1].Nodes.Clear();
                                        RefTreeData(selBox.boxNode.Nodes[start - 1], selBox.boxNode.Nodes[end + 1]);
                                        selBox.boxNode.Nodes[start - 1].Nodes.Clear();
                                        RefTreeData(tmp, selBox.boxNode.Nodes[start - 1]);

                                        selBox.Node1 = selBox.boxNode.Nodes[start];
                                        selBox.Node2 = selBox.boxNode.Nodes[end];
                                    }
                                    break;
                            }
                            break;
                    }
                }
                    
                // These calls run for every selection, whether or not a swap happened.
                RecalculateNodeSize(tree);
                RecalcDiagram(tree);

                AddToUndo();
            }
            pictureBox1.Refresh();
        }

        private void toolStripButtonExchange_Click(object sender, EventArgs e)
        {
            ExchangeVertically();
        }

        /// <summary>
        /// For rungs of a selective or simultaneous sequence, moves the rung just left of the
        /// selection to just right of it, so the selected rungs shift one place left. start must be
        /// above 0. Recalculation and undo run even when the move is refused.
        /// </summary>
        private void MoveBranchToTheLeft()
        {
            if (selBox.boxNode != null)
            {
                if (selBox.boxNode.Nodes.Count > 0)
                {
                    switch (selBox.Node1.Data.type)
                    {
                        case itemType.SelectSeqRung:

                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.SelectSeqRung:
                                    int start = selBox.Node1.Index;
                                    int end = selBox.Node2.Index;

                                    if ((end - start < selBox.boxNode.Nodes.Count - 1) && (start > 0))
                                    {
                                        var current = selBox.Node1;

                                        // Example: rungs [R0,R1,R2] with R1..R2 selected (start 1,
                                        // end 2). R0 is copied into a node inserted at 3 and
                                        // removed from 0, giving [R1,R2,R0]. The selection becomes
                                        // indices 0 and 1.
                                        current = selBox.boxNode.Nodes.Insert(end + 1, new Item(selBox.Node1.Data.type));
                                        current = RefTreeData(selBox.boxNode.Nodes[start - 1], current);
                                        selBox.boxNode.Nodes.RemoveAt(start - 1);
                                        selBox.Node1 = selBox.boxNode.Nodes[start - 1];
                                        selBox.Node2 = selBox.boxNode.Nodes[end - 1];
                                    }
                                    break;
                            }
                            break;

                        case itemType.SimultSeqRung:

                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.SimultSeqRung:
                                    int start = selBox.Node1.Index;
                                    int end = selBox.Node2.Index;

                                    if ((end - start < selBox.boxNode.Nodes.Count - 1) && (start > 0))
                                    {
                                        var current = selBox.Node1;

                                        // Same single insert, copy and remove as for selective
                                        // rungs.
                                        current = selBox.boxNode.Nodes.Insert(end + 1, new Item(selBox.Node1.Data.type));
                                        current = RefTreeData(selBox.boxNode.Nodes[start - 1], current);
                                        selBox.boxNode.Nodes.RemoveAt(start - 1);
                                        selBox.Node1 = selBox.boxNode.Nodes[start - 1];
                                        selBox.Node2 = selBox.boxNode.Nodes[end - 1];
                                    }
                                    break;
                            }
                            break;
                    }
                }
                // Runs even when the move was refused or the selection is not a rung.
                RecalculateNodeSize(tree);
                RecalcDiagram(tree);

                AddToUndo();
            }
            pictureBox1.Refresh();
        }

        private void toolStripButtonToLeft_Click(object sender, EventArgs e)
        {
            MoveBranchToTheLeft();
        }

        /// <summary>
        /// Mirror of MoveBranchToTheLeft: the rung just right of the selection is moved to its
        /// left. end must be below Count - 1. Recalculation and undo also run when nothing moved.
        /// </summary>
        private void MoveBranchToTheRight()
        {
            if (selBox.boxNode != null)
            {
                if (selBox.boxNode.Nodes.Count > 0)
                {
                    switch (selBox.Node1.Data.type)
                    {
                        case itemType.SelectSeqRung:

                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.SelectSeqRung:
                                    int start = selBox.Node1.Index;
                                    int end = selBox.Node2.Index;

                                    if ((end - start < selBox.boxNode.Nodes.Count - 1) && (end < selBox.boxNode.Nodes.Count - 1))
                                    {
                                        var current = selBox.Node1;

                                        // Example: rungs [R0,R1,R2] with R0..R1 selected (start 0,
                                        // end 1). Inserting at 0 pushes R2 to index 3; it is
                                        // copied and removed, giving [R2,R0,R1]. The selection
                                        // becomes indices 1 and 2.
                                        current = selBox.boxNode.Nodes.Insert(start, new Item(selBox.Node1.Data.type));
                                        current = RefTreeData(selBox.boxNode.Nodes[end + 2], current);
                                        selBox.boxNode.Nodes.RemoveAt(end + 2);
                                        selBox.Node1 = selBox.boxNode.Nodes[start + 1];
                                        selBox.Node2 = selBox.boxNode.Nodes[end + 1];
                                    }
                                    break;
                            }
                            break;

                        case itemType.SimultSeqRung:

                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.SimultSeqRung:
                                    int start = selBox.Node1.Index;
                                    int end = selBox.Node2.Index;

                                    if ((end - start < selBox.boxNode.Nodes.Count - 1) && (end < selBox.boxNode.Nodes.Count - 1))
                                    {
                                        var current = selBox.Node1;

                                        // Same single insert, copy and remove as for selective
                                        // rungs, with the source at end + 2 because of the
                                        // insertion.
                                        current = selBox.boxNode.Nodes.Insert(start, new Item(selBox.Node1.Data.type));
                                        current = RefTreeData(selBox.boxNode.Nodes[end + 2], current);
                                        selBox.boxNode.Nodes.RemoveAt(end + 2);
                                        selBox.Node1 = selBox.boxNode.Nodes[start + 1];
                                        selBox.Node2 = selBox.boxNode.Nodes[end + 1];
                                    }
                                    break;
                            }
                            break;
                    }
                }
                // Runs even when the move was refused or the selection is not a rung.
                RecalculateNodeSize(tree);
                RecalcDiagram(tree);

                AddToUndo();
            }
            pictureBox1.Refresh();
        }

        private void toolStripButtonToRight_Click(object sender, EventArgs e)
        {
            MoveBranchToTheRight();
        }
    }
}
