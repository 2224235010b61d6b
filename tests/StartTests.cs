/*
 * Opens a fresh main window with FormDriver and checks the tab order, that every control field
 * sits on the form, the start-up log lines and button states, and the log lines written by the log
 * and readme buttons.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AMP1_16_M.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsEveryControlTheLogAndNoDrive()
        {
            using (FormDriver d = new FormDriver())
            {
                Assert.Equal(new[] { "tabSdi1", "tabSdi2", "tabPage3", "tabEthernet", "tabUSB", "tabProgramming", "tabPresets" },
                    d.Get<TabControl>("tabControl").TabPages.Cast<TabPage>().Select(p => p.Name));
                // Every non-public instance field of a Control type except indPanel must belong to
                // the form; FindForm gives null for a control never added to it.
                foreach (FieldInfo f in typeof(MainForm).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(f => typeof(Control).IsAssignableFrom(f.FieldType) && f.Name != "indPanel"))
                {
                    Assert.True(d.Form == d.Get<Control>(f.Name).FindForm(), f.Name + " is not on the form");
                }
                Assert.Contains("AMP1-16-M started", d.Log);
                // Mono has no WMI: the watchers' failure is logged and the program goes on.
                Assert.Contains("Unable to watch for USB drives", d.Log);
                Assert.Equal("<No Drive>", d.Get<ComboBox>("selDiskDrive").Text);
                // With no unit selected yet, UnitsUpdate is expected to be off while the versions
                // button is on.
                Assert.False(d.Get<Button>("UnitsUpdate").Enabled);
                Assert.True(d.Get<Button>("btnProgammingShowVersions").Enabled);
            }
        }

        [Fact]
        public void OpenLogHandsTheLogFileToTheShell()
        {
            using (FormDriver d = new FormDriver())
            {
                d.Click("btnOpenLog");
                // The file named is the one LogFile writes beside the program.
                Assert.Contains("Opening external file: AMP1-16-M_Log.txt", d.Log);
            }
        }

        [Fact]
        public void ReadmeThatIsNotThereIsLoggedAsNotFound()
        {
            using (FormDriver d = new FormDriver())
            {
                d.Click("btnReadme");
                Assert.Contains("AMP1-16-M_Readme.rtf could not be found", d.Log);
            }
        }
    }
}
