/*
 * Dialog that CPTarget.Configure shows to switch statistics on or off; it loads its localized
 * title from the CPSimulation.Configuration resources and keeps the target it was opened for.
 */
using System.Data;
using System.Windows.Forms;
using System.Text;
using PelleRa.Public;
using CPSimulation;
using System.Resources;
using System.Reflection;

namespace CPSimulation
{
    public partial class Configuration : Form
    {
        ResourceManager LocRM;
        CPTarget Target;
        public Configuration(CPTarget target)
        {
            InitializeComponent();
            LocRM = new ResourceManager("CPSimulation.Configuration", Assembly.GetExecutingAssembly());
            this.Text = LocRM.GetString("CPSim32Configuration");

          
            Target=target;
        }

    }
}
