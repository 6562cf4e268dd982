/*
 * Checks the user configuration manager and the OPC bridge link. Config writes stay cached until
 * committed, and FinishConfigManager returns false while any change is pending. The bridge link
 * reads and writes typed values through the static ServiceInteropClass, either in its shadow
 * buffer or through direct VM callbacks.
 */
using System.Collections.Generic;
using loOPCServerStub;
using PelleRa.SADlg;
using Xunit;

namespace PelleRa.Tests
{
    public class SettingsAndOPCTests
    {
        [Fact]
        public void UserSettingsSurviveReinitialisation()
        {
            ConfigManager usr = ConfigManager.DefaultUsr;
            Assert.True(ConfigManager.ROM.InitializeConfigManager());
            Assert.Equal("PelleRa", ConfigManager.ROM.gPelleRaRootConst);

            Assert.True(usr.InitializeConfigManager());
            usr.WriteConfigInt("Tests.Counter", 42);
            usr.WriteConfigDouble("Tests.Scale", 1.25);
            // The cached values must be committed before finishing; the second half of the test
            // shows FinishConfigManager returning false while a change is still pending.
            Assert.True(usr.CommitCachedChanges());
            Assert.True(usr.FinishConfigManager());

            Assert.True(usr.InitializeConfigManager());
            Assert.Equal(42, usr.ReadConfigInt("Tests.Counter", 0));
            Assert.Equal(1.25, usr.ReadConfigDouble("Tests.Scale", 0));

            usr.WriteConfigInt("Tests.Pending", 7);
            Assert.False(usr.FinishConfigManager());
            // Pending changes are reported as "key=value" text.
            Assert.Contains("Tests.Pending=7", usr.ReportUnsavedChanges());
            usr.AbortCachedChanges();
            // AbortCachedChanges drops the cached write, so the key never existed.
            Assert.False(usr.ConfigKeyExists("Tests.Pending"));
        }

        [Fact]
        public void BridgeReadsAndWritesInBothModes()
        {
            loOPCBridgeLink link = new loOPCBridgeLink();
            var direct = new Dictionary<ushort, object> { { 8, 123 } };
            // The callbacks and Mode are static, so these subscriptions stay attached after the
            // test ends. Writes copy their bytes into VMachMemory at the given address.
            ServiceInteropClass.CallbackSetNewVal += (a, mem) => mem.CopyTo(ServiceInteropClass.VMachMemory, a);
            // In direct mode, reads come from the dictionary, which holds only address 8 with the
            // value 123.
            ServiceInteropClass.CallbackGetVMMemory += (ushort a, System.Type t, out object v) => direct.TryGetValue(a, out v);

            ServiceInteropClass.Mode = ServiceInteropClassMode.sicmShadowBuffer;
            link.SetInt32(100, -5);
            link.SetSingle(200, 2.5f);
            link.SetBool(300, true);
            Assert.Equal(-5, link.GetInt32(100));
            Assert.Equal(2.5f, link.GetSingle(200));
            Assert.True(link.GetBool(300));

            ServiceInteropClass.Mode = ServiceInteropClassMode.sicmDirectVMCall;
            Assert.Equal(123, link.GetInt32(8));
            // Address 9 is missing from the dictionary, so the read gives 0.
            Assert.Equal(0, link.GetInt32(9));
        }
    }
}
