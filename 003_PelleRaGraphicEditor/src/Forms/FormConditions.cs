/*
 * Edits a copy of the conditions in a list box; the caller's list is untouched until the form
 * closes with OK, when it is cleared and refilled in the list box's order. Add builds a condition
 * from the selected type and the expression text as typed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Resources;

namespace PelleRa.GraphicEditor.Forms
{
    /// <summary>
    /// Edits the diagram's pre- and post-conditions; OK writes them back to the list.
    /// </summary>
    public class FormConditions : Form
    {
        public FormConditions(List<Condition> conditions)
        {
            var list = new ListBox() { Location = new Point(12, 12), Size = new Size(360, 150) };
            // The values of ConditionTypeEnum are bound as the choices, and Add casts the selected
            // one back to that enum.
            var type = new ComboBox() { Location = new Point(12, 170), Width = 70, DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(ConditionTypeEnum)) };
            var expression = new TextBox() { Location = new Point(88, 170), Width = 284 };
            var add = new Button() { Text = "Add", Location = new Point(216, 198) };
            var remove = new Button() { Text = "Remove", Location = new Point(297, 198) };
            list.Items.AddRange(conditions.ToArray());
            add.Click += (s, e) => list.Items.Add(new Condition() { Type = (ConditionTypeEnum)type.SelectedItem, Expression = expression.Text });
            remove.Click += (s, e) => { if (list.SelectedIndex >= 0) list.Items.RemoveAt(list.SelectedIndex); };
            FormClosing += (s, e) =>
            {
                // Any close other than OK leaves the caller's list as it was, dropping every add
                // and remove.
                if (DialogResult != DialogResult.OK)
                    return;
                conditions.Clear();
                conditions.AddRange(list.Items.Cast<Condition>());
            };
            Text = Strings.Conditions;
            Controls.AddRange(new Control[] { list, type, expression, add, remove });
            DialogButtons.Add(this, 235, 384);
        }
    }
}
