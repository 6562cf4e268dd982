/*
 * Output pin with no members beyond the shared pin base.
 */
using System;
namespace PelleRa.GraphicEditor.Classes.Menu
{
	[Serializable]
    public class OutputInfo : InputOutputInfo
    {
    }
}
