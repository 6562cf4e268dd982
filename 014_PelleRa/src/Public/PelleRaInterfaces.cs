/*
 * Declares the contracts shared between the host IDE and plug-in modules. It holds only
 * interfaces, plain data structs, enums, delegates and constants, with no logic. A module
 * implements ICPDevModuleInterface and receives the host as an ICPDevAppMainWindow in
 * InstallModule and RemoveModule. Through the host it registers editors, crypto modules, menu
 * items and tool-strip items, and reaches project data through the ICPDev_CurrentProjectInfo and
 * ICPDev_ProjManip objects that GetProjectInfo and GetProjectManip return. Project symbols travel
 * as the SCPDev_* structs, whose flag and category fields use the enums below.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.IO;
using System.Xml.XPath;

namespace PelleRa.Public {
#region Old Manager Things
/// <summary>
/// Opened projects are passed around as plain object values named MasterDocument, so the compiler
/// cannot check which project handle a call receives.
/// </summary>
public interface ICPDevAppMainWindow {
	AppDomain GetAppDomain();
	Form GetMainForm();
	IEnumerable<ModuleInfoData> PelleRaLoadedModules();
	IEnumerable<PelleRaLangEditorCompiler> PelleRaEditorCompilers();
	bool RegisterEditor(PelleRaLangEditorCompiler NewEditor);
	bool UnRegisterEditor(PelleRaLangEditorCompiler RemoveEditor);
	IEnumerable<ICPDev_CurrentProjectInfo> PelleRaOpenedProjects();
	bool RegisterCryptoModule(ICPDev_CryptoString NewCryptoLib);
	bool UnRegisterCryptoModule(ICPDev_CryptoString RemoveCryptoLib);
	void ReportMessage(MessageNotifier notif);
	void SelectTreeNodeByProjectItem(object SelectElement, object MasterDocument);
	ICPDev_CurrentProjectInfo GetProjectInfo(object MasterDocument);
	string GetSTTextFromObject(object DispElement);
	bool SetSTTextForObject(object DispElement, string NewSTText);
	string GetCustomEditorData(object DispElement);
	bool SetCustomEditorData(object DispElement, string NewEditorData);
	string RenameElement(object DispElement, object MasterDocument, string NewUserName);
	void SetStatusMessage(string Hint);
	bool RegisterToolsMenuItem(UserMenuItem Item);
	bool UnregisterToolsMenuItem(UserMenuItem Item);
	void RemoveReportMessage(MessageNotifier message);
	void AddItemToToolStrip(ToolStripItem item);
	void RemoveItemFromToolStrip(ToolStripItem item);
	void ShowHideDataSourcesComboBox(bool visible);
	//---------------------------------------------------------------
	object OpenProjectFile(string FileName);
	/// <summary>
	/// Unlike OpenProjectFile, this variant also hands back a load status and load messages; as out
	/// parameters they must be assigned by every implementation before it returns.
	/// </summary>
	object OpenProjectFileEx(string FileName, out bool LoadNewStatus, out string LoadMsgs);
	MessageNotifier[] BuildProject(object MasterDocument);
	bool CloseProjectFile(object MasterDocument, int ShouldSaveFile);
	bool SaveFileAsAndCloseProject(object MasterDocument, string NewName);
	ICPDev_ProjManip GetProjectManip(object MasterDocument);
	bool LaunchConfigurerTool(object MasterDocument, out string error_message);
	//---------------------------------------------------------------
	object IsProjectFileOpen(string FName);
	object CreateNewProject(string NewFileName, out string FutLoadMsg);
	int GetDefaultCompilerSetting(int SettingType);
	//---------------------------------------------------------------
	CPDIChild CreateInternalEditorWindow(string EditorCompilerGUID, bool FillAsNew);
	//---------------------------------------------------------------
	void NotifyWindowTreeProjectChange(object MasterDocument);
	int GetCompilerSettingForProject(int SettingType, object MasterDocument);
	IFormVariableList PrepareVariableListWindow(object MasterDocument);
	/// <summary>
	/// Expands a leading "$Name\" of a path with the program's application path of that name.
	/// </summary>
	string UnfoldApplicationVariable(string PathWithVariable);
}

public interface ICPDevModuleInterface {
	bool InstallModule(ICPDevAppMainWindow ModuleMaster);
	bool RemoveModule(ICPDevAppMainWindow ModuleMaster);
	void GetModuleInfo(ref ModuleInfoData ModuleInfo);
	void SetModuleLCID(int RequestedLCID);
}

public interface ICPDev_ProjectManager {
	bool BeginManage();
	bool UpdateContents();
	bool UpdateContentsFromStream(Stream sourceStream);
	bool EndManage();
	/// <summary>
	/// Besides its int result, SeeHardwareMap reports success and error text through two out
	/// parameters, which every implementation must assign.
	/// </summary>
	int SeeHardwareMap(string UserCodeArgument, out bool OpStatus, out string ErrorText);
}

/// <summary>
/// Raises the six events declared first and exposes simulated memory through typed getters and
/// setters keyed by a uint address.
/// </summary>
public interface ICPSim_Target {
	//--- Events -------------------
	event CodeErrorEvent OnCodeError;
	event CycleStartEvent OnCycleStart;
	event CycleEndEvent OnCycleEnd;
	event BreakpointEvent OnBreakpoint;
	event StoppedEvent OnStopped;
	event PreCommandEvent OnPreCommand;
	//-------------------------------
	string Name { get; }
	Version VersionInfo { get; }
	//-----------------
	int LoadProgram(string sProgramName, int datasize);
	void SetTaskCycle(uint cycle, int task);
	void SetCycleStart(uint addr, int task);
	int SelectTask(int task);
	ushort GetProgramCRC();
	int Run(byte mode);
	int Stop();
	int Pause(bool bPause);
	bool IsOnLine();
	void Configure();
	//-----------------
	byte GetDataByte(uint addr);
	ushort GetDataWord(uint addr);
	uint GetDataDWord(uint addr);
	ulong GetDataLWord(uint addr);
	float GetDataReal(uint addr);
	double GetDataLReal(uint addr);
	string GetDataString(uint addr);
	void SetDataByte(uint addr, byte val);
	void SetDataWord(uint addr, ushort val);
	void SetDataDWord(uint addr, uint val);
	void SetDataLWord(uint addr, ulong val);
	void SetDataReal(uint addr, float val);
	void SetDataLReal(uint addr, double val);
	void SetDataString(uint addr, string data);
	//-----------------
	bool SaveState(XmlWriter refers);
	bool RestoreState(XPathNavigator node);
	void ResetState();
	bool GetCapability(string cap);
	void ProvideVariableLookup(GetVariableAtAddress lookupFunc);
	string GenerateReport();
	void SetBreakpoint(uint addr);
	uint GetExecutingIP();
	bool Accelerate(bool on);
	VMTaskState GetTaskState();
}

public struct ModuleInfoData {
	public string ModuleName;
	public string ModuleVersion;
	public string ModuleCopyright;
	public string ModuleDescription;
}

public enum StackTypes {
	CallStack,
	DataOfsStack
}

/// <summary>
/// Marked Serializable, so the runtime can copy these values by serialization, for example across
/// the AppDomain boundary the host exposes through GetAppDomain.
/// </summary>
[Serializable]
public struct VMRegisters {
	public uint wProgramCounter;
	public uint wDataOfsStackPtr;
	public uint wCallingStackPtr;
	public uint wDataOfs;
	public uint cycleStartAdr;
}

[Serializable]
public struct VMTaskState {
	public ulong Cycles;
	public ulong SystemClock;
	public ulong Duration;
	public uint Status1;
	public uint CycleTime;
}

/// <summary>
/// Values match PelleRaConstants.crError, crWarning and crHint, so either form can be compared with
/// the other.
/// </summary>
public enum CompilerReportMode { crmError = 1, crmWarning = 2, crmHint = 3, Error = crmError, Warning = crmWarning, Message = crmHint /*names used by callers*/ }

/// <summary>
/// Members are separate bits that combine by OR: a retained constant is vffRetain | vffConstant =
/// 0x0001 | 0x0004 = 0x0005. Each kVff_ name reuses the bit of an existing member and adds no new
/// flag.
/// </summary>
[Flags]
public enum VarVarFlags {
	vffRetain = 0x0001,
	vffAbsolute = 0x0002,
	vffConstant = 0x0004,
	vffHardware = 0x0008,
	vffInputPar = 0x0010,
	vffOutputPar = 0x0020,
	vffInOutPar = 0x0040,
	vffVarProcs = 0x0080,
	vffVarGlobal = 0x4000,
	vffOptInputPar = 0x8000,
	kVff_IsInput = vffInputPar, kVff_IsOutput = vffOutputPar, kVff_IsInOut = vffInOutPar, kVff_InitBind = vffOptInputPar
}

/// <summary>
/// Every alias resolves to one of four values, 0 to 3; the default value 0 is fitBuildIn, so a
/// zero-initialised SCPDev_FuncInfo reports a built-in implementation.
/// </summary>
public enum FuncImplType { fitBuildIn, fitUserDef, fitInLineFun, fitUnknown,
	BuildIn = fitBuildIn, User = fitUserDef, Inline = fitInLineFun, Unspecified = fitUnknown,
	ftyBuildIn = fitBuildIn, ftyUser = fitUserDef, ftyInline = fitInLineFun }

/// <summary>
/// The nine vtt members take 0 to 8 and every later name aliases one of them, for example RecOneOf
/// equals vttEnumType = 3 and typLibrary equals vttPackage = 7.
/// </summary>
public enum VarTypeTypes {
	vttBuildInType, vttArrayType, vttStructType, vttEnumType,
	vttAliasType, vttStringType, vttFunctionBlock,
	vttPackage, vttUnknown,
	BuildInType = vttBuildInType, Array = vttArrayType, RecItems = vttStructType, RecOneOf = vttEnumType, Alias = vttAliasType,
	String = vttStringType, FunctionBlock = vttFunctionBlock, Namespace = vttPackage, Unspecified = vttUnknown,
	typBuildIn = vttBuildInType, typFunBlock = vttFunctionBlock, typAlias = vttAliasType, typArray = vttArrayType, typLibrary = vttPackage, typStruct = vttStructType
}

//-------------------

public struct SCPDev_VarInfo {
	public string UserVarName;
	public string PhysVarName;
	public string UserTypeName;
	public string PhysTypeName;
	public bool Located;
	public string UserAddress;
	public string UserInitValue;
	/// <summary>
	/// Holds an OR of VarVarFlags bits; 0 means no flag is set, which is the value in a new struct.
	/// </summary>
	public VarVarFlags VariableFlags;
	public string Comment;
	public int HelpReference;
	public string VirtualFolder;
}

public struct SCPDev_TypeInfo {
	public string UserTypeName;
	public string PhysTypeName;
	public string Comment;
	public VarTypeTypes TypeCategory;
	public int HelpReference;
}

public struct SCPDev_FuncInfo {
	public string UserFuncName;
	public string PhysFuncName;
	public string UserReturnTypeName;
	public string PhysReturnTypeName;
	public bool MultiArg;
	/// <summary>
	/// As an array field of a struct, Parameters stays null until assigned, so readers check it
	/// before looping.
	/// </summary>
	public SCPDev_VarInfo[] Parameters;
	public FuncImplType ImplMethod;
	public string Comment;
	public int HelpReference;
}

public struct SCPDev_FBlkInfo {
	public string UserFBlkName;
	public string PhysFBlkName;
	public SCPDev_VarInfo[] InputPar;
	public SCPDev_VarInfo[] InOutPar;
	public SCPDev_VarInfo[] OutputPar;
	public SCPDev_VarInfo[] VisualizationParams;
	public string Comment;
	public int HelpReference;
}

/// <summary>
/// Each method yields struct values, so changing an element changes only a copy; the add, change
/// and delete operations live on ICPDev_ProjManip.
/// </summary>
public interface ICPDev_CurrentProjectInfo {
	string[] GetAllUserAvailTypeNames();
	IEnumerable<SCPDev_TypeInfo> GetAllUserTypeInfo();
	IEnumerable<SCPDev_VarInfo> GetAllGlobalVarsInfo();
	IEnumerable<SCPDev_FBlkInfo> GetAllFuncBlockInfo();
	IEnumerable<SCPDev_FuncInfo> GetAllFunctionInfo();
	IEnumerable<SCPDev_VarInfo> GetLocalVarCtxInfo(string CurrentCodeText);
	IEnumerable<SCPDev_VarInfo> GetGlobalVarInLocalCtxInfo(string CurrentCodeText);
}

public interface ICPDev_ProjManip {
	/// <summary>
	/// newVar is passed by ref, so the implementation may write changes back into the caller's
	/// struct; errorMessage must be assigned on every return.
	/// </summary>
	bool AddGlobalVariable(ref SCPDev_VarInfo newVar, out string errorMessage);
	bool ChangeGlobalVariableParam(SCPDev_VarInfo oldVar, SCPDev_VarInfo newVar, out string errorMessage);
	bool DeleteGlobalVariable(SCPDev_VarInfo oldVar, out string errorMessage);
	void RegisterProcAfterClose(ICPDev_ProjectClosedDelegate notify, Object Param);
	bool AddGlobalVariables(SCPDev_VarInfo[] newVars, out string errorMessage);
	bool DeleteGlobalVariables(SCPDev_VarInfo[] oldVars, out string errorMessage);
	void BeginUpdateVariable();
	bool EndUpdateVariable(out string errorMessage);
	int GetUpdateVariableStatus();
	void SetModifiedFlag(bool mask);
	void ResetModifiedFlag();
	IEnumerable<SCPDev_VarInfo> GetGlobalVariables();
}

public delegate void ICPDev_ProjectClosedDelegate(Object ProjectToken, Object Param);
// Callback/Delegate/EventArgs Stuff
public delegate void CustomDoubleClickHandler(Object user);
/// <summary>
/// BreakpointEvent and PreCommandEvent have the same signature, so one handler method can subscribe
/// to both, but an instance of one delegate type cannot be assigned to the other.
/// </summary>
public delegate void BreakpointEvent(uint address, ushort command);
public delegate void CodeErrorEvent(string sErrorMessage);
public delegate void CycleEndEvent();
public delegate void CycleStartEvent();
public delegate void StoppedEvent(int reason);
public delegate void PreCommandEvent(uint address, ushort command);
public delegate string GetVariableAtAddress(uint address);
#endregion

#region New Stuff
/// <summary>
/// These are const fields, so their values are copied into each assembly that uses them at compile
/// time, and a change takes effect there only after that assembly is rebuilt; SupportedLanguage is
/// built from the sl values.
/// </summary>
public static class PelleRaConstants {
	#region pelleraConstDefConsts
	public const int slUnknown = 0;
	public const int slDefault = 1;
	public const int slIEC_ST = 2;
	public const int slIEC_IL = 3;
	public const int slIEC_FBD = 4;
	public const int slIEC_SFC = 5;
	public const int slIEC_LD = 6;
	public const int slCPD_VMASM = 7;
	public const int elProgram = 1;
	public const int elFunction = 2;
	public const int elFunctionBlock = 3;
	public const int crError = 1;
	public const int crWarning = 2;
	public const int crHint = 3;
	#endregion
}

public interface ICPDev_CryptoString {
	string GetCryptoName();
	string MakeCryptedString(string str_we, string str_crypt);
	string GenerateCryptString();
	int GetCryptLevel();
}

public interface ICPDev_CryptoProvider {
	/// <summary>
	/// Both take a key and an IV as byte arrays and return an ICryptoTransform, which can drive a
	/// CryptoStream.
	/// </summary>
	ICryptoTransform CreateEncryptor(byte[] k, byte[] iv);
	ICryptoTransform CreateDecryptor(byte[] k, byte[] iv);
}

/// <summary>
/// Each member is defined from PelleRaConstants, so casting between the int and the enum keeps the
/// value.
/// </summary>
public enum SupportedLanguage {
	slUnknown = PelleRaConstants.slUnknown,
	slDefault = PelleRaConstants.slDefault,
	slIEC_ST = PelleRaConstants.slIEC_ST,
	slIEC_IL = PelleRaConstants.slIEC_IL,
	slIEC_FBD = PelleRaConstants.slIEC_FBD,
	slIEC_SFC = PelleRaConstants.slIEC_SFC,
	slIEC_LD = PelleRaConstants.slIEC_LD,
	slCPD_VMASM = PelleRaConstants.slCPD_VMASM
}

/// <summary>
/// Stack, memory and register calls select a task by name; GetData and SetData work on a byte range
/// given by start address and length.
/// </summary>
public interface ICPSim_DebuggingTarget {
	bool AddBreakpoint(uint address);
	bool RemoveBreakpoint(uint address);
	uint[] GetBreakpoints();
	uint[] GetStack(string taskName, StackTypes stack);
	byte[] GetData(string taskName, uint startAddress,
					uint length);
	bool SetData(byte[] data, string taskName, uint startAddress,
					uint length);
	VMRegisters GetRegisters(string taskName);
}

// Additional Parameters of Manager Stuff
public delegate bool OnMissingLibFile(ref string ReqRetFileName);

/// <summary>
/// Implemented by windows that show results of a project build; told after each rebuild.
/// </summary>
public interface ProjectStateChanged {
	void NotifyProjectRecompiled(object project);
}

/// <summary>
/// Dialog over the project's variables that the host prepares for an editor.
/// </summary>
public interface IFormVariableList {
	DialogResult ShowDialogWithGlobals();
	DialogResult ShowEditLocalVars(IEnumerable<SCPDev_VarInfo> variables, bool fillGlobals);
	IEnumerable<SCPDev_VarInfo> GetSelectedLocalVars();
}

/// <summary>
/// Marks an element of an editor's content that a line of the translated ST text can point at.
/// </summary>
public interface ICPD_Objs { }

/// <summary>
/// Lines MinRange up to MaxRange of the ST text translated from an editor came from ItemContent.
/// </summary>
public class Map_FileLine_POU {
	public int MinRange;
	public int MaxRange;
	public object ItemContent;
}

#endregion

}
