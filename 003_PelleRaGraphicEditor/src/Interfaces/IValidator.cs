/*
 * Validates a GraphicDiagram into lists of errors and warnings, exposes IsValid, and holds a
 * settable parent form.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;

namespace PelleRa.GraphicEditor.Interfaces {
    public interface IValidator {
        List<ValidationMessage> Errors { get; }

        List<ValidationMessage> Warnings { get; }

        bool IsValid { get; }

        void Validate(GraphicDiagram diagram);

        Form ParentForm { get; set; }
    }
}
