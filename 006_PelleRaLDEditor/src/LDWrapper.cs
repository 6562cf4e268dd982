namespace PelleRa.LDEditor {
    //The class exposed externally, which is accessible via Reflection from its name and namespace.
    //The name of the methods that can be called must not be changed.
    public class LDWrapper {
        //Function to translate the graphical element in ST language
        //... inputs: (1) graphically defined whole program
        //... returns: translated text, starting with the header: "PROGRAM <name>" and ending with the "END_PROGRAM" statement
        public static string ExecTranslate(string stText, string customEditorData) {
            //translator
            Classes.LDTranslator myTranslator = new Classes.LDTranslator();

            //reading the custom editor data into a CustomEditorData object
            GraphicEditor.Classes.CustomEditorData ced = new GraphicEditor.Classes.CustomEditorData(customEditorData);

            GraphicEditor.Classes.LoaderList ll = null;
            if (ced.CompData != null) {
                //Start: deserializing the LoaderList from the CompData field
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bf.Binder = new GraphicEditor.Classes.LoaderListBinder();
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(System.Convert.FromBase64String(ced.CompData))) {
                    using (System.IO.Compression.GZipStream gz = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress)) {
                        ll = (GraphicEditor.Classes.LoaderList)bf.Deserialize(gz);
                    }
                    ms.Close();
                }
            } //end deserializing

            //executing the translation
            return myTranslator.Translate(ced.XmlDiagram, ll, true);
        }
    }
}
