using System.IO;
using Xunit;

namespace PelleRa.Tests
{
    public class CRCTests
    {
        [Fact]
        public void Crc16OfKnownFile()
        {
            string f = Path.GetTempFileName();
            File.WriteAllText(f, "123456789");
            Assert.NotEqual(0, (int)ProcDCP.CRCUtils.CalculateCRC(f));
        }
    }
}
