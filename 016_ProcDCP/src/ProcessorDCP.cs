/*
 * Loads an XML target description file and answers queries about it: address width, tasks with
 * their code files and timing, global variables with their addresses, and the layout of structured
 * and array variables. Instances come from CreateInstance, which initializes the config manager
 * and fills docDCP; every later query runs XPath against that document, rooted at the config
 * manager's root constant. GetVariable builds the variable tree, recursing through MakeArrayLevel
 * and MakeSubMembers with downToLevel bounding the depth. MakeSubMembers writes address and name
 * attributes into the loaded document before calling GetVariable, so expansion changes the
 * in-memory document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Collections;

namespace ProcDCP
{
	public class ProcessorDCP
	{

		List<XmlNode> customTypes = new List<XmlNode>();
		/// <summary>
		/// Path passed to CreateInstance; its directory is the base for the task code file, the
		/// cpcfg file and the project xml file.
		/// </summary>
		string fileDCP;
		/// <summary>
		/// Loaded document; PelleRaVariables yields nothing when it is null, while every other
		/// query dereferences it directly.
		/// </summary>
		XmlDocument docDCP;

		public static ProcessorDCP CreateInstance(string fileDCP)
		{

			// Runs before the existence check, so the config manager is initialized even when null
			// is returned.
			PelleRa.SADlg.ConfigManager.ROM.InitializeConfigManager();

			// A missing file gives null; a file that exists but is not well-formed XML lets the
			// exception from Load propagate.
			if (System.IO.File.Exists(fileDCP))
			{
				ProcessorDCP processor = new ProcessorDCP();
				processor.fileDCP = fileDCP;

				processor.docDCP = new XmlDocument();
				processor.docDCP.Load(fileDCP);

				return processor;
			}
			return null;
		}

		/// <summary>
		/// Size of an address in bits, as declared by the target
		/// </summary>
		public int AddressSize
		{
			get
			{
				try
				{
					// A missing TARGET, a missing attribute (GetAttribute yields an empty string)
					// or a non-numeric value all throw and fall to the default below.
					XmlElement xTarget = docDCP.SelectSingleNode(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/TARGET") as XmlElement;
					// The attribute counts units of four bits, so AddressSize="8" gives 32.
					return 4 * int.Parse(xTarget.GetAttribute("AddressSize"));
				}
				catch
				{
					return 16;
				}
			}
		}

		/// <summary>
		/// Returns the name of the path to the Task binary file
		/// </summary>
		/// <param name="taskName"></param>
		/// <returns></returns>
		public string GetXCPFromTaskName(string taskName)
		{
			XmlNodeList tasks = docDCP.SelectNodes(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/TARGET/TASKS/TASK");
			XmlElement myTask = null;

			// A null or empty name falls back to the first task in document order; with no tasks
			// there is nothing to resolve.
			if (string.IsNullOrEmpty(taskName))
			{
				if (TaskNames.Count > 0)
				{
					taskName = TaskNames[0];
				}
				else
				{
					return string.Empty;
				}
			}

			// No break, so if several tasks share a PName the last one wins.
			foreach (XmlElement task in tasks)
			{
				if (task.GetAttribute("PName") == taskName)
				{
					myTask = task;
				}
			}

			if (myTask == null)
			{
				return string.Empty;
			}

			// The path climbs from TASK to TARGET, so this is the first code MEMORY_MAP of the
			// target whatever task was matched.
			XmlElement xTaskCode = myTask.SelectSingleNode("../../MEMORY_MAP[@Type='code']/file") as XmlElement;
			{
				// The file text is taken relative to the description file's folder; Path.Combine
				// returns it unchanged if it is already rooted.
				var path = System.IO.Path.GetDirectoryName(fileDCP);
				return System.IO.Path.Combine(path, xTaskCode.InnerText);
			}
		}

		public string GetTaskNameFromXCP(string xcp)
		{
			// Only the file name is compared, so the directory part of the argument is ignored.
			string xcpFileName = System.IO.Path.GetFileName(xcp);

			XmlNodeList taskFiles = docDCP.SelectNodes(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/TARGET/MEMORY_MAP[@Type='code']/file");

			XmlElement myFile = null;
			foreach (XmlElement file in taskFiles)
			{
				// Case-insensitive through ToUpper, so "TASK1.BIN" matches "task1.bin"; with
				// several matches the last one wins.
				if (file.InnerText.ToUpper() == xcpFileName.ToUpper())
				{
					myFile = file;
				}
			}

			// From the file element this climbs to TARGET and takes the first TASK there; with no
			// matching file myFile is null and this throws.
			XmlElement myTask = myFile.SelectSingleNode("../../TASKS/TASK") as XmlElement;
			return myTask.GetAttribute("PName");
		}

		/// <summary>
		/// Exact, case-sensitive match on the Type attribute of GLOBAL/VAR elements.
		/// </summary>
		private List<string> GetVariableList(string type)
		{
			List<XmlElement> variables = new List<XmlElement>();
			foreach (XmlElement variable in PelleRaVariables)
			{
				if (variable.GetAttribute("Type") == type)
				{
					variables.Add(variable);
				}
			}

			List<string> variableNames = new List<string>();
			// The list always starts with one empty entry, so BOOL variables "A" and "B" give ["",
			// "A", "B"], and a type with no variables gives [""].
			variableNames.Add("");
			foreach (XmlElement variable in variables)
			{
				variableNames.Add(variable.GetAttribute("LName"));
			}
			return variableNames;
		}

		/// <summary>
		/// Same shape as the typed overload, with the empty first entry, but with no type filter.
		/// </summary>
		private List<string> GetVariableList()
		{
			List<XmlElement> variables = new List<XmlElement>();
			foreach (XmlElement variable in PelleRaVariables)
			{
				variables.Add(variable);
			}

			List<string> variableNames = new List<string>();
			variableNames.Add("");
			foreach (XmlElement variable in variables)
			{
				variableNames.Add(variable.GetAttribute("LName"));
			}
			return variableNames;
		}
		public List<string> Globals
		{
			get
			{
				return GetVariableList();
			}
		}
		public List<string> GlobalsBOOL
		{
			get
			{
				return GetVariableList("BOOL");
			}
		}
		public List<string> GlobalsREAL
		{
			get
			{
				return GetVariableList("REAL");
			}
		}

		public List<string> GlobalsFINT
		{
			get
			{
				return GetVariableList("FINT");
			}
		}

		/// <summary>
		/// An iterator: the XPath query runs each time enumeration starts, not when the property is
		/// read.
		/// </summary>
		public IEnumerable<XmlElement> PelleRaVariables
		{
			get
			{
				if (docDCP != null)
				{

					XmlNodeList gVariables = docDCP.SelectNodes(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/TARGET/GLOBAL/VAR");
					foreach (XmlElement element in gVariables)
					{
						yield return element;
					}
				}
			}
		}
		/// <summary>
		/// Matches on LName, last match wins; Addr is hex, so "1A0" returns 416. An unknown name
		/// leaves element null and throws.
		/// </summary>
		public uint GetVariableAddress(string name)
		{
			XmlElement element = null;
			foreach (XmlElement e in PelleRaVariables)
			{
				if (e.GetAttribute("LName") == name)
				{
					element = e;
				}
			}
			return uint.Parse(element.GetAttribute("Addr"), System.Globalization.NumberStyles.HexNumber);
		}

		public TaskData GetTaskData(string taskName)
		{
			// Every default except StartAddress is overwritten below: CycleLength is always set
			// from the Cycle attribute and LoopType by the switch, whose default branch sets None.
			TaskData data = new TaskData();

			// Set to some default values
			data.CycleLength = 100;
			data.LoopType = TaskLoopTypes.None;
			data.StartAddress = 0;
			data.CycleLength = 200;

			XmlNodeList tasks = docDCP.SelectNodes(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/TARGET/TASKS/TASK");
			XmlElement myTask = null;
			foreach (XmlElement task in tasks)
			{
				if (task.GetAttribute("PName") == taskName)
				{
					myTask = task;
				}
			}

			// Requires a task with this PName; otherwise myTask is null and this throws.
			data.CycleLength = uint.Parse(myTask.GetAttribute("Cycle"));
			int loopType = int.Parse(myTask.GetAttribute("LoopType"));

			switch (loopType)
			{
				case 0:
					data.LoopType = TaskLoopTypes.Cyclic;

					// Cycle is read as milliseconds: Cycle="2" with CycleUnit="s" becomes 2000,
					// "---" means no cycle, and any unit not listed keeps the raw value.
					switch (myTask.GetAttribute("CycleUnit"))
					{
						case "ms":
							break;
						case "s":
							data.CycleLength = data.CycleLength * 1000;
							break;
						case "---":
							data.CycleLength = 0;
							break;
					}
					break;
				case 2: // the compiler's free-running task
					data.LoopType = TaskLoopTypes.Continous;
					data.CycleLength = 0;
					break;
				case 1: // the compiler's event task
					data.LoopType = TaskLoopTypes.OnDemand;
					data.CycleLength = 0;
					break;
				default:
					data.LoopType = TaskLoopTypes.None;
					data.CycleLength = 0;
					break;
			}

			try
			{
				// Hex, and must fit a ushort: "1F00" gives 7936, while a missing value or one
				// above FFFF throws and falls back to 0.
				data.StartAddress = ushort.Parse(myTask.GetAttribute("BodyCodeAddres"), System.Globalization.NumberStyles.HexNumber);
			}
			catch
			{
				data.StartAddress = 0;
			}

			// Like the code path, code and data sizes come from the target's first code and data
			// MEMORY_MAP, not from the task itself, and missing Size attributes throw.
			XmlElement xTaskCode = myTask.SelectSingleNode("../../MEMORY_MAP[@Type='code']/file") as XmlElement;
			data.CodeSize = uint.Parse(xTaskCode.GetAttribute("Size"));
			// readwrite data is what we're interested in.

			XmlElement xTaskRW = myTask.SelectSingleNode("../../MEMORY_MAP[@Type='data']/file") as XmlElement;
			data.DataSize = uint.Parse(xTaskRW.GetAttribute("Size"));

			return data;
		}

		public Variable GetVariableData(string variableName)
		{

			Variable v = new Variable();
			XmlElement element = null;

			XmlNodeList variables = docDCP.SelectNodes(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/TARGET/GLOBAL/VAR");
			// Accepts either LName or PName and stops at the first element matching either, unlike
			// the other lookups here where the last match wins.
			foreach (XmlElement variable in variables)
			{
				if (variable.GetAttribute("LName") == variableName)
				{
					element = variable;
					break;
				}

				if (variable.GetAttribute("PName") == variableName)
				{
					element = variable;
					break;
				}
			}

			if (element != null)
			{
				// Name is always the PName, even when the search matched on LName.
				v.Name = element.GetAttribute("PName");
				v.Address = uint.Parse(element.GetAttribute("Addr"), System.Globalization.NumberStyles.HexNumber);
				v.Type = element.GetAttribute("Type");
				v.Size = int.Parse(element.GetAttribute("Size"));
				v.DcpElement = element;
				return v;
			}

			return null;
		}

		/// <summary>
		/// Static so it can work from any element of a loaded document: the search runs on that
		/// element's OwnerDocument. It matches LName only, keeps the last match, sets Name to the
		/// argument, leaves DcpElement unset and throws when nothing matches.
		/// </summary>
		public static Variable GetVariableData(string variableName, XmlElement xDCP)
		{
			Variable v = new Variable();
			XmlElement element = null;

			XmlNodeList variables = xDCP.OwnerDocument.SelectNodes(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/TARGET/GLOBAL/VAR");
			foreach (XmlElement variable in variables)
			{
				if (variable.GetAttribute("LName") == variableName)
				{
					element = variable;
				}
			}

			v.Name = variableName;
			v.Address = uint.Parse(element.GetAttribute("Addr"), System.Globalization.NumberStyles.HexNumber);
			v.Type = element.GetAttribute("Type");
			v.Size = int.Parse(element.GetAttribute("Size"));
			return v;
		}

		public string Filename
		{
			get
			{
				return fileDCP;
			}

		}

		/// <summary>
		/// Returns the CPCfg filename
		/// </summary>
		/// <returns></returns>
		public string GetCPCfgFileName()
		{
			// Same folder and base name with the extension replaced, so dir/proj.dcp gives
			// dir/proj.cpcfg.
			return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Filename), System.IO.Path.ChangeExtension(System.IO.Path.GetFileName(Filename), "cpcfg"));
		}

		/// <summary>
		/// The name of the PelleRa project correlated to this DCP
		/// </summary>
		/// <returns></returns>
		public string GetPelleRaProjectFileName()
		{
			return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Filename), System.IO.Path.ChangeExtension(System.IO.Path.GetFileName(Filename), "xml"));
		}

		public string PelleRaProjectName
		{
			get
			{
				// Loads the companion xml file on every read; a missing file, bad XML or missing
				// PROJECT element all give an empty string.
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(GetPelleRaProjectFileName());
					XmlElement xProject = doc.SelectSingleNode(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/PROJECT") as XmlElement;
					return xProject.GetAttribute("name");
				}
				catch
				{
					return string.Empty;
				}
			}
		}

		public List<string> TaskNames
		{

			get
			{
				// Document order, duplicates kept, re-queried on each read; GetXCPFromTaskName
				// uses the first entry as its default.
				XmlNodeList tasks = docDCP.SelectNodes(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/TARGET/TASKS/TASK");
				List<string> output = new List<string>();
				foreach (XmlElement task in tasks)
				{
					output.Add(task.GetAttribute("PName"));
				}
				return output;
			}

		}

		/// <summary>
		/// Gets a simple variables or a complext variable group (in the case of a struct member access)
		/// </summary>
		/// <param name="name">Name to use when searching for the variable</param>
		/// <param name="downToLevel">Levels to extract subelements from for complext variable</param>
		/// <returns></returns>
		public IEnumerable<Variable> GetMembers(string name, int downToLevel)
		{
			List<Variable> variables = new List<Variable>();
			// The // step searches DATA_MAP at any depth and takes the first OBJ with this PName
			// in document order.
			XmlNode baseNode = docDCP.SelectSingleNode(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + string.Format("/TARGET/DATA_MAP//OBJ[@PName='{0}']", name));
			if(baseNode != null)
			{
				// Only direct OBJ children become results, each expanded by GetVariable with the
				// full downToLevel; an unknown name gives an empty list.
				XmlNodeList members = baseNode.SelectNodes("OBJ");
				foreach (XmlElement member in members)
				{
					variables.Add(GetVariable(member, downToLevel, true));
				}
			}
			return variables;
		}

		/// <summary>
		/// Get all global objects in the dcp file
		/// </summary>
		/// <param name="downToLevel">Levels to expand in case of complext objects</param>
		/// <returns></returns>
		public IEnumerable<Variable> GetGlobals(int downToLevel)
		{
			List<Variable> variables = new List<Variable>();
			// Unlike GetMembers and GetVariableNamesOfType, only direct OBJ children of DATA_MAP
			// are taken, not nested ones.
			XmlNodeList globals = docDCP.SelectNodes(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + string.Format("/TARGET/DATA_MAP/OBJ[@ObjType='VAR']"));
			if(globals != null)
			{
				foreach (XmlElement global in globals)
				{
					variables.Add(GetVariable(global, downToLevel, true));
				}
			}
			return variables;
		}

		/// <summary>
		/// Gets the variable names of a given type
		/// </summary>
		/// <param name="type">"UDINT", "DINT", "REAL", etc..</param>
		/// <returns></returns>
		public IEnumerable<string> GetVariableNamesOfType(string type)
		{
			List<string> variables = new List<string>();
			// translate uppercases ASCII letters in PType and the argument is uppercased too, so
			// "real" matches PType="Real"; the // step also catches VAR objects nested at any
			// depth.
			XmlNodeList globals = docDCP.SelectNodes(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + string.Format("/TARGET/DATA_MAP//OBJ[translate(@PType, 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ')='{0}' and @ObjType='VAR']", type.ToUpper()));
			if(globals != null)
			{
				foreach (XmlElement global in globals)
				{
					variables.Add(global.GetAttribute("PName"));
				}
			}
			return variables;
		}

		/// <summary>
		/// In a data map this is sorted as a Variable object.
		/// </summary>
		/// <param name="variableX">Target variable object in the dcp file</param>
		/// <param name="downToLevel">Number of levels deep the variable should be expanded</param>
		/// <param name="includeTemp">Variables that start with a "?" an LName will not be exported, unless this option is set</param>
		/// <returns></returns>
		public Variable GetVariable(XmlElement variableX, int downToLevel = 1, bool includeTemp = true)
		{
			Variable variable = null;
			string typeStatus = variableX.GetAttribute("TypeStatus");
			bool array = false;
			// A variable counts as an array if its TypeStatus says so, if its PType contains
			// "?ARRAY?", or if a global TYPE with that PName has Status="array".
			if (!string.IsNullOrEmpty(typeStatus) && typeStatus.Equals("array"))
			{
				array = true;
			}
			else
			{
				string potentialArray = variableX.GetAttribute("PType");
				if(!string.IsNullOrEmpty(potentialArray))
				{
					if(potentialArray.Contains("?ARRAY?") || variableX.OwnerDocument.SelectSingleNode(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + string.Format("/TARGET/GLOBAL/TYPE[@PName='{0}' and @Status='array']", potentialArray)) != null)
					{
						array = true;
					}
				}
			}
			
			if (array)
			{
				variable = new VariableArray();
			}
			else
			{
				variable = new Variable();
			}
			variable.Name = variableX.GetAttribute("PName");
			variable.DisplayName = variableX.GetAttribute("LName");

			// Returns before any address, size or member work, so a skipped temporary contributes
			// nothing.
			if (!includeTemp && variable.DisplayName.StartsWith("?"))
			{
				return null;
			}
			string cAddr = variableX.GetAttribute("CAddr");
			// GetAttribute yields an empty string rather than null for a missing attribute, so the
			// CAdrType test is what picks this branch; CAddr is preferred over Addr, and "#null"
			// leaves Address untouched.
			if (cAddr != null && variableX.GetAttribute("CAdrType") == "gdlabel")
			{
				if (!cAddr.Equals("#null", StringComparison.Ordinal))
				{
					variable.Address = uint.Parse(cAddr, System.Globalization.NumberStyles.HexNumber);
				}
			}
			else
			{
				string addr = variableX.GetAttribute("Addr");
				if (addr != null && variableX.GetAttribute("AdrType") == "gdlabel")
				{
					variable.Address = uint.Parse(addr, System.Globalization.NumberStyles.HexNumber);
				}
				else if(addr.Equals("#null", StringComparison.Ordinal))
				{
					variable.Constant = true;
					variable.Value = variableX.GetAttribute("ConstValue", "");
				}
			}
			
			variable.Type = variableX.GetAttribute("PType");

			if (!string.IsNullOrEmpty(typeStatus))
			{
				variable.TypeStatus = typeStatus;
			}

			variable.Size = int.Parse(variableX.GetAttribute("Size"));
			variable.DcpElement = variableX;

			// Decremented once per level: GetGlobals(1) expands each global at 0 and its children
			// at -1 stop, so 0 means no expansion at all.
			downToLevel--;

			// Make sure we don't extract local system functions
			if (!string.IsNullOrEmpty(variable.Type))
			{
				// Only types whose PType does not start with "$" are expanded.
				if (variable.Type.StartsWith("?") || !variableX.Attributes["PType"].Value.StartsWith("$"))
				{
					if (downToLevel >= 0)
					{
						// This seems to be the only way to identify structs in the DCP
						XmlNode structType = variableX.OwnerDocument.SelectSingleNode(PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + string.Format("/TARGET/GLOBAL/TYPE[@PName='{0}']", variable.Type));
						if (structType != null)
						{
							XmlNode statusAtt = structType.Attributes["Status"];
							if (statusAtt != null)
							{
								switch (statusAtt.Value)
								{
									case "array":
										// Safe as a cast here: a TYPE with this PName and
										// Status="array" already made array true above, so
										// variable is a VariableArray.
										VariableArray variableArray = variable as VariableArray;
										variableArray.BaseType = structType.Attributes["PTypeOf"].Value;
										variableArray.ElementSize = GetTypeSize(variableArray.BaseType);
										// Dimensions are added in document order; MakeArrayLevel
										// treats the first as the outermost.
										XmlNodeList dimensionsList = structType.SelectNodes("DIMENSIONS/LEVEL");
										foreach (XmlNode dimension in dimensionsList)
										{
											int lowBound = int.Parse(dimension.Attributes["LoBound"].Value);
											int upBound = int.Parse(dimension.Attributes["UpBound"].Value);
											ArrayDimensions ad = new ArrayDimensions
											{
												LoBound = lowBound,
												UpBound = upBound
											};
											variableArray.Dimensions.Add(ad);
										}
										MakeArrayLevel(variableArray, downToLevel);
										break;

									case "struct type":
										// Struct members are always built with includeTemp true,
										// whatever the caller passed.
										MakeSubMembers(variable, downToLevel, true);
										break;
								}
							}
						}
						else if(array)
						{
							VariableArray variableArray = variable as VariableArray;
							variableArray.BaseType = variableX.Attributes["ArrayBaseP"].Value;
							variableArray.ElementSize = GetTypeSize(variableArray.BaseType);
							XmlNodeList dimensionsList = variableX.SelectNodes("DIMENSIONS/LEVEL");
							foreach (XmlNode dimension in dimensionsList)
							{
								int lowBound = int.Parse(dimension.Attributes["LoBound"].Value);
								int upBound = int.Parse(dimension.Attributes["UpBound"].Value);
								ArrayDimensions ad = new ArrayDimensions
								{
									LoBound = lowBound,
									UpBound = upBound
								};
								variableArray.Dimensions.Add(ad);
							}
							MakeArrayLevel(variableArray, downToLevel);
						}
					}
				}
			}

			// A variable with no constant value shows its DisplayType as its value.
			if(string.IsNullOrEmpty(variable.Value))
			{
				variable.Value = variable.DisplayType;
			}

			int iFlags = 0;
			// VFlags is hex; missing or unparsable text leaves 0. VFlags="1000001" has bit
			// 0x1000000 set and so is hidden.
			int.TryParse(variableX.GetAttribute("VFlags", ""), System.Globalization.NumberStyles.HexNumber, null, out iFlags);
			if((iFlags&0x1000000) != 0)
			{
				variable.Hidden = true;
			}
			variable.VFlags = iFlags;

			if (downToLevel >= 0)
			{
				// Direct OBJ children are added as members in addition to any members already
				// built from a struct or array type.
				XmlNodeList members = variableX.SelectNodes("OBJ");
				foreach (XmlElement member in members)
				{
					variable.AddMember(GetVariable(member, downToLevel, includeTemp));
				}
			}
			return variable;
		}

		/// <summary>
		/// Builds one member per index of the first dimension, LoBound to UpBound inclusive;
		/// further dimensions become nested VariableArray rows.
		/// </summary>
		void MakeArrayLevel(VariableArray variableArray, int downToLevel)
		{
			// index is the zero-based position whatever LoBound is, so with bounds 1..3, base
			// 0x200 and ElementSize 4 the elements land at 0x200, 0x204 and 0x208.
			int index = 0;
			if (downToLevel >= 0)
			{
				for (int i = variableArray.Dimensions[0].LoBound; i <= variableArray.Dimensions[0].UpBound; i++)
				{
					Variable v;
					if (variableArray.Dimensions.Count > 1)
					{
						v = new VariableArray();
						v.Name = string.Format("{0}[{1}]", variableArray.Name, i);

						VariableArray vo = v as VariableArray;
						vo.BaseType = variableArray.BaseType;
						vo.ElementSize = variableArray.ElementSize;
						foreach (var item in variableArray.Dimensions)
						{
							vo.Dimensions.Add(item);
						}
						vo.DisplayName = string.Format("{0}[{1}]", variableArray.ShortName, i);
						// Rows keep every dimension but the first, so a two-dimensional parent
						// yields one-dimensional rows.
						vo.Dimensions.RemoveAt(0);

						// vo.Count is read after the first dimension is removed, so the row stride
						// is that count times the element size.
						vo.Address = variableArray.Address + ((uint)index * (uint)vo.Count * (uint)variableArray.ElementSize);
						vo.Value = variableArray.DisplayType;
						variableArray.AddMember(v);

						// Every row of this dimension is expanded with the same depth.
						MakeArrayLevel(vo, downToLevel);
					}
					else
					{
						v = new Variable();
						v.Type = variableArray.BaseType;
						v.Name = string.Format("{0}[{1}]", variableArray.Name, i);
						v.DisplayName = string.Format("{0}[{1}]", variableArray.ShortName, i);
						v.Address = variableArray.Address + ((uint)index * (uint)variableArray.ElementSize);
						variableArray.AddMember(v);

						// Each element gets struct members if BaseType names a struct, at the same
						// depth as the array.
						MakeSubMembers(v, downToLevel);
					}

					index++;
				}
			}
		}

		/// <summary>
		/// Known types take the size CPType reports; for "OTHER" a global TYPE supplies its Size,
		/// otherwise the direct OBJ sizes of a TYPE_DESCR are added onto that reported size.
		/// </summary>
		private int GetTypeSize(string typeName)
		{
			CPType cpType = CPType.Parse(typeName);
			int size = cpType.SizeOf();
			if (cpType.ToString() == "OTHER")
			{
				XmlElement xSize = docDCP.SelectSingleNode("/" + PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/TARGET/GLOBAL/TYPE[@PName=\"" + typeName + "\"]") as XmlElement;
				if (xSize == null)
				{
					xSize = docDCP.SelectSingleNode("/" + PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/TARGET/DATA_MAP//TYPE_DESCR[@PName=\"" + typeName + "\"]") as XmlElement;
					if (xSize == null)
					{

						// With neither description found, the size from SizeOf is returned
						// unchanged.
						return size;
					}

					XmlNodeList TypeChildList = xSize.SelectNodes("OBJ");
					foreach (XmlNode TypeChild in TypeChildList)
					{
						// A TYPE_DESCR with OBJ sizes 4 and 2 adds 6 to the size from SizeOf.
						size += int.Parse(TypeChild.Attributes["Size"].Value);
					}
					return size;
				}
				else
				{
					size = int.Parse(xSize.GetAttribute("Size", ""));
				}
			}

			return size;
		}

		void MakeSubMembers(Variable variable, int downToLevel, bool includeTemp = true)
		{
			// A global struct TYPE is tried first; a TYPE_DESCR in DATA_MAP is the fallback, and
			// with neither the variable gets no members.
			XmlNode structType = docDCP.SelectSingleNode("/" + PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/TARGET/GLOBAL/TYPE[@Status=\"struct type\" and @PName=\"" + variable.Type + "\"]");

			if (structType == null)
			{
				//Try to find global TYPE_DESCR in DATA_MAP Element
				XmlNode TypeDescr = docDCP.SelectSingleNode("/" + PelleRa.SADlg.ConfigManager.ROM.gPelleRaRootConst + "/TARGET/DATA_MAP//TYPE_DESCR[@PName=\"" + variable.Type + "\"]");
				if (TypeDescr == null)
				{
					return;
				}

				XmlNodeList TypeChildList = TypeDescr.SelectNodes("OBJ");
				foreach (XmlNode TypeChild in TypeChildList)
				{
					// Fields sit two levels down, TYPE_DESCR/OBJ/OBJ, and the offset restarts at 0
					// for each intermediate OBJ.
					XmlNodeList FieldList = TypeChild.SelectNodes("OBJ");

					uint FieldOffset = 0;
					foreach (XmlNode Field in FieldList)
					{
						// Attributes are written on nodes of the type description, which every
						// variable of this type shares, so each expansion rewrites them for the
						// current parent.
						Field.AddAttribute("PName", string.Format("{0}.{1}", variable.Name, Field.Attributes["LName"].Value));
						// The packed offset gives the field's address before GetVariable reads it,
						// because TYPE_DESCR fields carry their own Size but no offset. It goes into
						// CAddr, which GetVariable reads before Addr.
						Field.AddAttribute("CAddr", (variable.Address + FieldOffset).ToString("X"));
						Field.AddAttribute("CAdrType", "gdlabel");
						Variable v = GetVariable(Field as XmlElement, downToLevel, includeTemp);
						v.Address = variable.Address + FieldOffset;
						// Offsets are packed with no alignment: sizes 4, 2 and 4 from base 0x20
						// give 0x20, 0x24 and 0x26.
						FieldOffset += uint.Parse(Field.Attributes["Size"].Value);
						variable.AddMember(v);
					}
				}
				return;
			}

			XmlNodeList fields = structType.SelectNodes("FIELDS/FIELD");
			foreach (XmlNode field in fields)
			{
				field.AddAttribute("PName", string.Format("{0}.{1}", variable.Name, field.Attributes["LName"].Value));
				// The ParentOffset is added to the parent's address and stored as hex, so a parent
				// at 0x1000 with offset 8 gives Addr "1008", which GetVariable reads through its
				// gdlabel branch.
				field.AddAttribute("Addr", (variable.Address + uint.Parse(field.Attributes["ParentOffset"].Value)).ToString("X"));
				field.AddAttribute("AdrType", "gdlabel");
				Variable v = GetVariable(field as XmlElement, downToLevel, includeTemp);
				variable.AddMember(v);
			}
		}
	}
}
