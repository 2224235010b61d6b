using System;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;

namespace AMP1_16_M.Class
{
    /// <summary>
    /// The programming files in the programming folder, one a part, named
    /// &lt;part&gt;_&lt;extension&gt;_V&lt;version&gt;.woh.
    /// </summary>
    public class cProgrammingFiles
    {
        public enum fileTypes { GraphicsFPGA, MainFPGA, PICMainCode, PICBlInstaller }

        /// <summary>
        /// The part number of each file type, in the order of fileTypes.
        /// </summary>
        public static readonly string[] PartNumbers = { "848201", "848200", "848197", "848262" };

        public static string ProgrammingPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            ConfigurationManager.AppSettings["ProgrammingFolder"] ?? "ProgrammingFiles");

        private readonly LogFile Logging;
        private string[] LocalFileNames;
        private string[] LocalVersions;

        public cProgrammingFiles(LogFile logging)
        {
            Logging = logging;
            Initialize();
        }

        /// <summary>
        /// Scans the programming folder (making it when missing) for each part's newest file.
        /// </summary>
        public void Initialize()
        {
            LocalFileNames = new string[PartNumbers.Length];
            LocalVersions = new string[PartNumbers.Length];
            Directory.CreateDirectory(ProgrammingPath);
            foreach (string file in Directory.GetFiles(ProgrammingPath, "*.woh"))
            {
                string Version;
                int Type = ParseProgrammingFileName(Path.GetFileName(file), out Version);
                if (Type >= 0 && IsNewer(Version, LocalVersions[Type]))
                {
                    LocalFileNames[Type] = Path.GetFileName(file);
                    LocalVersions[Type] = Version;
                }
            }
        }

        public static string FormatProgrammingFileName(string part, string extension, string version)
        {
            return part + "_" + extension + "_V" + version + ".woh";
        }

        /// <summary>
        /// Returns the file type (its index in fileTypes) of a programming file name, or -1.
        /// </summary>
        public static int ParseProgrammingFileName(string name, out string version)
        {
            Match m = Regex.Match(name, @"^(\d+)_[A-Z_]+_V(\d+\.\d+)\.woh$");
            version = m.Groups[2].Value;
            return m.Success ? Array.IndexOf(PartNumbers, m.Groups[1].Value) : -1;
        }

        /// <summary>
        /// True when version is later than current, or current is null (no file).
        /// </summary>
        public static bool IsNewer(string version, string current)
        {
            return current == null || new Version(version) > new Version(current);
        }

        public static void DeleteOldFiles(string part)
        {
            foreach (string file in Directory.GetFiles(ProgrammingPath, part + "_*.woh"))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Drops the erased (0xFF) tail of a graphics flash image.
        /// </summary>
        public static byte[] TrimGraphicsFlashData(byte[] data)
        {
            int Length = data.Length;
            while (Length > 0 && data[Length - 1] == 0xFF)
            {
                Length--;
            }
            byte[] Trimmed = new byte[Length];
            Array.Copy(data, Trimmed, Length);
            return Trimmed;
        }

        public static string getLocalResourceFileNameByLookup(string file)
        {
            return Path.Combine(ProgrammingPath, Path.GetFileName(file));
        }

        /// <summary>
        /// Returns true on failure.
        /// </summary>
        public bool Save(string pathname, byte[] data, fileTypes type, string version)
        {
            try
            {
                File.WriteAllBytes(pathname, data);
                LocalFileNames[(int)type] = Path.GetFileName(pathname);
                LocalVersions[(int)type] = version;
                Logging.WriteToLog(" - Saved " + pathname);
                return false;
            }
            catch (Exception Ex)
            {
                Logging.WriteToLog(" - Unable to save " + pathname + ".  Details: ");
                Logging.LogError(Ex);
                return true;
            }
        }

        /// <summary>
        /// The file name (without folder) of the type's local file, null when there is none.
        /// </summary>
        public string GetLocalProgrammingFileName(fileTypes type)
        {
            return LocalFileNames[(int)type];
        }

        /// <summary>
        /// The version of the type's local file, null when there is none.
        /// </summary>
        public string GetLocalVersion(fileTypes type)
        {
            return LocalVersions[(int)type];
        }
    }
}
