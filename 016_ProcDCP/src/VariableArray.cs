using System;
using System.Collections.Generic;

namespace ProcDCP
{
    /* Defines an array, TypeStatus = 'array' */
    public class VariableArray : Variable
    {
        public List<ArrayDimensions> Dimensions = new List<ArrayDimensions>();
        public VariableArray()
        {
            // Marks the variable as an array; plain Variable leaves TypeStatus null.
            TypeStatus = "array";
        }

        /* Type for individual element of the array. */
        public String BaseType { get; set; }

        /* Size of individual element of the array. */
        public int ElementSize { get; set; }

        /* Count of elements in this array  */
        public int Count
        {
            get {
                int iCount = this.Dimensions.Count > 0 ? 1 : 0;
                foreach (ArrayDimensions dim in this.Dimensions) {
                    iCount *= dim.Size;
                }

                return iCount;
            }
        }

        /* User friendly type display string. */
        override public string DisplayType
        {
            // BaseType INT gives "ARRAY OF INT".
            get { return "ARRAY OF " + BaseType; }
        }
    }
}
