/*
 * Describes a function block for the menu: its pins, group names, hidden flag and the flags copied
 * from the source block. The constructor creates the lists, and Groups can be filled but not
 * replaced from outside.
 */
using System;
using System.Collections.Generic;
namespace PelleRa.GraphicEditor.Classes.Menu
{
	[Serializable]
    public class BlockInfo : IMenuElement
    {
        public string Name { get; set; }
        /// <summary>
        /// Falls back to Name when the stored full name is null or empty.
        /// </summary>
        public string FullName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.fullName))
                    return this.fullName;
                return this.Name;
            }
            set { this.fullName = value; }
        }
        public string Comment { get; set; }
        public List<InputInfo> Inputs { get; set; }
        public List<OutputInfo> Outputs { get; set; }
        public List<String> Groups { get; private set; }
        public bool Hidden { get; set; }
        public int BlockFlags;
        public override string ToString()
        {
            return Name;
        }
        public BlockInfo()
        {
            this.Inputs = new List<InputInfo>();
            this.Outputs = new List<OutputInfo>();
            this.Groups = new List<string>();
        }

        private string fullName;

        /// <summary>
        /// Derives the pin style from the name alone. An empty name gives Unspecified, a name with
        /// no space gives Simple, and a name with any space gives WithEN. Loader marks its EN/ENO
        /// copies with a trailing space to reach the last case.
        /// </summary>
        public EnoAttribute HasEnoAttribute
        {
            get
            {
                if (string.IsNullOrEmpty(this.Name))
                {
                    return EnoAttribute.Unspecified;
                }
                else if (this.Name.IndexOf(' ') == -1)
                {
                    return EnoAttribute.Simple;
                }
                else
                {
                    return EnoAttribute.WithEN;
                }
            }
        }
    }
}
