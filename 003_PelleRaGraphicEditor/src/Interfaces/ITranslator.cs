/*
 * Translates code against a namespace list, optionally with code, reports an error message, and
 * returns a list of Map_FileLine_POU entries.
 */
using System.Collections.Generic;
using PelleRa.GraphicEditor.Classes;
using PelleRa.Public;

namespace PelleRa.GraphicEditor.Interfaces {
    public interface ITranslator {
        string Translate(string code, LoaderList namespacesList, bool withCode);

        string ErrorMsg(string code, LoaderList namespacesList);

        List<Map_FileLine_POU> GetMapper();
    }
}
