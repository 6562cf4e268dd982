using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace PelleRa.STComp05
{
  [Serializable]
  public class STNamespace : STIdentifier
  {
    public STNamespace() : base()
		{
			// A namespace only groups members, so it is never given storage.
			fAllocated = AllocStatus.asForbiddenAllocation;
			fTypeCat = STTypeCat.tcNamespace;
			fMemberList = new List<STIdentifier>();
    }

    public bool RegisterMemberInNamespace(string ReqNameSpace, STIdentifier RegIdent)
    {
      // A name with no dot is the last level. The namespace is found or created under this one,
      // and the identifier is registered inside it.
      if (ReqNameSpace.IndexOf('.') == -1)
      {
        STIdentifier sti = QueryMemberNameAndType(ReqNameSpace, STTypeCat.tcNamespace);
        if (sti == null)
        {
          sti = new STNamespace();
          sti.Nazwa = ReqNameSpace;
          if (RegisterMember(sti) == false)
          {
            return false;
          }
        }
        return sti.RegisterMember(RegIdent);
      }
      // For a dotted path, the first segment is resolved or created here and the rest of the path
      // is handed on to it. Example: "A.B.C" registers A here, then passes "B.C" to A.
      string[] vecS = ReqNameSpace.Split('.');
      string NSPart = vecS[0];
      // The cast is safe only because the lookup asks for tcNamespace. A member of another
      // category with the same name counts as missing, and the new namespace then fails to
      // register.
      STNamespace stn = (STNamespace)QueryMemberNameAndType(NSPart, STTypeCat.tcNamespace);
      if (stn == null)
      {
        stn = new STNamespace();
        stn.Nazwa = vecS[0];
        if (RegisterMember(stn) == false)
        {
          return false;
        }
      }
      // string.Join with start 1 drops the first segment. The path always has at least two
      // segments here, so the remaining count is never zero.
      return stn.RegisterMemberInNamespace(string.Join(".",vecS,1,vecS.Length-1), RegIdent);
    }

    /// <summary>
    /// This follows the same path walk as RegisterMemberInNamespace. ErrInf is empty on success and
    /// holds a formatted message on every failure except an unknown code from RegisterFunction.
    /// </summary>
    public bool RegisterFunctionInNamespace(string ReqNamespace, STFunction Fun, out string ErrInf)
    {
      string ErrInfF = Messages.Parser_E1D3;
      ErrInf = string.Empty;

      if (ReqNamespace.IndexOf('.') == -1)
      {
        STIdentifier sti = QueryMemberNameAndType(ReqNamespace, STTypeCat.tcNamespace);
        if (sti == null)
        {
          sti = new STNamespace();
          sti.Nazwa = ReqNamespace;
          if (RegisterMember(sti) == false)
          {
            ErrInf = String.Format(ErrInfF,ReqNamespace,Fun.Nazwa);
            return false;
          }
        }
        // All overloads of one name share a single STFunNames entry. The entry is created the
        // first time the name appears, and each function is then added to it by signature.
        STFunNames fqn = sti.QueryMemberName(Fun.Nazwa) as STFunNames;
        if (fqn == null)
        {
          fqn = new STFunNames(Fun.Nazwa);
          if (sti.RegisterMember(fqn) == false)
          {
            ErrInf = String.Format(Messages.Parser_E1D4,fqn.Nazwa,sti.PNazwa);
            return false;
          }
        }
        int opcde;
        if (!fqn.RegisterFunction(Fun, out opcde))
        {
          // Code 1 means the function's category differs from the overloads already registered.
          // Code 2 means an overload with the same signature already exists.
          switch (opcde)
          {
            case 1:
              ErrInf = String.Format(Messages.Parser_E1D5,Fun);
              break;
            case 2:
              ErrInf = String.Format(Messages.Parser_E1D6,Fun.CreateFunctionSignature());
              break;
          }
          return false;
        }
        return true;
      }
      string[] vecS = ReqNamespace.Split('.');
      string NSPart = vecS[0];
      STNamespace stn = (STNamespace)QueryMemberNameAndType(NSPart, STTypeCat.tcNamespace);
      if (stn == null)
      {
        stn = new STNamespace();
        stn.Nazwa = vecS[0];
        if (RegisterMember(stn) == false)
        {
          ErrInf = String.Format(ErrInfF,ReqNamespace,Fun.Nazwa);
          return false;
        }
      }
      return stn.RegisterFunctionInNamespace(string.Join(".", vecS, 1, vecS.Length - 1), Fun, out ErrInf);
    }
  }
  /// <summary>
  /// This variable describes declared program variable.
  /// </summary>
  [Serializable]
  public class STVariable: STIdentifier
	{
    /// <summary>
    /// These visibility flags are separate bits, so they can be combined with OR and tested one by
    /// one.
    /// </summary>
    public const int vvRetain = (1 << 0);
    public const int vvAbsolute = (1 << 1);
    public const int vvConstant = (1 << 2);
    public const int vvHardware = (1 << 3);
    public const int vvInpFunPar = (1 << 4);
    public const int vvOutFunPar = (1 << 5);
    public const int vvInOutFunPar = (1 << 6);
    public const int vvVarProcs = (1 << 7);
    public const int vvImmgcLabel = (1 << 8);
    public const int vvImmrcLabel = (1 << 9);
    public const int vvImmgdLabel = (1 << 10);
    public const int vvImmrdLabel = (1 << 11);
    public const int vvImmSized = (1 << 12);
    public const int vvImmAnySize = (1 << 13);
    public const int vvGlobal = (1 << 14);
    public const int vvOptionalInputParam = (1 << 15);
    public const int vvFunctionReturnField = (1 << 16);
    public const int vvGlobalShadow = (1 << 17);
    public const int vvShadowOnlyRead = (1 << 18);
    public const int vvShadowOnlyWrite = (1 << 19);
    public const int vvVariableReplacedConst = (1 << 20);
    public const int vvMergeableVariable = (1 << 21);
    public const int vvHiddenNoReportVariable = (1 << 22);
    public const int vvChannelVariable = (1 << 23);
    public const int vvHiddenOnlineView = (1 << 24);

		public string VarTypeAsString;
    public STAbstractType VarType;
		public string VarLocDesc;
		/// <remarks>
		/// <para>Variable visibility, can be <b>vvRetain</b>, <b>vvAbsolute</b>,
		/// <b>vvConstant</b>, <b>vvHardware</b>, <b>vvInpFunPar</b>, <b>vvOutFunPar</b> or
		/// for sys procedures: <b>vvImmgcLabel</b>, <b>vvImmrcLabel</b>, <b>vvImmSized</b>.
		/// They can be sum (eg. <b>vvInpFunPar</b> | <b>vvConstant</b>) when necessary.</para>
    /// <para>Variables are divided into four visibility groups:</para>
    /// <list type="bullet">
    ///   <item>Retain memory, with possibility of add <b>AT %M*</b> declaration</item>
    ///   <item>
    ///     <term>Absolute address:</term>
    ///     <description>variables that is directly bound to one of memory area form <b>vvHardware</b> type</description>
    ///   </item>
    ///   <item>Constant variables</item>
    ///   <item>
    ///     <term>Hardware variables:</term>
    ///     <description>
    ///       variables from this type form <b>vvHardware</b> enumeration used
		///       with <b>vvAbsolute</b> visibility as direct address pointer to
		///       hardware memory mapping.
    ///     </description>
    ///   </item>
    /// </list>
    /// <para>Function parameter variables can by absolute or constant, eg if <b>vvInpFunPar</b>
    /// is set, <b>vvAbsolute</b> or <b>vvConstant</b> can be set also.</para>
		/// </remarks>
    public int VarVisibility;
		public int PrivateInstanceFunctionBlockFlags;
		public int OrderNumber;
    public string ConstValue;
    /// <summary>
    /// Contructor for <see cref="STVariable"/> type.
    /// </summary>
    public STVariable():base()
		{
			fAllocated = AllocStatus.asNotSet;
			fTypeCat = STTypeCat.tcVariable;
			fMemberList = new List<STIdentifier>();
		}
  };
  /// <summary>
  /// Abstract data type. Always derived
  /// </summary>
  /// <remarks>
  /// <para><b><u>Version:</u> 0.4.0.31;</b></para>
  /// <para>This class is base for all data types, include all basic data types and
  /// all proglams/function blocks used in this environment.</para>
  /// </remarks>
  [Serializable]
  public abstract class STAbstractType: STIdentifier {
		public const int atSkipExternalAuto = 1;
		public const int atMakePtrCopyForGlobal = 2;

		public string DefaultInitValue;
		public Boolean UsedInProject;
		public int ATFlags;

		/// <summary>
		/// Buildin type (of later "derived" type) tag value.
		/// </summary>
		protected STTypeDescriptor fTypeDescriptor;

		/// <summary>
		/// Get buildin type tag
		/// </summary>
		/// <returns>fTypeDescriptor value</returns>
		public STTypeDescriptor GetTypeDescriptor()
		{
			return fTypeDescriptor;
		}

		public void UpdateTypeDescriptor(long lv)
		{
			// Bit 1 of the status marks a descriptor already calculated. The first call stores the
			// value and every later call must match it, which keeps a type's descriptor fixed once
			// set.
			if(!CPD_Objs.HasBitSet((int)fTypeDescriptor.status, 1)) {
				fTypeDescriptor.value = lv;
				fTypeDescriptor.status |= AllocStatus.asCalculated;
			} else {
				// Repeating an update with the same value is allowed and changes nothing.
				if(fTypeDescriptor.value != lv) {
					throw new ArgumentException("Unable to update value of type descriptor for type: " + PNazwa);
				}
			}
		}

	};

	/// <summary>
	/// Buildin type descriptor
	/// </summary>
	/// <remarks>
	/// <para><b><u>Version:</u> 0.4.0.10;</b></para>
	/// <para>Class <see cref="STBuildInType"/> contents data that repesents basic build type data like
	/// LTIME, etc. Also for parsers simplification strings are included in this form.</para>
	/// </remarks>
	[Serializable]
	public class STBuildInType: STAbstractType {

		public STBuildInType() : base()
		{
			// Built-in types have a size fixed at construction, so allocation is already
			// calculated.
			fAllocated = AllocStatus.asCalculated;
			fTypeCat = STTypeCat.tcBuildInType;
		}
		
		public STBuildInType(string Nazwa, int AllocBytes, string InitValue, STTypeDescriptor guidDescr) : this()
		{
			this.Nazwa = Nazwa;
			this.fAllocSize = AllocBytes;
			this.DefaultInitValue = InitValue;
			this.fTypeDescriptor = guidDescr;
		}

	};

	/// <summary>
	/// Buildin String type descriptor
	/// </summary>
	/// <remarks>
	/// <para><b><u>Version:</u> 0.4.0.10;</b></para>
	/// </remarks>
	[Serializable]
	public class STBIStringType : STBuildInType
	{
		public const int stfUnicodeString = (1<<0);
		private const int InternalStringSize = 4;

		public const String StandardDefaultInit = "''";
		public const String StandardDefaultInitWString = "\"\"";

		public int FixedStatus;
		/// <summary>
		/// Declared data fields size.
		/// </summary>
		public int SpaceSize;
		public int stFlags;
		public STBIStringType(int strTypeFlags) : base()
		{
			stFlags = strTypeFlags;
			// The size is known, but it is also marked for later dynamic calculation, because the
			// declared length can still change through SetStringMaxLength.
			fAllocated = AllocStatus.asCalculated|AllocStatus.asDefferedCalculationDynamic;
			fTypeCat = STTypeCat.tcStringType;
			// A string with no declared length takes only the four internal bytes, doubled for
			// Unicode.
			this.fAllocSize = InternalStringSize;
			if (CPD_Objs.HasBitSet(stFlags, stfUnicodeString))
				this.fAllocSize *= 2;
			this.ATFlags = 0;
		}
		public STBIStringType(string Nazwa, int MaxLengthCharacters, string InitValue, int strTypeFlags) : this(strTypeFlags)
		{
			this.Nazwa = Nazwa;
			this.SpaceSize = MaxLengthCharacters;
			this.DefaultInitValue = InitValue;
			// Four internal bytes come before the character space. Example: STRING[10] takes 4 +
			// 10 = 14 bytes, and the WSTRING form takes 28.
			this.fAllocSize = InternalStringSize + MaxLengthCharacters;
			if (CPD_Objs.HasBitSet(this.stFlags, stfUnicodeString))
				this.fAllocSize *= 2;

			// Status is set to calculated here, so a later UpdateTypeDescriptor call must pass
			// this same value or it throws.
			this.fTypeDescriptor.status = AllocStatus.asCalculated;
			if (CPD_Objs.HasBitSet(this.stFlags, stfUnicodeString))
				this.fTypeDescriptor.value = 0x210000000000000FL | (long)this.fAllocSize << 48;
			else
				this.fTypeDescriptor.value = 0x200000000000000FL | (long)this.fAllocSize << 48;
		}

		public void SetStringMaxLength(int newLen)
		{
			this.SpaceSize = newLen;
			// SpaceSize and fAllocSize must change together so that GetStringMaxLength, which
			// reads only fAllocSize, agrees with SpaceSize.
			this.fAllocSize = InternalStringSize + newLen;
			if (CPD_Objs.HasBitSet(this.stFlags, stfUnicodeString))
				this.fAllocSize *= 2;
		}
		public int GetStringMaxLength()
		{
			// This reverses SetStringMaxLength: halve for Unicode, then drop the four header
			// bytes. Example: 28 gives 14, then 10.
			int size = this.fAllocSize;
			if (CPD_Objs.HasBitSet(this.stFlags, stfUnicodeString))
				size /= 2;
			return size - InternalStringSize;
		}
		public String MakeStringDeclaration(STParser.ParserArguments parserArguments)
		{
			if (CPD_Objs.HasBitSet(stFlags, stfUnicodeString)) {
				// Only a name containing '?' gets an explicit length in the declaration. Any other
				// name is written as the bare type keyword.
				if (Nazwa.IndexOf('?') != -1)
					return String.Format("WSTRING[{0}]", this.SpaceSize);
				else
					return "WSTRING";
			}
			else {
				if (Nazwa.IndexOf('?') != -1)
					return String.Format("STRING[{0}]", this.SpaceSize);
				else
					return "STRING";
			}
		}
	}
  /// <summary>
  /// Program data identification type item.
  /// </summary>
  /// <remarks>
  /// <para><b><u>Version:</u> 0.4.0.21;</b></para>
  /// <para>Class <b>STProgram</b> can contain two basic elements:</para>
  /// <list type="bullet">
  ///   <item>
  ///     <term><c>Variables</c></term>
  ///     <description>Describes variable that exists in program . More details
  ///     in <see cref="STVariable"/>.</description>
  ///   </item>
  ///   <item>
  ///     <term><c>Function calls</c></term>
  ///     <description>It can call functions (<see cref="STFunction"/>) using
  ///     <c>CAL</c> operator, then this must be extected.</description>
  ///   </item>
  /// </list>
  /// <para>With general use is the second element.</para>
  /// </remarks>
  [Serializable]
  public class STProgram : STAbstractType, STIOptimizeAbility
  {
    public STProgram() : base()
		{
			fAllocated = AllocStatus.asNotSet;
			fMemberList = new List<STIdentifier>();
			fTypeCat = STTypeCat.tcProgram;
		}
		public int Flags;
		public const int pfDiscriminatedGlobalShadow = (1 << 0);
		public enum STPrgFlags { AbsoluteMemoryLocation = pfDiscriminatedGlobalShadow }
    /// <summary>
    /// The overlay map is not serialized. After deserialization it is null until SetOptOverlayMap
    /// is called again.
    /// </summary>
    [NonSerialized]
    public VarOvrMappingNode<VarOvrMappingStub> OvrMap;
    public void SetOptOverlayMap(VarOvrMappingNode<VarOvrMappingStub> nwmap)
    {
      OvrMap = nwmap;
    }
    public VarOvrMappingNode<VarOvrMappingStub> GetOptOverlayMap()
    {
      return OvrMap;
    }
    public STIdentifier GetThisMasterID() {
      return this;
    }
  }
  /// <summary>
  /// Task identification section.
  /// </summary>
  /// <remarks>
  /// <para><b><u>Version:</u> 0.4.0.21;</b></para>
  /// <para>This object inherits abilty to call defferent programs (<see cref="STProgram"/>)
  /// in a specified procedure order.</para>
  /// </remarks>
  [Serializable]
  public class STTask: STIdentifier
  {
    public const int tfDefault = (1 << 0);
    public List<string> CallProgram;
    public List<STVariable> CallPrgData;
    public int TaskType, TimeInterval;
    public string TaskSuffixName;
    public const int tfSystem = (1 << 1);
    public const int tfInitGlobVar = (1 << 2);
    public int TaskFlags;
    public STTask() : base()
		{
			fAllocated = AllocStatus.asNotSet;
			fMemberList = new List<STIdentifier>();
			TaskType = 0;
			// New tasks start with type 0 and an interval of 200.
			TimeInterval = 200;
			CallProgram = new List<string>();
			CallPrgData = new List<STVariable>();
			fTypeCat = STTypeCat.tcTask;
		}

		public void AddProgram(string iter, STProgram prgg)
		{
      // A program already bound to this task reuses its instance variable, so it is not created a
      // second time.
      foreach(STIdentifier x in this.fMemberList)
			{
				STVariable spx = x as STVariable;
				if((spx != null) && spx.VarType == prgg)
				{
					CallProgram.Add(iter);
					CallPrgData.Add(spx);
					return;
				}
			}
			STVariable sprg = new STVariable();
			// A new instance is named from the program and the member count plus one, padded to
			// two digits. Example: the third member of "Main" becomes "Main_03".
			sprg.Nazwa = string.Format("{0}_{1:D02}", prgg.Nazwa, this.fMemberList.Count + 1);
			sprg.VarType = prgg;
			sprg.VarTypeAsString = prgg.PNazwa;
			RegisterMember(sprg);

			CallProgram.Add(iter);
			CallPrgData.Add(sprg);
		}

	};
  /// <summary>
  /// Function description.
  /// </summary>
  /// <remarks>
  /// <para><b><u>Version:</u> 0.4.9.13;</b></para>
  /// <para>The clss <b>STFunction</b> is used as description for user defined function,
  /// also as defination for every extension function.</para>
  /// </remarks>
  [Serializable]
  public class STFunction : STAbstractType, STIOptimizeAbility
	{
		public string ReturnTypeAsString;
    public STAbstractType ReturnType;
    public bool MulitArg
    {
      get
      {
        // Only built-in functions can take multiple arguments. Every other function reports false.
        STBuildInFunc stb = this as STBuildInFunc;
        return stb != null && stb.fMultiArg;
      }
    }
    [NonSerialized]
    public VarOvrMappingNode<VarOvrMappingStub> OvrMap;

    public STFunction(STTypeCat FunctionType) : base()
		{
			// Only user functions have their allocation left open. Built-in, system and inline
			// functions never get storage, and any other category leaves the base allocation
			// status unchanged.
			switch(FunctionType)
			{
				case STTypeCat.tcUserFunction:
					fAllocated = AllocStatus.asNotSet;
					break;
				case STTypeCat.tcBuildInFunction:
				case STTypeCat.tcSysProc:
				case STTypeCat.tcInlineFunction:
					fAllocated = AllocStatus.asForbiddenAllocation;
					break;
			}
			fMemberList = new List<STIdentifier>();
			fTypeCat = FunctionType;
    }

    public STVariable GetParameter(int ParNumber)
		{
			foreach(STIdentifier i in fMemberList)
			{
				STVariable svar = i as STVariable;
				// HasBitSet is given a mask of both input flags, so a parameter is matched by its
				// OrderNumber among input and optional-input variables.
				if((svar != null) && CPD_Objs.HasBitSet(svar.VarVisibility, STVariable.vvInpFunPar|STVariable.vvOptionalInputParam) && (ParNumber == svar.OrderNumber))
					return svar;
			}
			return null;
    }

    public List<STVariable> GetAllParameters() {
      List<STVariable> retl = new List<STVariable>();
      foreach (STIdentifier i in fMemberList) {
				STVariable svar = i as STVariable;
				if((svar != null) && CPD_Objs.HasBitSet(svar.VarVisibility, STVariable.vvInpFunPar|STVariable.vvOptionalInputParam))
					retl.Add(svar);
			}
      return retl;
    }

    public int GetParametersCount()
    {
      int cnt = 0;
      foreach (STIdentifier i in fMemberList) {
				STVariable svar = i as STVariable;
				if((svar != null) && CPD_Objs.HasBitSet(svar.VarVisibility, STVariable.vvInpFunPar|STVariable.vvOptionalInputParam))
					cnt++;
			}
      return cnt;
    }
    /// <summary>
    /// Parameters are renumbered 0, 1, 2 … in the order of their old OrderNumber values, which
    /// closes any gaps. Example: orders 3, 7, 5 become 0, 2, 1.
    /// </summary>
    public void ReorderParameters() {
      List<STVariable> atmpv = this.GetAllParameters();
      int cnt = 0;
      while (atmpv.Count > 0) {
        STVariable stmax = atmpv[0];
        for (int i = 1; i < atmpv.Count; i++) {
          STVariable stcmp = atmpv[i];
          // The variable with the smallest remaining OrderNumber is chosen and takes the next
          // index. Among equal values the earlier one in the list wins.
          if (stcmp.OrderNumber < stmax.OrderNumber) {
            stmax = stcmp;
          }
        }
        stmax.OrderNumber = cnt++;
        atmpv.Remove(stmax);
      }
    }
    /// <summary>
    /// The signature lists parameter types by index from 0. It relies on the OrderNumber values
    /// being contiguous, because GetParameter returns null for a missing index.
    /// </summary>
    public virtual string CreateFunctionSignature()
    {
      StringBuilder sbldr = new StringBuilder();
      sbldr.Append(Nazwa);
      sbldr.Append('(');
      int pcnt = GetParametersCount();
      for (int i = 0; i < pcnt; i++)
      {
        STVariable tmpsv = GetParameter(i);
        if(i != 0) { sbldr.Append(", "); }
        sbldr.Append(tmpsv.VarTypeAsString);
      }
      sbldr.Append(')');
      return sbldr.ToString();
    }
    /// <summary>
    /// Existing members are detached from this parent before the list is refilled with null slots.
    /// SetParameterRef then fills the slots by index.
    /// </summary>
    public void SetParameterCapacity(int ParamNumber)
    {
      foreach (STIdentifier stsp in fMemberList)
      {
        stsp.ParentObject = null;
      }
      fMemberList.Clear();
      fMemberList.Capacity = ParamNumber;
      for(int i = 0;i < ParamNumber;i++)
      {
        fMemberList.Add(null);
      }
      
    }
    /// <summary>
    /// Inserts variable into definition.
    /// </summary>
    /// <param name="ParamLocale">If <c>"*"</c>, parameter is placed at the last position.</param>
    public bool SetParameterRef(string ParamLocale, STVariable ParameterRef)
    {
      int loc;
      // "*" takes the last slot according to the list's capacity. A number is used as a direct
      // index, and any other text is rejected without changing anything.
      if (ParamLocale.Equals("*",StringComparison.Ordinal))
      {
        loc = fMemberList.Capacity - 1;
      }
      else if (!int.TryParse(ParamLocale, out loc))
      {
        return false;
      }
      fMemberList[loc] = ParameterRef;
      // OrderNumber is kept equal to the slot index, because GetParameter looks parameters up by
      // OrderNumber.
      ParameterRef.OrderNumber = loc;
      ParameterRef.ParentObject = this;
      return true;
    }
    public void SetOptOverlayMap(VarOvrMappingNode<VarOvrMappingStub> nwmap)
    {
      OvrMap = nwmap;
    }
    public VarOvrMappingNode<VarOvrMappingStub> GetOptOverlayMap()
    {
      return OvrMap;
    }
    public STIdentifier GetThisMasterID() {
      return this;
    }
	};

  [Serializable]
  public class ConversionRule
  {
    public enum ConversionRuleMethod
    {
        crmUseCastingFunction,
        crmUseChainFunction,
        crmUseRetypedConst
    }
    public STAbstractType fromType, toType;
    public STFunction[] withFunction;
    public ConversionRuleMethod method;
    public String conversionName;
    public ConversionRule() { }
  }

  /// <summary>
	/// Function block description class
	/// </summary>
	/// <remarks>
	/// <para><b><u>Version:</u> 0.4.8.10;</b></para>
	/// </remarks>
  [Serializable]
	public class STFunctionBlock : STAbstractType, STIOptimizeAbility
  {
    public const int fbpVariableInitWithConsts = (1 << 0);
    public const int fbpPlaceInstancesInDebug = (1 << 1);
    public const int fbpNoBodyCallInstance = (1 << 2);
    public const int fbpThisInstanceAlreadyUsed = (1 << 3);
    public const int fbpEnumEveryInstance = (1 << 4);
    public const int fbpAppliedEnumEveryInstance = (1 << 5);
    public const int fbpHardwareBodyCall = (1 << 6);
    public const int fbpPlaceUIDVar = (1 << 7);
    public const int fbpDisableLocalVarAlign = (1 << 8);
    public const int fbpPermitLDWithoutEN = (1 << 9);

    public const String PlacedUIDVarName = "UID";

    public const int StartEnumFromNum = 0;

    public int fbFunBlkParams;
    public int InstanceEnumerator;
    public FBHardwareParameters hwParam;
    [NonSerialized]
    public VarOvrMappingNode<VarOvrMappingStub> OvrMap;

    public List<STVariable> GetParameterList(int ReqParType)
    {
      List<STVariable> rv = new List<STVariable>();
      // Only the parameter flags are kept from the request. Passing -1 therefore selects every
      // kind of parameter and never other flags.
      ReqParType &= STVariable.vvInOutFunPar|STVariable.vvInpFunPar|STVariable.vvOutFunPar|STVariable.vvVarProcs|STVariable.vvOptionalInputParam;
			foreach(STIdentifier i in fMemberList)
			{
				STVariable svar = i as STVariable;
				if((svar != null) && CPD_Objs.HasBitSet(svar.VarVisibility, ReqParType))
				{
					rv.Add(svar);
				}
			}
      return rv;
    }

    public List<STVariable> GetParameterList()
    {
      return GetParameterList(-1);
    }

    public STFunctionBlock() : base()
    {
      // The size of a function block is worked out later from its members.
      fAllocated = AllocStatus.asDefferedCalculationDynamic;
		  fMemberList = new List<STIdentifier>();
		  fTypeCat = STTypeCat.tcFunctionBlock;
    }

    public void SetOptOverlayMap(VarOvrMappingNode<VarOvrMappingStub> nwmap)
    {
      OvrMap = nwmap;
    }
    public VarOvrMappingNode<VarOvrMappingStub> GetOptOverlayMap()
    {
      return OvrMap;
    }
    public STIdentifier GetThisMasterID() {
      return this;
    }
  };
  /// <summary>
  /// Not only name
  /// </summary>
  /// <remarks>
  /// <para><b><u>Version:</u> 0.4.8.0;</b></para>
  /// <para>This class is general use for looking method by its name. It have no value for parser, but
  /// allows work with mutant on late-stage of parsing process, it means when argumets of function are known.</para>
  /// </remarks>
  [Serializable]
  public class STFunNames : STAbstractType
  {
    protected Dictionary<string, STFunction> fHashList;
    public STFunNames(string FNazwa)
    {
			// fMemberList is set to null first and then given a new list, so after construction it
			// is never null.
			fMemberList = null;
      fAllocated = AllocStatus.asNotSet;
      fTypeCat = STTypeCat.tcUserFunction;
      fHashList = new Dictionary<string, STFunction>();
      fMemberList = new List<STIdentifier>();
      this.Nazwa = FNazwa;
    }
    /// <summary>
    /// Register function with specified parameters in function names list.
    /// </summary>
    /// <param name="fun">Function with parameters to register.</param>
    /// <param name="ErrorCode">0 - OK, 1 - Wrong Binding, 2 - Mutants already provided.</param>
    /// <returns>true if succeded false in another case.</returns>
    public bool RegisterFunction(STFunction fun, out int ErrorCode)
    {
      // The first registered function decides the category of the whole name, and later ones must
      // match it. A function's parent becomes this entry's parent, not the entry itself.
      ErrorCode = 0;
      string signature = fun.CreateFunctionSignature();
      if (fHashList.Count == 0)
      {
        fHashList.Add(signature,fun);
        fMemberList.Add(fun);
        this.fTypeCat = fun.TypeCat;
        fun.ParentObject = this.ParentObject;
      }
      else if (this.TypeCat == fun.TypeCat)
      {
        // Duplicates are found by signature string, so two functions with the same name and the
        // same parameter types clash.
        if (fHashList.ContainsKey(signature))
        {
          ErrorCode = 2;
          return false;
        }
        fHashList.Add(signature, fun);
        fMemberList.Add(fun);
        fun.ParentObject = this.ParentObject;
      }
      else
      {
        ErrorCode = 1;
        return false;
      }
      return true;
    }
    public bool HaveMutants
    {
      get
      {
        // More than one signature means the name is overloaded.
        return fHashList.Count > 1;
      }
    }
    public STFunction GetFunBySignature(string Singature)
    {
      STFunction func;
      if (fHashList.TryGetValue(Singature, out func))
      {
        return func;
      }
      else
      {
        return null;
      }
    }
    public bool UnRegisterFunction(STFunction fun)
    {
      string signature = fun.CreateFunctionSignature();
      // The order of checks matters. The dictionary entry is removed only if the function was
      // found in the member list, so the two collections stay in step.
      return fHashList.ContainsKey(signature) && fMemberList.Remove(fun) && fHashList.Remove(signature);
    }
    /// <summary>
    /// This function is used for getting fast access to function description.
    /// </summary>
    /// <returns>First registered user function, or null when there is none.</returns>
    public STFunction ReturnFirstUserFunction()
    {
      // fMemberList can be null only if it is cleared after construction. The check stops the loop
      // from failing in that case.
      if (fMemberList != null)
      {
        foreach (STIdentifier sti in fMemberList)
        {
          // Only the first member with the user-function category is returned. Overloads of other
          // categories are skipped.
          if (sti.TypeCat == STTypeCat.tcUserFunction)
          {
            return sti as STFunction;
          }
        }
      }
      return null;
    }
  }
  /// <summary>
  /// Buildin procedure identifier
  /// </summary>
  /// <remarks>
  /// <para><b><u>Version:</u> 0.4.0.10;</b></para>
  /// <para>System/Code passed procedure class is used for descriptions of
  /// funtion that generate small and compact Intermediate Language Code inserted
  /// directly in to POU.</para>
  /// </remarks>
  [Serializable]
  public class STVMSysProc : STFunction
  {
    public string BuildInVMCode;
    public STVMSysProc() : base(STTypeCat.tcSysProc)
    {
    }
	/// <summary>
	/// Create function signature.
	/// </summary>
	/// <returns>Returns function signature string.</returns>
    /// <remarks>
    /// <para><b><u>Version:</u> 0.2.9.9;</b></para>
    /// <para>The system procedure is called without calling parameters, so every parameter
    /// is directly put into byte code. This function adds information about how every
    /// paramter in <see cref="STVariable"/> is handled: <c>imm/gclabel/gdlabel/rclabel/rdlabel</c></para>
    /// </remarks>
    public override string CreateFunctionSignature()
    {
      StringBuilder sbldr = new StringBuilder();
      sbldr.Append(Nazwa);
      sbldr.Append('(');
      int pcnt = GetParametersCount();
      for (int i = 0; i < pcnt; i++)
      {
        STVariable tmpsv = GetParameter(i);
        if(i != 0) { sbldr.Append(", "); }
        // The checks run in a fixed order, so when several flags are set, only the first match
        // gives the prefix. vvImmAnySize is checked before vvImmSized.
        if (CPD_Objs.HasBitSet(tmpsv.VarVisibility, STVariable.vvImmAnySize))
        {
          sbldr.Append(":imm.*");
        }
        else if (CPD_Objs.HasBitSet(tmpsv.VarVisibility, STVariable.vvImmgcLabel))
        {
          sbldr.Append(":gclabel.");
        }
        else if (CPD_Objs.HasBitSet(tmpsv.VarVisibility, STVariable.vvImmgdLabel))
        {
          sbldr.Append(":gdlabel.");
        }
        else if (CPD_Objs.HasBitSet(tmpsv.VarVisibility, STVariable.vvImmrcLabel))
        {
          sbldr.Append(":rclabel.");
        }
        else if (CPD_Objs.HasBitSet(tmpsv.VarVisibility, STVariable.vvImmrdLabel))
        {
          sbldr.Append(":rdlabel.");
        }
        else if (CPD_Objs.HasBitSet(tmpsv.VarVisibility, STVariable.vvImmSized))
        {
          sbldr.Append(":imm.");
        }
        sbldr.Append(tmpsv.VarTypeAsString);
      }
      sbldr.Append(')');
      return sbldr.ToString();
    }
  }
  /// <summary>
  /// Buildin function identifier
  /// </summary>
  /// <remarks>
  /// <para><b><u>Version:</u> 0.4.0.10;</b></para>
  /// <para>Buildin identifier class is used for descriptions of build-in functions.</para>
  /// </remarks>
  [Serializable]
  public class STBuildInFunc : STFunction
  {
    public bool fMultiArg;
    public string BuildInVMCode;
    public STBuildInFunc():base(STTypeCat.tcBuildInFunction)
    {
    }
  }
}
