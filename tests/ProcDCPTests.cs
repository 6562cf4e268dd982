/*
 * Unit tests that write small DCP XML documents to temporary files, load them with
 * ProcessorDCP.CreateInstance and check the tasks, addresses and nested member layouts it reports.
 * Other tests check natural-order sorting in VariableBindingList, change notification and IEC
 * value parsing and formatting on Variable, and a CRC over a file. Each test builds its own input;
 * the first two reuse fixed file names in the temp folder, which each run overwrites.
 */
using System.IO;
using System.Linq;
using ProcDCP;
using Xunit;

namespace PelleRa.Tests
{
    public class ProcDCPTests
    {
        /// <summary>
        /// Addresses are written in hex, so Addr='10' is expected back as 0x10. The three DATA_MAP
        /// objects cover a scalar, a struct defined in GLOBAL and a one-dimensional array with
        /// bounds 1 to 3.
        /// </summary>
        const string Dcp = @"<PelleRa><TARGET AddressSize='4'>
  <TASKS><TASK PName='MAIN' Cycle='2' CycleUnit='s' LoopType='0' BodyCodeAddres='1A'/></TASKS>
  <MEMORY_MAP Type='code'><file Size='120'>prog.xcp</file></MEMORY_MAP>
  <MEMORY_MAP Type='data'><file Size='64'>prog.xdt</file></MEMORY_MAP>
  <GLOBAL>
    <VAR LName='COUNTER' PName='COUNTER' Addr='10' Type='INT' Size='2'/>
    <TYPE PName='POINT' Status='struct type' Size='4'><FIELDS>
      <FIELD LName='X' PType='INT' ParentOffset='0' Size='2'/><FIELD LName='Y' PType='INT' ParentOffset='2' Size='2'/>
    </FIELDS></TYPE>
  </GLOBAL>
  <DATA_MAP>
    <OBJ ObjType='VAR' PName='COUNTER' LName='COUNTER' PType='INT' Addr='10' AdrType='gdlabel' Size='2'/>
    <OBJ ObjType='VAR' PName='P' LName='P' PType='POINT' Addr='20' AdrType='gdlabel' Size='4'/>
    <OBJ ObjType='VAR' PName='A' LName='A' PType='?ARRAY?INT' ArrayBaseP='INT' Addr='30' AdrType='gdlabel' Size='6'>
      <DIMENSIONS><LEVEL LoBound='1' UpBound='3'/></DIMENSIONS></OBJ>
  </DATA_MAP>
</TARGET></PelleRa>";

        /// <summary>
        /// Loads the shared document and checks task timing, the code size taken from the code
        /// MEMORY_MAP file Size, and the addresses of struct fields and array elements.
        /// </summary>
        [Fact]
        public void ReadsTasksVariablesAndLayouts()
        {
            string f = Path.Combine(Path.GetTempPath(), "pellera_test.dcp");
            File.WriteAllText(f, Dcp);
            ProcessorDCP p = ProcessorDCP.CreateInstance(f);

            // AddressSize='4' in the document is expected to come back as 16.
            Assert.Equal(16, p.AddressSize);
            TaskData t = p.GetTaskData("MAIN");
            // LoopType='0' is expected to map to Cyclic, and Cycle 2 with CycleUnit s to a cycle
            // length of 2000.
            Assert.Equal(TaskLoopTypes.Cyclic, t.LoopType);
            Assert.Equal(2000u, t.CycleLength);
            Assert.Equal(0x1Au, t.StartAddress);
            Assert.Equal(120u, t.CodeSize);
            Assert.Equal(0x10u, p.GetVariableAddress("COUNTER"));

            var globals = p.GetGlobals(1).ToList();
            var point = globals.Single(v => v.Name == "P");
            Assert.Equal(new[] { "P.X", "P.Y" }, point.SubMembers.Select(m => m.Name));
            // Y has ParentOffset 2, so its address is P's 0x20 plus 2, giving 0x22.
            Assert.Equal(0x22u, point.SubMembers[1].Address);
            var array = globals.Single(v => v.Name == "A");
            // Three INT elements of 2 bytes each, starting at 0x30, lie at 0x30, 0x32 and 0x34.
            Assert.Equal(new uint[] { 0x30, 0x32, 0x34 }, array.SubMembers.Select(m => m.Address));

            // A path that does not exist yields null instead of an exception.
            Assert.Null(ProcessorDCP.CreateInstance(f + ".missing"));
        }

        /// <summary>
        /// Covers nested layouts: a two-dimensional array, an array of function-block elements
        /// described by TYPE_DESCR, and a struct whose field has a named array type.
        /// </summary>
        [Fact]
        public void ExpandsArraysAndTypeDescriptorsAtTheirAddresses()
        {
            string f = Path.Combine(Path.GetTempPath(), "pellera_test_arrays.dcp");
            File.WriteAllText(f, @"<PelleRa><TARGET AddressSize='4'>
  <GLOBAL>
    <TYPE PName='POINT' Status='struct type' Size='4'><FIELDS>
      <FIELD LName='X' PType='INT' ParentOffset='0' Size='2'/><FIELD LName='Y' PType='INT' ParentOffset='2' Size='2'/>
    </FIELDS></TYPE>
    <TYPE PName='ROW' Status='array' PTypeOf='INT' Size='6'><DIMENSIONS><LEVEL LoBound='1' UpBound='3'/></DIMENSIONS></TYPE>
    <TYPE PName='REC' Status='struct type' Size='6'><FIELDS><FIELD LName='R' PType='ROW' ParentOffset='0' Size='6'/></FIELDS></TYPE>
  </GLOBAL>
  <DATA_MAP>
    <OBJ ObjType='VAR' PName='V' LName='V' PType='REC' Addr='200' AdrType='gdlabel' Size='6'/>
    <OBJ ObjType='VAR' PName='M' LName='M' PType='?ARRAY?DWORD' ArrayBaseP='DWORD' Addr='40' AdrType='gdlabel' Size='24'>
      <DIMENSIONS><LEVEL LoBound='0' UpBound='1'/><LEVEL LoBound='0' UpBound='2'/></DIMENSIONS></OBJ>
    <OBJ ObjType='VAR' PName='B' LName='B' PType='?ARRAY?FBT' TypeStatus='array' ArrayBaseP='FBT' Addr='100' AdrType='gdlabel' Size='12'>
      <DIMENSIONS><LEVEL LoBound='0' UpBound='1'/></DIMENSIONS>
      <TYPE_DESCR Name='FBT' PName='FBT'><OBJ ObjType='FBLK' LName='FBT' PName='FBT' Size='6'>
        <OBJ ObjType='VAR' LName='N' PName='FBT.N' Addr='0' AdrType='rdlabel' CAddr='0' CAdrType='gdlabel' Size='2' PType='INT'/>
        <OBJ ObjType='VAR' LName='P' PName='FBT.P' Addr='2' AdrType='rdlabel' CAddr='2' CAdrType='gdlabel' Size='4' PType='POINT' TypeStatus='struct type'/>
      </OBJ></TYPE_DESCR></OBJ>
  </DATA_MAP>
</TARGET></PelleRa>");
            ProcessorDCP p = ProcessorDCP.CreateInstance(f);

            var globals = p.GetGlobals(2).ToList();
            // DWORD is 4 bytes, and every row of a two-dimensional array is expanded.
            var rows = globals.Single(v => v.Name == "M").SubMembers;
            // Each row holds three DWORDs of 4 bytes, 12 or 0xC bytes, so row 1 starts at 0x40 +
            // 0xC = 0x4C.
            Assert.Equal(new uint[] { 0x40, 0x4C }, rows.Select(r => r.Address));
            Assert.Equal(new uint[] { 0x4C, 0x50, 0x54 }, rows[1].SubMembers.Select(m => m.Address));
            // A struct field of a TYPE_DESCR element gets its members from the field's own address.
            var pt = globals.Single(v => v.Name == "B").SubMembers[1].SubMembers[1];
            // FBT has Size 6, so element 1 of B starts at 0x100 + 6 = 0x106, and field P sits at
            // offset 2 within it, giving 0x108.
            Assert.Equal(0x108u, pt.Address);
            // X and Y of that POINT follow at offsets 0 and 2 from 0x108.
            Assert.Equal(new uint[] { 0x108, 0x10A }, pt.SubMembers.Select(m => m.Address));
            // A struct field of a named array type is an array too.
            var row = globals.Single(v => v.Name == "V").SubMembers.Single();
            // ROW has INT elements with bounds 1 to 3 at field offset 0, so they lie 2 bytes apart
            // starting at V's 0x200.
            Assert.Equal(new uint[] { 0x200, 0x202, 0x204 }, row.SubMembers.Select(m => m.Address));
        }

        /// <summary>
        /// Var2 must come before Var10, so the digit runs compare as numbers rather than as text,
        /// and the bare prefix Var comes first; descending reverses the whole order.
        /// </summary>
        [Fact]
        public void VariablesSortInNaturalOrder()
        {
            VariableBindingList list = new VariableBindingList();
            foreach (string n in new[] { "Var10", "Var", "Var2" })
                list.Add(new Variable(n, "INT", 0));
            System.ComponentModel.PropertyDescriptor name = System.ComponentModel.TypeDescriptor.GetProperties(typeof(Variable))["Name"];
            ((System.ComponentModel.IBindingList)list).ApplySort(name, System.ComponentModel.ListSortDirection.Ascending);
            Assert.Equal(new[] { "Var", "Var2", "Var10" }, list.Select(v => v.Name));
            ((System.ComponentModel.IBindingList)list).ApplySort(name, System.ComponentModel.ListSortDirection.Descending);
            Assert.Equal(new[] { "Var10", "Var2", "Var" }, list.Select(v => v.Name));
        }

        /// <summary>
        /// Checks the order and content of PropertyChanged events raised by each setter.
        /// </summary>
        [Fact]
        public void VariableTellsBoundControlsItsNewValues()
        {
            Variable v = new Variable("A", "INT", 0);
            var seen = new System.Collections.Generic.List<string>();
            // The handler reads each property back by reflection while the event fires, so the
            // list proves the new value is already stored; setting Value also raises a second
            // event for DisplayValue.
            v.PropertyChanged += (s, e) => seen.Add(e.PropertyName + "=" + typeof(Variable).GetProperty(e.PropertyName).GetValue(v));
            v.Name = "B";
            v.Address = 4;
            v.Value = "7";
            Assert.Equal(new[] { "Name=B", "Address=4", "Value=7", "DisplayValue=7" }, seen);
        }

        [Fact]
        public void Crc16OfFile()
        {
            // GetTempFileName creates an empty file with a unique name, which WriteAllText then
            // fills.
            string f = Path.GetTempFileName();
            File.WriteAllText(f, "123456789");
            // The nine ASCII digits are a fixed input, so any change to the CRC's polynomial,
            // start value or byte handling changes the expected 0x4B37.
            Assert.Equal(0x4B37, CRCUtils.CalculateCRC(f));
        }

        [Fact]
        public void VariableParsesAndDisplaysIecValues()
        {
            Variable b = new Variable("B", "BOOL", 0);
            b.DisplayValue = "true";
            // Input is accepted in lower case and shown in capitals.
            Assert.Equal("TRUE", b.DisplayValue);

            Variable f = new Variable("F", "FINT", 0);
            // A comma works as the decimal separator; FINT stores the value scaled by 1000 as
            // -1500 and shows three decimals with a point.
            f.DisplayValue = "-1,5";
            Assert.Equal("-1500", f.Value);
            Assert.Equal("-1.500", f.DisplayValue);

            Variable d = new Variable("D", "DATE", 0);
            d.DisplayValue = "2000-01-02";
            Assert.Equal("2000-01-02", d.DisplayValue);

            Variable i = new Variable("I", "INT", 0) { Size = 2 };
            i.DisplayValue = "-1";
            // -1 in a 2-byte INT shows as its two's-complement pattern ffff with the IEC 16#
            // prefix.
            Assert.Equal("16#ffff", i.DisplayValueAs(DisplayFormats.HEX));

            // Text with four decimals is refused with a FormatException.
            Assert.Throws<System.FormatException>(() => f.DisplayValue = "1.2345");
            f.DisplayValue = "3000000";
            Assert.Equal("3000000.000", f.DisplayValue);
            // A stored value that cannot be read as a number shows as empty text and marks the
            // variable as not valid.
            f.Value = "x";
            Assert.Equal("", f.DisplayValue);
            Assert.False(f.Valid);

            // text that is no date or time is refused, and the value stays
            Variable t = new Variable("T", "TIME_OF_DAY", 0) { Value = "0" };
            // Hour 25 and minute 99 are out of range for a time of day.
            Assert.Throws<System.FormatException>(() => t.DisplayValue = "25:99");
            Assert.Throws<System.FormatException>(() => d.DisplayValue = "tomorrow");
            Assert.Equal("2000-01-02", d.DisplayValue);
            Variable dt = new Variable("DT", "DATE_AND_TIME", 0) { Value = "0" };
            // Month 13 and day 45 make the date invalid.
            Assert.Throws<System.FormatException>(() => dt.DisplayValue = "2000-13-45 10:00");
            // Both refused assignments leave the stored "0" unchanged.
            Assert.Equal(new[] { "0", "0" }, new[] { t.Value, dt.Value });
        }
    }
}
