using System;
using System.Linq;
using System.Windows.Forms;
using AMP1_16_M.Class;
using UnitStandIn;
using Xunit;

namespace AMP1_16_M.Tests
{
    public class UnitsTests
    {
        private static string Row(ListViewItem item)
        {
            return string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
        }

        [Fact]
        public void RefreshListsEachUnitAndSelectingOneConnectsToIt()
        {
            Unit a = new Unit("--ip", "127.0.0.2", "--name", "Studio A");
            Unit b = new Unit("--ip", "127.0.0.3", "--name", "Studio B", "--mac", "00-50-C2-00-00-03", "--versions", "258,513,772,770");
            a.Start();
            b.Start();
            try
            {
                using (FormDriver d = new FormDriver())
                {
                    d.RefreshUnits();
                    // Rows are sorted before comparing, so the check does not depend on the order
                    // in which the units were listed.
                    Assert.Equal(new[] { "127.0.0.2|Studio A|00-50-C2-00-00-02|AMP1-16-M|255.0.0.0", "127.0.0.3|Studio B|00-50-C2-00-00-03|AMP1-16-M|255.0.0.0" },
                        d.Get<ListView>("UnitsView").Items.Cast<ListViewItem>().Select(Row).OrderBy(r => r));

                    d.SelectUnit("127.0.0.3");
                    Assert.Equal("127.0.0.3", d.Get<Label>("lblAddress").Text);
                    Assert.Equal("Studio B", d.Get<Label>("unitName").Text);
                    Assert.All(new[] { "btnUnitsConfigIP", "UnitsUpdate", "SetupGet", "btnDisconnectFromRemoteUnit", "btnReset" },
                        button => Assert.True(d.Get<Button>(button).Enabled, button));
                    cVersionSetUnit Versions = d.Get<cVersionSetUnit>("VsUnit");
                    Assert.Equal(new[] { "1.02", "2.01", "3.04", "3.02" }, new[] { Versions.GraphicsFpgaVersion, Versions.MainFpgaVersion,
                        Versions.ApplicationVersion, Versions.BootloaderVersion }.Select(v => v.VString));

                    // A unit that stopped after it was listed.
                    a.Stop();
                    // The row is still listed, so selecting it must put the failed connection into
                    // the log.
                    d.SelectUnit("127.0.0.2");
                    Assert.Contains("Unable to connect to unit.", d.Log);
                }
            }
            finally
            {
                // Stops both units here so they end even when an assertion fails; a may already
                // have been stopped above.
                a.Stop();
                b.Stop();
            }
        }

        [Fact]
        public void RefreshWithNoUnitLeavesTheListEmpty()
        {
            using (FormDriver d = new FormDriver())
            {
                d.RefreshUnits();
                Assert.Empty(d.Get<ListView>("UnitsView").Items);
                Assert.Contains("Units found: 0", d.Log);
                Assert.False(d.Get<Button>("btnDisconnectFromRemoteUnit").Enabled);
            }
        }

        [Fact]
        public void VersionInfoShorterThanFourNumbersIsRefused()
        {
            // Six bytes are fewer than the four version numbers need, so the constructor must
            // throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new cVersionSetUnit(new byte[6]));
        }
    }
}
