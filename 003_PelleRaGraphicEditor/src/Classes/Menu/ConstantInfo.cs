/*
 * Holds a named constant for the menu; ToString shows the Value rather than the Name.
 */
using System;
namespace PelleRa.GraphicEditor.Classes.Menu
{
	[Serializable]
    public class ConstantInfo : IMenuElement
    {
        public String Name { get; set; }
        public String Value { get; set; }
        public override string ToString()
        {
            return Value;
        }
    }
}
