/*
 * Runs Structured Text programs end to end: each test compiles source with STParser against a VM
 * description, loads the resulting DCP into a simulated CPTarget through an OnlineWatch, and
 * checks variable values at a chosen stop. Control passes through the watch's events: OnCycleEnd
 * counts cycles and calls Pause, then signals an AutoResetEvent that the test thread waits on for
 * up to ten seconds before reading values. Tests taking a wide flag repeat their checks with a VM
 * description whose AddressSize element is rewritten, and expect a different VM assembly to be
 * loaded. Every run ends with Stop.
 */
using System;
using System.IO;
using System.Threading;
using CPSim;
using CPSimulation;
using PelleRa.STComp05;
using ProcDCP;
using Xunit;

namespace PelleRa.Tests
{
    public class SimulationTests
    {
        /// <summary>
        /// Resolved against the test binaries' base directory, so the VM folder must be copied
        /// beside the test assembly.
        /// </summary>
        static readonly string VMFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VM", "PelleRaVM.xml");

        /// <summary>
        /// Declares a function, a function block, globals and a PROGRAM Main; the trailing (*$TASKS
        /// ... *) block declares task T1 that runs Main, and without it there would be no cycles to
        /// count.
        /// </summary>
        const string Program =
            "VAR_GLOBAL\r\n counter : INT;\r\n total : REAL;\r\nEND_VAR\r\n" +
            "FUNCTION Square : REAL\r\nVAR_INPUT\r\n x : REAL;\r\nEND_VAR\r\n Square := x * x;\r\nEND_FUNCTION\r\n" +
            "FUNCTION_BLOCK Accu\r\nVAR_INPUT\r\n inc : INT;\r\nEND_VAR\r\nVAR_OUTPUT\r\n sum : INT;\r\nEND_VAR\r\n sum := sum + inc;\r\nEND_FUNCTION_BLOCK\r\n" +
            "PROGRAM Main\r\nVAR_EXTERNAL\r\n counter : INT;\r\n total : REAL;\r\nEND_VAR\r\n" +
            "VAR\r\n acc : Accu;\r\n i : INT;\r\n r : REAL := 1.5;\r\n mode : INT;\r\n q : DINT;\r\n k : DINT := 1000;\r\n d : DINT := 3;\r\n m : INT;\r\nEND_VAR\r\n" +
            " acc(inc := 2);\r\n IF acc.sum > 10 THEN\r\n  counter := counter + 1;\r\n ELSE\r\n  counter := counter - 1;\r\n END_IF;\r\n" +
            " FOR i := 1 TO 5 DO\r\n  r := r + Square(INT_TO_REAL(i)) / 2.0;\r\n END_FOR;\r\n" +
            " CASE mode OF\r\n  0: mode := 1;\r\n  1, 2: mode := 0;\r\n ELSE\r\n  mode := 3;\r\n END_CASE;\r\n" +
            " q := INT_TO_DINT(counter) * k / d;\r\n m := (counter * 7) MOD 4;\r\n" +
            " total := r * 2.0;\r\nEND_PROGRAM\r\n" +
            "(*$TASKS\r\n.TASK T1\r\n.LOOPPARAM 0 10\r\nMain\r\n.END_TASK\r\n*)\r\n";

        /// <summary>Compiles with the shipped VM description, or with a copy for 32-bit addresses; gives the DCP.</summary>
        static string Compile(string source, string name, bool wide)
        {
            string vm = VMFile;
            if (wide)
            {
                // The rewritten copy goes to one fixed temp path, so every wide compile overwrites
                // it.
                vm = Path.Combine(Path.GetTempPath(), "PelleRaVM32.xml");
                File.WriteAllText(vm, File.ReadAllText(VMFile).Replace("<AddressSize>4<", "<AddressSize>8<"));
            }
            string xcp = Path.Combine(Path.GetTempPath(), name + ".xcp");
            bool ok;
            // Outputs land in the temp folder under the given name, and the failure message lists
            // each parser error as position and description.
            STParser.ParserArguments arg = new STParser().BuildProgramFiles(source, vm, name + ".st", xcp, out ok, 0, 0, 0, 0);
            Assert.True(ok, string.Join("\n", arg.Errors.Items.ConvertAll(e => e.Position + ": " + e.Description)));
            // Only the extension changes, so the DCP is looked for beside the .xcp the parser
            // wrote.
            return Path.ChangeExtension(xcp, ".dcp");
        }

        static string Value(OnlineWatch watch, string name)
        {
            return watch.GetVariable2(name).Value;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ProgramRunsCyclesAndTakesWrittenValues(bool wide)
        {
            CPTarget target = new CPTarget();
            OnlineWatch watch = new OnlineWatch(target, Compile(Program, wide ? "sim32" : "sim16", wide));
            // stopped starts at 1 so that the final check proves OnStopped actually delivered a
            // reason.
            int cycles = 0, pauseAt = 5, stopped = 1;
            AutoResetEvent paused = new AutoResetEvent(false), end = new AutoResetEvent(false);
            // Because pauseAt is read on every cycle end, raising it later lets the same handler
            // pause again at a later cycle.
            watch.OnCycleEnd += () => { if (++cycles == pauseAt) { watch.Pause(); paused.Set(); } };
            watch.OnStopped += reason => { stopped = reason; end.Set(); };

            Assert.Equal(0, watch.Start());
            Assert.True(paused.WaitOne(10000));
            Assert.Equal(wide ? "VMClass32" : "VMClass", target.vmachine.GetType().Assembly.GetName().Name);
            Assert.Equal("CPSim32 (Simulator)", target.Name);
            Assert.Equal(5ul, target.GetTaskState().Cycles);
            // Worked for five cycles: acc.sum grows by 2 each cycle to 10, and since 10 > 10 is
            // false, counter drops each time to -5. Each FOR pass adds (1+4+9+16+25)/2 = 27.5 to
            // r, so r = 1.5 + 5 * 27.5 = 139 and total = 278. mode alternates 1,0,1,0,1. q = -5 *
            // 1000 / 3 = -1666 and m = -35 MOD 4 = -3, both keeping the sign of the dividend.
            Assert.Equal("10", Value(watch, "acc.sum"));
            Assert.Equal("-5", Value(watch, "counter"));
            Assert.Equal("6", Value(watch, "i"));
            Assert.Equal("139", Value(watch, "r"));
            Assert.Equal("278", Value(watch, "total"));
            Assert.Equal("1", Value(watch, "mode"));
            Assert.Equal("-1666", Value(watch, "q"));
            Assert.Equal("-3", Value(watch, "m"));

            Variable counter = watch.GetVariable2("counter");
            // Parse stores the text on the Variable, and SetVariable writes it into the paused
            // target.
            counter.Parse("100");
            watch.SetVariable(counter);
            pauseAt = 6;
            // Pause is called again while paused and a pause at cycle 6 is then awaited, so this
            // call resumes the run.
            watch.Pause();
            Assert.True(paused.WaitOne(10000));
            // In cycle 6 acc.sum reaches 12 > 10, so the written 100 is incremented to 101.
            Assert.Equal("101", Value(watch, "counter"));
            Assert.Equal("101", watch.OnlineVariables.FindByName("COUNTER", true).Value);

            // Resumes from the cycle-6 pause. pauseAt stays 6, so no further pause follows before
            // Stop.
            watch.Pause();
            watch.Stop();
            Assert.True(end.WaitOne(10000));
            Assert.Equal(-5, stopped);
            Assert.False(target.IsOnLine());
        }

        /// <summary>Runs the first cycle of PROGRAM Main and reads a variable back.</summary>
        static string AfterFirstCycle(string vars, string body, string name, bool wide = false, Func<CPTarget, Variable, string> read = null)
        {
            CPTarget target = new CPTarget();
            // The fixed name "simone" means each call overwrites the previous build's outputs.
            OnlineWatch watch = new OnlineWatch(target, Compile("PROGRAM Main\r\nVAR\r\n" + vars + "END_VAR\r\n" + body +
                "END_PROGRAM\r\n(*$TASKS\r\n.TASK T1\r\n.LOOPPARAM 0 10\r\nMain\r\n.END_TASK\r\n*)\r\n", "simone", wide));
            int cycles = 0;
            AutoResetEvent paused = new AutoResetEvent(false);
            // Pausing at the first cycle end keeps values from being changed by later cycles
            // before they are read.
            watch.OnCycleEnd += () => { if (++cycles == 1) { watch.Pause(); paused.Set(); } };
            try
            {
                Assert.Equal(0, watch.Start());
                Assert.True(paused.WaitOne(10000));
                // The optional reader gets the target and the variable, so a test can inspect raw
                // memory at the variable's address instead of its formatted value.
                return read == null ? Value(watch, name) : read(target, watch.GetVariable2(name));
            }
            finally { watch.Stop(); }
        }

        [Fact]
        public void ForWithoutStepEnds()
        {
            // Five passes (i = 0..4) each add 2, giving 10.
            Assert.Equal("10", AfterFirstCycle(" i : INT;\r\n n : INT;\r\n", " FOR i := 0 TO 4 DO\r\n  n := n + 2;\r\n END_FOR;\r\n", "n"));
        }

        [Fact]
        public void StringAssignmentKeepsItsText()
        {
            Assert.Equal("hello", AfterFirstCycle(" s : STRING;\r\n", " s := 'hello';\r\n", "s"));
        }

        [Fact]
        public void SizedStringKeepsItsCapacity()
        {
            // The expected text is the byte right after the string's address, here the declared
            // capacity 10, followed by the string's value.
            Assert.Equal("10 hi", AfterFirstCycle(" s : STRING[10] := 'hi';\r\n", "", "s", false, (t, v) => t.GetDataByte(v.Address + 1) + " " + v.Value));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StructArrayMemberTakesAnIndexedAssignment(bool wide)
        {
            // With two-byte INTs each struct takes 4 bytes, so a[1].y sits at 1 * 4 + 2 = 6, and
            // the word there should hold 7.
            Assert.Equal("7", AfterFirstCycle(" a : ARRAY[0..2] OF STRUCT x : INT; y : INT; END_STRUCT;\r\n i : INT := 1;\r\n", " a[i].y := 7;\r\n", "a", wide, (t, v) => t.GetDataWord(v.Address + 6).ToString()));
        }

        [Fact]
        public void BreakpointsPauseTheRunAndRaiseTheEvent()
        {
            const string source = "VAR_GLOBAL\r\n n : INT;\r\nEND_VAR\r\nPROGRAM Main\r\nVAR_EXTERNAL\r\n n : INT;\r\nEND_VAR\r\n" +
                " n := n + 1;\r\n IF n = 3 THEN (*$SYSPROCCALL*)SCNTF(7); END_IF;\r\nEND_PROGRAM\r\n" +
                "(*$TASKS\r\n.TASK T1\r\n.LOOPPARAM 0 10\r\nMain\r\n.END_TASK\r\n*)\r\n";
            string dcp = Compile(source, "simbp", false);
            CPTarget target = new CPTarget();
            OnlineWatch watch = new OnlineWatch(target, dcp);
            uint where = 0;
            ushort command = 0;
            AutoResetEvent hit = new AutoResetEvent(false);
            // The handler records the stop address and command value the target reports, and wakes
            // the waiting test thread.
            watch.OnBreakpoint += (address, cmd) => { where = address; command = cmd; hit.Set(); };

            Assert.Equal(0, watch.Start());
            Assert.True(hit.WaitOne(10000));
            // The reported address equals the argument passed to SCNTF.
            Assert.Equal(7u, where);
            Assert.Equal((ushort)0x10, command);
            // read at the stop, not at the cycle end before it
            Assert.Equal("3", watch.OnlineVariables.FindByName("N", true).Value);
            Thread.Sleep(100);
            Assert.Equal("3", Value(watch, "n"));
            // The stop happens inside the third cycle, so only two cycles have completed. The
            // sleep before confirms that the run stayed halted.
            Assert.Equal(2ul, target.GetTaskState().Cycles);

            // The task's start address puts the next breakpoint at the beginning of the following
            // cycle.
            uint loop = ProcessorDCP.CreateInstance(dcp).GetTaskData("$DEFAULT.T1").StartAddress;
            target.AddBreakpoint(loop);
            watch.Pause();
            Assert.True(hit.WaitOne(10000));
            Assert.Equal(loop, where);
            Assert.Equal((ushort)0xFF, command);
            // n is still 3, so the stop came before this cycle's increment ran, and the call stack
            // is empty at the task entry.
            Assert.Equal("3", Value(watch, "n"));
            Assert.Empty(target.GetStack("", PelleRa.Public.StackTypes.CallStack));

            // The breakpoint is removed before resuming; otherwise the resumed run would halt
            // again at the next cycle start.
            target.RemoveBreakpoint(loop);
            watch.Pause();
            watch.Stop();
            Assert.False(target.IsOnLine());
        }
    }
}
