/*
 * Drives MainForm's firmware read buttons against Unit objects given 127.0.0.x addresses, checking
 * message box captions, log lines and the files left in the programming folder; the last test
 * calls cProgrammingFiles directly. WithUnits starts the units, opens a FormDriver and runs one
 * scan before the test body, then stops the units.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AMP1_16_M.Class;
using UnitStandIn;
using Xunit;

namespace AMP1_16_M.Tests
{
    public class ReadFirmwareTests
    {
        private static void WithUnits(Action<FormDriver> job, params Unit[] units)
        {
            Array.ForEach(units, u => u.Start());
            try
            {
                using (FormDriver d = new FormDriver())
                {
                    d.RefreshUnits();
                    job(d);
                }
            }
            finally
            {
                // Stopped in finally, so a failed assertion does not leave the units running into
                // the next test.
                Array.ForEach(units, u => u.Stop());
            }
        }

        private static byte[] ReadFile(FormDriver d, string name)
        {
            return File.ReadAllBytes(Path.Combine(d.ProgrammingFolder, name));
        }

        [Fact]
        public void GraphicsReadSavesTheImageWithoutItsErasedTailInPlaceOfTheOlderFile()
        {
            WithUnits(d =>
            {
                // An older graphics file is written after start-up; the read is expected to leave
                // only the new V3.01 file.
                File.WriteAllBytes(Path.Combine(d.ProgrammingFolder, "848201_GRPX_FPGA_V3.00.woh"), new byte[1]);
                d.SelectUnit("127.0.0.2");
                d.Click("btnReadGrpxFPGA");

                Assert.Equal(new[] { "Read Ok" }, d.Messages);
                Assert.Equal(new[] { "848201_GRPX_FPGA_V3.01.woh" }, Directory.GetFiles(d.ProgrammingFolder).Select(Path.GetFileName));
                // The saved file is expected to equal the first 1,500,000 bytes of the unit's
                // image, without the trimmed tail.
                Assert.True(Unit.FlashImage(8).Take(1500000).SequenceEqual(ReadFile(d, "848201_GRPX_FPGA_V3.01.woh")));
            }, new Unit("--ip", "127.0.0.2"));
        }

        [Fact]
        public void PicReadSwitchesTheUnitToBootloadModeAndBack()
        {
            // 772, the third number, is 0x0304, which cVersion.VString shows as "3.04", the
            // version expected in the PIC main code file name below.
            Unit a = new Unit("--ip", "127.0.0.2", "--versions", "769,770,772,771");
            WithUnits(d =>
            {
                d.SelectUnit("127.0.0.2");
                d.Click("btnReadBLPICFlash");

                Assert.Equal(new[] { "Read Ok" }, d.Messages);
                Assert.True(Unit.FlashImage(10).SequenceEqual(ReadFile(d, "848197_PIC_MAIN_CODE_V3.04.woh")));
                Assert.Equal(Unit.MODE_OPERATE, a.Mode);
                Assert.Equal(3, Regex.Matches(d.Log, "Units found").Count);  // Found again after each switch.
                Assert.Equal("127.0.0.2", d.Get<ListView>("UnitsView").SelectedItems.Cast<ListViewItem>().Single().Text);
            }, a, new Unit("--ip", "127.0.0.3", "--mac", "00-50-C2-00-00-03"));
        }

        [Fact]
        public void BootloaderInstallerReadNeedsBootloadModeAndBootloader771()
        {
            WithUnits(d =>
            {
                d.SelectUnit("127.0.0.2");
                d.Click("btnReadPicBlInstaller");
                Assert.Contains("Unit is not in bootload mode", d.Log);

                d.SelectUnit("127.0.0.3");
                d.Click("btnReadPicBlInstaller");
                // This unit is in bootload mode but reports bootloader 770, "3.02", below the 771
                // ("3.03") that the test name calls for.
                Assert.Contains("Bootloader is too old", d.Log);

                d.SelectUnit("127.0.0.4");
                d.Click("btnReadPicBlInstaller");
                // Both refusals show a "Read Failed" box; only the third unit's read succeeds.
                Assert.Equal(new[] { "Read Failed", "Read Failed", "Read Ok" }, d.Messages);
                Assert.True(Unit.FlashImage(10).SequenceEqual(ReadFile(d, "848262_PIC_BL_INSTALLR_V3.03.woh")));
            }, new Unit("--ip", "127.0.0.2"),
               new Unit("--ip", "127.0.0.3", "--mac", "00-50-C2-00-00-03", "--mode", "bootload", "--versions", "769,770,771,770"),
               new Unit("--ip", "127.0.0.4", "--mac", "00-50-C2-00-00-04", "--mode", "bootload"));
        }

        [Fact]
        public void ProgrammingFilesAreNamedTrimmedAndKeptOneAPart()
        {
            Assert.Equal("848200_MAIN_FPGA_V3.01.woh", cProgrammingFiles.FormatProgrammingFileName("848200", "MAIN_FPGA", "3.01"));
            // Only trailing 0xFF bytes go: the 0xFF between 1 and 0 stays.
            Assert.Equal(new byte[] { 1, 0xFF, 0 }, cProgrammingFiles.TrimGraphicsFlashData(new byte[] { 1, 0xFF, 0, 0xFF, 0xFF }));
            // An image that is all 0xFF trims to an empty array.
            Assert.Empty(cProgrammingFiles.TrimGraphicsFlashData(new byte[] { 0xFF, 0xFF }));

            cProgrammingFiles.ProgrammingPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(cProgrammingFiles.ProgrammingPath);
            // notes.woh does not match the file name pattern, so ParseProgrammingFileName returns
            // -1 and Initialize skips it.
            foreach (string name in new[] { "848200_MAIN_FPGA_V9.00.woh", "848200_MAIN_FPGA_V10.00.woh", "848201_GRPX_FPGA_V1.00.woh", "notes.woh" })
            {
                File.WriteAllBytes(Path.Combine(cProgrammingFiles.ProgrammingPath, name), new byte[1]);
            }
            // A null log works here because Initialize writes no log lines.
            cProgrammingFiles Files = new cProgrammingFiles(null);
            // System.Version ranks 10.00 above 9.00 numerically, where string order would put V9
            // last.
            Assert.Equal("848200_MAIN_FPGA_V10.00.woh", Files.GetLocalProgrammingFileName(cProgrammingFiles.fileTypes.MainFPGA));
            Assert.Null(Files.GetLocalProgrammingFileName(cProgrammingFiles.fileTypes.PICMainCode));

            cProgrammingFiles.DeleteOldFiles("848200");
            // The pattern 848200_*.woh removes both main FPGA files and nothing else; OrderBy is
            // needed because GetFiles gives no set order.
            Assert.Equal(new[] { "848201_GRPX_FPGA_V1.00.woh", "notes.woh" },
                Directory.GetFiles(cProgrammingFiles.ProgrammingPath).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
