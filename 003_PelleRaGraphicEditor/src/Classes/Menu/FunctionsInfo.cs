/*
 * Gathers every version of one function name under a single menu entry. Versions and Groups are
 * created once in the constructor and can be filled but not replaced.
 */
using System;
using System.Collections.Generic;
namespace PelleRa.GraphicEditor.Classes.Menu
{
	[Serializable]
    public class FunctionsInfo : IMenuElement
    {
        public String Name { get; set; }
        public String FullName { get; set; }
        public String Comment { get; set; }
        public List<FunctionInfo> Versions { get; private set; }
        public List<String> Groups { get; private set; }
        public Boolean Hidden { get; set; }
        public FunctionsInfo()
        {
            this.Versions = new List<FunctionInfo>();
            this.Groups = new List<string>();
    }
}
}
