/*
 * Records a serializable dependency between an object and a library, by name, by identifier
 * reference or both, with the library's reference type, version and timestamp.
 */
using System;

namespace PelleRa.STComp05
{
	[Serializable]
	public class LibraryDependencies
	{
		public string ObjDepName;
		public STIdentifier ObjDepRef;
		public string ObjLibName;
		public STIdentifier ObjLibRef;
		public STTypeCat LibLibRefType;
		public int LibLibVersion;
		public DateTime LibLibTimeStamp;

		public LibraryDependencies(string DepName, string LibName)
		{
			ObjDepName = DepName;
			ObjLibName = LibName;
		}

		/// <summary>
		/// Takes each name from the identifier's PNazwa, so names and references are filled
		/// together.
		/// </summary>
		public LibraryDependencies(STIdentifier DepRef, STIdentifier LibRef)
		{
			ObjDepRef = DepRef;
			ObjDepName = DepRef.PNazwa;
			ObjLibRef = LibRef;
			ObjLibName = LibRef.PNazwa;
		}
	}
}
