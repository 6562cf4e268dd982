/*
 * Describes a string type whose allocated size is its maximum length plus 4 internal bytes.
 */
using System;

namespace PelleRa.STComp04
{
    /// <summary>
    /// Klasa obsugująca typ str><String[length<255]>
    /// </summary>
    public class STBIStringType :STBuidInType
    {
        private const int InternalStringSize = 4;
        public int FixedStatus;
        // -1 nieustalony
        // 1 string jako wskaźnik
        // 0 ustalony

        public const string StandardDefaultInit = "''";
        public int SpaceSize;


        public STBIStringType()
            : base(string.Empty, 255, "''")
        {            
            TypeCat = STTypeCat.tcStringType;
        }

        /// <summary>
        /// With MaxLengthBytes 80, AllocBytes becomes 84 and GetStringMaxLength returns 80.
        /// SetStringMaxLength changes only SpaceSize and leaves AllocBytes unchanged.
        /// </summary>
        public STBIStringType(string Nazwa,int MaxLengthBytes,string InitValue):base(Nazwa,MaxLengthBytes+InternalStringSize,InitValue)
        { 
            SpaceSize=MaxLengthBytes; 
            TypeCat = STTypeCat.tcStringType;
        }

        public void SetStringMaxLength(int newLen)
        {
            SpaceSize = newLen;
        }
        public int GetStringMaxLength()
        {
            return AllocBytes - InternalStringSize;
        }
        public string MakeStringDeclaration()
        {          
            // Names containing '?' get the explicit STRING[n] form, with n taken from SpaceSize.
            if (Nazwa.IndexOf('?') != -1) return string.Format("STRING[{0}]", SpaceSize);
            else return "STRING";
        }
    }


}
