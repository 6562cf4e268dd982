/*
 * Serializable record of a source file's name and kind; the kind is set at construction and the
 * name later.
 */
using System;

namespace PelleRa.STComp05
{
	[Serializable]
	public class SrcCodeInfo
	{
		public SrcCodeInfo(SourceType st)
		{
			TypPliku = st;
		}

		public string NazwaPliku;
		public SourceType TypPliku;

		public enum SourceType 
		{
			stLCFFile,
			stCodeFile,
			stLCPLibrary,
			stTemporary,
		};
	}
}
