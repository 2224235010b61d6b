#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using AMP1_16_M.Class.USBThumbDrive;
using AMP1_16_M.Dialogs;
using AMP1_16_M.Class;

using System.Text;
using System.Net.Sockets;
#endregion


namespace AMP1_16_M
{
    public partial class MainForm : Form
    {
        private static readonly Color IndicatorOn = Color.Lime;
        private static readonly Color IndicatorOff = Color.DarkGreen;
        private const string ReadmeFileName = "AMP1-16-M_Readme.rtf";
        private const string ManualFileName = "AMP1-16-M_Manual.html";
        private cProgrammingFiles ProgrammingFiles;
        private cVersionSetUnit VsUnit;
        // Set once the SDI pages hold a setup; setups are not part of this program yet.
        private bool SdiFormsHaveValidData = false;

        public MainForm()
        {
            InitializeComponent();

            Logging = new LogFile(UpdateLogText);
            UC = new UnitCommands(Logging);
            ud = new UnitDiscovery(Logging);
            USB_Mgt = new USBManagement();
            ProgrammingFiles = new cProgrammingFiles(Logging);
            Options = new OptionsV2();

            LoadMainFormToolTips();
            Logging.WriteToLog("");
            Logging.WriteToLog("AMP1-16-M started");
            UpdateLogText_Work(true);

            try
            {
                USB_Events_Load();
            }
            catch (Exception Ex)
            {
                Logging.WriteToLog(" - Unable to watch for USB drives being added or removed.  Details: ");
                Logging.LogError(Ex);
            }

            UpdateUSBDrives();
            UnitOptionsDisplay();
            USBOptionsDisplay();
        }

        /// <summary>
        /// The index of the selected unit in UnitsView, -1 when none is selected.
        /// </summary>
        private int UnitIndex
        {
            get { return (UnitsView.SelectedIndices.Count > 0) ? UnitsView.SelectedIndices[0] : -1; }
        }

        public delegate void AddUSB_DriveItemDelegate(object item);
        public delegate void DefaultUSB_DriveItemDelegate();
        public delegate string USB_DriveSelectedValueDelegate();
        public delegate void ClearUSB_DriveItemsDelegate();

        private void UpdateLogText_TextChanged(object sender, EventArgs e)
        {
            UpdateLogText_Work();
        }

        private void btnOpenLog_Click(object sender, EventArgs e)
        {
            openExternalFile(Logging.LogPath);
        }

        private void btnReadme_Click(object sender, EventArgs e)
        {
            openExternalFile(ReadmeFileName);
        }

        private void btnManual_Click(object sender, EventArgs e)
        {
            openExternalFile(ManualFileName);
        }

        /// <summary>
        /// Reads one firmware image from the selected unit and saves it as a programming file named
        /// after its part number, extension and the unit's reported version. The PIC reads also
        /// switch the unit into bootload mode and back. The method does nothing if no unit is
        /// selected.
        /// </summary>
        private void ReadAndSaveFlash(UnitCommands.teTcpCommands Command)
        {
            #region Decleartions
            bool Error = false;
            bool ReadAttempted = false;  // True once the unit was asked for its flash data.
            byte[] dsBytes = null;
            uint FileSize = 0;
            string CurrUnitIP = null;
            string CurrUnitMac = null;
            ushort BootloaderVersion = 0;    // Defaulting to 0 means unknown (such as at the bl installer operation)
            // which disables the sending of the manager version.
            string CurrentVersion = "";
            string ProgrammingNum = "";
            string FileExtension = "";
            cProgrammingFiles.fileTypes firmwaretype = cProgrammingFiles.fileTypes.GraphicsFPGA;
            #endregion Declerations

            if (0 == UnitsView.SelectedItems.Count)
            {
                return;
            }

            // Column 0 holds the IP address, column 1 the name and column 2 the MAC address. Other
            // methods in this file index the columns the same way.
            CurrUnitIP = UnitsView.SelectedItems[0].SubItems[0].Text;
            CurrUnitMac = UnitsView.SelectedItems[0].SubItems[2].Text;
            switch (Command)
            {
                case UnitCommands.teTcpCommands.TCP_READ_GRAPHICS_FPGA_FLASH:
                    {
                        indPanel = indReadGRPX;
                        firmwaretype = cProgrammingFiles.fileTypes.GraphicsFPGA;
                        // 2097151 is 2 MiB minus one byte, and the main FPGA's 1048575 is 1 MiB
                        // minus one. The PIC sizes below, 393216, are exact 384 KiB values.
                        FileSize = 2097151;
                        CurrentVersion = VsUnit.GraphicsFpgaVersion.VString;
                        ProgrammingNum = "848201";
                        FileExtension = "GRPX_FPGA";
                        break;
                    }
                case UnitCommands.teTcpCommands.TCP_READ_MAIN_FPGA_FLASH:
                    {
                        indPanel = indReadMain;
                        firmwaretype = cProgrammingFiles.fileTypes.MainFPGA;
                        FileSize = 1048575;
                        CurrentVersion = VsUnit.MainFpgaVersion.VString;
                        ProgrammingNum = "848200";
                        FileExtension = "MAIN_FPGA";
                        break;
                    }
                case UnitCommands.teTcpCommands.TCP_READ_PIC_PROGRAM_FLASH:
                    {
                        indPanel = indReadBLPIC;
                        firmwaretype = cProgrammingFiles.fileTypes.PICMainCode;
                        FileSize = 393216;

                        // True if we don't have the bootloader installed.
                        Error |= !CheckIfUnitHasBootloaderInstalled(CurrUnitIP, false);

                        CurrentVersion = VsUnit.ApplicationVersion.VString;
                        ProgrammingNum = "848197";
                        FileExtension = "PIC_MAIN_CODE";

                        // Need to attempt to put the unit in bootload mode for this by
                        // sending a put unit in bootload command.
                        if (!Error)
                        {
                            Logging.WriteToLog(" -- Checking if unit is already in bootload mode.");

                            // CurrUnitIP is passed by ref and may come back changed, for example
                            // after a mode switch. Every later call must use the updated value.
                            if (teUnitMode.UNIT_MODE_BOOTLOAD != CheckUnitMode(ref CurrUnitIP))
                            {
                                if (BlIsCurrent())
                                {
                                    // Bootloader is the one that introduced the manager
                                    // version number command to Main, so send it:
                                    SendManagerVersion();
                                }
                                // Error is overwritten here rather than OR-ed. It only gets here
                                // when Error is already false, so no earlier failure is lost.
                                Error = !PutPicIntoBootloadMode(ref CurrUnitIP, CurrUnitMac, teUnitMode.UNIT_MODE_BOOTLOAD);

                                BootloaderVersion = GetBootloaderVersion();
                                // Versions at or above 771 accept the manager version command, so
                                // it is sent once more now that the bootloader is running.
                                // BootloaderVersion keeps this value so the same gate can be
                                // applied again after the read.
                                if (BootloaderVersion >= 771)
                                {
                                    SendManagerVersion();
                                }
                            }
                        }  // end of if we have the bootloader installed in the unit.
                        break;
                    }
                case UnitCommands.teTcpCommands.TCP_READ_PIC_BL_INSTALLER:
                    {
                        // NOTE - 06/10/14 - PIC BL Installer will never need an update, any update will
                        //                require an installation of the graphics.  Keeping it this way is just easier.
                        Command = UnitCommands.teTcpCommands.TCP_READ_PIC_PROGRAM_FLASH;

                        indPanel = indReadPicBlInstaller;
                        firmwaretype = cProgrammingFiles.fileTypes.PICBlInstaller;
                        FileSize = 393216;

                        teUnitMode UnitMode = teUnitMode.UNIT_MODE_ERROR;

                        CurrentVersion = VsUnit.BootloaderVersion.VString;
                        ProgrammingNum = "848262";
                        FileExtension = "PIC_BL_INSTALLR";

                        // ** ensure unit is in bootload mode and check BL is updated.
                        Logging.WriteToLog(" - Checking if unit is in booload mode.");
                        UnitMode = CheckUnitMode(ref CurrUnitIP);
                        if (teUnitMode.UNIT_MODE_BOOTLOAD != UnitMode)
                        {
                            Logging.WriteToLog(" - Unit is not in bootload mode.  Cannot complete operation.");
                            Error = true;
                        }
                        else
                        {
                            BootloaderVersion = GetBootloaderVersion();
                            // Below 771 the read is refused. The same threshold gates the manager
                            // version command in the main code path.
                            if (BootloaderVersion < 771)
                            {
                                Logging.WriteToLog(" - Bootloader is too old.  Aborting operation.");
                                Error = true;
                            }
                        }
                        break;
                    }
                default:
                    {
                        Logging.WriteToLog(" -- Program Error:  Bad command in ReadAndSaveFlash(): " + Command);
                        Error = true;
                        break;
                    }
            }  // end of switch on the type of programming file we're reading from the unit.





            // The form is re-enabled only at the end of the method. Every path after this point
            // must reach that line, so no early return may be added below.
            this.Enabled = false;  // Don't allow user to do anything while performing a read operation.
            #region Download Flash Data From Unit

            if (!Error)
            {
                ReadAttempted = true;
                // Stays null when the switch already flagged an error, so the save step below must
                // stay behind the same Error check.
                dsBytes = LongReadDataOperation(CurrUnitIP, CurrUnitMac, Command, FileSize);
                if (dsBytes == null)
                {
                    Error = true;
                }
            }  // end of if we don't have an error prior to reading the flash data.

            #endregion

            #region PIC Special Handling

            // PIC also has to be put back into operational mode.
            if (ReadAttempted)
            {
                if (UnitCommands.teTcpCommands.TCP_READ_PIC_PROGRAM_FLASH == Command)
                {
                    if (BootloaderVersion >= 771)
                    {
                        SendManagerVersion();
                    }
                    // Runs whenever the read was attempted, so a failed read also returns the
                    // unit to operate mode.
                    PutPicIntoBootloadMode(ref CurrUnitIP, CurrUnitMac, teUnitMode.UNIT_MODE_OPERATE);
                }
            }  // end of special case only for the PIC

            #endregion PIC Special Handling

            // Called whether or not the read failed, so the list matches the unit again after a
            // possible IP change.
            ResyncUnitsViewWithSelectedUnit();



            /**** Write the Programming File ****/

            if (!Error)
            {
                /*** Get File Pathname's ***/
                // Get Filename to save:
                string strFilename = cProgrammingFiles.FormatProgrammingFileName(ProgrammingNum, FileExtension, CurrentVersion);
                // Now append the file path in front of it:
                string Pathname = System.IO.Path.Combine(cProgrammingFiles.ProgrammingPath, strFilename);

                // Since the user is performing a PC upload then it's ok to delete the old files.
                cProgrammingFiles.DeleteOldFiles(ProgrammingNum);

                if (UnitCommands.teTcpCommands.TCP_READ_GRAPHICS_FPGA_FLASH == Command)
                {
                    // Only the graphics image is trimmed. The other flash images are saved at the
                    // full requested size.
                    dsBytes = cProgrammingFiles.TrimGraphicsFlashData(dsBytes);
                }
                // Error takes the return value of Save directly, so Save must return true on
                // failure.
                Error = ProgrammingFiles.Save(Pathname, dsBytes, firmwaretype, CurrentVersion);
            }  // end of if we don't have an error prior to saving the programming file.

            /*** Done - report results  ***/

            #region Completion Messages
            if (!Error)
            {
                MessageBox.Show(
                        this,
                        "The flash read completed successfully.",
                        "Read Ok",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.None);
            }
            else
            {
                MessageBox.Show(
                        this,
                        "The flash read failed.  See log for details.",
                        "Read Failed",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
            }
            #endregion

            // Reinitialized even after a failure, so the controller picks up whatever files are
            // now in the folder.
            ProgrammingFiles.Initialize();  // Reinitialize the programming file controller.
            this.Enabled = true;
        }

        /// <summary>
        /// The ip argument is not used. The request goes through UC, which is assumed to be
        /// connected to the intended unit already. IpInfo is left unchanged when the unit does not
        /// respond.
        /// </summary>
        private void GetIpInfo(string ip, ref bool Error, ref cIpInfo IpInfo)
        {
            Byte[] dsBytes = null;

            Error = false;

            // Get current IP Settings:
            Logging.WriteToLog(" - Getting current IP Info.");
            dsBytes = UC.UnitSend(UnitCommands.teTcpCommands.TCP_GET_IP);

            if (null == dsBytes)
            {
                Logging.WriteToLog(" - Unit failed to respond to a request for IP info.");
                Error = true;
                return;
            }
            else
            {
                try
                {
                    IpInfo = new cIpInfo();
                    // The received bytes are least-significant first, so they must go through this
                    // setter rather than a plain byte copy.
                    IpInfo.BytesLsoFirst = dsBytes;    // Make sure to set using the byte order.
                }
                catch (Exception Ex)
                {
                    Logging.WriteToLog(" --- Failed to convert IP data.  Details: ");
                    Logging.LogError(Ex);
                    Error = true;
                }
            }

            return;
        }



        /// <summary>
        /// Returns null on failure, with Error set. The ip argument is not used.
        /// </summary>
        private string GetUnitName(string ip, ref bool Error)
        {
            Byte[] dsBytes = null;
            string strUnitName = null;

            Error = false;

            // Get current IP Settings:
            Logging.WriteToLog(" - Getting unit name.");
            dsBytes = UC.UnitSend(UnitCommands.teTcpCommands.TCP_GET_UNIT_NAME);

            if (null == dsBytes)
            {
                Logging.WriteToLog(" -- Unit failed to respond.");
                Error = true;
            }
            else
            {
                try
                {
                    // The name field from the unit is padded with spaces or NULs, so both are
                    // trimmed away.
                    strUnitName = System.Text.Encoding.UTF8.GetString(dsBytes).Trim(new char[] { ' ', '\0' });
                }
                catch (Exception Ex)
                {
                    Logging.WriteToLog(" -- Failed to parse name.  Details: ");
                    Logging.LogError(Ex);
                    Error = true;
                }
            }

            return strUnitName;
        }

        /// <summary>
        /// ip is replaced with whatever UnitIsConnected returns, which is null when no connection
        /// could be made. With setCurrent false, the form's VsUnit is left untouched so a unit can
        /// be queried without changing the current selection.
        /// </summary>
        private cVersionSetUnit GetUnitsVersions(ref string ip, ref bool Error, bool setCurrent = true)
        {
            Byte[] dsBytes = null;
            cVersionSetUnit VsUnit = null;

            Error = false;

            /*** Open Socket to Current Unit ***/
            Logging.WriteToLog("");
            Logging.WriteToLog(" - Getting Unit Version Information");

            ip = UnitIsConnected(ip);
            if (null == ip)
            {
                Logging.WriteToLog(" -- Unable to connect to unit.");
                Error = true;  // We couldn't open socket, so bail out early.
            }
            else
            {
                dsBytes = UC.UnitSend(UnitCommands.teTcpCommands.TCP_GET_VERSION_INFO);
            }

            // dsBytes is also null when the connection failed, so that case falls through to the
            // else branch. Error is already true there.
            if (null != dsBytes)
            {
                // Now Send Request for Main Version Info
                try
                {
                    VsUnit = new cVersionSetUnit(dsBytes);

                    if (setCurrent)
                    {
                        this.VsUnit = VsUnit;
                    }
                }
                catch (Exception Ex)
                {
                    Logging.WriteToLog(" -- Failed to parse version information.");
                    Logging.LogError(Ex);
                    Error = true;
                }
            }
            else
            {
                Error = true;
            }

            if (false == Error)
            {
                Logging.WriteToLog(" -- Version information obtained.");
            }

            return VsUnit;
        }




        // Put the button enable/disable logic here for the Units Options (rather than continuously throughout the code).
        private void UnitOptionsDisplay()
        {
            // Bools indicating whether to do the task based on whether something is selected.
            bool ListHasSelected = (-1 != UnitIndex);

            // Enable the check for updates all the time (always ok to check for them).
            ProgrammingCheckUpdates.Enabled = true;

            // Enable/disable IP calls based upon having the list feature selected or not:
            btnUnitsConfigIP.Enabled = ListHasSelected;
            UnitsUpdate.Enabled = ListHasSelected;
            SetupGet.Enabled = ListHasSelected;

            // We can get setups from units that don't have valid (file loaded) setup data.
            // We can send to a unit only if a valid setup exists on the current AMP1-16.
            SetupSend.Enabled = ListHasSelected & SdiFormsHaveValidData;
            SetupSaveFile.Enabled = SdiFormsHaveValidData;

            // This always available:
            btnProgammingShowVersions.Enabled = true;   // This can always show the current local software versions.

            // Allow trim access based on the trim menu allowed flag in options:
            sdiSetup1.TrimEnabled = Options.TrimMenuAccessAllowed;
            sdiSetup2.TrimEnabled = Options.TrimMenuAccessAllowed;

            // Disconnect from a unit:
            btnDisconnectFromRemoteUnit.Enabled = ListHasSelected;

            // Label display updated.
            lblAddress.Visible = ListHasSelected;
            if (ListHasSelected)
            {
                lblAddress.Text = UnitsView.SelectedItems[0].SubItems[0].Text; // just append the listview selected ip to selectedip label
                unitName.Text = UnitsView.SelectedItems[0].SubItems[1].Text.Trim();
                // Unnamed units show a placeholder so the label never appears empty.
                if (string.IsNullOrEmpty(unitName.Text)) { unitName.Text = "<Not Named>"; }
            }
            lblSelectedTitle.Visible = ListHasSelected;
            unitName.Visible = ListHasSelected;

            // Reset Button
            btnReset.Enabled = ListHasSelected;
        }  // end of UnitOptionsDisplay()




        private void USBOptionsDisplay()
        {
            // Flash Drive tabs logic

            // Only allow if it's selected to do atask.
            if (USB_FileView.SelectedIndices.Count > 0)
            {
                string FileName = USB_FileView.Items[USB_FileView.SelectedIndices[0]].SubItems[1].Text;
                // An item with a blank name column does not turn these buttons on, but it does not
                // turn them off either. Whatever state they had before stays.
                if (FileName.Trim() != "")
                {
                    btnReadFlashDrive.Enabled = true;
                    btnRename.Enabled = true;
                }

                btnSaveToFlashDrive.Enabled = SdiFormsHaveValidData;
            }
            else
            {
                btnReadFlashDrive.Enabled = false;
                btnRename.Enabled = false;
                btnSaveToFlashDrive.Enabled = false;
            }

            btnPCSetupSave.Enabled = SdiFormsHaveValidData;
        }





        private void loadGraphic(System.Windows.Forms.PictureBox pb, String name)
        {
            Assembly a;
            // The images are embedded resources in a separate library assembly, so the name must
            // match that assembly's manifest resource name exactly.
            a = Assembly.Load("AMP1_3G_Library");

            pb.Image = Image.FromStream(a.GetManifestResourceStream(name));
        }






        /// <summary>
        /// Uses the Windows Forms ToolTip object to attach tool tips to the items
        /// on this form.
        /// </summary>
        private void LoadMainFormToolTips()
        {
            // Bunch of declarations:
            ToolTip TipItem = new ToolTip();

            TipItem.SetToolTip(this.ProgrammingCheckUpdates, string.Concat(
                "Check whether updated software ", Environment.NewLine,
                " exists on the Ralvoria website ", Environment.NewLine,
                " and download it if it does."));

            TipItem.SetToolTip(this.btnProgammingShowVersions, string.Concat(
                "Show the versions of ", Environment.NewLine,
                " the local software update files ",Environment.NewLine,
                " and the versions in ",Environment.NewLine,
                " the selected AMP1-16-M."));

            TipItem.SetToolTip(this.rdoFileUpdateNeeded, string.Concat(
                "Update only the firmware ",Environment.NewLine,
                " files that are out-of-date. ",Environment.NewLine,
                " Applies to both the update function ",Environment.NewLine,
                " for the selected unit and the ",Environment.NewLine,
                " Check For Updates button."));

            TipItem.SetToolTip(this.rdoUpdateAll, string.Concat(
                "Update all firmware files regardless ",Environment.NewLine,
                " of whether they are out-of-date.  ", Environment.NewLine,
                "  Use only when directed to do so. ",Environment.NewLine,
                " Applies to both the update function ",Environment.NewLine,
                " for the selected unit and the ",Environment.NewLine,
                " Check For Updates button."));

            TipItem.SetToolTip(this.UnitsView, string.Concat(
                "Shows the units available ", Environment.NewLine,
                "  on the network."));

            TipItem.SetToolTip(this.UnitsRefresh, string.Concat(
                "Scan the network and refresh ", Environment.NewLine,
                " the AMP1-16-M Units list."));

            TipItem.SetToolTip(this.UnitsLocateByIP, string.Concat(
                "Enter the IP address of an ", Environment.NewLine,
                " AMP1-16-M known to be on ", Environment.NewLine,
                " the network."));

            TipItem.SetToolTip(this.btnUnitsConfigIP, string.Concat(
                "Configure the IP address of ", Environment.NewLine,
                " the AMP1-16-M unit selected."));

            TipItem.SetToolTip(this.UnitsUpdate, string.Concat(
                "Updates the firmware on ", Environment.NewLine,
                " the selected unit if necessary."));

            TipItem.SetToolTip(this.btnDisconnectFromRemoteUnit, string.Concat(
                " Disconnects the Ethernet socket and ", Environment.NewLine,
                " allows front-panel control of the unit."));

            TipItem.SetToolTip(this.btnReadme, string.Concat(
                "Open the readme file for ", Environment.NewLine,
                "  this version of firmware."));

            TipItem.SetToolTip(this.btnOpenLog, string.Concat(
                "Open the log in ", Environment.NewLine,
                "  a separate window."));

            TipItem.SetToolTip(this.btnManual, string.Concat(
                "Display the manual for ", Environment.NewLine,
                "  the AMP1-16-M in a separate window."));

            TipItem.SetToolTip(this.UpdateLogText, string.Concat(
                "Logs each network action."));

            TipItem.SetToolTip(this.SetupSaveFile, string.Concat(
                "Save the current setup to a ", Environment.NewLine,
                " computer file."));

            TipItem.SetToolTip(this.SetupOpenFile, string.Concat(
                "Load a setup from a ", Environment.NewLine,
                " computer file."));

            TipItem.SetToolTip(this.btnSetupFactory, string.Concat(
                "Load the factory file containing", Environment.NewLine,
                "sample presets and default settings."));

            TipItem.SetToolTip(this.SetupGet, string.Concat(
                "Load the setup from the AMP1-16-M ", Environment.NewLine,
                " selected in the Units list."));

            TipItem.SetToolTip(this.SetupSend, string.Concat(
                "Send the current setup to the AMP1-16-M ", Environment.NewLine,
                " selected in the AMP1-16-M Units list."));

            TipItem.SetToolTip(this.selDiskDrive, string.Concat(
                "If multiple flash drives are  ", Environment.NewLine,
                " available, select the one  ", Environment.NewLine,
                " you want to use."));

            TipItem.SetToolTip(this.btnUSB_Eject, string.Concat(
                "Eject the selected USB flash drive."));

            TipItem.SetToolTip(this.btnReadFlashDrive, string.Concat(
                "Read the selected flash drive file."));

            TipItem.SetToolTip(this.btnRename, string.Concat(
                "Rename the selected flash drive file."));

            TipItem.SetToolTip(this.btnSaveToFlashDrive, string.Concat(
                "Save the current settings ", Environment.NewLine,
                " in this program to the flash drive."));

            TipItem.SetToolTip(this.USB_FileView, string.Concat(
                "Displays which files are available on this USB flash drive."));

            TipItem.SetToolTip(this.btnPCSetupSave, string.Concat(
                "Save the settings in this program  ", Environment.NewLine,
                "  to the host hard drive."));

            TipItem.SetToolTip(this.btnPCSetupOpen, string.Concat(
                "Recall the settings from the  ", Environment.NewLine,
                "  host hard drive into this program."));
        }





        /// <summary>
        /// Flashes indicator lamps, changes from one color to another within a
        /// single call.  Just call it over and over to get the timer to pulse it
        /// and keep the flashes going.
        /// </summary>
        /// <param name="c">The current color of the indicator ligh.</param>
        /// <returns>Returns the color to set the indicator to.  NOTE:  This method
        /// does not perform the set, the caller has to do that.</returns>
        private Color setIndicatorFlash(Color c)
        {
            // Any colour other than IndicatorOn, including the panel's starting colour, gives
            // IndicatorOn. Calling this repeatedly alternates between the two colours.
            if (c == IndicatorOn)
            {
                return IndicatorOff;
            }
            else
            {
                return IndicatorOn;
            }
        }


        /// <summary>
        /// Marshals onto the UI thread when needed. It then waits up to ten one-second flash cycles
        /// for at least one unit to appear, pumping messages while it waits.
        /// </summary>
        private void UnitsViewRefresh()
        {
            if (UnitsRefresh.InvokeRequired)
            {
                UnitsRefresh.Invoke(new UnitsViewRefreshDelegate(UnitsViewRefresh));
            }
            else
            {
                // A direct call: PerformClick does nothing while the button's tab is hidden or the
                // form is disabled, as it is during a read.
                btnUnitsRefresh_Click(UnitsRefresh, EventArgs.Empty);

                int i = 0;
                while (UnitsView.Items.Count < 1 && i < 10)
                {
                    setFakeTimeOut(1);
                    i++;
                }
            }
        }
        public delegate void UnitsViewRefreshDelegate();


        /// <summary>
        /// Selects the first row whose MAC column matches. If nothing matches, the selection is
        /// left as it is, but focus still moves to the list.
        /// </summary>
        private void SetSelectedUnit(string mac)
        {
            if (UnitsView.InvokeRequired)
            {
                UnitsView.Invoke(new SetSelectedUnitDelegate(SetSelectedUnit), new object[] { mac });
            }
            else
            {
                for (int i = 0; i < UnitsView.Items.Count; i++)
                {
                    if (UnitsView.Items[i].SubItems[2].Text == mac)
                    {
                        UnitsView.SelectedIndices.Add(i);
                        break;
                    }
                }

                UnitsView.Focus();
            }
        }
        public delegate void SetSelectedUnitDelegate(string mac);


        private void SetFormLockdown(bool isEnabled = false)
        {
            this.pnlUSB.Enabled = isEnabled;
            this.pnlProgramming.Enabled = isEnabled;
        }


        /// <summary>
        /// Rescans until at least as many units are listed as before, with up to 11 retries of
        /// about 5 seconds each. It then copies each unit's current IP into the batch row matched by
        /// MAC. While a unit still shows 169.254.1.1 it scans again; after about 11 scans in all it
        /// stops and returns the rows as they stand.
        /// </summary>
        private BatchProgramming UpdateIPForBatch(BatchProgramming ds)
        {
            int CountAtStart = UnitsView.Items.Count;

            btnUnitsRefresh_Click(this.UnitsRefresh, new EventArgs());
            setFakeTimeOut(6);

            int i = 0;  // Counts the scans of every pass.
            while (i < 10)
            {
                while (UnitsView.Items.Count < CountAtStart)
                {
                    btnUnitsRefresh_Click(this.UnitsRefresh, new EventArgs());
                    setFakeTimeOut(5);
                    if (i >= 10)
                    {
                        // Gives up waiting for the count, and the outer loop ends with it.
                        break;
                    }
                    i++;
                }

                setFakeTimeOut(2);

                if (UnitsView.Items.Count >= CountAtStart)
                {
                    bool DefaultIpFound = false;
                    foreach (ListViewItem lvi in UnitsView.Items)
                    {
                        string MAC = lvi.SubItems[2].Text;
                        string IP = lvi.SubItems[0].Text;
                        if (MAC != "")
                        {
                            BatchProgramming.UnitRow entry = ds.Unit.FindBymac(MAC);
                            if (entry != null)
                            {
                                if (entry.ip != IP)
                                {
                                    if (IP == "169.254.1.1")
                                    {
                                        // Unit has not received its address yet, so scan again.
                                        DefaultIpFound = true;
                                        break;
                                    }
                                    entry.ip = IP;
                                }
                            }
                        }
                    }

                    if (!DefaultIpFound)
                    {
                        break;
                    }
                    btnUnitsRefresh_Click(this.UnitsRefresh, new EventArgs());
                    setFakeTimeOut(5);
                    i++;
                }
            }

            return ds;
        }

        private void UpdateLogText_Work(bool reload = false)
        {
            if (reload)
            {
                // Clear the log window and stuff it with the entire contents of the log file.
                UpdateLogText.Text = Logging.GetCurrentLog();
                // Moving the caret to the end and scrolling keeps the newest log lines in view.
                UpdateLogText.SelectionStart = UpdateLogText.Text.Length;
                UpdateLogText.ScrollToCaret();
            }
            else
            {
                if (Logging.bLogUpdate)
                {
                    // We have new data from the log file, so move the text slider to the bottom.
                    UpdateLogText.SelectionStart = UpdateLogText.Text.Length;
                    UpdateLogText.ScrollToCaret();
                }
            }
        }


        /// <summary>
        /// .txt paths are opened as given. Any other name is resolved through the programming-file
        /// lookup first. The shell then opens the file with whatever program is associated with its
        /// type.
        /// </summary>
        private void openExternalFile(string file)
        {
            string strFilename = null;
            bool Error = false;

            if (System.IO.Path.GetExtension(file) == ".txt")
            {
                strFilename = file;
            }
            else
            {
                try
                {
                    Logging.WriteToLog(" -- Opening file " + System.IO.Path.GetFileName(file));
                    strFilename = cProgrammingFiles.getLocalResourceFileNameByLookup(file);
                }
                catch (Exception Ex)
                {
                    Logging.WriteToLog(" -- Failed! to open file.");
                    Error = true;
                    Logging.LogError(Ex);
                }
            }

            if ((null != strFilename) && (File.Exists(strFilename))) // Make sure the resource exists.
            {
                try
                {
                    // Open it with the application associated with its file type:
                    ProcessStartInfo info = new ProcessStartInfo(strFilename);
                    info.UseShellExecute = true;  // Let Windows 7 figure out what to do with the file type.
                    Logging.WriteToLog("Opening external file: " + System.IO.Path.GetFileName(strFilename));
                    System.Diagnostics.Process.Start(info);
                }
                catch (Exception Ex)
                {
                    Logging.WriteToLog(" -- Failed! to open file.");
                    Error = true;
                    Logging.LogError(Ex);
                }
            }
            else
            {
                Error = true;
                Logging.WriteToLog(" -- FAILED! to open file.  " + file + " could not be found.");
            }

            if (!Error)
            {
                Logging.WriteToLog(" -- File opened.");
            }
        }






        /// <summary>
        /// Runs the fake time-out indicators on for approximately the number of seconds passed.  There is no
        /// limit on the number of seconds, but since this isn't particularly asynchronous it's not a good
        /// idea to randomly pick any number.
        /// </summary>
        /// <param name="seconds">The number of seconds to show the fake time-out.</param>
        private void setFakeTimeOut(int seconds = 1)
        {
            // Ten toggles per second, each a 100 ms wait.
            if (seconds < 1) { seconds = 1; }  // Ensure at least one second of flashing.

            // Flash the indicators for ten iteration per second.
            if (indPanel != null) { indPanel.BackColor = IndicatorOff; }
            for (int i = 0; i < seconds * 10; i++)
            {
                if (indPanel != null) { indPanel.BackColor = setIndicatorFlash(indPanel.BackColor); }
                // Keeps the UI responsive during the wait. It also means other events, including
                // clicks, can run inside this call.
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
            if (indPanel != null) { indPanel.BackColor = IndicatorOff; }
        }



        /// <summary>
        /// Begin watching WMI events for removable disk (flash drive) creation and deletions.
        /// </summary>
        private void USB_Events_Load()
        {
            // Time-stamps for creation/deletion had to be added in order
            // for this to work properly.  Otherwise it sent us two events, one right after and
            // the other ten seconds after.
            WqlEventQuery CreationQuery = new WqlEventQuery();
            CreationQuery.EventClassName = "__InstanceCreationEvent";
            // WMI polls every 2 seconds for partition links appearing and disappearing. Each event
            // triggers a full rebuild of the drive list.
            CreationQuery.WithinInterval = new TimeSpan(0, 0, 2);
            CreationQuery.Condition = @"TargetInstance ISA " + "'Win32_DiskDriveToDiskPartition'";
            mwe_creation = new ManagementEventWatcher(CreationQuery);
            mwe_creation.EventArrived += new EventArrivedEventHandler(USBEventArrived_Creation);

            // -- This starts asynchronous firing.
            mwe_creation.Start();


            WqlEventQuery DeletionQuery = new WqlEventQuery();
            DeletionQuery.EventClassName = "__InstanceDeletionEvent";
            DeletionQuery.WithinInterval = new TimeSpan(0, 0, 2);
            DeletionQuery.Condition = @"TargetInstance ISA " + "'Win32_DiskDriveToDiskPartition'  ";
            mwe_deletion = new ManagementEventWatcher(DeletionQuery);
            mwe_deletion.EventArrived += new EventArrivedEventHandler(USBEventArrived_Deletion);
            mwe_deletion.Start();
        }
        


        /// <summary>
        /// Updated the drive letters of any flash drives connected to the computer.
        /// </summary>
        private void UpdateUSBDrives()
        {
            // The clear step saves the current selection in SelectedDrive so it can be restored
            // after the list is rebuilt.
            ClearUSB_DriveItems();

            USBManagement.UsbDiskCollection TheDiskCollection = USB_Mgt.drives;

            // Sync the list with any idevices that have been added to the system.
            for (int i = 0; i < TheDiskCollection.Count; i++)
            {
                AddUSB_DriveItem(TheDiskCollection[i].Name);
            }

            DefaultUSB_DriveItem();

            Logging.WriteToLog("");
            Logging.WriteToLog("Update USB Drive List");
        }  // end of UpdateUSBDrives()



        private void ClearUSB_DriveItems()
        {
            if (selDiskDrive.InvokeRequired)
            {
                selDiskDrive.Invoke(new ClearUSB_DriveItemsDelegate(ClearUSB_DriveItems));
            }
            else
            {
                // The saved text includes the volume label, so it matches the item only if the
                // label has not changed.
                if (selDiskDrive.SelectedIndex > -1)
                    SelectedDrive = Convert.ToString(selDiskDrive.Items[selDiskDrive.SelectedIndex]);
                selDiskDrive.SelectedIndex = -1;
                selDiskDrive.Items.Clear();
                selDiskDrive.Enabled = false;
                NumDriveItemsChanged();
            }
        }



        private void AddUSB_DriveItem(object item)
        {
            if (selDiskDrive.InvokeRequired)
            {
                selDiskDrive.Invoke(new AddUSB_DriveItemDelegate(AddUSB_DriveItem), new Object[] { item });
            }
            else
            {
                if (!selDiskDrive.Enabled) selDiskDrive.Enabled = true;
                if (Convert.ToString(item) == "<No Drive>")
                {
                    selDiskDrive.Items.Add(Convert.ToString(item));
                }
                else
                {
                    try
                    {
                        // Items are shown as the drive name followed by the volume label. A drive
                        // whose DriveInfo cannot be read is logged and left out.
                        DriveInfo di = new DriveInfo(Convert.ToString(item));
                        selDiskDrive.Items.Add(Convert.ToString(item) + ' ' + di.VolumeLabel);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogError(ex);
                    }
                }

                NumDriveItemsChanged();
            }
        }



        /// <summary>
        /// A single "&lt;No Drive&gt;" placeholder counts as empty, so the file view is disabled.
        /// </summary>
        private void NumDriveItemsChanged()
        {
            if (selDiskDrive.Items.Count == 0)
            {
                USB_FileView.Enabled = false;
            }
            else if (selDiskDrive.Items.Count == 1)
            {
                if (Convert.ToString(selDiskDrive.Items[0]) == "<No Drive>")
                {
                    USB_FileView.Enabled = false;
                }
                else
                {
                    USB_FileView.Enabled = true;
                }
            }
            else
            {
                USB_FileView.Enabled = true;
            }
        }



        private void DefaultUSB_DriveItem()
        {
            if (selDiskDrive.InvokeRequired)
            {
                selDiskDrive.Invoke(new DefaultUSB_DriveItemDelegate(DefaultUSB_DriveItem));
            }
            else
            {
                // With no drives, a placeholder is added and selected but the combo stays
                // disabled, so it cannot be chosen as a target.
                if (selDiskDrive.Items.Count == 0)
                {
                    AddUSB_DriveItem("<No Drive>");
                    USB_FileView.Enabled = false;
                    btnUSB_Eject.Enabled = false;
                    selDiskDrive.SelectedIndex = 0;
                    selDiskDrive.Enabled = false;
                }
                else
                {
                    selDiskDrive.Enabled = true;
                    btnUSB_Eject.Enabled = true;
                }

                if (selDiskDrive.Enabled == true)
                {
                    // Let them know there was only 1 or less potential target.
                    if (selDiskDrive.Items.Count == 1) indexSelectedDisk = 0;

                    // Set the one they had chosen.
                    try
                    {
                        if (SelectedDrive != null)
                        {
                            for (int i = 0; i < selDiskDrive.Items.Count; i++)
                            {
                                if (Convert.ToString(selDiskDrive.Items[i]) == SelectedDrive)
                                {
                                    selDiskDrive.SelectedIndex = i;
                                    // Returns before the NumDriveItemsChanged call at the end of
                                    // this method. AddUSB_DriveItem has already made that call for
                                    // each added item.
                                    return;
                                }
                            }
                            // The previously chosen drive is gone, so the selection falls back to
                            // the first listed drive.
                            selDiskDrive.SelectedIndex = 0;
                        }
                        else if (selDiskDrive.Items.Count > 0)
                        {
                            selDiskDrive.SelectedIndex = indexSelectedDisk;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteToLog(ex.ToString());
                    }
                }

                NumDriveItemsChanged();
            }  // end of else if not invoke required.
        }



        private string USB_DriveSelectedValue()
        {
            if (selDiskDrive.InvokeRequired)
            {
                return Convert.ToString(selDiskDrive.Invoke(new USB_DriveSelectedValueDelegate(USB_DriveSelectedValue)));
            }
            else
            {
                // Keeps only the first two characters, the drive letter and colon, for example
                // "E:". Throws when nothing is selected.
                return Convert.ToString(selDiskDrive.Items[selDiskDrive.SelectedIndex]).Substring(0, 2);
            }
        }





        private string getFileNameByNumber(ArrayList files, int number)
        {
            foreach (FileSystemInfo file in files)
            {
                // Expects names that start with a number followed by a space. A name in any other
                // form makes int.Parse throw.
                int fileNum = int.Parse(file.Name.Split(' ')[0].Trim());
                if (fileNum == number)
                {
                    return Path.GetFileNameWithoutExtension(file.FullName);
                }
            }
            return "";
        }




        private FileSystemInfo getFileByName(ArrayList files, string name)
        {
            foreach (FileSystemInfo file in files)
            {
                if (Path.GetFileNameWithoutExtension(file.Name) == name)
                {
                    return file;
                }
            }
            return null;
        }





        /// <summary>
        /// Event fired when a new disk drive is added to the system.
        /// </summary>
        private void USBEventArrived_Creation(object sender, EventArrivedEventArgs e)
        {
            UpdateUSBDrives();
        }


        /// <summary>
        /// Event fired when a new disk drive is removed from the system.
        /// </summary>
        private void USBEventArrived_Deletion(object sender, EventArrivedEventArgs e)
        {
            UpdateUSBDrives();
        }




        private void btnCheckForUpdatesUsb_Click(object sender, EventArgs e)
        {
            DoCheckForUpdates();
        }







        /// <summary>
        /// Creates the two nested folders under the drive root as needed and returns the inner
        /// path. Returns null if it cannot.
        /// </summary>
        private string MakeUsbDriveProgrammingDirectory(DriveInfo TheDriveInfo)
        {
            string PathUsb = null;

            try
            {
                // Make sure the user doesn't already have a folder named Ralvoria
                // Get the root path to the USB drive:
                PathUsb = Path.Combine(TheDriveInfo.Name, "Ralvoria");
                if (!Directory.Exists(PathUsb))
                {
                    Directory.CreateDirectory(PathUsb);
                }

                PathUsb = Path.Combine(PathUsb, "AMP1-16-MProgrammingFiles");
                if (!Directory.Exists(PathUsb))
                {
                    Directory.CreateDirectory(PathUsb);
                }
            }
            catch (Exception Ex)
            {
                Logging.WriteToLog(" - Unable to create programming directory on USB drive.  Details: ");
                Logging.LogError(Ex);
                PathUsb = null;
            }

            return (PathUsb);
        }


        private bool DeleteAllUsbProgrammingFiles(string sDeletePath)
        {
            bool Error = false;

            // Don't even bother to iterate through the folder unless it exists.
            if (Directory.Exists(sDeletePath))
            {
                // Only *.woh files are removed. Any other files in the folder are left in place.
                string[] sFilesToBeDeleted = Directory.GetFiles(sDeletePath, "*.woh");
                foreach (string sWillBeDeleted in sFilesToBeDeleted)
                {
                    try
                    {
                        File.Delete(sWillBeDeleted);
                    }
                    catch (Exception Ex)
                    {
                        // Add the deletion results to the log.
                        Logging.WriteToLog(" -- " + Path.GetFileName(sWillBeDeleted) + " could not be deleted.  Details: ");
                        Logging.LogError(Ex);
                        Error = true;
                    }

                    // Add the deletion results to the log:
                    Logging.WriteToLog(" -- Deleted " + sWillBeDeleted);
                }
            }
            return (Error);
        }

        private bool CopyProgrammingFileToUsbDrive(string sDestPath, cProgrammingFiles.fileTypes FileType)
        {
            bool Error = false;

            try
            {
                // Source:
                string sProgrammingFilename = ProgrammingFiles.GetLocalProgrammingFileName(FileType);
                string sSourcePath = Path.Combine(cProgrammingFiles.ProgrammingPath, sProgrammingFilename);

                // Append the programming file name to the destination directory:
                sDestPath = Path.Combine(sDestPath, sProgrammingFilename);

                // Debug
                Logging.WriteToLog(" -- Source     : " + sSourcePath);
                Logging.WriteToLog(" -- Destination: " + sDestPath);

                // Always overwrite since we wiped out the directory contents.
                File.Copy(sSourcePath, sDestPath, true);
            }
            catch (Exception Ex)
            {
                Logging.WriteToLog(" - Unable to copy programming files to USB drive.  Details: ");
                Logging.LogError(Ex);
                Error = true;
            }

            return (Error);
        }




        /// <summary>
        /// Each step runs only if every earlier step succeeded. The order matters: open the drive,
        /// make the folder, clear the old update files, then copy the four images. Files already
        /// copied stay on the drive if a later step fails.
        /// </summary>
        private void btnCreateFlashDriveUpdate_Click(object sender, EventArgs e)
        {
            this.Enabled = false; // Turn the form off
            bool Error = false;
            string RootPath = null;
            string ProgrammingDirUsb = null;
            DriveInfo TheDriveInfo = null;

            UpdateAppFTP uaf = new UpdateAppFTP();

            Logging.WriteToLog("");
            Logging.WriteToLog(" Creating update folder on USB drive");

            uaf.ToolBar = "Creating USB Update Contents";
            uaf.DisplayText = "Creating Folder";
            uaf.Show(this);
            uaf.Refresh();

            // Get the magic key (the root path to the flash drive)
            try
            {
                RootPath = USB_DriveSelectedValue();
                TheDriveInfo = new DriveInfo(RootPath);
            }
            catch (Exception Ex)
            {
                Logging.WriteToLog(" - Unable to open selected USB drive.  Details: ");
                Logging.LogError(Ex);
                Error = true;
            }

            // Add the programming directory to the USB flash drive if there is no error.
            if (!Error)
            {
                ProgrammingDirUsb = MakeUsbDriveProgrammingDirectory(TheDriveInfo);
            }

            // If we got a NULL (which means the path must not exists and
            // we failed to make it then don't even attempt to use it.
            if (string.IsNullOrEmpty(ProgrammingDirUsb))
            {
                Error = true;
            }

            // Now that we've made the target directory, delete the old programming
            // data if there was any.
            if (!Error)
            {
                Logging.WriteToLog(" - Deleting any existing files on the USB drive");
                uaf.DisplayText = "Deleting existing contents.";
                uaf.Refresh();
                Error = DeleteAllUsbProgrammingFiles(ProgrammingDirUsb);
            }

            // Now Copy the programming files from the program path to the USB drive.
            if (!Error)
            {
                Logging.WriteToLog(" - Copying programming files to the USB drive");
                uaf.DisplayText = "Copying graphics programming file.";
                uaf.Refresh();
                Error = CopyProgrammingFileToUsbDrive(ProgrammingDirUsb, cProgrammingFiles.fileTypes.GraphicsFPGA);
            }

            if (!Error)
            {
                uaf.DisplayText = "Copying main FPGA programming file.";
                uaf.Refresh();
                Error = CopyProgrammingFileToUsbDrive(ProgrammingDirUsb, cProgrammingFiles.fileTypes.MainFPGA);
            }

            if (!Error)
            {
                uaf.DisplayText = "Copying application programming file.";
                uaf.Refresh();
                Error = CopyProgrammingFileToUsbDrive(ProgrammingDirUsb, cProgrammingFiles.fileTypes.PICMainCode);
            }

            // OP7415 - Add the Bootloader Install file to the copy:
            if (!Error)
            {
                uaf.DisplayText = "Copying bootloader installer.";
                uaf.Refresh();
                Error = CopyProgrammingFileToUsbDrive(ProgrammingDirUsb, cProgrammingFiles.fileTypes.PICBlInstaller);
            }

            uaf.Close();
            uaf.Dispose();

            if (Error)
            {
                MessageBox.Show(
                    "One or more files could not be copied to the flash drive.  Check the the log file for details.",
                    "Programming File Copy Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show(
                    "The programming files have been transferred successfully.",
                    "Programming File Copy Success",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }

            // Turn the form back on for the user
            this.Enabled = true;
            this.USB_FileView.Focus();  // Ensure that the form is focused when it's enabled.
        }  // end of btnCreateFlashDriveUpdate

        /// <summary>
        /// Clears the units list and scans the network; each unit that answers is listed as it
        /// arrives.
        /// </summary>
        private void btnUnitsRefresh_Click(object sender, EventArgs e)
        {
            UnitsView.Items.Clear();
            UnitOptionsDisplay();
            ud.Discover(delegate (string[] unit) { UnitsView.BeginInvoke(new Action<string[]>(AddUnitsViewItem), new object[] { unit }); });
        }

        /// <summary>
        /// Lists a unit (IP, name, MAC, unit type, IP mask) unless its MAC is listed already.
        /// </summary>
        private void AddUnitsViewItem(string[] unit)
        {
            foreach (ListViewItem lvi in UnitsView.Items)
            {
                if (lvi.SubItems[2].Text == unit[2])
                {
                    return;
                }
            }
            UnitsView.Items.Add(new ListViewItem(unit));
        }

        /// <summary>
        /// Connects to the unit selected and reads its versions.
        /// </summary>
        private void UnitsView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (-1 != UnitIndex)
            {
                bool Error = false;
                string ip = UnitsView.SelectedItems[0].SubItems[0].Text;
                GetUnitsVersions(ref ip, ref Error);
            }
            UnitOptionsDisplay();
        }

        private void btnDisconnectFromRemoteUnit_Click(object sender, EventArgs e)
        {
            UC.Disconnect();
        }

        /// <summary>
        /// Returns ip when UC is connected to that unit or can connect to it, else null.
        /// </summary>
        private string UnitIsConnected(string ip)
        {
            return (UC.ConnectedIP == ip || UC.Connect(ip)) ? ip : null;
        }

        /// <summary>
        /// Refreshes the selected row's IP, name and mask from the unit.
        /// </summary>
        private void ResyncUnitsViewWithSelectedUnit()
        {
            bool Error = false;
            cIpInfo IpInfo = null;

            if (-1 == UnitIndex)
            {
                return;
            }
            ListViewItem Row = UnitsView.SelectedItems[0];
            string ip = UnitIsConnected(Row.SubItems[0].Text);

            GetIpInfo(ip, ref Error, ref IpInfo);
            if (!Error)
            {
                Row.SubItems[0].Text = IpInfo.IP;
                Row.SubItems[4].Text = IpInfo.Mask;
            }
            string Name = GetUnitName(ip, ref Error);
            if (!Error)
            {
                Row.SubItems[1].Text = Name;
            }
        }

        private void btnReadGrpxFPGA_Click(object sender, EventArgs e)
        {
            ReadAndSaveFlash(UnitCommands.teTcpCommands.TCP_READ_GRAPHICS_FPGA_FLASH);
        }

        private void btnReadMainFPGA_Click(object sender, EventArgs e)
        {
            ReadAndSaveFlash(UnitCommands.teTcpCommands.TCP_READ_MAIN_FPGA_FLASH);
        }

        private void btnReadBLPICFlash_Click(object sender, EventArgs e)
        {
            ReadAndSaveFlash(UnitCommands.teTcpCommands.TCP_READ_PIC_PROGRAM_FLASH);
        }

        private void btnReadPicBlInstaller_Click(object sender, EventArgs e)
        {
            ReadAndSaveFlash(UnitCommands.teTcpCommands.TCP_READ_PIC_BL_INSTALLER);
        }

        /// <summary>
        /// Shows the local programming files' versions and, when a unit is selected, its versions.
        /// </summary>
        private void btnProgammingShowVersions_Click(object sender, EventArgs e)
        {
            string[] Parts = { "Graphics FPGA", "Main FPGA", "Application", "Bootloader" };
            StringBuilder Text = new StringBuilder("Programming files:" + Environment.NewLine);
            for (int i = 0; i < Parts.Length; i++)
            {
                Text.AppendLine("    " + Parts[i] + ": " + (ProgrammingFiles.GetLocalVersion((cProgrammingFiles.fileTypes)i) ?? "<None>"));
            }

            if (-1 != UnitIndex)
            {
                bool Error = false;
                string ip = UnitsView.SelectedItems[0].SubItems[0].Text;
                Text.AppendLine("Unit " + ip + ":");
                cVersionSetUnit Versions = GetUnitsVersions(ref ip, ref Error, false);
                if (Error)
                {
                    Text.AppendLine("    The versions could not be read.");
                }
                else
                {
                    cVersionSetUnit.cVersion[] Numbers = { Versions.GraphicsFpgaVersion, Versions.MainFpgaVersion, Versions.ApplicationVersion, Versions.BootloaderVersion };
                    for (int i = 0; i < Parts.Length; i++)
                    {
                        Text.AppendLine("    " + Parts[i] + ": " + Numbers[i].VString);
                    }
                }
            }

            MessageBox.Show(this, Text.ToString(), "Versions", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The unit's mode, UNIT_MODE_ERROR when it cannot be asked.
        /// </summary>
        private teUnitMode CheckUnitMode(ref string ip)
        {
            ip = UnitIsConnected(ip);
            byte[] dsBytes = (null == ip) ? null : UC.UnitSend(UnitCommands.teTcpCommands.TCP_GET_UNIT_MODE);
            return (null == dsBytes) ? teUnitMode.UNIT_MODE_ERROR : (teUnitMode)dsBytes[0];
        }

        /// <summary>
        /// True when the unit reports a bootloader, that is a non-zero bootloader version.
        /// </summary>
        private bool CheckIfUnitHasBootloaderInstalled(string ip, bool setCurrent)
        {
            bool Error = false;
            cVersionSetUnit Versions = GetUnitsVersions(ref ip, ref Error, setCurrent);
            if (Error || 0 == Versions.BootloaderVersion.Number)
            {
                Logging.WriteToLog(" -- The unit has no bootloader installed.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The unit's bootloader version, 0 when it does not answer.
        /// </summary>
        private ushort GetBootloaderVersion()
        {
            byte[] dsBytes = UC.UnitSend(UnitCommands.teTcpCommands.TCP_GET_BOOTLOADER_VERSION);
            return (null == dsBytes || dsBytes.Length < 2) ? (ushort)0 : BitConverter.ToUInt16(dsBytes, 0);
        }

        /// <summary>
        /// True from bootloader version 771 on, the version that brought the manager version command.
        /// </summary>
        private bool BlIsCurrent()
        {
            return GetBootloaderVersion() >= 771;
        }

        /// <summary>
        /// Tells the unit this program's version, major and minor in the high and low byte.
        /// </summary>
        private void SendManagerVersion()
        {
            Version ManagerVersion = Assembly.GetExecutingAssembly().GetName().Version;
            Logging.WriteToLog(" -- Sending manager version " + ManagerVersion.ToString(2));
            UC.UnitSend(UnitCommands.teTcpCommands.TCP_MANAGER_VERSION, BitConverter.GetBytes((ushort)(ManagerVersion.Major << 8 | ManagerVersion.Minor)));
        }

        /// <summary>
        /// Switches the unit to the mode given and waits for it to restart, then finds it again by
        /// MAC, reconnects (ip takes its address) and checks that it is in that mode.
        /// </summary>
        private bool PutPicIntoBootloadMode(ref string ip, string mac, teUnitMode mode)
        {
            Logging.WriteToLog(" -- Switching the unit to " + mode);
            if (null == UC.UnitSend(UnitCommands.teTcpCommands.TCP_SET_UNIT_MODE, new byte[] { (byte)mode }))
            {
                return false;
            }
            UC.Disconnect();
            setFakeTimeOut(3);  // The unit restarts.
            UnitsViewRefresh();
            setFakeTimeOut(2);  // Lets the rest of the scan's answers in.
            SetSelectedUnit(mac);
            if (-1 != UnitIndex)
            {
                ip = UnitsView.SelectedItems[0].SubItems[0].Text;
            }
            return mode == CheckUnitMode(ref ip);
        }

        /// <summary>
        /// Reads size bytes of flash from the unit in pieces, flashing indPanel; null on failure.
        /// </summary>
        private byte[] LongReadDataOperation(string ip, string mac, UnitCommands.teTcpCommands command, uint size)
        {
            const uint PieceSize = 32768;
            byte[] Data = new byte[size];

            Logging.WriteToLog(" -- Reading " + size + " bytes of flash from " + ip + " (" + mac + ")");
            if (null == UnitIsConnected(ip))
            {
                return null;
            }
            for (uint Address = 0; Address < size; Address += PieceSize)
            {
                ushort Count = (ushort)Math.Min(PieceSize, size - Address);
                byte[] Request = new byte[6];
                BitConverter.GetBytes(Address).CopyTo(Request, 0);
                BitConverter.GetBytes(Count).CopyTo(Request, 4);
                byte[] Piece = UC.UnitSend(command, Request);
                if (null == Piece || Piece.Length != Count)
                {
                    Logging.WriteToLog(" -- Flash read failed at address " + Address);
                    return null;
                }
                Piece.CopyTo(Data, Address);
                indPanel.BackColor = setIndicatorFlash(indPanel.BackColor);
                Application.DoEvents();
            }
            indPanel.BackColor = IndicatorOff;
            return Data;
        }

        /// <summary>
        /// Downloads from the update site the release's programming files that are missing or
        /// older locally (or all of them, with rdoUpdateAll), removing each part's older file, and,
        /// with them or when missing, the release's readme and manual.
        /// </summary>
        private void DoCheckForUpdates()
        {
            string Site = ConfigurationManager.AppSettings["UpdateSiteAddress"];
            List<string> Downloaded = new List<string>();
            bool Error = false;
            UpdateAppFTP uaf = new UpdateAppFTP();

            this.Enabled = false;
            Logging.WriteToLog("");
            Logging.WriteToLog("Checking for updates at " + Site);
            uaf.ToolBar = "Checking For Updates";
            uaf.DisplayText = "Reading the release list.";
            uaf.Show(this);
            uaf.Refresh();

            try
            {
                using (WebClient Web = new WebClient())
                {
                    string[] Release = Web.DownloadString(Site + "release.txt").Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    // The programming files first, so the readme and manual follow any of them.
                    foreach (string Name in Release.OrderBy(n => !n.EndsWith(".woh")))
                    {
                        string Version;
                        int Type = cProgrammingFiles.ParseProgrammingFileName(Name, out Version);
                        bool Wanted = (Type >= 0)
                            ? rdoUpdateAll.Checked || cProgrammingFiles.IsNewer(Version, ProgrammingFiles.GetLocalVersion((cProgrammingFiles.fileTypes)Type))
                            : Downloaded.Count > 0 || !File.Exists(cProgrammingFiles.getLocalResourceFileNameByLookup(Name));
                        if (Wanted)
                        {
                            uaf.DisplayText = "Downloading " + Name;
                            uaf.Refresh();
                            byte[] Data = Web.DownloadData(Site + Uri.EscapeDataString(Name));
                            if (Type >= 0)
                            {
                                cProgrammingFiles.DeleteOldFiles(cProgrammingFiles.PartNumbers[Type]);
                            }
                            File.WriteAllBytes(cProgrammingFiles.getLocalResourceFileNameByLookup(Name), Data);
                            Logging.WriteToLog(" - Downloaded " + Name);
                            Downloaded.Add(Name);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Logging.WriteToLog(" - Unable to get the updates from " + Site + ".  Details: ");
                Logging.LogError(Ex);
                Error = true;
            }

            uaf.Close();
            uaf.Dispose();
            ProgrammingFiles.Initialize();

            if (Error)
            {
                MessageBox.Show(this, "The update site could not be reached.  See log for details.", "Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else if (0 == Downloaded.Count)
            {
                MessageBox.Show(this, "All programming files are up to date.", "Up To Date", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(this, "Downloaded:" + Environment.NewLine + string.Join(Environment.NewLine, Downloaded), "Updates Downloaded", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            this.Enabled = true;
        }
    }  // end class MainForm
} // end namespace AMP1_16_M
