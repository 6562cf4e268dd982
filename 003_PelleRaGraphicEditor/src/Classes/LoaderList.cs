/*
 * A serializable list of NamespaceInfo entries that adds no members to List.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using PelleRa.GraphicEditor.Classes.Menu;

namespace PelleRa.GraphicEditor.Classes
{
	[Serializable]
    public class LoaderList : List<NamespaceInfo>
	{
	}
}
