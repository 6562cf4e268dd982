/*
 * Adds XML attributes to a node, replacing any existing one.
 */
using System.Xml;

namespace ProcDCP
{
	public static class XmlExtensions
	{
		public static XmlAttribute AddAttribute(this XmlNode node, string name, string value)
		{
			var attrib = node.OwnerDocument.CreateAttribute(name);
			attrib.Value = value;
			// Deleting the old attribute keeps the name unique; the new one goes last.
			if (node.Attributes[name] != null)
				node.Attributes.Remove(node.Attributes[name]);
			node.Attributes.Append(attrib);
			return attrib;
		}
	}
}
