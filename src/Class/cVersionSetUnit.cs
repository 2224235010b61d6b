using System;

namespace AMP1_16_M.Class
{
    /// <summary>
    /// The four firmware versions a unit reports, as 16-bit little-endian numbers: graphics FPGA,
    /// main FPGA, application and bootloader.
    /// </summary>
    public class cVersionSetUnit
    {
        public readonly cVersion GraphicsFpgaVersion;
        public readonly cVersion MainFpgaVersion;
        public readonly cVersion ApplicationVersion;
        public readonly cVersion BootloaderVersion;

        public cVersionSetUnit(byte[] bytes)
        {
            if (bytes.Length < 8)
            {
                throw new ArgumentException("Version information needs 8 bytes, got " + bytes.Length + ".");
            }
            GraphicsFpgaVersion = new cVersion(BitConverter.ToUInt16(bytes, 0));
            MainFpgaVersion = new cVersion(BitConverter.ToUInt16(bytes, 2));
            ApplicationVersion = new cVersion(BitConverter.ToUInt16(bytes, 4));
            BootloaderVersion = new cVersion(BitConverter.ToUInt16(bytes, 6));
        }

        public class cVersion
        {
            public readonly ushort Number;

            public cVersion(ushort number)
            {
                Number = number;
            }

            /// <summary>
            /// major.minor from the high and low byte: 771 is "3.03".
            /// </summary>
            public string VString
            {
                get { return (Number >> 8) + "." + (Number & 0xFF).ToString("D2"); }
            }
        }
    }
}
