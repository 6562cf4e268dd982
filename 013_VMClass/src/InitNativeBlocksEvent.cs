/*
 * Declares a parameterless callback type for native block setup.
 */
using System.Xml.XPath;
using CPSimulation;
using PelleRa.Public;

namespace VMClass
{
    public delegate void InitNativeBlocksEvent();
}
