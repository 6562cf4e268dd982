/*
 * Holds separate lists of tasks, programs, user functions and function blocks; all four start as
 * null.
 */
using System.Collections.Generic;

namespace PelleRa.STComp05
{
	public class RootElementIndex
	{
		public List<STTask> tskIndex;
		public List<STProgram> prgIndex;
		public List<STFunction> usrFnIndex;
		public List<STFunctionBlock> fbIndex;
	}
}
