using System;
using System.IO;
using System.Text;
using System.Xml;

namespace PelleRa.GraphicEditor.Classes
{
	/// <summary>
	/// this is a class for storing all of the required custom editor data
	/// (graphic diagram xml, exported ST view, other)
	/// </summary>
	public class CustomEditorData
	{
		#region fields

		/// <summary>
		/// this stores Graphic xml diagram
		/// </summary>
		public string XmlDiagram;

		/// <summary>
		/// this stores the exported diagram ST view for use with the CPC file
		/// </summary>
		public string CompData;

		/// <summary>
		/// this stores any other data required by the custom editor
		/// </summary>
		public string OtherData;

		#endregion

		#region constructors

		public CustomEditorData()
		{
		}

		public CustomEditorData(string storedData)
		{
			LoadDataFromString(storedData);
		}

		#endregion

		#region methods

		/// <summary>
		/// this takes the storedData and extracts the diagram, the ST view of the diagram and
		/// any other data
		/// </summary>
		/// <param name="storedData"></param>
		public void LoadDataFromString(string storedData)
		{
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				// No resolver is set, so external entities and DTDs are not fetched while loading.
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(storedData);

				// check the top level to see if it is a diagram
				XmlNode xnod = xmlDoc.SelectSingleNode("/project");
				// A bare project document is stored as the diagram.
				if (xnod != null)
				{
					// we cannot read a diagram directly so if we encounter one
					// we just store it in working diagram and return
					this.XmlDiagram = storedData;
					return;
				}

				// next check the top level to see if it is a CustomEditorData
				xnod = xmlDoc.SelectSingleNode("/CustomEditorData");
				if (xnod != null)
				{
					// next check to see what kind of elements it contains
					XmlNode xnodEl = xnod.SelectSingleNode("./Diagram");
					if (xnodEl != null)
					{
						this.XmlDiagram = CustomEditorData.ExtractTextContentEx(xnodEl);
					}

					// next check to see what kind of elements it contains
					xnodEl = xnod.SelectSingleNode("./CompData");
					if (xnodEl != null)
					{
						this.CompData = CustomEditorData.ExtractTextContentEx(xnodEl);
					}

					// next check to see what kind of elements it contains
					xnodEl = xnod.SelectSingleNode("./OtherData");
					if (xnodEl != null)
					{
						this.OtherData = CustomEditorData.ExtractTextContentEx(xnodEl);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// converts the CustomEditorData to a string
		/// </summary>
		/// <returns></returns>
		public string SaveDataToString()
		{
			// create a CustomEditorData
			XmlDocument xmlDoc = new XmlDocument();
			XmlElement xelRoot = xmlDoc.CreateElement("CustomEditorData");
			xmlDoc.AppendChild(xelRoot);

			// add the Diagram
			XmlElement xelWork = xmlDoc.CreateElement("Diagram");
			xelRoot.AppendChild(xelWork);
			// CreateCDataSection may already have appended leading pieces to the element. The
			// section it returns is the final piece.
			xelWork.AppendChild(CustomEditorData.CreateCDataSection(xmlDoc, xelWork, this.XmlDiagram));

			// add the compilation data : ST
			xelWork = xmlDoc.CreateElement("CompData");
			xelRoot.AppendChild(xelWork);
			xelWork.AppendChild(CustomEditorData.CreateCDataSection(xmlDoc, xelWork, this.CompData));

			// add the other stuff
			xelWork = xmlDoc.CreateElement("OtherData");
			xelRoot.AppendChild(xelWork);
			xelWork.AppendChild(CustomEditorData.CreateCDataSection(xmlDoc, xelWork, this.OtherData));

			StringWriter strWriter = new StringWriter();
			xmlDoc.Save(strWriter);
			return strWriter.ToString();
		}

		/// <summary>
		/// walks the xml elements jumping over any 'thing' (attribute)
		/// and collecting all of the text from text and cdata nodes into one big string
		/// </summary>
		/// <param name="xel"></param>
		/// <returns></returns>
		public static string ExtractTextContent(XmlElement xel)
		{
			StringBuilder sb = new StringBuilder();

			// collect all of the text from text and cdata nodes
			// these fcns walk the xml elements jumping over any 'thing' (attribute) 
			foreach (XmlNode xnod in xel.ChildNodes)
			{
				XmlCDataSection xcds = xnod as XmlCDataSection;
				if (xcds != null)
				{
					sb.Append(xcds.Data);
					continue;
				}

				XmlText xtext = xnod as XmlText;
				if (xtext != null)
				{
					sb.Append(xtext.Value);
					continue;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// walks the xml elements making sure that they are Elements first
		/// then it jumps over any 'thing' (attribute).
		/// Then collects all of the text from text and cdata nodes into one big string
		/// </summary>
		/// <param name="xnod"></param>
		/// <returns></returns>
		public static string ExtractTextContentEx(XmlNode xnod)
		{
			XmlElement xelNod = xnod as XmlElement;
			if (xelNod == null)
			{
				return String.Empty;
			}

			return CustomEditorData.ExtractTextContent(xelNod);
		}

		/// <summary>
		/// inserts a ']]>' in the string along with any other parts necessary to conform
		/// this corrects for any incompatibility between an xml document and cdata sections
		/// Specifically, you cannot have an xml CDATA section that contains a section
		/// terminator, ']]>'.  This function finds any of those sequences within the
		/// string and conforms the string so that a valid CDATA section can be constructed
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="el"></param>
		/// <param name="contents"></param>
		/// <returns></returns>
		public static XmlCDataSection CreateCDataSection(XmlDocument doc, XmlElement el, string contents)
		{
			if (contents != null)
			{
				for (int i = contents.IndexOf("]]>"); i >= 0; i = contents.IndexOf("]]>"))
				{
					// this conforms the string so that a valid CDATA section can be constructed
					string s = contents.Substring(0, (i + 1));
					XmlCDataSection xcds = doc.CreateCDataSection(s);
					el.AppendChild(xcds);
					contents = contents.Substring(i + 1);
				}
			}

			return doc.CreateCDataSection(contents);
		}

		#endregion
	}
}
