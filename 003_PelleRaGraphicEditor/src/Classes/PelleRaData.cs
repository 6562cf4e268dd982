/*
 * Static helpers that read data for a project through the main window. Global variables come from
 * the project manipulator, and parser arguments come from a private field of the project info
 * object.
 */
using System.Collections.Generic;

using PelleRa.Public;
using reflect = System.Reflection;

namespace PelleRa.GraphicEditor.Classes
{
    public static class PelleRaData
    {
        public static IEnumerable<SCPDev_VarInfo> GetGlobalVariablesAsVarInfo(ICPDevAppMainWindow window,
                                                                              object masterProject)
        {
            ICPDev_ProjManip projManip = window.GetProjectManip(masterProject);

            return projManip.GetGlobalVariables();
        }

        public static STComp05.STParser.ParserArguments GetParserArguments(ICPDevAppMainWindow window,
                                                                           object masterProject)
        {
            //workaround awful workaround for getting stuff that are not
            //accessable directly
            var info = window.GetProjectInfo(masterProject);
            var t = info.GetType();
            // Reads the non-public instance field "fProjectArg" of the runtime type through
            // reflection. If that type has no such field, InvokeMember throws
            // MissingFieldException.
            object fProjArgVal = t.InvokeMember("fProjectArg",
                                                reflect::BindingFlags.GetField |
                                                reflect::BindingFlags.NonPublic |
                                                reflect::BindingFlags.Instance,
                                                null,
                                                info,
                                                null
                                               );

            // Returns null when the field holds something other than ParserArguments.
            return fProjArgVal as STComp05.STParser.ParserArguments;
        }
    }
}
