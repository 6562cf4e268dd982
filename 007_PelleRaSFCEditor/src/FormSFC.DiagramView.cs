/*! \file */   
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using PelleRa.Public;
using PelleRa.SFCEditor.SubForms;

namespace PelleRa.SFCEditor
{
    public partial class FormSFC : PelleRa.CPDIChild
    {
        /// <summary>
        /// Metoda rekurencyjna generujaca niestandarowe elementy rysunku diagramu.
        /// </summary>
        /// <param name="Node">Wezel drzewa zawierajacy element diagramu jezyka SFC.</param>
        private void drawDiagram2(System.Drawing.Graphics gd, SimpleTreeNode<Item> Node)
        {
            // BoxX, BoxY and the box sizes come from the parent node, not from the child being
            // drawn; the branch-rung cases below draw their horizontal rails against this parent
            // box, so every rung of one branch shares the same top and bottom rail heights.
            int BoxX, BoxY, boxSizeX, boxSizeY;
            BoxX = Node.Data.posX;
            BoxY = Node.Data.posY;
            boxSizeX = Node.Data.sizeX;
            boxSizeY = Node.Data.sizeY;
            int j;


            // Example: with stepBoxSizeX 80 and stepActionGap1 20 the action column starts 100 px
            // to the right of the step's posX, and both the comment row and every action row use
            // this offset.
            int ActionPaddingX = propPOU.stepBoxSizeX + propPOU.stepActionGap1;                     //odstep x pierwszej linii akcji kroku
            int ActioningPaddingX = propPOU.stepBoxSizeX + propPOU.stepActionGap1 + propPOU.actionQualSizeX;
            // TransTextX is half the length of the transition bar, which is centred on the
            // connector column; with stepBoxSizeX 80, half is 40 and TransTextX is 20, so the bar
            // spans from posX+20 to posX+60.
            int TransTextX = propPOU.stepBoxSizeX / 4;
            int TransTextY = propPOU.stepBoxSizeX / 4;
            int gap1x = propPOU.stepActionGap1;
            int actionqualx = propPOU.actionQualSizeX;
            int actionNameSizeX = propPOU.actionNameSizeX;
            // half is the x offset of the vertical connector line; steps, transitions, jumps and
            // rungs all draw their vertical lines at posX + half, so their lines meet in one
            // column.
            int half = propPOU.stepBoxSizeX / 2;
            // tTimeInMs is -1 when no elapsed time is known; it is declared outside the loop and
            // reset only when a step's X variable is valid, so it carries over between iterations
            // otherwise.
            int tTimeInMs = -1;

            // Only the direct children of Node are drawn in this pass; each child that has
            // children is recursed into at the end of its iteration, so the whole tree is painted
            // depth-first with a parent item drawn before its subtree.
            for (int i = 0; i < Node.Nodes.Count; i++)
            {
                Item childItem = Node.Nodes[i].Data;
                string tTime;
                switch (childItem.type)
                {
                    case itemType.Init:
                    case itemType.Step:

                        // In Simulation mode a step's colour comes from the live-watch variable
                        // named after the step in upper case plus ".X": nonzero means active
                        // (state 1), zero or null means inactive (state 0), and a missing,
                        // non-BOOL or invalid variable greys the step (state 2).
                        if (Mode == DiagramModeEnum.Simulation)
                        {
                            // Upper-casing the name makes the lookup key independent of how the
                            // step name was typed, e.g. step "Fill" is looked up as "FILL.X";
                            // stepVar is a shared field reused for each lookup.
                            stepVar = liveWatch.GetVariable2($"{childItem.name.ToUpper()}.X");
                            if (stepVar != null && stepVar.IsBOOL() && stepVar.Valid)
                            {
                                tTimeInMs = -1;
                                // The value text is read with int.Parse, so it is expected to be
                                // integer text such as "0" or "1".
                                if (((stepVar.Value != null) && (int.Parse(stepVar.Value) != 0)))
                                {
                                    //aktywny
                                    childItem.step.state = 1;
                                    stepBrush = activeStepBrush;
                                    // For an active step the ".T" variable of the same step is
                                    // read as the elapsed time in milliseconds; if it is missing
                                    // or invalid, tTimeInMs keeps the -1 set above and no time is
                                    // printed.
                                    stepVar = liveWatch.GetVariable2($"{childItem.name.ToUpper()}.T");
                                    if (stepVar != null && stepVar.Value != null && stepVar.Valid)
                                    {
                                        tTimeInMs = int.Parse(stepVar.Value); //zczytanie wartości licznika T#
                                    }
                                }
                                else
                                {
                                    //nieaktywny
                                    childItem.step.state = 0;
                                    stepBrush = normalStepBrush;
                                }
                            }
                            else
                            {
                                //wyszarzenie - variable not populated
                                childItem.step.state = 2;
                                stepBrush = greyStepBrush;
                            }
                        }
                        else
                        {
                            // Outside Simulation every step is stored as state 0 and drawn with
                            // the normal brush, so colours left over from a simulation run are
                            // cleared on the next repaint.
                            childItem.step.state = 0;
                            stepBrush = normalStepBrush;
                        }

                        // The step box is drawn 1 px inside the item's origin and 2 px narrower
                        // and shorter than stepBoxSizeX/stepBoxSizeY, leaving a 1 px margin on
                        // every side.
                        gd.FillRectangle(stepBrush, childItem.posX + 1, childItem.posY + 1, propPOU.stepBoxSizeX - 2, propPOU.stepBoxSizeY - 2);
                        gd.DrawRectangle(blackPen1, childItem.posX + 1, childItem.posY + 1, propPOU.stepBoxSizeX - 2, propPOU.stepBoxSizeY - 2);
                        // Initial steps get a second outline 2 px further inside the first one,
                        // which gives them a double border.
                        if (childItem.type == itemType.Init)
                        {
                            gd.DrawRectangle(blackPen1, childItem.posX + 3, childItem.posY + 3, propPOU.stepBoxSizeX - 6, propPOU.stepBoxSizeY - 6);
                        }
                        // A short horizontal stub at 10 px below the step's top runs from the
                        // box's right edge across the stepActionGap1 gap to where the action
                        // column begins.
                        gd.DrawLine(blackPen1, childItem.posX + propPOU.stepBoxSizeX - 1, childItem.posY + 10, childItem.posX + propPOU.stepBoxSizeX + propPOU.stepActionGap1, childItem.posY + 10);
                        // The connector runs from the bottom of the step box down to posY + sizeY,
                        // the item's full height, which can exceed the box height when the step
                        // has several action rows.
                        gd.DrawLine(blackPen1, childItem.posX + half, childItem.posY + propPOU.stepBoxSizeY, childItem.posX + half, childItem.posY + childItem.sizeY);
                        gd.DrawString(childItem.name, font, blackBrush, new RectangleF(childItem.posX + 3, childItem.posY + 2, propPOU.stepBoxSizeX - 4, 20), drawFormat);
                        // The elapsed time is only printed for an active step in simulation; the
                        // text is seconds with one decimal, e.g. 1500 ms gives "T#1.5s", and it is
                        // placed 22 px above the bottom of the box.
                        if ((Mode == DiagramModeEnum.Simulation) && (childItem.step.state == 1))
                        {
                            tTime = string.Format("T#{0:F1}s", tTimeInMs / 1000.0);
                            //wyświetlenie aktualnego czasu trwania akcji
                            if (tTimeInMs >= 0) 
                                gd.DrawString(tTime, font, blackBrush, new RectangleF(childItem.posX + 3, childItem.posY + propPOU.stepBoxSizeY - 22, propPOU.stepBoxSizeX - 4, 20), drawFormat);
                        }

                        // j1 shifts all action rows down by one row when the step comment takes
                        // the first row of the action column.
                        int j1 = 0;
                        // The step comment is drawn in green inside a gray frame that spans both
                        // the qualifier and the name columns, at the same place the first action
                        // row would use.
                        if (propPOU.showStepComment)
                        {
                            gd.DrawRectangle(grayPen1, childItem.posX + ActionPaddingX, childItem.posY + 1, propPOU.actionQualSizeX + propPOU.actionNameSizeX, propPOU.actionSizeY - 2);
                            gd.DrawString(childItem.step.comment, font, greenBrush, new RectangleF(childItem.posX + ActionPaddingX + 2, childItem.posY, propPOU.actionQualSizeX + propPOU.actionNameSizeX - 4, propPOU.actionSizeY), drawFormat);
                            j1 = 1;
                        }
                        // A step with no action list leaves the switch here; the recursion check
                        // after the switch still runs for it.
                        if (childItem.step.actions == null) break;
                        // Each action row sits at posY + (j + j1) * actionSizeY; e.g. with
                        // actionSizeY 20 and the comment shown, action 0 is drawn at +20 and
                        // action 1 at +40.
                        for (j = 0; j < childItem.step.actions.Count; j++)
                        {
                            // In simulation an action's colour comes from "<ACTION>.A" in upper
                            // case: nonzero is active, zero or null is normal, and a missing,
                            // non-BOOL or invalid variable uses the grey step brush with state 2.
                            if (Mode == DiagramModeEnum.Simulation)
                            {
                                stepVar = liveWatch.GetVariable2($"{childItem.step.actions[j].name.ToUpper()}.A");
                                if (stepVar != null && stepVar.IsBOOL() && stepVar.Valid)
                                {
                                    if (((stepVar.Value != null) && (int.Parse(stepVar.Value) != 0)))
                                    {
                                        childItem.step.actions[j].state = 1;
                                        actionBrush = activeActionBrush;
                                    }
                                    else
                                    {
                                        childItem.step.actions[j].state = 0;
                                        actionBrush = normalActionBrush;
                                    }
                                }
                                else
                                {
                                    childItem.step.actions[j].state = 2;
                                    actionBrush = greyStepBrush;
                                }

                                // The ".ERR" variable is checked after ".A"; a nonzero value
                                // overrides whatever ".A" chose, using the error brush and storing
                                // state 1.
                                stepVarTemp = liveWatch.GetVariable2($"{childItem.step.actions[j].name.ToUpper()}.ERR");
                                if (stepVarTemp != null && stepVarTemp.Value != null && stepVarTemp.Valid &&
                                    stepVarTemp.Value != null && (int.Parse(stepVarTemp.Value) != 0))
                                {
                                        childItem.step.actions[j].state = 1;
                                        actionBrush = errorActionBrush;
                                }                                
                            }
                            else
                            {
                                childItem.step.actions[j].state = 0;
                                actionBrush = normalActionBrush;
                            }

                            // The qualifier cell is always filled with the normal action brush;
                            // only the name cell filled below uses actionBrush, so simulation
                            // colours appear on the action name alone.
                            gd.FillRectangle(normalActionBrush, childItem.posX + ActionPaddingX, childItem.posY + (j + j1) * propPOU.actionSizeY + 1, propPOU.actionQualSizeX, propPOU.actionSizeY - 2);
                            gd.DrawRectangle(grayPen1, childItem.posX + ActionPaddingX, childItem.posY + (j + j1) * propPOU.actionSizeY + 1, propPOU.actionQualSizeX, propPOU.actionSizeY - 2);
                            gd.FillRectangle(actionBrush, childItem.posX + ActionPaddingX + propPOU.actionQualSizeX, childItem.posY + (j + j1) * propPOU.actionSizeY + 1, propPOU.actionNameSizeX, propPOU.actionSizeY - 2);
                            gd.DrawRectangle(grayPen1, childItem.posX + ActionPaddingX + propPOU.actionQualSizeX, childItem.posY + (j + j1) * propPOU.actionSizeY + 1, propPOU.actionNameSizeX, propPOU.actionSizeY - 2);
                            // qualText is indexed directly by the action's qual number, so qual
                            // has to be a valid index into it.
                            string temp = qualText[childItem.step.actions[j].qual];
                            // For qual values 3, 4, 6, 7 and 8 the action's qTime is appended
                            // after a space, so the qualifier cell shows both the qualifier text
                            // and the time.
                            switch (childItem.step.actions[j].qual)
                            {
                                case 3:
                                case 4:
                                case 6:
                                case 7:
                                case 8:
                                    temp += " " + childItem.step.actions[j].qTime;
                                    break;
                            }
                            gd.DrawString(temp, font, blackBrush, new RectangleF(childItem.posX + ActionPaddingX + 2, childItem.posY + (j + j1) * propPOU.actionSizeY, propPOU.actionQualSizeX - 4, propPOU.actionSizeY), drawFormat);
                            gd.DrawString(childItem.step.actions[j].name, font, blackBrush, new RectangleF(childItem.posX + ActionPaddingX + propPOU.actionQualSizeX + 2, childItem.posY + (j + j1) * propPOU.actionSizeY, propPOU.actionNameSizeX - 4, propPOU.actionSizeY), drawFormat);
                        }
                        break;
                    // A transition is a vertical line through the item's full height crossed at
                    // mid-height by a horizontal bar drawn with blackPen2.
                    case itemType.Tran:
                        gd.DrawLine(blackPen1, childItem.posX + half, childItem.posY, childItem.posX + half, childItem.posY + childItem.sizeY);
                        gd.DrawLine(blackPen2, childItem.posX + half - TransTextX, childItem.posY + childItem.sizeY / 2, childItem.posX + half + TransTextX, childItem.posY + childItem.sizeY / 2);
                        // The label combines name and comment according to the POU options: " / "
                        // separates them only when the name is shown and the comment is not empty;
                        // with the name hidden the comment appears alone.
                        string tranCom = "";
                        if (propPOU.showTranName)
                        {
                            tranCom += childItem.name;
                        }
                        if (propPOU.showTranComment)
                        {
                            if (propPOU.showTranName && childItem.tran.comment != "")
                            {
                                tranCom += $" / {childItem.tran.comment}";
                            }
                            else
                            {
                                tranCom += $"{childItem.tran.comment}";
                            }

                        }

                        // lu is the width left for text to the right of the bar; e.g. sizeX 200,
                        // half 40, TransTextX 20 and stepActionGap2 10 give 130 px.
                        int lu = childItem.sizeX - (half + TransTextX + propPOU.stepActionGap2);
                        // The label goes in a row ending just above the bar's mid-height (17 px
                        // up) and the transition expression in the row starting at mid-height, so
                        // the two sit on either side of the bar.
                        gd.DrawString(tranCom, font, blackBrush, new RectangleF(childItem.posX + half + TransTextX + 2, childItem.posY + childItem.sizeY / 2 - 17, lu, propPOU.actionSizeY), drawFormat);
                        gd.DrawString(childItem.tran.expr, font, blackBrush, new RectangleF(childItem.posX + half + TransTextX + 2, childItem.posY + childItem.sizeY / 2, lu, propPOU.actionSizeY), drawFormat);
                        break;
                    // The jump colour comes from the stored jump.state (0 normal, 1 active, 2
                    // error); this method never sets it, and any other value leaves jumpBrush as
                    // it was from an earlier item.
                    case itemType.Jump:
                        switch (childItem.jump.state)
                        {
                            case 0:
                                //normal
                                jumpBrush = normalStepBrush;
                                break;
                            case 1:
                                //aktywny
                                jumpBrush = activeStepBrush;
                                break;
                            case 2:
                                //error
                                jumpBrush = errorStepBrush;    
                                break;

                        }
                        // The triangle is 20 px wide and 10 px tall, centred on the connector
                        // column with its flat edge at the item's mid-height and its point
                        // downwards.
                        Point[] sTriangle = new[] {
                            new Point(childItem.posX + half - 10, childItem.posY + childItem.sizeY / 2),
                            new Point(childItem.posX + half + 10, childItem.posY + childItem.sizeY / 2),
                            new Point(childItem.posX + half, childItem.posY + childItem.sizeY / 2 + 10)
                        };
                        gd.FillPolygon(jumpBrush, sTriangle);
                        gd.DrawPolygon(blackPen1, sTriangle);
                        // The connector runs only from the item's top to the triangle's flat edge;
                        // nothing is drawn below the jump.
                        gd.DrawLine(blackPen1, childItem.posX + half, childItem.posY, childItem.posX + half, childItem.posY + childItem.sizeY / 2);
                        lu = childItem.sizeX - (half + TransTextX + propPOU.stepActionGap2);
                        if (propPOU.showJumpName)
                        {
                            // The jump name is placed 22 px right of the connector near the item's
                            // top, clear of the triangle; the target step name from nextStep is
                            // drawn at mid-height.
                            gd.DrawString(childItem.name, font, blackBrush, new RectangleF(childItem.posX + half + 22, childItem.posY + 4,
                            lu, 20), drawFormat);
                        }
                        gd.DrawString(childItem.jump.nextStep, font, blackBrush, new RectangleF(childItem.posX + half + TransTextX + 2, childItem.posY + childItem.sizeY / 2, lu, propPOU.actionSizeY), drawFormat);
                        break;
                    // The selection-branch container itself draws only 10 px stubs at its top and
                    // bottom; the horizontal rails are drawn by each of its rungs.
                    case itemType.SelectSeq:
                        gd.DrawLine(blackPen1, childItem.posX + half, childItem.posY, childItem.posX + half, childItem.posY + 10);
                        gd.DrawLine(blackPen1, childItem.posX + half, childItem.posY + childItem.sizeY - 10, childItem.posX + half, childItem.posY + childItem.sizeY);
                        break;
                    // Each rung draws a vertical line from 5 px below its own top up to BoxY+10
                    // and a single rail at BoxY+5 from the parent's connector column to its own,
                    // so the rightmost rung sets how far the rail reaches.
                    case itemType.SelectSeqRung:
                        gd.DrawLine(blackPen1, childItem.posX + half, childItem.posY + 5, childItem.posX + half, BoxY + 10);
                        gd.DrawLine(blackPen1, BoxX + half, BoxY + 5, childItem.posX + half, BoxY + 5);
                        // The rung's last child is read by index Count - 1, so a rung is expected
                        // to have at least one child; when that last child is a Jump, no bottom
                        // rail segment and no closing line are drawn for this rung.
                        if (Node.Nodes[i].Nodes[Node.Nodes[i].Nodes.Count - 1].Data.type != itemType.Jump)
                        {
                            gd.DrawLine(blackPen1, BoxX + half, BoxY + boxSizeY - 5, childItem.posX + half, BoxY + boxSizeY - 5);
                            Item nn = Node.Nodes[i].Nodes[Node.Nodes[i].Nodes.Count - 1].Data;
                            // y1 is the bottom of the rung's last child; the closing line runs
                            // from there down to the bottom rail at BoxY + boxSizeY - 5.
                            int y1 = nn.posY + nn.sizeY;
                            gd.DrawLine(blackPen1, childItem.posX + half, y1, childItem.posX + half, BoxY + boxSizeY - 5);
                        }
                        break;
                    case itemType.SimultSeq:
                        gd.DrawLine(blackPen1, childItem.posX + half, childItem.posY, childItem.posX + half, childItem.posY + 10);
                        gd.DrawLine(blackPen1, childItem.posX + half, childItem.posY + childItem.sizeY - 10, childItem.posX + half, childItem.posY + childItem.sizeY);
                        break;
                    // A simultaneous rung draws double rails, 4 and 6 px below the box top and 6
                    // and 4 px above its bottom, and unlike a selection rung always closes to the
                    // bottom even when its last child is a Jump.
                    case itemType.SimultSeqRung:
                        gd.DrawLine(blackPen1, childItem.posX + half, childItem.posY + 4, childItem.posX + half, BoxY + 10);
                        gd.DrawLine(blackPen1, BoxX + half, BoxY + 4, childItem.posX + half, BoxY + 4);
                        gd.DrawLine(blackPen1, BoxX + half, BoxY + 6, childItem.posX + half, BoxY + 6);
                        gd.DrawLine(blackPen1, BoxX + half, BoxY + boxSizeY - 6, childItem.posX + half, BoxY + boxSizeY - 6);
                        gd.DrawLine(blackPen1, BoxX + half, BoxY + boxSizeY - 4, childItem.posX + half, BoxY + boxSizeY - 4);
                        Item n = Node.Nodes[i].Nodes[Node.Nodes[i].Nodes.Count - 1].Data;
                        int y = n.posY + n.sizeY;
                        // The closing line ends at BoxY + boxSizeY - 5, between the two bottom
                        // rails.
                        gd.DrawLine(blackPen1, childItem.posX + half, y, childItem.posX + half, BoxY + boxSizeY - 5);
                        break;
                    // Root draws nothing of its own; its children are still drawn by the recursion
                    // below.
                    case itemType.Root:
                        break;
                    // An item of an unhandled type shows an error box on every call for every such
                    // item, and drawing then continues with the next child.
                    default:
                        MessageBox.Show(Resources.Strings.UnresolvedTypeOfItem, Resources.Strings.DrawDiagram, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
                // Recursing after the child is drawn lets its descendants paint over it.
                if (Node.Nodes[i].Nodes.Count > 0)
                    drawDiagram2(gd, Node.Nodes[i]);

            }
        }

        /// <summary>
        /// Each repaint resizes the picture box to fit the scaled diagram, draws optional
        /// page-break lines, draws the whole tree, overlays the selection frame and the action
        /// hint, then puts the scroll position back.
        /// </summary>
        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            int localmargin = 2;
            Point panelScrollCoord = panel1.AutoScrollPosition;
            // The scroll position is captured before the picture box is resized and written back
            // at the end of this handler.
            scrolX = panel1.AutoScrollPosition.X;
            scrolY = panel1.AutoScrollPosition.Y;

            // gd keeps the current PaintEventArgs; the print lines, selection frame and
            // drawDiagram2 all draw through the same Graphics with the transforms set below.
            gd = e;
            e.Graphics.TranslateTransform(localmargin / gdScale, localmargin / gdScale);
            e.Graphics.ScaleTransform(gdScale, gdScale);

            // The picture box size is the root's sizeX/sizeY times gdScale plus the margin on both
            // sides and 1 px; e.g. sizeX 400 at scale 1.5 gives 600 + 4 + 1 = 605.
            pictureBox1.Width = (int)((tree.Data.sizeX) * gdScale + 2 * localmargin + 1);
            pictureBox1.Height = (int)((tree.Data.sizeY) * gdScale + 2 * localmargin + 1);


            if (propPOU.showPrintLine)
            {
                // Horizontal page-break lines are drawn every innerPrintArea.Height while below
                // the picture height; the vertical ones are drawn every innerPrintArea.Width but
                // only innerPrintArea.Height long.
                for (int j = 0; (j + 1) * innerPrintArea.Height < pictureBox1.Height; j++)
                    gd.Graphics.DrawLine(grayPen1, 0, (j + 1) * innerPrintArea.Height, innerPrintArea.Width, (j + 1) * innerPrintArea.Height);
                for (int i = 0; (i + 1) * innerPrintArea.Width < pictureBox1.Width; i++)
                    gd.Graphics.DrawLine(grayPen1, (i + 1) * innerPrintArea.Width, 0, (i + 1) * innerPrintArea.Width, innerPrintArea.Height);
            }

            // The diagram is drawn after the page-break lines, so it covers them where they
            // overlap.
            drawDiagram2(e.Graphics, tree);


            // The selection frame is drawn only when the selection has a container node whose
            // children it spans.
            if (selBox != null && selBox.boxNode != null)
            {
                // k and l are the indices of the first and last selected siblings inside boxNode;
                // n and m accumulate the frame's width and height.
                int BoxX, BoxY, k, l, n, m;
                BoxX = selBox.Node1.Data.posX;
                BoxY = selBox.Node1.Data.posY;
                k = selBox.Node1.Index;
                l = selBox.Node2.Index;
                n = 0;
                m = 0;
                // For vertically stacked siblings the frame is as wide as the widest and as tall
                // as their sum; otherwise it is the sum of widths by the tallest height, e.g.
                // 80x40 and 100x60 stacked give 100x100.
                if (selBox.boxNode.Data.moveVert)
                {
                    for (int o = k; o <= l; o++)
                    {
                        if (selBox.boxNode.Nodes[o].Data.sizeX > n)
                            n = selBox.boxNode.Nodes[o].Data.sizeX;
                        m += selBox.boxNode.Nodes[o].Data.sizeY;
                    }
                }
                else
                {
                    for (int o = k; o <= l; o++)
                    {
                        if (selBox.boxNode.Nodes[o].Data.sizeY > m)
                            m = selBox.boxNode.Nodes[o].Data.sizeY;
                        n += selBox.boxNode.Nodes[o].Data.sizeX;
                    }
                }
                // The frame is solid when both ends are the same branch container type and dotted
                // for any other range.
                if (selBox.Node1.Data.type == itemType.SelectSeq && selBox.Node2.Data.type == itemType.SelectSeq)
                {
                    gd.Graphics.DrawRectangle(blackPen1Solid, BoxX, BoxY, n, m);
                }
                else if (selBox.Node1.Data.type == itemType.SimultSeq && selBox.Node2.Data.type == itemType.SimultSeq)
                {
                    gd.Graphics.DrawRectangle(blackPen1Solid, BoxX, BoxY, n, m);
                }
                else
                {
                    gd.Graphics.DrawRectangle(blackPen1Dotted, BoxX, BoxY, n, m);
                }
            }

            // The action hint is drawn last so it lies on top of the diagram and the selection
            // frame.
            actionHint.Display(e.Graphics);
            // AutoScrollPosition reads back as negative offsets but is set with positive ones,
            // hence Math.Abs when restoring the saved values.
            panel1.AutoScrollPosition = new System.Drawing.Point(Math.Abs(scrolX), Math.Abs(scrolY));
            updateToolStrip();  // updating Paste function visibility in the ribbon toolbar
        }

        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            // Only Edit mode starts a selection: selBox.Begin finds the node under the pointer in
            // the tree, and the result is kept in SelectedNode1 for MouseUp to finish.
            if (Mode == DiagramModeEnum.Edit)
            {
                SelectedNode1 = selBox.Begin(tree, e.X, e.Y);
                toolStripStatusLabel1.Text = "x=" + e.X.ToString() + ", y=" + e.Y.ToString();
            }

        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            if (Mode == DiagramModeEnum.Edit)
            {

                // selBox.End completes the selection from the node found on MouseDown to the
                // release point.
                SelectedNode1 = selBox.End(SelectedNode1, e.X, e.Y);
                // The hint's visibility flips on every release, so a second release hides a hint
                // shown by the first; its position is computed from selBox.Node2.
                actionHint.state = !actionHint.state;
                actionHint.CalcCoord(e.X, e.Y, selBox.Node2, propPOU);
                // Refresh repaints at once so the new selection frame and hint are visible before
                // the status text changes.
                pictureBox1.Refresh();
                toolStripStatusLabel1.Text = "x=" + e.X.ToString() + ", y=" + e.Y.ToString();
            }
        }

        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            // Pointer moves are checked against the hint whenever it is visible, in any mode; when
            // Validation turns it off, a repaint erases it.
            if (actionHint.state == true)
            {
                actionHint.Validation(e.X, e.Y);
                if (actionHint.state == false)
                    pictureBox1.Refresh();
            }
            toolStripStatusLabel1.Text = "x=" + e.X.ToString() + ", y=" + e.Y.ToString();
        }

        private void pictureBox1_MouseClick(object sender, MouseEventArgs e)
        {
            if (Mode == DiagramModeEnum.Edit)
            {
                // The scroll position is saved before Focus and written back after it, so focusing
                // the picture box, which lets it receive Delete and F1, leaves the view where it
                // was.
                scrolX = panel1.AutoScrollPosition.X;
                scrolY = panel1.AutoScrollPosition.Y;
                pictureBox1.Focus();
                panel1.AutoScrollPosition = new System.Drawing.Point(Math.Abs(scrolX), Math.Abs(scrolY));
            }
        }

        private void pictureBox1_MouseDoubleClick(object sender, MouseEventArgs e)
        {

            // A double click opens the property dialog for selBox.Node1; item types other than
            // Init, Step, Tran and Jump open nothing but still trigger the recalculation and
            // scroll restore below.
            if (Mode == DiagramModeEnum.Edit)
            {
                scrolX = panel1.AutoScrollPosition.X;
                scrolY = panel1.AutoScrollPosition.Y;
                DialogResult test;
                switch (selBox.Node1.Data.type)
                {
                    case itemType.Init:
                    case itemType.Step:
                        // ActionsFromGridView2 runs before the dialog is filled, and extActions is
                        // then handed to the dialog as its actions list.
                        ActionsFromGridView2();
                        FormStepProp frmStep = new FormStepProp();
                        frmStep.step = selBox.Node1.Data.step;
                        frmStep.step.name = selBox.Node1.Data.name;
                        if (selBox.Node1.Data.type == itemType.Init) frmStep.initalStep = true;
                        frmStep.actions = extActions;
                        test = frmStep.ShowDialog();
                        // The step node's size is recalculated whether the dialog was confirmed or
                        // cancelled.
                        RecalculateNodeSize(selBox.Node1);
                        // On OK the name is copied back from the dialog and the step and all its
                        // actions return to state 0; an undo entry is recorded only when the
                        // dialog reports a change.
                        if (test == DialogResult.OK)
                        {
                            selBox.Node1.Data.name = frmStep.step.name;
                            selBox.Node1.Data.step.state = 0;
                            for (int i = 0; i < selBox.Node1.Data.step.actions.Count; i++)
                                selBox.Node1.Data.step.actions[i].state = 0;
                            RecalcDiagram(tree);
                            if (frmStep.changeFlag)
                                AddToUndo();
                        }
                        break;
                    case itemType.Tran:

                        FormTranProp frm = new FormTranProp(); //form of the edited transition
                        frm.tran = selBox.Node1.Data.tran;
                        frm.tran.name = selBox.Node1.Data.name; //store the name of the transition so may show it on the diagram
                        test = frm.ShowDialog();
                        // On OK the transition name is copied back and sizes are recalculated from
                        // the root, with an undo entry only if the dialog reports a change.
                        if (test == DialogResult.OK)
                        {
                            selBox.Node1.Data.name = frm.tran.name;
                            RecalculateNodeSize(tree);
                            if (frm.changeFlag)
                                AddToUndo();
                        }
                        break;
                    case itemType.Jump:
                        FormJumpProp frmJump = new FormJumpProp();
                        frmJump.jump = selBox.Node1.Data.jump;
                        frmJump.jump.name = selBox.Node1.Data.name;
                        test = frmJump.ShowDialog();
                        // On OK the jump name is copied back, its state is reset to 0 and sizes
                        // are recalculated from the root; changeFlag decides the undo entry.
                        if (test == DialogResult.OK)
                        {
                            selBox.Node1.Data.name = frmJump.jump.name;
                            selBox.Node1.Data.jump.state = 0;
                            RecalculateNodeSize(tree);
                            if (frmJump.changeFlag)
                                AddToUndo();
                        }
                        break;

                }
                // The diagram is recalculated for every item type and dialog result, then the
                // scroll position saved at the start is restored.
                RecalcDiagram(tree);
                panel1.AutoScrollPosition = new System.Drawing.Point(Math.Abs(scrolX), Math.Abs(scrolY));
            }
        }
        private void pictureBox1_Click(object sender, EventArgs e)
        {
        }


        #region Menu Generuj

        /// <summary>
        /// CodeGen turns the tree into text (out_st) and fills the mr field; the text is shown in a
        /// modal code window titled "Output code".
        /// </summary>
        private void generateCodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string out_st;
            CodeGen(tree, out out_st, out mr);

            using (PelleRa.TreeItems.CPD_AnySTForm frm = new PelleRa.TreeItems.CPD_AnySTForm())
            {

                frm.STCodeDeclare.ReadOnly = PelleRa.TreeItems.CPD_AnySTFormControl.CodeWinReadOnlyEnum.roeReadOnly;
                frm.STCodeDeclare.ShowText = out_st;

                // ReadOnly is set again inside the Shown handler, after the window appears, as
                // well as before ShowDialog.
                frm.Shown += (block_sender, block_args) =>
                {
                    PelleRa.TreeItems.CPD_AnySTForm f = (PelleRa.TreeItems.CPD_AnySTForm)block_sender;
                    f.STCodeDeclare.ReadOnly = PelleRa.TreeItems.CPD_AnySTFormControl.CodeWinReadOnlyEnum.roeReadOnly;
                    f.Text = "Output code";
                };

                frm.ShowDialog();
            }
        }

        private void okno_Shown(object sender, EventArgs e)
        {
            // Sets the okno control to read-only when it is shown.
            okno.ReadOnly = true;
        }
        #endregion

        #region Przyciski
        /// <summary>
        /// Clones the siblings from selBox.Node1.Index to selBox.Node2.Index inclusive into
        /// copyClone and, for a cut, removes them from boxNode; Node1 is expected to come no later
        /// than Node2, e.g. indices 2 to 4 give three items.
        /// </summary>
        private SimpleTreeNode<Item> cutCopyNodes(SimpleTreeNode<Item> copyClone, bool isCut)
        {
            int SelIndexFromX, SelIndexToX; //indeksy pozycji dodawania lub nadpisywania
            SelIndexFromX = selBox.Node1.Index;
            SelIndexToX = selBox.Node2.Index;
            for (int i = 0; i <= SelIndexToX - SelIndexFromX; i++)
            {
                // A placeholder of the same type is added first, then replaced by the node
                // CloneTreeData returns, so copyClone keeps the source order.
                copyClone.Nodes.Add(new Item(selBox.boxNode.Nodes[SelIndexFromX + i].Data.type));
                copyClone.Nodes[i] = CloneTreeData(selBox.boxNode.Nodes[SelIndexFromX + i], copyClone.Nodes[i]);
            }

            if (isCut)
            {
                // Removal always uses SelIndexFromX because each RemoveAt shifts the following
                // items left; for indices 2 to 4, RemoveAt(2) runs three times.
                for (int i = 0; i <= (SelIndexToX - SelIndexFromX); i++)
                {
                    selBox.boxNode.Nodes.RemoveAt(SelIndexFromX);
                }
                // The selection moves to the item in front of the cut range, or to the first
                // remaining item when the range started at index 0.
                selBox.Node1 = selBox.boxNode.Nodes[Math.Max(SelIndexFromX - 1, 0)];
                selBox.Node2 = selBox.boxNode.Nodes[Math.Max(SelIndexFromX - 1, 0)];
            }
            return copyClone;
        } 

        private void pictureBox1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Delete reuses the Delete button's handler with null arguments; F1 opens a new
            // non-modal help window on each press.
            if (e.KeyCode == Keys.Delete)
            {
                Delete_Click(null, null);
            }
            if (e.KeyCode == Keys.F1)
            {
                FormSfcHelp frmHelp = new FormSfcHelp();
                frmHelp.file = "SFC_help.htm";
                frmHelp.Show();
            }
        }


        /// <summary>
        /// Pasting inserts clones of every item in copyClone in front of selBox.Node1, but only
        /// when the first copied item has the same type as Node1; a type mismatch beeps, an empty
        /// clipboard beeps and shows a message, and any exception is reported as an unavailable
        /// operation.
        /// </summary>
        private void WykonajWklejanie()
        {

            try
            {

                if (copyClone.Nodes.Count > 0)
                {
                    if (selBox.Node1.Data.type == copyClone.Nodes[0].Data.type)
                    {
                        int SelIndexFromX, SelIndexToX; //indeksy pozycji dodawania lub nadpisywania
                        SelIndexFromX = selBox.Node1.Index;
                        SelIndexToX = selBox.Node2.Index;
                        for (int i = 0; i < copyClone.Nodes.Count; i++)
                        {
                            // Each item is inserted at SelIndexFromX + i, keeping the copied order
                            // and pushing Node1 and its followers right; the inserted node is
                            // passed to CloneTreeData as the target.
                            selBox.boxNode.Nodes.Insert(SelIndexFromX + i, new Item(copyClone.Nodes[i].Data.type));
                            CloneTreeData(copyClone.Nodes[i], selBox.boxNode.Nodes[SelIndexFromX + i]);
                        }

                        // Node1 becomes the first pasted item and Node2 whatever now sits at the
                        // old Node2 index; e.g. selection 2 to 3 with two items pasted leaves the
                        // selection on the two pasted items.
                        selBox.Node1 = selBox.boxNode.Nodes[SelIndexFromX];
                        selBox.Node2 = selBox.boxNode.Nodes[SelIndexToX];

                        RecalcDiagram(tree);
                        pictureBox1.Refresh();
                        AddToUndo();
                    }
                    else
                    {
                        System.Media.SystemSounds.Beep.Play();
                    }
                }
                else
                {
                    System.Media.SystemSounds.Beep.Play();
                    MessageBox.Show(Resources.Strings.PasteUnavailable, Resources.Strings.Paste, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch
            {
                System.Media.SystemSounds.Beep.Play();
                MessageBox.Show(Resources.Strings.UnavailableOperation, Resources.Strings.Paste, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// bv true means cut and false means copy; four range shapes are accepted: Step or
        /// SimultSeq to Tran or SelectSeq, Tran or SelectSeq to Step or SimultSeq, rung to rung of
        /// a selection branch, and rung to rung of a simultaneous branch; anything else beeps.
        /// </summary>
        private void WykonajKopiowanieLubWycinanie(bool bv)
        {
            try
            {
                // Every valid range clears the clipboard first, so copyClone holds only the
                // latest copy.
                if ((selBox.Node1.Data.type == itemType.Step || selBox.Node1.Data.type == itemType.SimultSeq) && (selBox.Node2.Data.type == itemType.Tran || selBox.Node2.Data.type == itemType.SelectSeq))
                {
                    copyClone.Nodes.Clear();
                    cutCopyNodes(copyClone, bv);
                    RecalcDiagram(tree);
                    if (bv)
                    {
                        // Only a cut records an undo entry, since a copy leaves the diagram
                        // unchanged.
                        AddToUndo();
                    }
                    pictureBox1.Refresh();
                }
                else if ((selBox.Node1.Data.type == itemType.Tran || selBox.Node1.Data.type == itemType.SelectSeq) && (selBox.Node2.Data.type == itemType.Step || selBox.Node2.Data.type == itemType.SimultSeq))
                {
                    copyClone.Nodes.Clear();
                    cutCopyNodes(copyClone, bv);
                    RecalcDiagram(tree);
                    if (bv)
                        AddToUndo();
                    pictureBox1.Refresh();
                }
                else if ((selBox.Node1.Data.type == itemType.SelectSeqRung) && (selBox.Node2.Data.type == itemType.SelectSeqRung))
                {
                    copyClone.Nodes.Clear();
                    cutCopyNodes(copyClone, bv);
                    RecalcDiagram(tree);
                    if (bv)
                    {
                        AddToUndo();
                    }
                    pictureBox1.Refresh();
                }
                else if ((selBox.Node1.Data.type == itemType.SimultSeqRung) && (selBox.Node2.Data.type == itemType.SimultSeqRung))
                {
                    copyClone.Nodes.Clear();
                    cutCopyNodes(copyClone, bv);
                    RecalcDiagram(tree);
                    if (bv)
                        AddToUndo();
                    pictureBox1.Refresh();
                }
                else
                {
                    System.Media.SystemSounds.Beep.Play();
                }
            }
            catch
            {
                System.Media.SystemSounds.Beep.Play();
                MessageBox.Show(Resources.Strings.UnavailableOperation, Resources.Strings.CopyOrCut, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }


        #endregion

        #region Menu Symuluj
        /// <summary>
        /// Gets the project info from the MDI parent, reads its non-public instance field
        /// "fProjectArg" by reflection and calls GetAllFuncBlockInfo on it.
        /// </summary>
        private void AllFuncBlockInfo()
        {
            ICPDevAppMainWindow mdi = this.MdiParent as ICPDevAppMainWindow;
            ICPDev_CurrentProjectInfo cpi = mdi.GetProjectInfo(MasterProject);

            // InvokeMember with GetField reads a field by name; the as-cast gives null when the
            // field holds a value of another type.
            Type ArgTypeObj = cpi.GetType();

            //Wlasność "fProjectArg" czytana za pomocą refleksji
            STComp05.STParser.ParserArguments pargs =
                ArgTypeObj.InvokeMember("fProjectArg",
                System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, cpi, null) as STComp05.STParser.ParserArguments;

            pargs.GetAllFuncBlockInfo();

        }

        /// <summary>
        /// The project parser comes from the non-public field "fProjectParser" and the machine
        /// description from the public field "VMachineFileDescription" of MasterProject; the code
        /// is parsed once, the parse result goes out through resultInfo and the success flag is
        /// returned.
        /// </summary>
        private bool CompileSinglePOU(string code, out STComp05.STParser.ParserArguments resultInfo)
        {
            ICPDevAppMainWindow mdi = this.MdiParent as ICPDevAppMainWindow;
            ICPDev_CurrentProjectInfo cpi = mdi.GetProjectInfo(MasterProject);


            Type ArgTypeObj = cpi.GetType();

            //Wlasność "fProjectParser" czytana za pomocą refleksji
            STComp05.STParser pjParser =
                ArgTypeObj.InvokeMember("fProjectParser",
                System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, cpi, null) as STComp05.STParser;

            //Wlasność "VMachineFileDescription" czytana za pomocą refleksji
            string vMachDescr =
                MasterProject.GetType().InvokeMember("VMachineFileDescription",
                System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public,
                null, MasterProject, null) as string;

            bool AllProcessedOK;
            resultInfo = pjParser.AutoParseSingleString(code, vMachDescr, out AllProcessedOK, "NazwaPlikuŹr");

            return AllProcessedOK;
        }

        /// <summary>
        /// Parses the code like CompileSinglePOU and returns the success flag, with the parser's
        /// error list handed back through resultStr.
        /// </summary>
        private bool buildCheck(string code, out List<STComp05.LocationInfo> resultStr)
        {
            ICPDevAppMainWindow mdi = this.MdiParent as ICPDevAppMainWindow;
            ICPDev_CurrentProjectInfo cpi = mdi.GetProjectInfo(MasterProject);


            Type ArgTypeObj = cpi.GetType();

            //Wlasność "fProjectArg" czytana za pomocą refleksji
            STComp05.STParser.ParserArguments pargs =
                 ArgTypeObj.InvokeMember("fProjectArg",
                 System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                 null, cpi, null) as STComp05.STParser.ParserArguments;

            STComp05.STParser pjParser =
                ArgTypeObj.InvokeMember("fProjectParser",
                System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, cpi, null) as STComp05.STParser;

            //Wlasność "VMachineFileDescription" czytana za pomocą refleksji
            string vMachDescr =
                MasterProject.GetType().InvokeMember("VMachineFileDescription",
                System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public,
                null, MasterProject, null) as string;


            bool AllProcessedOK;
            // pargs is replaced by the parse result here, so the errors returned below come from
            // this parse.
            pargs = pjParser.AutoParseSingleString(code, vMachDescr, out AllProcessedOK, "NazwaPlikuŹr");

            if (AllProcessedOK)
            {
                //More processing
                int intType;
                // On success the global type named INT is looked up; intType stays local to this
                // block.
                pargs.GlobalRoot.QueryGlobalNameType("INT", out intType); //Locate INT type
            }

            // The error list is returned whether or not parsing succeeded, so callers get it in
            // both cases.
            resultStr = pargs.Errors.Items;
            return AllProcessedOK;
        }


        /// <summary>
        /// Runs DiagramCheck on the node: a result above 0 reports fmess as an error, otherwise a
        /// structure-correct info message goes to the main window; true is returned in both cases.
        /// </summary>
        private bool check(SimpleTreeNode<Item> node)
        {
            string fmess, f0;
            int ret = DiagramCheck(node, out fmess, out f0);
            if (ret > 0)
            {
                ICPDevAppMainWindow mdiparent1 = this.MdiParent as ICPDevAppMainWindow;
                mdiparent1.ReportMessage(new PelleRa.Public.MessageNotifier(PelleRa.Public.MessageNotifier.mnType.Error, fmess));
            }
            else
            {
                ICPDevAppMainWindow mdiparent2 = this.MdiParent as ICPDevAppMainWindow;
                mdiparent2.ReportMessage(new PelleRa.Public.MessageNotifier(PelleRa.Public.MessageNotifier.mnType.Info, String.Format(Resources.Strings.StructureCorrect)));
            }
            bool b = true;
            return b;
        }


        /// <summary>
        /// msg is used as a format string with text as its argument, and the result is reported as
        /// a warning; nothing happens when the MDI parent is not an ICPDevAppMainWindow.
        /// </summary>
        protected void DisplayWarning(string msg, string text)
        {
            ICPDevAppMainWindow iAppMainWnd = this.MdiParent as ICPDevAppMainWindow;

            if (iAppMainWnd != null)
                iAppMainWnd.ReportMessage(new PelleRa.Public.MessageNotifier(PelleRa.Public.MessageNotifier.mnType.Warning, String.Format(msg, text)));
            
        }

        #endregion
    }
}
