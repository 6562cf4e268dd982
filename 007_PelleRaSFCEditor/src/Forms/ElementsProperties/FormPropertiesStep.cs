using System;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.Public;
using PelleRa.SFCEditor.Classes.Drawable;
using PelleRa.GraphicEditor.Classes.Diagram;

namespace PelleRa.SFCEditor.Forms.ElementsProperties
{
    /// <summary>
    /// Form with properties of step
    /// </summary>
    public partial class FormPropertiesStep : Form
    {
        /// <summary>
        /// Step which properties are edited with form
        /// </summary>
        private Step _step;

        /// <summary>
        /// Form with <see cref="Step"/> provided by <see cref="_step"/> on diagram
        /// </summary>
        private FormSFCDiagram _parentForm;

        /// <summary>
        /// Flag indicating whether <see cref="LstActions_SelectedIndexChanged(object, EventArgs)"/> shoud be ingored
        /// </summary>
        private bool _ignoreUpdates = false;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="step"><see cref="Step"/> provided by <paramref name="parentForm"/> on diagram</param>
        /// <param name="parentForm">Form with <paramref name="step"/> on diagram</param>
        public FormPropertiesStep(Step step, FormSFCDiagram parentForm)
        {
            InitializeComponent();
            // The dialog opens at the mouse pointer.
            DesktopLocation = new Point(Cursor.Position.X, Cursor.Position.Y);

            // These fields must be set before the assignments below. Setting txtName and
            // chbInitialStep fires their change handlers, which write the values back to _step and
            // refresh the diagram.
            this._step = step;
            this._parentForm = parentForm;

            // The title keeps the name the step had when the dialog opened.
            this.Text = String.Format(Resources.Strings.StepProperties, this._step.Name);
            this.txtName.Text = this._step.Name;
            this.chbInitialStep.Checked = this._step.IsInitialStep;

            // No action is selected after loading, so UpdateButtons disables the action controls.
            // The tab handler call then sets the height for the first page.
            LoadActions();
            UpdateButtons();
            TabControl_SelectedIndexChanged(this.tabControl, EventArgs.Empty);
        }

        /// <summary>
        /// Method related to the changes of the name, updates <see cref="Step"/> and redraws diagram
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void TxtName_TextChanged(object sender, EventArgs e)
        {
            // A new name can change the step's size. Connections are moved only if its rectangle
            // actually changed.
            this._step.Name = this.txtName.Text;
            Rectangle oldRec = this._step.Rectangle;
            this._step.Rectangle = this._step.PrepareRectangle();
            if (oldRec != _step.Rectangle)
            {
                this._parentForm.UpdateConnections(this._step);
            }
            RefreshDiagram();
        }

        /// <summary>
        /// Method related to the informing whether step is initial or not, updates <see cref="Step"/> and redraws diagram
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void ChbInitialStep_CheckedChanged(object sender, EventArgs e)
        {
            this._step.IsInitialStep = this.chbInitialStep.Checked;
            RefreshDiagram();
        }

        /// <summary>
        /// Method related to the click on the chosen buttons on keyboard
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void FormPropertiesBlock_KeyDown(object sender, KeyEventArgs e)
        {
            // Every edit is already applied to the step, so Escape and Return both just close the
            // form and nothing is reverted.
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Return)
            {
                Close();
            }
        }

        /// <summary>
        /// Method resizes window accordingly to page chosen
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Heights are fixed pixel values: 105 for the step page, and 246 with a 221 tab
            // control for the actions page.
            if (this.tabControl.SelectedIndex == 0)
            {
                this.Height = 105;
            }
            else
            {
                this.Height = 246;
                this.tabControl.Height = 221;
            }
        }

        /// <summary>
        /// Method related to the button Delete and StepAction deleting.
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void BtnActionDelete_Click(object sender, EventArgs e)
        {
            StepAction action = this.lstActions.SelectedItem as StepAction;

            if (action != null)
            {
                action.Delete();
            }

            LoadActions();
            // After a delete the first remaining action is selected, which also refreshes the
            // buttons through SelectedIndexChanged.
            if (this.lstActions.Items.Count > 0)
            {
                this.lstActions.SelectedIndex = 0;
            }
            else
            {
                // No action is selected here, so the TextChanged this fires renames nothing.
                this.txtActionName.Text = string.Empty;
            }
            RefreshDiagram();
        }

        /// <summary>
        /// Method related to the button Up and StepAction changing position.
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void BtnActionMoveUp_Click(object sender, EventArgs e)
        {
            StepAction action = this.lstActions.SelectedItem as StepAction;

            if (action != null)
            {
                action.MoveUp();
            }

            LoadActions();
            RefreshDiagram();
        }

        /// <summary>
        /// Method related to the button Down and StepAction changing position.
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void BtnActionMoveDown_Click(object sender, EventArgs e)
        {
            StepAction action = this.lstActions.SelectedItem as StepAction;

            if (action != null)
            {
                action.MoveDown();
            }

            LoadActions();
            RefreshDiagram();
        }

        /// <summary>
        /// Method related to the button Add ST...
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void BtnActionAddST_Click(object sender, EventArgs e)
        {
            AddAction(SupportedLanguage.ST);
        }

        /// <summary>
        /// Method related to the button Add IL...
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void BtnActionAddIL_Click(object sender, EventArgs e)
        {
            AddAction(SupportedLanguage.IL);
        }

        /// <summary>
        /// Method related to the button Add FBD...
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void BtnActionAddFBD_Click(object sender, EventArgs e)
        {
            AddAction(SupportedLanguage.FBD);
        }

        /// <summary>
        /// Method related to the button Add LD...
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void BtnActionAddLD_Click(object sender, EventArgs e)
        {
            AddAction(SupportedLanguage.LD);
        }

        /// <summary>
        /// Method changing condition of buttons basing on chosen StepAction, setting right values in boxes
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void LstActions_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtons();

            StepAction action = this.lstActions.SelectedItem as StepAction;

            if (action != null)
            {
                // Stops RadActionType_CheckedChanged from writing the shown type back while the
                // controls are filled. TxtActionName_TextChanged does not check this flag.
                _ignoreUpdates = true;
                this.txtActionName.Text = action.Name;
                switch (action.ActionType)
                {
                    case StepActionTypeEnum.E:
                        this.radActionTypeEnter.Checked = true;
                        break;
                    case StepActionTypeEnum.I:
                        this.radActionTypeIn.Checked = true;
                        break;
                    case StepActionTypeEnum.L:
                        this.radActionTypeLeave.Checked = true;
                        break;
                }
                _ignoreUpdates = false;
            }
        }

        /// <summary>
        /// Method checks chosen StepAction and if the action is not null change it's name
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void TxtActionName_TextChanged(object sender, EventArgs e)
        {
            StepAction action = this.lstActions.SelectedItem as StepAction;

            if (action != null)
            {
                // A new name can change the step size. The list is reloaded so it shows the new
                // name, and then the same action is selected again.
                action.Name = ((TextBox)sender).Text;
                _step.Rectangle = _step.PrepareRectangle();
                LoadActions();
                this.lstActions.SelectedItem = action;
                RefreshDiagram();
            }
        }

        /// <summary>
        /// Method chooses and change type of slected StepAction.
        /// </summary>
        /// <param name="sender">Object that calls method</param>
        /// <param name="e">Parameters connected with event</param>
        private void RadActionType_CheckedChanged(object sender, EventArgs e)
        {
            StepAction action = this.lstActions.SelectedItem as StepAction;

            if (action != null && !_ignoreUpdates)
            {
                if (sender == this.radActionTypeEnter)
                {
                    action.ActionType = StepActionTypeEnum.E;
                }
                else if (sender == this.radActionTypeIn)
                {
                    action.ActionType = StepActionTypeEnum.I;
                }
                else if (sender == this.radActionTypeLeave)
                {
                    action.ActionType = StepActionTypeEnum.L;
                }
                // The rectangle is rebuilt in case the new type changes the step size, and the
                // list is reloaded before the action is selected again.
                _step.Rectangle = _step.PrepareRectangle();
                LoadActions();

                this.lstActions.SelectedItem = action;
                RefreshDiagram();
            }
        }        

        /// <summary>
        /// Method refreshes <see cref="Step"/> on diagram.
        /// </summary>
        private void RefreshDiagram()
        {
            // Refreshes whichever SFC diagram form is active, which is not necessarily
            // _parentForm. Does nothing when no such form is active.
            FormSFCDiagram formSFCDiagram = PelleRaBridge.GetActiveFormWithSFCDiagram();
            if (formSFCDiagram != null)
            {
                formSFCDiagram.Diagram.EditElement(this._step);
                formSFCDiagram.RefreshDiagram();
            }
        }

        /// <summary>
        /// Method which adds <see cref="StepAction"/> to <see cref="Step"/> in specified language
        /// </summary>
        /// <param name="language">Language in which action will be written</param>
        private void AddAction(SupportedLanguage language)
        {
            // New actions are always appended last with the default name "action". Nothing here
            // checks that names are unique.
            this._step.Actions.Add(new StepAction() { Name = "action", Language = language, Step = this._step});
            this._step.Rectangle = this._step.PrepareRectangle();
            // Connections are updated every time here, unlike in TxtName_TextChanged.
            this._parentForm.UpdateConnections(this._step);

            LoadActions();
            RefreshDiagram();
        }

        /// <summary>
        /// Method load all <see cref="StepAction"/> into <see cref="lstActions"/>
        /// </summary>
        private void LoadActions()
        {
            this.lstActions.Items.Clear();
            // The list holds the StepAction objects themselves, so SelectedItem can be cast back.
            // Reloading drops the selection.
            this._step.Actions.ForEach(a => this.lstActions.Items.Add(a));
        }

        /// <summary>
        /// Method update buttons in this form <see cref="FormPropertiesStep"/>
        /// </summary>
        private void UpdateButtons()
        {
            this.btnActionDelete.Enabled = this.lstActions.SelectedItem != null;
            // Move up is disabled for the first item and move down for the last. For example, with
            // three actions, index 2 gives 2 + 1 < 3, which is false.
            this.btnActionMoveUp.Enabled = this.lstActions.SelectedItem != null && this.lstActions.SelectedIndex > 0;
            this.btnActionMoveDown.Enabled = this.lstActions.SelectedItem != null && this.lstActions.Items.Count > 1 && this.lstActions.SelectedIndex + 1 < this.lstActions.Items.Count;
            this.txtActionName.Enabled = this.lstActions.SelectedItem != null;
            this.radActionTypeEnter.Enabled = this.radActionTypeIn.Enabled = this.radActionTypeLeave.Enabled = this.lstActions.SelectedItem != null;
        }
    }
}
