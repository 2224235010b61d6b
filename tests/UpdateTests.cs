using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AMP1_16_M.Class;
using Xunit;

namespace AMP1_16_M.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// The expected set after a full update, listed in ordinal order so it compares directly
        /// with Files.
        /// </summary>
        private static readonly string[] Release = { "848197_PIC_MAIN_CODE_V3.04.woh", "848200_MAIN_FPGA_V3.02.woh",
            "848201_GRPX_FPGA_V3.02.woh", "848262_PIC_BL_INSTALLR_V3.03.woh" };

        private static string[] Files(string folder)
        {
            // Ordinal order puts digits before capitals, so "848262_..." sorts ahead of
            // "AMP1-16-M_Manual.html" regardless of culture.
            return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        private static void Run(string command, string arguments)
        {
            Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false }).WaitForExit();
        }

        /// <summary>
        /// Serves stubs/UpdateSite on 127.0.0.1 at the port of the settings' update site.
        /// </summary>
        private static Process ServeUpdateSite()
        {
            string Folder = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder until one holds stubs/UpdateSite; if none
            // does, the walk reaches the root, GetDirectoryName returns null and Path.Combine
            // throws.
            while (!Directory.Exists(Path.Combine(Folder, "stubs", "UpdateSite")))
            {
                Folder = Path.GetDirectoryName(Folder);
            }
            // Takes the port from the UpdateSiteAddress setting so the server listens where that
            // setting points.
            int Port = new Uri(ConfigurationManager.AppSettings["UpdateSiteAddress"]).Port;
            Process Server = Process.Start(new ProcessStartInfo("python3", "-m http.server --bind 127.0.0.1 " + Port + " --directory "
                + Path.Combine(Folder, "stubs", "UpdateSite")) { UseShellExecute = false });
            // Polls by opening and closing a TCP connection until the server accepts one, so the
            // update clicks never meet a refused connection.
            Assert.True(FormDriver.WaitFor(() => { try { new TcpClient("127.0.0.1", Port).Close(); return true; } catch (SocketException) { return false; } }));
            return Server;
        }

        [Fact]
        public void CheckForUpdatesDownloadsWhatIsOutOfDateOrEverything()
        {
            Process Server = ServeUpdateSite();
            try
            {
                using (FormDriver d = new FormDriver())
                {
                    // Seeds an older main FPGA file (3.01, below the release's 3.02) and a newer
                    // main code file (10.00, above 3.04).
                    File.WriteAllBytes(Path.Combine(d.ProgrammingFolder, "848200_MAIN_FPGA_V3.01.woh"), new byte[1]);
                    File.WriteAllBytes(Path.Combine(d.ProgrammingFolder, "848197_PIC_MAIN_CODE_V10.00.woh"), new byte[1]);
                    d.Get<cProgrammingFiles>("ProgrammingFiles").Initialize();

                    d.Click("ProgrammingCheckUpdates");
                    // The out-of-date check keeps V10.00 instead of the release's V3.04 and
                    // replaces V3.01 with V3.02. It also adds the other release files plus the
                    // manual and readme.
                    Assert.Equal(new[] { "848197_PIC_MAIN_CODE_V10.00.woh" }.Concat(Release.Skip(1)).Concat(new[] { "AMP1-16-M_Manual.html", "AMP1-16-M_Readme.rtf" }),
                        Files(d.ProgrammingFolder));
                    // Everything is current now, so this click reports "Up To Date"; the click
                    // after selecting rdoUpdateAll downloads every file again, replacing V10.00
                    // with V3.04.
                    d.Click("btnCheckForUpdatesUsb");
                    d.Get<RadioButton>("rdoUpdateAll").Checked = true;
                    d.Click("btnCheckForUpdatesUsb");
                    Assert.Equal(Release.Concat(new[] { "AMP1-16-M_Manual.html", "AMP1-16-M_Readme.rtf" }), Files(d.ProgrammingFolder));
                    // The graphics FPGA file was downloaded by the first check and again by the
                    // update-all click, so its log line appears twice.
                    Assert.Equal(2, Regex.Matches(d.Log, "Downloaded 848201_GRPX_FPGA_V3.02.woh").Count);

                    // With the server gone the next check cannot download, and it must end with an
                    // "Update Failed" message.
                    Server.Kill();
                    Server.WaitForExit();
                    d.Click("btnCheckForUpdatesUsb");
                    Assert.Equal(new[] { "Updates Downloaded", "Up To Date", "Updates Downloaded", "Update Failed" }, d.Messages);

                    d.Click("btnManual");
                    Assert.Contains("Opening external file: AMP1-16-M_Manual.html", d.Log);
                }
            }
            finally
            {
                // The server may already have been killed above, so it is killed here only if it
                // still runs.
                if (!Server.HasExited)
                {
                    Server.Kill();
                }
            }
        }

        [Fact]
        public void VersionsCompareAsNumbers()
        {
            // A null current version counts as older than any available one.
            Assert.True(cProgrammingFiles.IsNewer("3.02", null));
            // Compared as numbers; as plain strings "10.00" would sort before "9.00".
            Assert.True(cProgrammingFiles.IsNewer("10.00", "9.00"));
            Assert.False(cProgrammingFiles.IsNewer("3.02", "3.02"));
            Assert.False(cProgrammingFiles.IsNewer("3.01", "3.02"));
        }

        [Fact]
        public void FlashDriveUpdateLeavesTheFourProgrammingFilesAndOtherFiles()
        {
            // A folder bind-mounted at /E stands for a flash drive "E:" (needs root).
            string Drive = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Folder the flash-drive update writes into, seeded with an outdated main FPGA file
            // and an unrelated notes.txt.
            string Target = Path.Combine(Drive, "Ralvoria", "AMP1-16-MProgrammingFiles");
            Directory.CreateDirectory(Target);
            File.WriteAllBytes(Path.Combine(Target, "848200_MAIN_FPGA_V1.00.woh"), new byte[1]);
            File.WriteAllBytes(Path.Combine(Target, "notes.txt"), new byte[1]);
            Directory.CreateDirectory("/E");
            // Run waits for mount to exit before the form looks for the drive.
            Run("mount", "--bind " + Drive + " /E");
            try
            {
                using (FormDriver d = new FormDriver())
                {
                    Array.ForEach(Release, n => File.WriteAllBytes(Path.Combine(d.ProgrammingFolder, n), new byte[1]));
                    d.Get<cProgrammingFiles>("ProgrammingFiles").Initialize();

                    d.Click("btnCreateFlashDriveUpdate");  // <No Drive>
                    // Replaces the drive list with a single /E entry and selects it, so the second
                    // click targets the mounted folder.
                    d.Call("ClearUSB_DriveItems");
                    d.Call("AddUSB_DriveItem", "/E");
                    d.Call("DefaultUSB_DriveItem");
                    d.Click("btnCreateFlashDriveUpdate");

                    Assert.Equal(new[] { "Programming File Copy Error", "Programming File Copy Success" }, d.Messages);
                    // The outdated V1.00 file is gone, the four release files are copied in, and
                    // notes.txt is kept.
                    Assert.Equal(Release.Concat(new[] { "notes.txt" }), Files(Target));
                }
            }
            finally
            {
                // Unmounts even when an assertion fails, so /E does not stay bound to the
                // temporary folder.
                Run("umount", "/E");
            }
        }
    }
}
