/*
 * Input pin that adds a default value and a negation flag.
 */
using System;
namespace PelleRa.GraphicEditor.Classes.Menu
{
	[Serializable]
    public class InputInfo : InputOutputInfo
    {
        public string DefaultValue { get; set; }
        public bool IsNegated { get; set; }
    }
}
