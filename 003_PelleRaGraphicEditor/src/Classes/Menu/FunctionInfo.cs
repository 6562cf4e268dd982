/*
 * Describes one version of a function: its argument list, return type, VM code string and comment.
 * Args is created in the constructor, so Loader can append to it directly.
 */
using System;
using System.Collections.Generic;
namespace PelleRa.GraphicEditor.Classes.Menu
{
	[Serializable]
    public class FunctionInfo : IMenuElement
    {
        public FunctionInfo()
        {
            this.Args = new List<ArgumentInfo>();
        }
        public string Name { get; set; }
        /// <summary>
        /// Falls back to Name when the stored value is null or empty.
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
        private string fullName;
        public BuildInTypeInfo Return { get; set; }
        public string VMCode { get; set; }
        public string Comment { get; set; }
        public List<ArgumentInfo> Args { get; set; }
        public ArgumentInfo EnoOut { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }
}
