/*
 * A validation message text with the drawable elements it concerns. Both constructors create the
 * list, and the second one starts it with one element.
 */
using PelleRa.GraphicEditor.Classes.Diagram;
using System.Collections.Generic;

namespace PelleRa.GraphicEditor.Classes
{
    public class ValidationMessage
    {
        public ValidationMessage(string message)
        {
            Message = message;
            RelatedElements = new List<IDrawable>();
        }
        public ValidationMessage(string message, IDrawable relatedElement) : this(message)
        {
            RelatedElements.Add(relatedElement);
        }

        public string Message { get; set; }
        public List<IDrawable> RelatedElements { get; set; }
    }
}
