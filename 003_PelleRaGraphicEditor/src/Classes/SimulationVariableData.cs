/*
 * Data holder pairing a variable's address with its type name and value, both kept as text.
 */
namespace PelleRa.GraphicEditor.Classes
{
    public class SimulationVariableData
    {
        public uint Address { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    } // SimulationVariableData
} // PelleRa
