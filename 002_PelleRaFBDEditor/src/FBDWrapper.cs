/*
 * Translates a diagram held in a custom editor data string: the string is parsed, an optional
 * packed loader list is restored from it, and the diagram XML and that list go to FBDTranslator.
 */
using System;
//using PelleRa.Base.Draw;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;
using PelleRa.GraphicEditor.Classes;
using PelleRa.FBDEditor.Classes;

namespace PelleRa.FBDEditor
{
    public class FBDWrapper
    {
        public static string ExecTranslate(string stText, string customEditorData)
        {
            FBDTranslator fbdTranslator = new FBDTranslator();
            CustomEditorData data = new CustomEditorData(customEditorData);

            LoaderList list = null;

            // Without CompData the list stays null and translation still runs with no list.
            if (data.CompData != null)
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new LoaderListBinder();
                // Unpacking reverses the packing order: Base64 text to bytes, GZip decompression,
                // then binary deserialization.
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(data.CompData)))
                {
                    using (GZipStream gz = new GZipStream(stream, CompressionMode.Decompress))
                    {
                        list = (LoaderList)formatter.Deserialize(gz);
                    }
                    stream.Close();
                }
            }

            return fbdTranslator.Translate(data.XmlDiagram, list, true);
        }
        
        public string Translate(string xmlString)
        {
            // The input is passed as the custom editor data, with null as the other text.
            return ExecTranslate(null, xmlString);
        }
    }

}
