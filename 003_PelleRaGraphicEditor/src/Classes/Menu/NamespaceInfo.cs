/*
 * Holds one namespace's menu contents, plus a library subtype that adds nothing. The constructor
 * creates Blocks, Functions and Types but leaves ENOBlocks null, so additions to it go through
 * AddENOBlockToNamespace.
 */
using System;
using System.Collections.Generic;
namespace PelleRa.GraphicEditor.Classes.Menu
{
    [Serializable]
    public class NamespaceInfo
    {
        public String Name { get; set; }
        public List<BlockInfo> Blocks { get; set; }
        public List<BlockInfo> ENOBlocks { get; set; }
        public List<FunctionsInfo> Functions { get; set; }
        public List<BuildInTypeInfo> Types { get; set; }
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Creates ENOBlocks on first use; duplicate names are not checked here.
        /// </summary>
        public void AddENOBlockToNamespace(BlockInfo bi)
        {
            if (ENOBlocks == null)
            {
                ENOBlocks = new List<BlockInfo>();
            }
            ENOBlocks.Add(bi);
        }
        public NamespaceInfo()
        {
            Blocks = new List<BlockInfo>();
            Functions = new List<FunctionsInfo>();
            Types = new List<BuildInTypeInfo>();
        }
    }
    [Serializable]
    public class LibraryInfo : NamespaceInfo
    {
        public LibraryInfo()
        {
        }
    }
}
