/*
 * Tests pieces of the ST compiler directly, without a full build. It covers the tokenizer's
 * lexical check and string escapes, the splitting of a hex init image into runs and literals, a
 * library saved to XML and loaded back, and the evaluation of conditional-compilation expression
 * trees against defined symbols. Every test builds its own objects and shares no state with the
 * others.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using PelleRa.SADlg;
using PelleRa.STComp05;
using Xunit;

namespace PelleRa.Tests
{
    public class STCompilerTests
    {
        [Fact]
        public void TokenizerReportsLexicalErrorWithLineAndText()
        {
            TokenList tokens = new STTokenizer().TokenizeSTStream("x := 16#FF;\r\ny := x ? T#1s;\r\n".ToCharArray(), 1);
            LocationList errors = new LocationList(-1);

            // Tokenizing itself does not fail on the bad character. Only TokenAcceptClass rejects
            // the list, adding one error to the list it is given.
            Assert.False(STTokenizer.TokenAcceptClass(tokens, errors));
            LocationInfo err = Assert.Single(errors.Items);
            Assert.Equal(CompilerReport.crError, err.Kind);
            // The "?" is on the second line of the input, so the error's position is 2.
            Assert.Equal(2, err.Position);
            Assert.Contains("?", err.Description);
            // the literals around the error are read whole
            Assert.Contains(tokens.Lista, t => t.Tekst == "16#FF" && t.Typ == STTokenType.ttImmConstant);
            Assert.Contains(tokens.Lista, t => t.Tekst == "T#1s" && t.Typ == STTokenType.ttImmConstant && t.LiniaKodu == 2);
        }

        [Fact]
        public void InitImageRunsAndLiteralsExpandBackToTheImage()
        {
            // a short run before literal bytes is folded into the literal; the expanded entries must give the image back
            string image = "AAAAAA0102030405060708";
            StringBuilder back = new StringBuilder();
            // Each entry's CorelText is appended CorelRepeat times. The entries are correct only
            // if concatenating them in order rebuilds all 22 characters exactly.
            foreach (Corelation c in STLangHelper.FindColerations(image))
                for (int k = 0; k < c.CorelRepeat; k++)
                    back.Append(c.CorelText);
            Assert.Equal(image, back.ToString());
        }

        [Fact]
        public void StringEscapePIsFormFeed()
        {
            // $P in a string constant is the page (form feed) character, in ST and in IL
            TokenList st = new STTokenizer().TokenizeSTStream("s := 'a$Pb';\r\n".ToCharArray(), 1);
            // The ST check uses Contains, so it passes whether or not the token keeps its quotes.
            // The IL check below requires the token text to be exactly the decoded characters.
            Assert.Contains(st.Lista, t => t.Typ == STTokenType.ttImmConstant && t.Tekst.Contains("a\fb"));
            TokenList il = new STTokenizer().TokenizeILStream("LD 'a$Pb'\r\n".ToCharArray(), 1);
            Assert.Contains(il.Lista, t => t.Typ == STTokenType.ttImmConstant && t.Tekst == "a\fb");
        }

        [Fact]
        public void LibrarySavedByCompilerLoadsBack()
        {
            // The default arguments supply the context passed to SaveAppLibrary and the capability
            // code passed to LoadAppLibrary.
            STParser.ParserArguments arg = new STParser().GetDefaultParserArgumentsInstance();
            STLibrary lib = new STLibrary();
            lib.Nazwa = "TESTLIB";
            lib.CopyrightString = "(c) tests";
            lib.MyVersionStamp = 7;
            // RegisterMember returns true once the string type NAME20 is added, with size 20 and
            // default value 'abc'.
            Assert.True(lib.RegisterMember(new STBIStringType("NAME20", 20, "'abc'", 0)));

            XmlDocument doc = new XmlDocument();
            // The document's root element is named by the ROM config's root constant.
            XmlElement root = doc.CreateElement(ConfigManager.ROM.gPelleRaRootConst);
            root.SetAttribute("version", "1.0");
            doc.AppendChild(root);
            lib.SaveAppLibrary(doc, root, null, arg);
            string file = Path.Combine(Path.GetTempPath(), "STCompilerTests_lib.xml");
            doc.Save(file);

            STLibrary loaded = new STLibrary();
            LocationList errors = new LocationList(-1);
            // Loading takes two calls in this order. LoadBrowseAppLibrary gets the file path;
            // LoadAppLibrary gets no path and works on what the first call read.
            Assert.True(loaded.LoadBrowseAppLibrary(file, errors, null));
            Assert.True(loaded.LoadAppLibrary(null, null, errors, arg.GetCapabilityCode()));
            Assert.False(errors.HasErrors());
            Assert.Equal("TESTLIB", loaded.Nazwa);
            Assert.Equal(7, loaded.MyVersionStamp);
            Assert.Equal("(c) tests", loaded.CopyrightString);
            STBIStringType str = Assert.IsType<STBIStringType>(loaded.QueryMemberName("NAME20"));
            Assert.Equal(20, str.SpaceSize);
            Assert.Equal("'abc'", str.DefaultInitValue);
            // The temp file is removed only when every assertion before it passed, because a
            // failed assertion throws.
            File.Delete(file);
        }

        [Fact]
        public void IfDirectiveExpressionIsEvaluated()
        {
            STParser parser = new STParser();
            STParser.ParserArguments arg = parser.GetDefaultParserArgumentsInstance();
            // Elementary types must be registered first; otherwise the INT lookup below finds
            // nothing to type the symbols with.
            Assert.True(parser.RegisterElementaryTypes(arg.GlobalRoot, arg.Errors));
            STAbstractType intType = arg.GlobalRoot.QueryGlobalNameType("INT", out int reason) as STAbstractType;
            arg.DefinedSymbols.Add("VERSION", new KeyValPair("3", intType));
            arg.DefinedSymbols.Add("LEGACY", new KeyValPair("0", intType));

            // (*$IF NOT LEGACY*) and (*$IF LEGACY OR VERSION*) as the expression tree builder gives them
            ExpressionNode notTree = new ExpressionNode(new BasicToken("NOT", STTokenType.ttOperator, 0));
            notTree.Nodes.Add(new BasicToken("LEGACY", STTokenType.ttIdentifier, 4));
            // LEGACY is 0, so NOT LEGACY gives a result whose Value is the text TRUE.
            Assert.True(parser.EvalDirectiveExpressionTree(arg, notTree, true, new STProgram(), out KeyValPair result));
            Assert.Equal("TRUE", result.Value);

            ExpressionNode orTree = new ExpressionNode(new BasicToken("OR", STTokenType.ttOperator, 0));
            orTree.Nodes.Add(new BasicToken("LEGACY", STTokenType.ttIdentifier, 0));
            orTree.Nodes.Add(new BasicToken("VERSION", STTokenType.ttIdentifier, 10));
            // 0 OR 3 gives a non-boolean result, so ConvertResultToBooleanValue is needed to turn
            // it into true.
            Assert.True(parser.EvalDirectiveExpressionTree(arg, orTree, true, new STProgram(), out result));
            Assert.True(parser.ConvertResultToBooleanValue(arg, result, 1, out bool isTrue));
            Assert.True(isTrue);

            // an unknown symbol in #IF is an error on its line
            BasicToken unknown = new BasicToken("NOSUCH", STTokenType.ttIdentifier, 0);
            unknown.LiniaKodu = 5;
            // Evaluation fails on a name missing from DefinedSymbols. The error is appended last,
            // with the token's LiniaKodu of 5 as its position.
            Assert.False(parser.EvalDirectiveExpressionTree(arg, new ExpressionNode(unknown), true, new STProgram(), out result));
            Assert.Equal(5, arg.Errors.Items[arg.Errors.Items.Count - 1].Position);
        }
    }
}
