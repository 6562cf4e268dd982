/*
 * Wraps a type name as a value that compares by its text. The constructor strips a "$DEFAULT."
 * prefix, so "$DEFAULT.BOOL" and "BOOL" compare equal.
 */
using System;

namespace PelleRa.GraphicEditor.Classes.Menu
{
    [Serializable]
    public struct BuildInTypeInfo
    {
        public static BuildInTypeInfo BOOL = new BuildInTypeInfo("BOOL");

        public BuildInTypeInfo(string name)
            : this()
        {
            // Replace removes every occurrence of the marker, not only a leading one; for example
            // "$DEFAULT.INT" becomes "INT".
            name = name.Replace("$DEFAULT.", string.Empty);
            Name = name;
        }

        public string Name { get; private set; }

        public static bool operator ==(BuildInTypeInfo x, BuildInTypeInfo y)
        {
            return x.Name == y.Name;
        }
        public static bool operator !=(BuildInTypeInfo x, BuildInTypeInfo y)
        {
            return x.Name != y.Name;
        }

        public override string ToString()
        {
            return Name;
        }
        public override bool Equals(object obj)
        {
            if (obj != null && obj is BuildInTypeInfo)
                return ((BuildInTypeInfo)obj).Name.Equals(Name);
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
