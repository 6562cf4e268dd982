/*
 * Shared base for block pins holding name, type and comment; ToString returns the name for
 * display.
 */
using System;
namespace PelleRa.GraphicEditor.Classes.Menu
{
	[Serializable]
    public abstract class InputOutputInfo : IMenuElement
    {
        public String Name { get; set; }
        public BuildInTypeInfo Type { get; set; }
        public String Comment { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }
}
