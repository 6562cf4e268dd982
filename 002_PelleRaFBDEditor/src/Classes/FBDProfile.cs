/*
 * Keeps a line style for each data type of FBD diagrams and stores those styles in application
 * settings. Save flattens TypesStyles into one string of "type|rgb|dashed|width" entries joined by
 * ';'. Load clears the dictionary and rebuilds it from that string, or, when the setting is empty,
 * gives each type of the active form's diagram a black, solid, width-1 style. The analysis
 * algorithm is kept in settings as an int and converted to the enum on each read and write.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text;
using PelleRa.FBDEditor.Classes.Drawable;
using PelleRa.FBDEditor.Forms;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.ElementsAnalysis;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Interfaces;

namespace PelleRa.FBDEditor.Classes
{
    public class FBDProfile : IProfile
    {
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Reviewed")]
        public FBDProfile()
            : base()
        {
            this.TypesStyles = new Dictionary<BuildInTypeInfo, LineStyle>();
        }

        public Dictionary<BuildInTypeInfo, LineStyle> TypesStyles { get; private set; }

        public ElementsAnalysisAlgorithmEnum ElementsAnalysisAlgorithm
        {
            get
            {
                return (ElementsAnalysisAlgorithmEnum)Properties.Settings.Default.ElementsAnalysisAlgorithm;
            }

            set
            {
                Properties.Settings.Default.ElementsAnalysisAlgorithm = (int)value;
            }
        }

        public void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (var pair in TypesStyles)
            {
                // The four fields are written in the order Load reads them back by index.
                text.AppendFormat("{0}|{1}|{2}|{3};", pair.Key.ToString(), pair.Value.Color.ToRgbString(), pair.Value.IsDashed, pair.Value.Width);
            }

            // The trailing ';' is trimmed so that Split in Load gives no empty last entry, which
            // would have no array[1].
            Properties.Settings.Default.TypesColors = text.ToString().TrimEnd(new char[] { ';' });
            Properties.Settings.Default.Save();
        }

        public void Load()
        {
            var types = Properties.Settings.Default.TypesColors;
            this.TypesStyles.Clear();
            if (string.IsNullOrEmpty(types))
            {
                var form = PelleRaBridge.GetActiveFormWithFBDDiagram();
                // With no active form, the dictionary stays empty.
                if (form != null)
                {
                    form.Diagram.Types.ForEach((t) =>
                    {
                        this.TypesStyles.Add(new BuildInTypeInfo(t.Name), new LineStyle(Color.Black, false, 1));
                    });
                }

                return;
            }

            foreach (var dic in types.Split(new char[] { ';' }))
            {
                var array = dic.Split(new char[] { '|' });
                // Each entry needs four '|'-separated parts; the width is parsed as a 16-bit
                // integer.
                this.TypesStyles.Add(new BuildInTypeInfo(array[0]), new LineStyle(ColorHelper.FromRgbString(array[1]), System.Convert.ToBoolean(array[2]), System.Convert.ToInt16(array[3])));
            }
        }
    }
}
