using System;
using System.Collections.Generic;
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.GraphicEditor.Classes.Diagram;

namespace PelleRa.GraphicEditor.Classes.ElementsAnalysis
{
    public class LDFixedElementAnalysis : ElementsAnalysis
    {
        /// <summary>
        /// Fixed palette of elements; the "fb:" prefix marks function blocks and "f:" marks
        /// functions. The blocks are named as LD lists them, their EN/ENO variants (a space at the
        /// end, Loader.ExtendLDFunctionBlock).
        /// </summary>
        private readonly List<String> Elementy
            = new List<String>(new[] {"fb:TON ", "fb:TOF ", "fb:R_TRIG ", "fb:RS ",
                                      "f:MOVE", "f:EQ"});

        /// <summary>
        /// Returns the shared list itself, so a caller that modifies it changes the palette for
        /// every later call.
        /// </summary>
        public override List<String> GetItems()
        { return Elementy; }
    }
}
