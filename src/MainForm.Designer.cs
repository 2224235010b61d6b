namespace AMP1_16_M
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabSdi1;
        private System.Windows.Forms.TabPage tabSdi2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabEthernet;
        private System.Windows.Forms.Panel panel1;
        private SDISetup sdiSetup1;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Button SetupSend;
        private System.Windows.Forms.Button SetupGet;
        private System.Windows.Forms.Button SetupOpenFile;
        private System.Windows.Forms.Button SetupSaveFile;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.TextBox UpdateLogText;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button UnitsUpdate;
        private System.Windows.Forms.Button btnUnitsConfigIP;
        private System.Windows.Forms.Button UnitsRefresh;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnProgammingShowVersions;
        private System.Windows.Forms.Button ProgrammingCheckUpdates;
        private SDISetup sdiSetup2;
        private System.Windows.Forms.ListView UnitsView;
        private System.Windows.Forms.ColumnHeader columnIPAddress;
        private System.Windows.Forms.ColumnHeader columnHostName;
        private System.Windows.Forms.ColumnHeader columnMACAddress;
        private System.Windows.Forms.Button UnitsLocateByIP;
        private System.Windows.Forms.SaveFileDialog SetupSaveDialog;
        private System.Windows.Forms.OpenFileDialog SetupOpenDialog;
        private System.Windows.Forms.Label lblAddress;
        private System.Windows.Forms.Label lblSelectedTitle;
        private AMP1_16_M.Controls.LevelMeters levelMeters;
        private System.Windows.Forms.Label lblSelectedConfig;
        private System.Windows.Forms.Label lblSelectedConfigFile;
        private System.Windows.Forms.TabPage tabProgramming;
        private OptionsV2 Options;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.RadioButton rdoUpdateAll;
        private System.Windows.Forms.RadioButton rdoFileUpdateNeeded;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.Button btnReadme;
        private System.Windows.Forms.Button btnManual;
        private System.Windows.Forms.Button btnOpenLog;
        private System.Windows.Forms.TabPage tabUSB;
        private System.Windows.Forms.Panel pnlUSB;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.Button btnPCSetupOpen;
        private System.Windows.Forms.Button btnPCSetupSave;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.Button btnUSB_Eject;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox selDiskDrive;
        private System.Windows.Forms.Button btnSaveToFlashDrive;
        private System.Windows.Forms.Button btnRename;
        private System.Windows.Forms.Button btnReadFlashDrive;
        private System.Windows.Forms.ListView USB_FileView;
        private System.Windows.Forms.ColumnHeader Number;
        private System.Windows.Forms.ColumnHeader FileName;
        private System.Windows.Forms.Panel pnlProgramming;
        private System.Windows.Forms.Button btnBulkProgramming;
        private System.Windows.Forms.Button btnReset;
        private System.Windows.Forms.Panel indProgBLPIC;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.Button button6;
        private System.Windows.Forms.Panel indReadBLPIC;
        private System.Windows.Forms.Button btnReadBLPICFlash;
        private System.Windows.Forms.Button btnProgramPicApp;
        private System.Windows.Forms.Panel indProgMain;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Panel indProgGRPX;
        private System.Windows.Forms.Panel indReadMain;
        private System.Windows.Forms.Panel indReadGRPX;
        private System.Windows.Forms.Label lblRunTime;
        private System.Windows.Forms.Button btnReadMainFPGA;
        private System.Windows.Forms.Button btnReadGrpxFPGA;
        private System.Windows.Forms.Button btnProgramMainFpga;
        private System.Windows.Forms.Button btnProgramGRPX;
        private System.Windows.Forms.ColumnHeader columnHeaderUnitType;
        private System.Windows.Forms.ColumnHeader columnIpMask;
        private System.Windows.Forms.Button testbutton;
        private System.Windows.Forms.Label unitName;
        private System.Windows.Forms.Panel indProgPicBlInstaller;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.Panel indReadPicBlInstaller;
        private System.Windows.Forms.Button btnReadPicBlInstaller;
        private System.Windows.Forms.Button btnProgramPicBlInstaller;
        private System.Windows.Forms.GroupBox ProgrammingFilesGb;
        private System.Windows.Forms.Button btnCreateFlashDriveUpdate;
        private System.Windows.Forms.Button btnCheckForUpdatesUsb;
        private System.Windows.Forms.Button btnDisconnectFromRemoteUnit;
        private System.Windows.Forms.TabPage tabPresets;
        private AMP1_16_M.Controls.PresetPage PresetPage;
        private System.Windows.Forms.Button btnSetupFactory;

        public UnitCommands UC;
        public LogFile Logging;
        private UnitDiscovery ud;
        private AMP1_16_M.Class.USBThumbDrive USB_Mgt;
        private System.Windows.Forms.Panel _indPanel;
        private bool BulkProgrammingInUse;
        private int SelectRuns;
        private System.Management.ManagementEventWatcher mwe_creation;
        private System.Management.ManagementEventWatcher mwe_deletion;
        private int indexSelectedDisk;
        private string SelectedDrive;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
