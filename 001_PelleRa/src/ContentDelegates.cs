/*
 * Callback signatures: one receives the changed object, the other receives nothing.
 */
using System.Windows.Forms;

namespace PelleRa
{
    public delegate void ContentChanged(PelleRa.CPD_Objects.CPD_Objs Chg_obj);
    public delegate void EmptyNotifcation();
}
