/*
 * Builds a property editor at run time from the fields table. For each row, it finds the named
 * public field of PouProperties by reflection, picks a control by that field's type, and puts the
 * label and the control in one row of tableLayoutPanel1. The load handler copies prop's current
 * values into the controls, and the OK handler writes them back through the same lookup, so prop
 * must be set before the form loads.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace PelleRa.SFCEditor.SubForms
{
    /// <summary>
    /// Edits the POU properties given in prop; the values reach prop only on OK.
    /// </summary>
    public partial class FormProperties : Form
    {
        public PouProperties prop;
        // edited fields of PouProperties and their labels; the editor of a row follows the field type
        private static readonly string[,] fields = {
            { "StepPrefix", "Step name prefix:" }, { "TranPrefix", "Transition name prefix:" }, { "JumpPrefix", "Jump name prefix:" },
            { "stepBoxSizeX", "Step width:" }, { "stepBoxSizeY", "Step height:" }, { "tranBoxSizeX", "Transition width:" }, { "tranBoxSizeY", "Transition height:" },
            { "actionQualSizeX", "Action qualifier width:" }, { "actionNameSizeX", "Action name width:" }, { "actionSizeY", "Action height:" },
            { "stepActionGap1", "Gap step - actions:" }, { "stepActionGap2", "Gap transition - text:" },
            { "normalStepColor", "Step colour:" }, { "activeStepColor", "Active step colour:" }, { "errorStepColor", "Step error colour:" },
            { "normalActionColor", "Action colour:" }, { "activeActionColor", "Active action colour:" }, { "errorActionColor", "Action error colour:" },
            { "showStepComment", "Show step comment:" }, { "showTranName", "Show transition name:" }, { "showTranComment", "Show transition comment:" },
            { "showJumpName", "Show jump name:" }, { "showPrintLine", "Show page borders:" }, { "ownLayout", "Keep own layout:" } };
        /// <summary>
        /// Holds one control per row of fields, so index i in both arrays always refers to the same
        /// field.
        /// </summary>
        private Control[] editors = new Control[fields.GetLength(0)];

        public FormProperties()
        {
            InitializeComponent();
            for (int i = 0; i < editors.Length; i++)
            {
                // A name in fields that is not a public field of PouProperties makes Field return
                // null, and reading FieldType then throws here in the constructor.
                Type t = Field(i).FieldType;
                if (t == typeof(Color))
                {
                    PictureBox box = new PictureBox { BorderStyle = BorderStyle.FixedSingle, Size = new Size(55, 20) };
                    box.Click += (s, e) =>
                    {
                        // The dialog opens on the colour currently shown; on Cancel the box keeps
                        // its old colour.
                        using (ColorDialog dlg = new ColorDialog { Color = box.BackColor })
                            if (dlg.ShowDialog() == DialogResult.OK)
                                box.BackColor = dlg.Color;
                    };
                    // A colour editor keeps its value in BackColor, which the load and OK handlers
                    // read and write.
                    editors[i] = box;
                }
                else if (t == typeof(bool))
                    editors[i] = new CheckBox { AutoSize = true };
                else if (t == typeof(int))
                    editors[i] = new NumericUpDown { Maximum = 10000, Size = new Size(70, 20) };
                else
                    editors[i] = new TextBox { Size = new Size(70, 20) };
                tableLayoutPanel1.Controls.Add(new Label { Text = fields[i, 1], AutoSize = true, Anchor = AnchorStyles.Left }, 0, i);
                tableLayoutPanel1.Controls.Add(editors[i], 1, i);
            }
        }

        private FieldInfo Field(int i)
        {
            return typeof(PouProperties).GetField(fields[i, 0]);
        }

        private void FormProperties_Load(object sender, EventArgs e)
        {
            for (int i = 0; i < editors.Length; i++)
            {
                object v = Field(i).GetValue(prop);
                // This branches on the runtime value, not the field type, so a null string field
                // falls to the last branch and the text box shows empty. Setting Value throws when
                // the int lies outside 0..10000, the NumericUpDown range set in the constructor.
                if (v is Color) editors[i].BackColor = (Color)v;
                else if (v is bool) ((CheckBox)editors[i]).Checked = (bool)v;
                else if (v is int) ((NumericUpDown)editors[i]).Value = (int)v;
                else editors[i].Text = (string)v;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < editors.Length; i++)
            {
                // The field type is read again here, so each cast matches the control the
                // constructor created for that row.
                Type t = Field(i).FieldType;
                if (t == typeof(Color)) Field(i).SetValue(prop, editors[i].BackColor);
                else if (t == typeof(bool)) Field(i).SetValue(prop, ((CheckBox)editors[i]).Checked);
                else if (t == typeof(int)) Field(i).SetValue(prop, (int)((NumericUpDown)editors[i]).Value);
                else Field(i).SetValue(prop, editors[i].Text);
            }
        }
    }
}
