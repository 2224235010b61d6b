using System.Collections.Generic;
using System.IO;

namespace AMP1_16_M.Class.USBThumbDrive
{
    /// <summary>
    /// Lists the USB flash drives on this computer.
    /// </summary>
    public class USBManagement
    {
        /// <summary>
        /// The removable drives that are ready for use, read anew on each call.
        /// </summary>
        public UsbDiskCollection drives
        {
            get
            {
                UsbDiskCollection Drives = new UsbDiskCollection();
                foreach (DriveInfo Drive in DriveInfo.GetDrives())
                {
                    if (Drive.DriveType == DriveType.Removable && Drive.IsReady)
                    {
                        Drives.Add(Drive);
                    }
                }
                return Drives;
            }
        }

        public class UsbDiskCollection : List<DriveInfo>
        {
        }
    }
}
