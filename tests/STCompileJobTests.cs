/*
 * Compiles small Structured Text and IL sources end to end through STParser, using the VM
 * description file that sits beside the test binaries. It then checks what the build writes to the
 * temp folder: the .xcp code image, the .vmasm listing beside it, and the .dcp debug file, which
 * ProcessorDCP reads back. Build gives each job's output files the name the caller passes. Errors
 * turns the parser's error reports into the failure message of every Assert.True(ok, ...). Other
 * cases cover an IL body, a VM function looked up by its code, POUs no task calls, lower-case
 * keywords, the IL editor's template and the line an error is reported on.
 */
using System;
using System.IO;
using System.Linq;
using PelleRa.STComp05;
using ProcDCP;
using Xunit;

namespace PelleRa.Tests
{
    public class STCompileJobTests
    {
        /// <summary>
        /// Resolved against the test binaries' base directory rather than the working directory, so
        /// the VM description is found however the test runner is started.
        /// </summary>
        static readonly string VMFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VM", "PelleRaVM.xml");

        /// <summary>
        /// Every line ends in \r\n. The trailing (*$TASKS ... *) comment declares task T1 running
        /// Main, and the first test reads back from its .LOOPPARAM 0 100 a cyclic task with cycle
        /// length 100. Main calls the function block Accu, the function Square and INT_TO_REAL, and
        /// reaches both globals through VAR_EXTERNAL.
        /// </summary>
        const string Project =
            "VAR_GLOBAL\r\n counter : INT := 0;\r\n total : REAL;\r\nEND_VAR\r\n" +
            "FUNCTION Square : REAL\r\nVAR_INPUT\r\n x : REAL;\r\nEND_VAR\r\n Square := x * x;\r\nEND_FUNCTION\r\n" +
            "FUNCTION_BLOCK Accu\r\nVAR_INPUT\r\n inc : INT;\r\nEND_VAR\r\nVAR_OUTPUT\r\n sum : INT;\r\nEND_VAR\r\n sum := sum + inc;\r\nEND_FUNCTION_BLOCK\r\n" +
            "PROGRAM Main\r\nVAR_EXTERNAL\r\n counter : INT;\r\n total : REAL;\r\nEND_VAR\r\n" +
            "VAR\r\n acc : Accu;\r\n i : INT;\r\n r : REAL := 1.5;\r\n mode : INT;\r\nEND_VAR\r\n" +
            " acc(inc := 2);\r\n IF acc.sum > 10 THEN\r\n  counter := counter + 1;\r\n ELSE\r\n  counter := counter - 1;\r\n END_IF;\r\n" +
            " FOR i := 1 TO 5 DO\r\n  r := r + Square(INT_TO_REAL(i)) / 2.0;\r\n END_FOR;\r\n" +
            " CASE mode OF\r\n  0: mode := 1;\r\n  1, 2: mode := 0;\r\n ELSE\r\n  mode := 3;\r\n END_CASE;\r\n" +
            " total := r * 2.0;\r\nEND_PROGRAM\r\n" +
            "(*$TASKS\r\n.TASK T1\r\n.LOOPPARAM 0 100\r\nMain\r\n.END_TASK\r\n*)\r\n";

        /// <summary>
        /// The code image goes to &lt;temp&gt;/&lt;name&gt;.xcp and the source is named
        /// &lt;name&gt;.st. Tests find the .vmasm and .dcp outputs by changing that path's
        /// extension. The returned arguments keep the error list and the symbol tables, so tests
        /// can query them after the build.
        /// </summary>
        static STParser.ParserArguments Build(string source, string name, out bool ok)
        {
            string xcp = Path.Combine(Path.GetTempPath(), name + ".xcp");
            return new STParser().BuildProgramFiles(source, VMFile, name + ".st", xcp, out ok, 0, 0, 0, 0);
        }

        /// <summary>
        /// Keeps only crError reports and joins them one per line as "position: description". With
        /// no errors the result is an empty string, so a failing Assert.True shows every error at
        /// once.
        /// </summary>
        static string Errors(STParser.ParserArguments arg)
        {
            return string.Join("\n", arg.Errors.Items.Where(e => e.Kind == CompilerReport.crError).Select(e => e.Position + ": " + e.Description));
        }

        [Fact]
        public void ProjectCompilesToCodeImageAndDebugFile()
        {
            STParser.ParserArguments arg = Build(Project, "STCompileJob", out bool ok);
            Assert.True(ok, Errors(arg));
            string xcp = Path.Combine(Path.GetTempPath(), "STCompileJob.xcp");
            Assert.True(new FileInfo(xcp).Length > 0);
            Assert.Contains("RETURN", File.ReadAllText(Path.ChangeExtension(xcp, ".vmasm")));

            // The debug file is written beside the code image under the same name.
            ProcessorDCP dcp = ProcessorDCP.CreateInstance(Path.ChangeExtension(xcp, ".dcp"));
            // The task name is matched with EndsWith because the debug file may store it with a
            // prefix before T1.
            string name = Assert.Single(dcp.TaskNames);
            Assert.EndsWith("T1", name);
            TaskData task = dcp.GetTaskData(name);
            Assert.Equal(TaskLoopTypes.Cyclic, task.LoopType);
            Assert.Equal(100u, task.CycleLength);
            // The two globals from VAR_GLOBAL must be given distinct addresses in the debug file.
            Assert.NotEqual(dcp.GetVariableAddress("counter"), dcp.GetVariableAddress("total"));
            // the IL editor's variable lists of a POU
            Assert.Contains(arg.GetLocalVarCtxInfo("PROGRAM Main"), v => v.UserVarName == "acc");
            // counter shows up here because Main declares it in VAR_EXTERNAL, while acc above is
            // Main's own VAR.
            Assert.Contains(arg.GetGlobalVarInLocalCtxInfo("PROGRAM Main"), v => v.UserVarName == "counter");
        }

        [Fact]
        public void ILProgramCompiles()
        {
            // The IL source uses bare \n line ends and has no task section; the result is checked
            // only through ok and the symbol tables.
            STParser.ParserArguments arg = new STParser().AutoParseILString(
                "PROGRAM PIL\nVAR\na : INT;\nb : INT;\nEND_VAR\nLD a\nADD 1\nST b\nEND_PROGRAM\n", VMFile, out bool ok, "pil.il", 0, 0);
            Assert.True(ok, Errors(arg));
            // The lookup's reason is not checked. If the name resolves to something other than an
            // STProgram, prg is null and the next line throws instead of failing an assertion.
            STProgram prg = arg.GlobalRoot.QueryGlobalNameType("PIL", out int reason) as STProgram;
            // Instruction names are matched with EndsWith, so any prefix the compiler puts before
            // the IL mnemonic ADD is accepted.
            Assert.Contains(prg.fBodyCode.InstrLst, i => i.InstrName.EndsWith("ADD"));
        }

        [Fact]
        public void CIODCodeBindsINT_TO_DINT()
        {
            // ok is not asserted here; the test only needs the VM function table that the build
            // loads.
            STParser.ParserArguments arg = Build("PROGRAM P\r\nEND_PROGRAM\r\n", "STCompileJobCiod", out bool ok);
            // The code string is looked up among the VM functions, and f receives the identifier
            // registered under it.
            Assert.True(arg.GlobalRoot.SelectAnyVMFunctionByCode("190C", out STIdentifier f));
            Assert.EndsWith("INT_TO_DINT", f.PNazwa);
        }

        // POUs that no task calls: an IL program (as ILWrapper stores it), and ST functions beside a task's program
        [Theory]
        [InlineData("(*$EMBEDDED_IL_MODE\r\nPROGRAM PIL\r\nVAR\r\nX : INT;\r\nEND_VAR\r\nLD X\r\nADD 1\r\nST X\r\nEND_PROGRAM\r\n*)\r\n")]
        [InlineData("FUNCTION H : INT\r\nVAR_INPUT\r\n a : INT;\r\nEND_VAR\r\n H := a + 3;\r\nEND_FUNCTION\r\n" +
            "FUNCTION G : INT\r\nVAR_INPUT\r\n a : INT;\r\nEND_VAR\r\n G := H(a);\r\nEND_FUNCTION\r\n" +
            "PROGRAM Main\r\nVAR\r\n x : INT;\r\nEND_VAR\r\n x := x + 1;\r\nEND_PROGRAM\r\n(*$TASKS\r\n.TASK T1\r\n.LOOPPARAM 0 100\r\nMain\r\n.END_TASK\r\n*)\r\n")]
        public void UnusedPOUDoesNotBreakTheBuild(string source)
        {
            // Both theory cases write under one output name, and only success is checked, not any
            // output file.
            STParser.ParserArguments arg = Build(source, "STCompileJobUnused", out bool ok);
            Assert.True(ok, Errors(arg));
        }

        [Fact]
        public void ForLoopClosedInLowerCaseCompiles()
        {
            // The keywords inside the body are lower case while PROGRAM and END_PROGRAM are upper
            // case, so both spellings meet in one source.
            string src = "PROGRAM Main\r\nVAR\r\n i : INT;\r\n x : INT;\r\nEND_VAR\r\n for i := 1 to 3 do\r\n  x := x + i;\r\n end_for;\r\nEND_PROGRAM\r\n" +
                "(*$TASKS\r\n.TASK T1\r\n.LOOPPARAM 0 100\r\nMain\r\n.END_TASK\r\n*)\r\n";
            STParser.ParserArguments arg = Build(src, "STCompileJobEndFor", out bool ok);
            Assert.True(ok, Errors(arg));
        }

        [Fact]
        public void ILEditorProgramTemplateCompiles()
        {
            // ILWindow's new program, wrapped by ILWrapper: the IL holds the comment (*$AUTO*)
            string il = string.Format("PROGRAM {0}\r\nVAR_EXTERNAL (*$AUTO*) END_VAR\r\n\r\nEND_PROGRAM", "Program1");
            // ExecTranslate turns the editor's IL text into source the ST build accepts. The task
            // section is appended after it so that Program1 is run by T1.
            STParser.ParserArguments arg = Build(PelleRa.ILSimpleEditor.ILWrapper.ExecTranslate(null, il) + "\r\n(*$TASKS\r\n.TASK T1\r\n.LOOPPARAM 0 100\r\nProgram1\r\n.END_TASK\r\n*)\r\n", "STCompileJobILTemplate", out bool ok);
            Assert.True(ok, Errors(arg));
        }

        [Fact]
        public void BasedIntegerConstantAssignsToREAL()
        {
            // 16#FF is the base-16 integer 255 assigned straight to a REAL.
            string src = "PROGRAM Main\r\nVAR\r\n r : REAL;\r\nEND_VAR\r\n r := 16#FF;\r\nEND_PROGRAM\r\n" +
                "(*$TASKS\r\n.TASK T1\r\n.LOOPPARAM 0 100\r\nMain\r\n.END_TASK\r\n*)\r\n";
            STParser.ParserArguments arg = Build(src, "STCompileJobBasedReal", out bool ok);
            Assert.True(ok, Errors(arg));
            // 255.0 as a little-endian REAL
            Assert.Contains("#00007F43", File.ReadAllText(Path.Combine(Path.GetTempPath(), "STCompileJobBasedReal.vmasm")));
        }

        [Theory]
        [InlineData(" i := undefinedVar + 1;", "undefinedVar")]
        [InlineData(" i := r;", "REAL")]
        public void ErrorIsReportedWithTextAndLine(string statement, string text)
        {
            string src = "PROGRAM P\r\nVAR\r\n i : INT;\r\n r : REAL;\r\nEND_VAR\r\n" + statement + "\r\nEND_PROGRAM\r\n";
            STParser.ParserArguments arg = Build(src, "STCompileJobErr", out bool ok);
            Assert.False(ok);
            // Position is the source line of the error. The first case must name the unknown
            // identifier; the second, assigning a REAL to an INT, must mention REAL.
            Assert.Contains(arg.Errors.Items, e => e.Kind == CompilerReport.crError && e.Position == 6 && e.Description.Contains(text));
        }
    }
}
