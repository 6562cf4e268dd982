// Issue 4: pipeline stages still to be written
using System;

namespace PelleRa.STComp05
{
    public partial class STParser
    {
        /// <summary>
        /// Value for CheckIsDirective's ReqVal: #error/#warning/#hint carry a text.
        /// </summary>
        public const bool IGNORE_CASE = true;

        /// <summary>
        /// Value for GetIdentifierByTree's AllowFromRoot: a called instance may be global.
        /// </summary>
        public const bool IGNORE_CTL_VAR_ON_DEF = true;

        public bool InitUserTypes_Arrays_Structs_Level2(ParserArguments arg)
        {
            throw new NotImplementedException();
        }

        public bool InitGlobalVariables_Level3(ParserArguments arg)
        {
            throw new NotImplementedException();
        }

        public bool GenerateVMASMCode_Level3(ParserArguments arg)
        {
            throw new NotImplementedException();
        }

        public bool CreateExpressionTree(STIdentifier MasterID, TokenList Tokens, ParserArguments arg, out ExpressionNode Tree)
        {
            throw new NotImplementedException();
        }

        public static bool CreateAddressingVariable(ref STVariable AddrVar, STIdentifier MasterID, ParserArguments arg, int SrcLine)
        {
            throw new NotImplementedException();
        }

        public STVariable DoMergingVariables(VMInstrList StoreResult, STIdentifier MasterID, STVariable Var1, STVariable Var2, BasicToken Oper, ParserArguments arg)
        {
            throw new NotImplementedException();
        }

        public bool SyncVariableWithGlobal(STVariable Var, VMInstrList StoreResult, STIdentifier MasterID, bool WriteBack, ParserArguments arg, int SrcLine)
        {
            throw new NotImplementedException();
        }

        public static bool ParseBool(string s, out int r, IdentRoot GlobalRoot)
        {
            throw new NotImplementedException();
        }

        public bool UserFunctionCall(TokenList InputTokens, STIdentifier MasterID, ref VMInstrList StoreResult, ParserArguments arg, ref bool isDirective)
        {
            throw new NotImplementedException();
        }

        public bool FetchILArguments(STIdentifier MasterID, TokenList InputTokens, ParserArguments arg, out ExpressionNode expression, ref VMInstrList StoreResult)
        {
            throw new NotImplementedException();
        }

        public bool MakeOldAssignmentCode(BasicToken Target, VMInstrList StoreResult, STIdentifier MasterID, ParserArguments arg, ref STVariable Value)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteUploadContentAsWrite(STVariable DestVar, STAbstractType DestBaseType, STVariable Value, STIdentifier MasterID, VMInstrList StoreResult, ParserArguments arg)
        {
            throw new NotImplementedException();
        }
    }
}
