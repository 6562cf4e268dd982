/*
 * Toolbar actions for an editor of sequence diagrams held as a tree of Item nodes: steps,
 * transitions, jumps, and selection or simultaneous sequences with branch rungs. They share the
 * selBox selection: boxNode is the node whose children contain the selection, and Node1 and Node2
 * are its first and last selected children. Delete_Click edits the child lists according to the
 * item types at both ends of the selection. It then calls RecalcDiagram(tree), adds an undo entry
 * and refreshes pictureBox1. updateToolStrip enables only the buttons valid for the current pair
 * of end types, including delete for the same pairs Delete_Click handles. The remaining handlers
 * check the tree, save the picture as PNG, or set the display scale gdScale.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using PelleRa;                                //Definition av masterproject objekt
using PelleRa.Public;
using PelleRa.CPD_Objects;                    //Definition av CPD_Project objekt
using PelleRa.SFCEditor;
using PelleRa.SFCEditor.Resources;
using PelleRa.SFCEditor.SubForms;


namespace PelleRa.SFCEditor
{
    //-----------------------------------------------------------------------//
    //Definition för formen SFC
    //-----------------------------------------------------------------------//
    public partial class FormSFC : CPDIChild
    {

        #region EventHandlers

        //-----------------------------------------------------------------------//
        //Event Handler för Delete_Click
        //-----------------------------------------------------------------------//
        private void Delete_Click(object sender, EventArgs e)
        {
            // Deletes the selected range from boxNode.Nodes, choosing the rule by the types of
            // Node1 and Node2. A Root or Init start, and any end type without a case, leaves the
            // tree unchanged. Unless boxNode is null, RecalcDiagram and AddToUndo then run in
            // every branch, including an empty container and a cancelled dialog. pictureBox1 is
            // refreshed in all cases.
            if (selBox.boxNode != null)
            {

                // With no children there is nothing to delete, so the else branch shows
                // NoItemSelected. The recalculation and undo entry after it still run.
                if (selBox.boxNode.Nodes.Count > 0)
                {
                    switch (selBox.Node1.Data.type)
                    {
                        case itemType.Root:                                         //Root
                            break;

                        case itemType.Init:                                         //Init
                            break;

                        case itemType.Step:                                         //Step  
                        case itemType.SimultSeq:                                    //SimultSeq
                            // A range that starts on a step or simultaneous sequence is removed
                            // only when it ends on a transition or selection sequence. A range
                            // ending on a jump is left alone.
                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.Jump:
                                    break;

                                case itemType.Step:                                // delete from Step to ?
                                case itemType.SimultSeq:

                                    // A step-to-step range removes nothing. The message asking for
                                    // at least one step and transition appears only when the range
                                    // has a neighbour on both sides; at either edge of the list
                                    // nothing happens.
                                    if (selBox.Node1.Index > 0 && selBox.Node2.Index < selBox.boxNode.Nodes.Count - 1)
                                    {
                                        string caption = Strings.DeleteAction;
                                        MessageBoxButtons buttons = MessageBoxButtons.OK;
                                        DialogResult result;

                                        // Displays the MessageBox.
                                        result = MessageBox.Show(Strings.SelectAtLeastOneStepTrans, caption, buttons);
                                    }
                                    break;

                                case itemType.Tran:
                                case itemType.SelectSeq:
                                    {
                                        // j and jj are read before anything is removed, because
                                        // the indexes of the selected nodes change as the list
                                        // shrinks.
                                        int j = selBox.Node1.Index;
                                        int jj = selBox.Node2.Index;

                                        // Removing at index j again and again works because each
                                        // removal moves the next selected node down into j. The
                                        // loop runs jj - j + 1 times; for example, j = 2 and jj =
                                        // 4 remove the nodes first at 2, 3 and 4.
                                        for (int i = 0; i <= jj - j; i++)
                                        {
                                            selBox.boxNode.Nodes.RemoveAt(j);
                                        }

                                        // The selection is re-pointed at nodes still in the list.
                                        // If the old end index jj is now past the end, both ends
                                        // go to the last child. Otherwise Node1 and Node2 take
                                        // indexes j and jj of the shortened list. Example: 8
                                        // children with j = 2 and jj = 4 leave 5, so Node1 =
                                        // Nodes[2] and Node2 = Nodes[4].
                                        if (jj >= selBox.boxNode.Nodes.Count)
                                        {
                                            selBox.Node1 = selBox.boxNode.Nodes[selBox.boxNode.Nodes.Count - 1];
                                            selBox.Node2 = selBox.boxNode.Nodes[selBox.boxNode.Nodes.Count - 1];
                                        }
                                        else
                                        {
                                            selBox.Node1 = selBox.boxNode.Nodes[j];
                                            selBox.Node2 = selBox.boxNode.Nodes[jj];
                                        }
                                    }

                                    break;
                            } //slut switch
                            break;

                        case itemType.Tran:
                        case itemType.SelectSeq:

                            // The reverse of the step case: a range from a transition or selection
                            // sequence to a step or simultaneous sequence is removed. A
                            // transition-to-transition range only shows the same message.
                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.Jump:
                                    break;

                                case itemType.Step:
                                case itemType.SimultSeq:
                                    {
                                        // Same shifting removal and reselection as the
                                        // step-to-transition branch above: jj - j + 1 removals at
                                        // index j.
                                        int j = selBox.Node1.Index;
                                        int jj = selBox.Node2.Index;

                                        for (int i = 0; i <= jj - j; i++)
                                        {
                                            selBox.boxNode.Nodes.RemoveAt(j);
                                        }

                                        // If jj now lies past the end, both ends select the last
                                        // child. Otherwise indexes j and jj are taken from the
                                        // shortened list.
                                        if (jj >= selBox.boxNode.Nodes.Count)
                                        {
                                            selBox.Node1 = selBox.boxNode.Nodes[selBox.boxNode.Nodes.Count - 1];
                                            selBox.Node2 = selBox.boxNode.Nodes[selBox.boxNode.Nodes.Count - 1];
                                        }
                                        else
                                        {
                                            selBox.Node1 = selBox.boxNode.Nodes[j];
                                            selBox.Node2 = selBox.boxNode.Nodes[jj];
                                        }
                                    }
                                    break;

                                case itemType.Tran:
                                case itemType.SelectSeq:

                                    if (selBox.Node1.Index > 0 && selBox.Node2.Index < selBox.boxNode.Nodes.Count - 1)
                                    {
                                        string caption = Strings.DeleteAction;
                                        MessageBoxButtons buttons = MessageBoxButtons.OK;
                                        DialogResult result;

                                        // Displays the MessageBox.
                                        result = MessageBox.Show(Strings.SelectAtLeastOneStepTrans, caption, buttons);
                                    }
                                    break;
                            } //slut switch
                            break;

                        case itemType.Jump:

                            // Only a jump-to-jump selection is handled here; any other end type
                            // leaves the tree unchanged.
                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.Jump:
                                    // A single jump is removed unless its container is the Init
                                    // node. Only the node at Node2's index is removed, and the
                                    // selection then moves to the container's last child.
                                    if (selBox.boxNode.Data.type != itemType.Init)
                                    {
                                        selBox.boxNode.Nodes.RemoveAt(selBox.Node2.Index);
                                        selBox.Node1 = selBox.boxNode.Nodes[selBox.boxNode.Nodes.Count - 1];
                                        selBox.Node2 = selBox.boxNode.Nodes[selBox.boxNode.Nodes.Count - 1];
                                    }
                                    break;
                            }
                            break;

                        case itemType.SelectSeqRung:

                            // Here boxNode is a selection sequence whose children are branch
                            // rungs, and i..ii is the range of selected branches.
                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.SelectSeqRung:
                                    int i = selBox.Node1.Index;
                                    int ii = selBox.Node2.Index;

                                    // check condition for delete
                                    //deletion is NOT allowed if end already has a jump
                                    // (a branch without a targe step)
                                    if (ii - i < selBox.boxNode.Nodes.Count - 1)
                                    {

                                        //check if delete is to be performed on the from step
                                        // ie. begining of a new branch and no other branching on selected
                                        // tran0- then the sequence will contain 2 transitions after each other (not allowed)
                                        // tran2 tran3-this checking for, if delete is to much and the following branches
                                        // tran4 also are removed then, delete not possible

                                        bool ok = false;

                                        // check before the start node
                                        for (int j = 0; j < i; j++)
                                        {
                                            if (selBox.boxNode.Nodes[j].Nodes[selBox.boxNode.Nodes[j].Nodes.Count - 1].Data.type == itemType.Tran)
                                            {
                                                ok = true;
                                                break;
                                            }
                                        }

                                        // check after the stop node
                                        for (int j = ii + 1; j < selBox.boxNode.Nodes.Count; j++)
                                        {
                                            if (selBox.boxNode.Nodes[j].Nodes[selBox.boxNode.Nodes[j].Nodes.Count - 1].Data.type == itemType.Tran)
                                            {
                                                ok = true;
                                                break;
                                            }
                                        }

                                        // ok -> delete
                                        if (ok)
                                        {
                                            // delete selected branches
                                            for (int j = 0; j <= ii - i; j++)
                                            {
                                                selBox.boxNode.Nodes.RemoveAt(i);
                                            }

                                            // adjust select
                                            if (ii >= selBox.boxNode.Nodes.Count)
                                            {
                                                selBox.Node1 = selBox.boxNode.Nodes[selBox.boxNode.Nodes.Count - 1];
                                                selBox.Node2 = selBox.boxNode.Nodes[selBox.boxNode.Nodes.Count - 1];
                                            }
                                            else
                                            {
                                                selBox.Node1 = selBox.boxNode.Nodes[i];
                                                selBox.Node2 = selBox.boxNode.Nodes[ii];
                                            }

                                            //Delete selections and selectSeq
                                            if (selBox.boxNode.Nodes.Count <= 1)
                                                if (selBox.boxNode.Nodes.Count <= 1)
                                                {
                                                    SimpleTreeNode<Item> selSeqNode = selBox.boxNode;
                                                    // temp starts as the sequence node itself. It only
                                                    // changes if the remaining branch has children to
                                                    // copy.
                                                    SimpleTreeNode<Item> temp = selSeqNode;

                                                    for (int j = 0; j < selSeqNode.Nodes[0].Nodes.Count; j++)
                                                    {
                                                        // Each copy is inserted at the sequence node's Index
                                                        // in its parent. The node returned by RefTreeData
                                                        // replaces temp, so after the loop temp is the
                                                        // result of the last iteration.
                                                        temp = selSeqNode.Parent.Nodes.Insert(selSeqNode.Index, new Item(selSeqNode.Nodes[0].Nodes[j].Data.type));
                                                        temp = RefTreeData(selSeqNode.Nodes[0].Nodes[j], temp);
                                                    }

                                                    // The sequence node is removed only after the copies
                                                    // exist, because the loop needs selSeqNode.Parent
                                                    // and selSeqNode.Index.
                                                    selSeqNode.Parent.Nodes.RemoveAt(selSeqNode.Index);   //Tar bort selSeq från trädet

                                                    // The selection moves up into the parent and onto
                                                    // temp, both as the start and the end.
                                                    selBox.boxNode = temp.Parent;
                                                    selBox.Node1 = temp;
                                                    selBox.Node2 = temp;
                                                }
                                        }
                                        else
                                        {
                                            // No unselected branch ends with a transition, so
                                            // nothing is removed and an error box is shown.
                                            System.Windows.Forms.MessageBox.Show(PelleRa.SFCEditor.Resources.Strings.BranchWithoutFinalJump, PelleRa.SFCEditor.Resources.Strings.Delete, MessageBoxButtons.OK, MessageBoxIcon.Error);    //Felmeddelande
                                        }
                                    }
                                    else
                                    {
                                        // Every branch is selected, so FormDeleteSeqSel asks how
                                        // to remove the whole sequence. Cancel breaks only out of
                                        // the inner switch. The recalculation, undo entry and
                                        // redraw after the outer switch therefore still run.
                                        FormDeleteSeqSel delWin = new FormDeleteSeqSel();
                                        DialogResult dr = delWin.ShowDialog();
                                        if (dr == DialogResult.Cancel)
                                        {                                                                 //Cancel        
                                            break;
                                        }

                                        // delAction 1 removes the sequence node and the item just
                                        // before it in the parent. The selection is first moved to
                                        // the item after the sequence, while the indexes are still
                                        // valid. Example: with parent children A, B, Seq, C and i
                                        // = 2, removing Seq leaves A, B, C. Removing index 1 then
                                        // drops B, leaving A, C with C selected.
                                        if (delWin.delAction == 1)
                                        {                                                       //Delete Top
                                            i = selBox.boxNode.Index;
                                            selBox.Node1 = selBox.boxNode.Parent.Nodes[selBox.boxNode.Index + 1];
                                            selBox.Node2 = selBox.boxNode.Parent.Nodes[selBox.boxNode.Index + 1];
                                            selBox.boxNode = selBox.boxNode.Parent;
                                            // The sequence at i is removed before the item at i -
                                            // 1, so the first removal does not shift the item
                                            // still to be removed.
                                            selBox.boxNode.Nodes.RemoveAt(i);
                                            selBox.boxNode.Nodes.RemoveAt(i - 1);
                                        }

                                        // delAction 2 removes the sequence and the item after it,
                                        // which slides into index i after the first removal. In
                                        // the same example, B is selected, removing Seq leaves A,
                                        // B, C, and removing index 2 drops C, leaving A, B.
                                        if (delWin.delAction == 2)
                                        {                                                       //Delete Bottom
                                            i = selBox.boxNode.Index;
                                            selBox.Node1 = selBox.boxNode.Parent.Nodes[selBox.boxNode.Index - 1];
                                            selBox.Node2 = selBox.boxNode.Parent.Nodes[selBox.boxNode.Index - 1];
                                            selBox.boxNode = selBox.boxNode.Parent;
                                            selBox.boxNode.Nodes.RemoveAt(i);
                                            selBox.boxNode.Nodes.RemoveAt(i);
                                        }
                                    }
                                    break;
                            }
                            break;

                        case itemType.SimultSeqRung:

                            // Simultaneous branches follow the selection-sequence rules, but
                            // without the check for a final transition. Any range that leaves at
                            // least one branch is removed, and removing all of them goes through
                            // FormDelete.
                            switch (selBox.Node2.Data.type)
                            {
                                case itemType.SimultSeqRung:
                                    int i = selBox.Node1.Index;
                                    int ii = selBox.Node2.Index;

                                    // Example: 3 branches with i = 0 and ii = 1 give 1 < 2, so two
                                    // branches are removed and one remains. That one is then
                                    // dissolved into the parent below.
                                    if (ii - i < selBox.boxNode.Nodes.Count - 1)
                                    {
                                        // delete selected branches
                                        for (int j = 0; j <= ii - i; j++)
                                        {
                                            selBox.boxNode.Nodes.RemoveAt(i);
                                        }

                                        // adjust select
                                        if (ii >= selBox.boxNode.Nodes.Count)
                                        {
                                            selBox.Node1 = selBox.boxNode.Nodes[selBox.boxNode.Nodes.Count - 1];
                                            selBox.Node2 = selBox.boxNode.Nodes[selBox.boxNode.Nodes.Count - 1];
                                        }
                                        else
                                        {
                                            selBox.Node1 = selBox.boxNode.Nodes[i];
                                            selBox.Node2 = selBox.boxNode.Nodes[ii];
                                        }

                                        //Delete selections and selectSeq
                                        if (selBox.boxNode.Nodes.Count <= 1)
                                            if (selBox.boxNode.Nodes.Count <= 1)
                                            {
                                                SimpleTreeNode<Item> selSeqNode = selBox.boxNode;
                                                SimpleTreeNode<Item> temp = selSeqNode;

                                                for (int j = 0; j < selSeqNode.Nodes[0].Nodes.Count; j++)
                                                {
                                                    temp = selSeqNode.Parent.Nodes.Insert(selSeqNode.Index, new Item(selSeqNode.Nodes[0].Nodes[j].Data.type));
                                                    temp = RefTreeData(selSeqNode.Nodes[0].Nodes[j], temp);
                                                }

                                                selSeqNode.Parent.Nodes.RemoveAt(selSeqNode.Index);   //Tar bort selSeq från trädet

                                                selBox.boxNode = temp.Parent;
                                                selBox.Node1 = temp;
                                                selBox.Node2 = temp;
                                            }
                                    }
                                    else
                                    {
                                        // FormDelete offers the same choice. delAction 1 removes
                                        // the sequence and the item before it; delAction 2 removes
                                        // the sequence and the item after it. The selection moves
                                        // to the neighbour that stays.
                                        FormDelete delWin = new FormDelete();
                                        DialogResult dr = delWin.ShowDialog();
                                        if (dr == DialogResult.Cancel)
                                        {                                                                 //Cancel        
                                            break;
                                        }

                                        if (delWin.delAction == 1)
                                        {                                                       //Delete Top
                                            // The index of the sequence node in its parent is
                                            // saved before boxNode is replaced by that parent.
                                            i = selBox.boxNode.Index;
                                            selBox.Node1 = selBox.boxNode.Parent.Nodes[selBox.boxNode.Index + 1];
                                            selBox.Node2 = selBox.boxNode.Parent.Nodes[selBox.boxNode.Index + 1];
                                            selBox.boxNode = selBox.boxNode.Parent;
                                            selBox.boxNode.Nodes.RemoveAt(i);
                                            selBox.boxNode.Nodes.RemoveAt(i - 1);
                                        }

                                        if (delWin.delAction == 2)
                                        {                                                       //Delete Bottom
                                            i = selBox.boxNode.Index;
                                            selBox.Node1 = selBox.boxNode.Parent.Nodes[selBox.boxNode.Index - 1];
                                            selBox.Node2 = selBox.boxNode.Parent.Nodes[selBox.boxNode.Index - 1];
                                            selBox.boxNode = selBox.boxNode.Parent;
                                            selBox.boxNode.Nodes.RemoveAt(i);
                                            selBox.boxNode.Nodes.RemoveAt(i);
                                        }
                                    }
                                    break;

                            }
                            break;

                    }// slut switch för selbox
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(PelleRa.SFCEditor.Resources.Strings.NoItemSelected, PelleRa.SFCEditor.Resources.Strings.Delete, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Layout is recalculated from tree before the undo entry is added and the picture
                // is refreshed.
                RecalcDiagram(tree);        //Omritar diagrammet
                AddToUndo();
            }

            else
            {
                // A null boxNode changes nothing in the tree. Only the message and the refresh
                // below happen.
                System.Windows.Forms.MessageBox.Show(PelleRa.SFCEditor.Resources.Strings.NullItemType, PelleRa.SFCEditor.Resources.Strings.Delete, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            pictureBox1.Refresh();                                                  //Uppdaterar diagrammet

        }

        //-----------------------------------------------------------------------//
        //Event Handler för toolStripButtonCheck_Click (Kolla)
        //-----------------------------------------------------------------------//
        private void toolStripButtonCheck_Click(object sender, EventArgs e)
        {
            //Skickar med alla element i trädet till metoden check, för genomläsning av diagrammet
            check(tree);
            // Refreshes the picture after check has walked the whole tree.
            pictureBox1.Refresh();
        }


        //-----------------------------------------------------------------------//
        //Event Handler för toolStripButtonSave_Click (Spara som figur)
        //-----------------------------------------------------------------------//
        private void SaveFigure()
        {
                                                                                    //Ny bitmapp med samma bredd och höjd som rutan
            Bitmap bitmap = new Bitmap(pictureBox1.Size.Width, (pictureBox1.Size.Height));

            // DrawToBitmap renders pictureBox1 into a bitmap of the control's present width and
            // height. The image is taken before the dialog opens.
            pictureBox1.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));

            // The dialog defaults come from the project's FileLocation: its folder, and its file
            // name with a .png extension. For example, proj.cpd is offered as proj.png.
            CPD_Project cpd = this.MasterProject as CPD_Project;

            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();    //Spara som figur
            saveFileDialog.InitialDirectory = Path.GetDirectoryName(cpd.FileLocation);
            saveFileDialog.FileName = Path.ChangeExtension(cpd.FileLocation, ".png");
            saveFileDialog.Filter = "PNG files (*.png)|*.png|All files (*.*)|*.*";

            // The bitmap is written as PNG only when the dialog returns OK. On Cancel nothing is
            // saved.
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                bitmap.Save(saveFileDialog.FileName, ImageFormat.Png);
            }
        }
        /// <summary>
        /// The toolbar button only forwards to SaveFigure.
        /// </summary>
        private void toolStripButtonSaveFigure_Click(object sender, EventArgs e)
        {
            SaveFigure();
        }


        //-----------------------------------------------------------------------//
        //Event Handler för updateToolStrip (uppdaterar verktygslistan och rull)
        //-----------------------------------------------------------------------//
        private void updateToolStrip()
        {
            // Enables the toolbar buttons that the current selection allows. All
            // selection-dependent buttons are first switched off, then only those valid for the
            // pair of Node1 and Node2 types are switched on. Delete is enabled for the same pairs
            // that Delete_Click acts on. The scale text at the end is rewritten even when selBox
            // is null.
            if (selBox != null)
            {
                if (selBox.boxNode != null)
                {
                    itemType NodeType1 = selBox.Node1.Data.type;                                            //Fromelement
                    itemType NodeType2 = selBox.Node2.Data.type;                                            //Toelement

                    toolStripButtonStepTran.Enabled = false;            //Stäng av knappen igen           
                    toolStripButtonTranStep.Enabled = false;            //Stäng av knappen igen           
                    toolStripButtonSelectSeq.Enabled = false;           //Stäng av knappen igen
                    toolStripButtonSimultSeq.Enabled = false;           //Stäng av knappen igen
                    toolStripButtonJump.Enabled = false;                //Stäng av knappen igen
                    toolStripButtonMoveDn.Enabled = false;
                    toolStripButtonMoveUp.Enabled = false;
                    toolStripButtonExchange.Enabled = false;            //Stäng av knappen igen
                    toolStripButtonToLeft.Enabled = false;              //Stäng av knappen igen
                    toolStripButtonToRight.Enabled = false;             //Stäng av knappen igen
                    toolStripButtonDelete.Enabled = false;              //Stäng av knappen igen

                    // A Root start, and any end type without a case, leaves every button off after
                    // the reset above.
                    switch (NodeType1)
                    {
                        case itemType.Root:                             //Från: Root
                            break;

                        case itemType.Init:                             //Från: Init
                            // An Init-to-Init selection enables only the transition-step
                            // insertion.
                            switch (NodeType2)
                            {
                                case itemType.Init:                     //Till:  utan Init
                                    toolStripButtonTranStep.Enabled = true;
                                    break;

                                default:
                                    toolStripButtonTranStep.Enabled = false;
                                    break;
                            }
                            break;



                        case itemType.Step:                             //Från: Step                       
                        case itemType.SimultSeq:                        //Från: SimultSeq

                            switch (NodeType2)
                            {
                                case itemType.Jump:
                                    break;

                                // A single-type step range also allows Exchange. A range ending on
                                // a simultaneous sequence does not.
                                case itemType.Step:                     //Till:  Step or SimultSeq
                                    toolStripButtonStepTran.Enabled = true;
                                    toolStripButtonTranStep.Enabled = true;
                                    toolStripButtonSimultSeq.Enabled = true;
                                    toolStripButtonExchange.Enabled = true;
                                    break;

                                case itemType.SimultSeq:                //Till:  Step or SimultSeq
                                    toolStripButtonStepTran.Enabled = true;
                                    toolStripButtonTranStep.Enabled = true;
                                    toolStripButtonSimultSeq.Enabled = true;
                                    break;

                                // A range ending on a transition or selection sequence can be
                                // moved or deleted, matching the shifting removal in Delete_Click.
                                case (itemType.Tran):                   //Till:  Tran
                                case (itemType.SelectSeq):              //Till:  SelSeq

                                    toolStripButtonStepTran.Enabled = true;
                                    toolStripButtonMoveDn.Enabled = true;
                                    toolStripButtonMoveUp.Enabled = true;
                                    toolStripButtonDelete.Enabled = true;
                                    break;
                            }

                            break;

                        case (itemType.Tran):               //Från: Tran       
                        case (itemType.SelectSeq):          //Från: SelectSeq       

                            switch (NodeType2)
                            {
                                // A transition-to-step range can be moved or deleted, the mirror
                                // of the step-to-transition case.
                                case itemType.Step:         //Till: Step 
                                case itemType.SimultSeq:    //Till: SimultSeq 
                                    toolStripButtonTranStep.Enabled = true;
                                    toolStripButtonMoveDn.Enabled = true;
                                    toolStripButtonMoveUp.Enabled = true;
                                    toolStripButtonDelete.Enabled = true;
                                    break;

                                case itemType.Tran:             //Till: Tran                         
                                case itemType.SelectSeq:        //Till: SelectSeq 
                                    toolStripButtonStepTran.Enabled = true;
                                    toolStripButtonTranStep.Enabled = true;
                                    toolStripButtonSelectSeq.Enabled = true;

                                    //Flytta upp och ner
                                    if (selBox.Node1.Index > 0 && selBox.Node2.Index < selBox.boxNode.Nodes.Count - 1)
                                    {
                                        if (selBox.boxNode.Nodes[selBox.Node1.Index - 1].Data.type != itemType.Init && selBox.boxNode.Nodes[selBox.Node1.Index + 1].Data.type != itemType.Jump)
                                        {
                                            toolStripButtonExchange.Enabled = true;
                                        }
                                    }

                                    //Enter element to preselected previous positions
                                    if (selBox.Node2.Index < selBox.boxNode.Nodes.Count - 1)
                                    {
                                        toolStripButtonJump.Enabled = false;
                                    }
                                    else
                                    {
                                        toolStripButtonJump.Enabled = true;
                                    }
                                    break;

                            }

                            break;

                        case (itemType.Jump):
                            switch (NodeType2)
                            {
                                case (itemType.Jump):
                                    toolStripButtonStepTran.Enabled = true;
                                    // A jump directly under Init cannot be deleted, matching the
                                    // Init check in Delete_Click.
                                    if (selBox.boxNode.Data.type != itemType.Init)
                                    {
                                        toolStripButtonDelete.Enabled = true;
                                    }
                                    break;
                            }

                            break;

                        case (itemType.SelectSeqRung):
                            switch (NodeType2)
                            {
                                // Selected rungs of a selection sequence allow adding a branch,
                                // moving left or right, and delete.
                                case (itemType.SelectSeqRung):
                                    toolStripButtonSelectSeq.Enabled = true;
                                    toolStripButtonToLeft.Enabled = true;
                                    toolStripButtonToRight.Enabled = true;
                                    toolStripButtonDelete.Enabled = true;
                                    break;
                            }
                            break;

                        case (itemType.SimultSeqRung):
                            {
                                switch (NodeType2)
                                {
                                    case (itemType.SimultSeqRung):

                                        // Simultaneous rungs enable the same set, with the
                                        // simultaneous-sequence button in place of the selection
                                        // one.
                                        toolStripButtonSimultSeq.Enabled = true;
                                        toolStripButtonToLeft.Enabled = true;
                                        toolStripButtonToRight.Enabled = true;
                                        toolStripButtonDelete.Enabled = true;
                                        break;

                                }
                            }
                            break;

                        default:
                            // Any other start type shows its type name in a message box.
                            System.Windows.Forms.MessageBox.Show("Error: " + selBox.Node1.Data.type);
                            break;
                    }

                }
                else
                {
                    // With no container selected, the insertion, exchange, sideways-move and
                    // delete buttons are switched off. The move up and move down buttons are not
                    // changed here.
                    toolStripButtonStepTran.Enabled = false;            //Stäng av knappen igen           
                    toolStripButtonTranStep.Enabled = false;            //Stäng av knappen igen           
                    toolStripButtonSelectSeq.Enabled = false;           //Stäng av knappen igen
                    toolStripButtonSimultSeq.Enabled = false;           //Stäng av knappen igen
                    toolStripButtonJump.Enabled = false;                //Stäng av knappen igen
                    toolStripButtonExchange.Enabled = false;            //Stäng av knappen igen
                    toolStripButtonToLeft.Enabled = false;              //Stäng av knappen igen
                    toolStripButtonToRight.Enabled = false;             //Stäng av knappen igen
                    toolStripButtonDelete.Enabled = false;              //Stäng av knappen igen
                }
            }

            //Uppdaterar rullfältet i verktygslistan (skallning)
            toolStripComboBoxScale.Text = string.Format("{0} %", gdScale * 100);

        }

        /// <summary>
        /// Each scale item sets gdScale and shows it in the combo box as a percentage; for example,
        /// 1.25F gives "125 %". These handlers do not recalculate or refresh the diagram
        /// themselves.
        /// </summary>
        private void toolStripMenuItemScale200_Click(object sender, EventArgs e)
        {
            gdScale = 2.00F;
            toolStripComboBoxScale.Text = string.Format("{0} %", gdScale * 100);
        }

        private void toolStripMenuItemScale150_Click(object sender, EventArgs e)
        {
            // 1.50F shows as "150 %".
            gdScale = 1.50F;
            toolStripComboBoxScale.Text = string.Format("{0} %", gdScale * 100);
        }

        private void toolStripMenuItemScale125_Click(object sender, EventArgs e)
        {
            gdScale = 1.25F;
            toolStripComboBoxScale.Text = string.Format("{0} %", gdScale * 100);
        }

        private void toolStripMenuItemScale100_Click(object sender, EventArgs e)
        {
            gdScale = 1.00F;
            toolStripComboBoxScale.Text = string.Format("{0} %", gdScale * 100);
        }

        private void toolStripMenuItemScale75_Click(object sender, EventArgs e)
        {
            // 0.75F shows as "75 %".
            gdScale = 0.75F;
            toolStripComboBoxScale.Text = string.Format("{0} %", gdScale * 100);
        }

        private void toolStripMenuItemScale50_Click(object sender, EventArgs e)
        {
            // 0.50F is the smallest preset and shows as "50 %".
            gdScale = 0.50F;
            toolStripComboBoxScale.Text = string.Format("{0} %", gdScale * 100);
        }

        #endregion

    }

}
