/*
 * Tool window that edits a constant literal on the LD diagram. Each keystroke stores the text in
 * the constant, resizes it, then tokenizes the text as Structured Text to infer a built-in type.
 * When the inferred name resolves and matches a combo entry, that type is selected and the
 * constant marked valid; when no type can be inferred, the combo is cleared and locked and a range
 * error is shown beside the field. Picking a type by hand overrides the inferred one, and every
 * change redraws the active diagram.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.Public;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.LDEditor.Classes.Drawable;
using PelleRa.STComp05;

namespace PelleRa.LDEditor.Forms.ElementsProperties {
	public partial class FormPropertiesConstant : Form {
		#region Public fields
		#endregion
		#region Private fields

		private Constant _constant;
		private FormLDDiagram _parentForm;
        /// <summary>
        /// Created on the first edit and reused; its options are refreshed from the project's
        /// compiler settings before every tokenization.
        /// </summary>
        private STTokenizer _tokenizer = null;
		#endregion
		#region Methods

        /// <summary>
        /// Constructor of new istance of FormPropertiesConstant.
        /// </summary>
		public FormPropertiesConstant(Constant constant, FormLDDiagram parentForm) {
			InitializeComponent();
            this.DesktopLocation = new Point(Cursor.Position.X, Cursor.Position.Y);
			this.KeyDown += new KeyEventHandler(FormPropertiesVariable_KeyDown);
			_constant = constant;
			_parentForm = parentForm;
			_parentForm.Diagram.Types.ForEach(t => cmbType.Items.Add(t));
			cmbType.SelectedItem = _constant.Type;
			this.Text = Resources.Strings.ConstantProperties;
			// Setting the text raises TextChanged, so the type inferred from the stored value can
			// replace the selection made above.
			txtValue.Text = _constant.Value;
		}

		private void TxtValue_TextChanged(object sender, EventArgs e) {
			_constant.Value = txtValue.Text;
			Rectangle rectangle = _constant.Rectangle;
			_constant.Rectangle = _constant.PrepareRectangle();
			if (rectangle != _constant.Rectangle) {
				_parentForm.UpdateConnections(_constant);
			}

			// Without a main window implementing ICPDevAppMainWindow, the tokenizer runs with
			// options 0.
			ICPDevAppMainWindow master = _parentForm.MdiParent as ICPDevAppMainWindow;
			int tokenizerOptions = 0;
			if (master != null)
				tokenizerOptions = master.GetCompilerSettingForProject(1, _parentForm.MasterProject);

            if (_tokenizer == null)
				_tokenizer = new STTokenizer(tokenizerOptions);
			else
				_tokenizer.TokenizerOptions = tokenizerOptions;

			TokenList tokenList = _tokenizer.TokenizeSTStream(txtValue.Text.ToCharArray(), 0);
			// When AdjustToZeroItem returns false, the type selection and the error state are left
			// as they were.
			if (tokenList.AdjustToZeroItem()) {
				string type = tokenList.it.BuildInTypeName;
				// Short literal prefixes are mapped to the full names used in the type list, e.g.
				// a token whose type name is "T" is looked up as TIME.
				switch (type) {
					case "T": type = "TIME"; break;
					case "DT": type = "DATE_AND_TIME"; break;
					case "TOD": type = "TIME_OF_DAY"; break;
					case "D": type = "DATE"; break;
				}
				if (!String.IsNullOrEmpty(type)) {
					int line;
					STIdentifier it = 
						_parentForm.GlobalRoot.QueryGlobalNameType(type, out line);
					// If the name doesn't resolve, or no combo entry matches it
					// case-insensitively, the previous selection, validity and error text stay
					// unchanged.
					if (it != null) {
						for (int i = 0; i < cmbType.Items.Count; i++) {
							BuildInTypeInfo tInfo = (BuildInTypeInfo)cmbType.Items[i];
							if (string.Compare(tInfo.Name, type, StringComparison.CurrentCultureIgnoreCase) == 0) {
								cmbType.SelectedIndex = i; _constant.Type = new BuildInTypeInfo(cmbType.Items[i].ToString());
                                _constant.IsInvalid = false;
								cmbType.Enabled = true;
								errorProvider1.SetError(txtValue, string.Empty);
								break;
							}
						}
					}
				} else {
					// No type could be inferred: the constant is flagged invalid and the combo is
					// emptied and disabled, and a standard range error is reported through the
					// tokenizer so that the description of its newest error can be shown beside
					// the field.
					cmbType.Enabled = false;
					cmbType.SelectedIndex = -1;
					_constant.IsInvalid = true;
					_tokenizer.Errors.ReportStandardError(0, STStandardErrors.seRangeError, null);
					errorProvider1.SetError(txtValue, _tokenizer.Errors.Items[_tokenizer.Errors.Items.Count - 1].Description);
				}
            }
			RefreshDiagram();
		}

		private void CmbType_SelectedIndexChanged(object sender, EventArgs e) {
			// Skips the empty selection produced when an invalid literal sets SelectedIndex to -1.
			if (cmbType.SelectedItem != null) { _constant.Type = new BuildInTypeInfo(cmbType.SelectedItem.ToString()); RefreshDiagram(); }
		}

		private void FormPropertiesVariable_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Return) { this.Close(); }
		}

		private void RefreshDiagram() {
			FormLDDiagram diagram = PelleRaBridge.GetActiveFormWithLDDiagram();
			if (diagram != null) {
				diagram.Diagram.EditElement(_constant);
				diagram.RefreshDiagram();
			}
		}
		
		#endregion
		#region Properties
		#endregion
	}
}
