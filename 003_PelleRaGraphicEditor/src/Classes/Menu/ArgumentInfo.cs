/*
 * Describes one function argument. Loader numbers EN 0, real arguments from 1, and a variadic last
 * argument int.MaxValue.
 */
using System;
namespace PelleRa.GraphicEditor.Classes.Menu
{
	[Serializable]
    public class ArgumentInfo
    {
        public int Number { get; set; }

        public String Name { get; set; }
        public BuildInTypeInfo Type { get; set; }
        public String Comment { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }
}
