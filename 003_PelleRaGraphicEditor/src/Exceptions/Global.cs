/*
 * Two serializable exceptions whose ToString returns a fixed text instead of the default message
 * and stack trace.
 */
using System;

namespace PelleRa.GraphicEditor.Exceptions
{
    [Serializable]
    public class UnknownTypeException : Exception
    {
        public override string ToString()
        {
            return "Unknown type";
        }
    }

    [Serializable]
    public class UnknownBlockTypeException : Exception
    {
        public override string ToString()
        {
            return "Unknown block type";
        }
    }
}
