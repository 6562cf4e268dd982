// Stands in for the interpreter of the native VM core (see Module1.cs). It executes the code image as the
// VM description file (008_PelleRaSTComp05/VM/PelleRaVM.xml, its top comment) defines it: the operand
// layout of every opcode is read from that file's FUNCTIONS/function and SYSTEM/sysproc entries, and the
// instruction is carried out by its name and the types of its entry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using PelleRa.SADlg;

namespace VMClass
{
    public static unsafe partial class Module1
    {
        /// <summary>An entry of the VM description: operand kinds d (DS-relative data address), g (absolute
        /// data address), c (code address), r (relative code address), i (immediate of Size bytes), * (bytes).</summary>
        class Op
        {
            public string Name;
            public int Res, Arg;
            public char[] Kinds;
            public int[] Size;
        }

        const int Signed = 0x10, Real = 0x20, Bool = 0x40, INT = 0x12;
        static Dictionary<int, Op> ops = new Dictionary<int, Op>();
        static int addressBytes = 2;
        static ulong[] v = new ulong[8];

        /// <summary>Size in bytes of an elementary type, with Signed, Real and Bool flags; 0 if unknown.</summary>
        static int TypeCode(string type)
        {
            switch (type)
            {
                case "BOOL": return 1 | Bool;
                case "BYTE": case "USINT": return 1;
                case "SINT": return 1 | Signed;
                case "WORD": case "UINT": return 2;
                case "INT": return 2 | Signed;
                case "DWORD": case "UDINT": return 4;
                case "DINT": case "TIME": return 4 | Signed;
                case "LWORD": case "ULINT": return 8;
                case "LINT": return 8 | Signed;
                case "REAL": return 4 | Real;
                case "LREAL": return 8 | Real;
                default: return 0;
            }
        }

        /// <summary>Reads the VM description the program was compiled with (else the installed one).</summary>
        static int LoadSpec(string file, string programFolder)
        {
            XmlDocument spec = new XmlDocument();
            try
            {
                if (file == null || !File.Exists(file = Path.Combine(programFolder, file)))
                    file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigManager.ROM.ReadConfigString("INSTALL.VMDescription", "VM/PelleRaVM.xml"));
                spec.Load(file);
            }
            catch (Exception)
            {
                return -1;
            }
            ops.Clear();
            string root = "/" + ConfigManager.ROM.gPelleRaRootConst + "/VMSPEC/";
            foreach (XmlElement f in spec.SelectNodes(root + "FUNCTIONS/function|" + root + "SYSTEM/sysproc"))
            {
                int code, fun = f.Name == "function" ? 1 : 0;
                if (!int.TryParse(f.GetAttribute("vmcode"), System.Globalization.NumberStyles.HexNumber, null, out code))
                    continue;
                XmlNodeList args = f.SelectNodes("arg");
                Op op = new Op();
                op.Name = f.GetAttribute("name").Contains("_TO_") ? "CONV" : f.GetAttribute("name");
                op.Res = TypeCode(f.GetAttribute("return"));
                op.Arg = args.Count > 0 ? TypeCode(((XmlElement)args[0]).GetAttribute("type")) : op.Res;
                op.Kinds = new char[args.Count + fun];
                op.Size = new int[args.Count + fun];
                if (fun == 1)
                    op.Kinds[0] = 'd';
                for (int i = 0; i < args.Count; i++)
                {
                    string t = ((XmlElement)args[i]).GetAttribute("type");
                    op.Kinds[i + fun] = t == ":imm.*" ? '*' : t.StartsWith(":imm.") ? 'i' : t == ":gdlabel" ? 'g' : t == ":gclabel" ? 'c' : t == ":rclabel" ? 'r' : 'd';
                    op.Size[i + fun] = t.StartsWith(":imm.") ? TypeCode(t.Substring(5)) & 15 : 0;
                }
                ops[code] = op;
            }
            return 0;
        }

        /// <summary>Pointer to n bytes of data memory at a; out of range throws.</summary>
        static byte* D(ulong a, ulong n)
        {
            if (a + n > data_size || a + n < a)
                throw new IndexOutOfRangeException(string.Format("data address {0:X} out of range", a));
            return pgmData + a;
        }

        static long GetI(ulong a, int t)
        {
            byte* p = D(a, (ulong)(t & 15));
            switch (t & 31)
            {
                case 1: return *p;
                case 1 | Signed: return *(sbyte*)p;
                case 2: return *(ushort*)p;
                case 2 | Signed: return *(short*)p;
                case 4: return *(uint*)p;
                case 4 | Signed: return *(int*)p;
                default: return *(long*)p;
            }
        }

        static void SetI(ulong a, int t, long x)
        {
            byte* p = D(a, (ulong)(t & 15));
            switch (t & 15)
            {
                case 1: *p = (byte)x; break;
                case 2: *(short*)p = (short)x; break;
                case 4: *(int*)p = (int)x; break;
                default: *(long*)p = x; break;
            }
        }

        static double GetF(ulong a, int t)
        {
            if ((t & Real) == 0)
                return t == 8 ? (double)(ulong)GetI(a, t) : GetI(a, t);
            return t == (4 | Real) ? *(float*)D(a, 4) : *(double*)D(a, 8);
        }

        /// <summary>Stores a number; integer types take it rounded to nearest, wrapped to their size.</summary>
        static void SetF(ulong a, int t, double x)
        {
            if (t == (4 | Real))
                *(float*)D(a, 4) = (float)x;
            else if (t == (8 | Real))
                *(double*)D(a, 8) = x;
            else
                SetI(a, t, (long)Math.Round(x, MidpointRounding.AwayFromZero));
        }

        /// <summary>An address-wide value (pointer) in data memory.</summary>
        static ulong GetA(ulong a)
        {
            return (ulong)GetI(a, addressBytes);
        }

        static void Copy(ulong dst, ulong src, ulong n)
        {
            byte* d = D(dst, n), s = D(src, n);
            if (d < s)
                for (ulong i = 0; i < n; i++)
                    d[i] = s[i];
            else
                for (ulong i = n; i-- > 0; )
                    d[i] = s[i];
        }

        static void Call(ulong ds, ulong target)
        {
            if (callSP >= callStack.Length)
                throw new IndexOutOfRangeException("call stack overflow");
            callStack[callSP++] = wProgramCounter;
            dataOfsStack[dataOfsSP++] = wDataOfs;
            wDataOfs = (uint)ds;
            wProgramCounter = (uint)target;
        }

        /// <summary>
        /// Executes instructions from wProgramCounter to the end of the task cycle (TRML). Returns 0, or the
        /// negative code of a run-time error (-3), which stops the run.
        /// </summary>
        static int ExecuteCycle()
        {
            try
            {
                for (;;)
                {
                    uint pc = wProgramCounter;
                    ushort command = (ushort)(pgmCode[pc] | pgmCode[pc + 1] << 8);
                    if ((bRunMode & 0x02) != 0 && PreCommand_Callback != null)
                        PreCommand_Callback(pc, command);
                    if (pc == breakpoint_location && !bIgnoreBreakpoints && Breakpoint_Callback != null)
                        Breakpoint_Callback(pc, 0xFF);
                    if (Hold())
                        return 0;
                    Op op;
                    if (!ops.TryGetValue(pgmCode[pc] << 8 | pgmCode[pc + 1], out op))
                        return Fault(string.Format("Unknown instruction {0:X4} at {1:X}", command, pc), -3);
                    uint p = pc + 2;
                    int rel = -1;
                    for (int i = 0; i < op.Kinds.Length; i++)
                    {
                        char k = op.Kinds[i];
                        int n = k == 'i' ? op.Size[i] : k == '*' ? (int)v[i - 1] : addressBytes;
                        ulong x = 0;
                        for (int j = k == '*' ? 0 : n; j-- > 0; )
                            x = x << 8 | pgmCode[p + j];
                        if (k == 'r')
                            rel = i;
                        v[i] = k == 'd' ? wDataOfs + x : k == '*' ? p : k == 'r' ? (ulong)(addressBytes == 2 ? (short)x : (int)x) : x;
                        p += (uint)n;
                    }
                    if (rel >= 0)
                        v[rel] = p + v[rel];
                    wProgramCounter = p;
                    if (Execute(op))
                        return 0;
                }
            }
            catch (Exception e)
            {
                if (!(e is IndexOutOfRangeException || e is ArithmeticException || e is InvalidOperationException))
                    throw;
                return Fault(e.Message, -3);
            }
        }

        /// <summary>Carries out one decoded instruction; true when the cycle ends.</summary>
        static bool Execute(Op op)
        {
            int r = op.Res, t = op.Arg;
            bool real = (t & Real) != 0, u8 = t == 8;
            long x, y;
            switch (op.Name)
            {
                case "ADD": case "SUB": case "MUL": case "DIV": case "MOD": case "NEG": case "EXPT":
                    if (real)
                    {
                        double a = GetF(v[1], t), b = op.Kinds.Length > 2 ? GetF(v[2], t) : 0;
                        SetF(v[0], r, op.Name == "ADD" ? a + b : op.Name == "SUB" ? a - b : op.Name == "MUL" ? a * b
                            : op.Name == "DIV" ? a / b : op.Name == "NEG" ? -a : Math.Pow(a, b));
                        break;
                    }
                    x = GetI(v[1], t);
                    y = op.Kinds.Length > 2 ? GetI(v[2], t) : 0;
                    switch (op.Name)
                    {
                        case "ADD": x += y; break;
                        case "SUB": x -= y; break;
                        case "MUL": x *= y; break;
                        case "NEG": x = -x; break;
                        case "DIV": x = y == 0 ? 0 : u8 ? (long)((ulong)x / (ulong)y) : x / y; break;
                        default: x = y == 0 ? 0 : u8 ? (long)((ulong)x % (ulong)y) : x % y; break;
                    }
                    SetI(v[0], r, x);
                    break;
                case "EQ": case "NE": case "LT": case "LE": case "GT": case "GE":
                    int c = real ? GetF(v[1], t).CompareTo(GetF(v[2], t)) : u8 ? ((ulong)GetI(v[1], t)).CompareTo((ulong)GetI(v[2], t))
                        : GetI(v[1], t).CompareTo(GetI(v[2], t));
                    bool q = op.Name == "EQ" ? c == 0 : op.Name == "NE" ? c != 0 : op.Name == "LT" ? c < 0 : op.Name == "LE" ? c <= 0 : op.Name == "GT" ? c > 0 : c >= 0;
                    SetI(v[0], r, q ? 1 : 0);
                    break;
                case "AND": case "OR": case "XOR": case "NOT":
                    x = GetI(v[1], t);
                    y = op.Name == "NOT" ? 0 : GetI(v[2], t);
                    x = op.Name == "AND" ? x & y : op.Name == "OR" ? x | y : op.Name == "XOR" ? x ^ y : ~x;
                    SetI(v[0], r, (r & Bool) != 0 ? x & 1 : x);
                    break;
                case "CONV":
                    if ((r & Bool) != 0)
                        SetI(v[0], r, GetF(v[1], t) != 0 ? 1 : 0);
                    else if (real || (r & Real) != 0)
                        SetF(v[0], r, GetF(v[1], t));
                    else
                        SetI(v[0], r, GetI(v[1], t));
                    break;
                case "GET_STATUS_WORD1":
                    SetI(v[0], 2, wStatus1);
                    break;
                case "RETURN":
                    if (callSP == 0)
                    {
                        WM_Stop();
                        return true;
                    }
                    wProgramCounter = callStack[--callSP];
                    wDataOfs = dataOfsStack[--dataOfsSP];
                    break;
                case "JMP": case "JR":
                    wProgramCounter = (uint)v[0];
                    break;
                case "JZ": case "JRZ": case "JNZ": case "JNUL":
                    if ((op.Name == "JNUL" ? GetI(v[0], INT) : *D(v[0], 1)) == 0 != (op.Name == "JNZ"))
                        wProgramCounter = (uint)v[1];
                    break;
                case "CALB": case "CALF":
                    Call(v[0], v[1]);
                    break;
                case "CALBR":
                    Call(GetA(v[0]), v[1]);
                    break;
                case "MEMCP": case "MEMCP4A":
                    Copy(v[0], v[1], v[2]);
                    break;
                case "MCD":
                    Marshal.Copy(pgmCode, (int)v[2], (IntPtr)D(v[0], v[1]), (int)v[1]);
                    break;
                case "FPAT":
                    for (byte* d = D(v[0], v[2]), e = d + v[2]; d < e; d++)
                        *d = (byte)v[1];
                    break;
                case "STRASGN":
                    byte* ds = D(v[0], 4), ss = D(v[1], 4);
                    byte len = Math.Min(ss[0], ds[1]);
                    Copy(v[0] + 4, v[1] + 4, (ulong)(len * ((ds[2] & 1) + 1)));
                    ds[0] = len;
                    break;
                case "DPSTO":
                    SetI(v[0], addressBytes, wDataOfs);
                    break;
                case "DPWRL":
                    Copy(GetA(v[1]), v[0], v[2]);
                    break;
                case "DPRDL":
                    Copy(v[0], GetA(v[1]), v[2]);
                    break;
                case "CEAC":
                    x = GetI(v[0], INT) - GetI(v[1], INT);
                    SetI(v[0], INT, x);
                    if (x < 0 || x > GetI(v[2], INT))
                        throw new IndexOutOfRangeException("array index out of range");
                    break;
                case "AORD": case "ATRD": case "AFRD": case "AQRD": case "AURD": case "GARD":
                case "AOWR": case "ATWR": case "AFWR": case "AQWR": case "AUWR": case "GAWR":
                    ulong n = op.Kinds.Length > 3 ? (ulong)*D(v[3], 1) : 1UL << "OTFQ".IndexOf(op.Name[1]);
                    ulong element = v[1] + (ulong)GetI(v[2], INT) * n;
                    if (op.Name.EndsWith("RD"))
                        Copy(v[0], element, n);
                    else
                        Copy(element, v[0], n);
                    break;
                case "MMV":
                    if (v[3] == 0)
                        Copy(v[0], v[1], v[2]);
                    else
                        Copy(v[1], v[0], v[2]);
                    break;
                case "SCNTF":
                    if (!bIgnoreBreakpoints && Breakpoint_Callback != null)
                        Breakpoint_Callback((uint)v[0], 0x10);
                    break;
                case "TRML":
                    wProgramCounter = cycle_start_adr = (uint)v[0];
                    return true;
                case "NOP": case "HWFBC": case "HWFBC4A":
                    break;
                default:
                    throw new InvalidOperationException("The VM does not carry out " + op.Name);
            }
            return false;
        }
    }
}
