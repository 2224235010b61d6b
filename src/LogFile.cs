using System;
using System.IO;
using System.Windows.Forms;

namespace AMP1_16_M
{
    /// <summary>
    /// Writes the program's log to a text file beside the program and to the form's log box.
    /// </summary>
    public class LogFile
    {
        /// <summary>
        /// Set once a line has been added to the log box, so the box scrolls to show it.
        /// </summary>
        public bool bLogUpdate;
        public readonly string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AMP1-16-M_Log.txt");
        private readonly TextBox LogBox;
        private readonly object FileLock = new object();

        public LogFile(TextBox logBox)
        {
            LogBox = logBox;
        }

        /// <summary>
        /// Safe to call from any thread; the log box is updated on its own thread.
        /// </summary>
        public void WriteToLog(string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine;
            lock (FileLock)
            {
                File.AppendAllText(LogPath, line);
            }

            if (LogBox.InvokeRequired)
            {
                LogBox.BeginInvoke(new Action<string>(AppendToBox), line);
            }
            else
            {
                AppendToBox(line);
            }
        }

        public void LogError(Exception ex)
        {
            WriteToLog(" *** " + ex.GetType().Name + ": " + ex.Message);
        }

        public string GetCurrentLog()
        {
            lock (FileLock)
            {
                return File.Exists(LogPath) ? File.ReadAllText(LogPath) : "";
            }
        }

        private void AppendToBox(string line)
        {
            bLogUpdate = true;
            LogBox.AppendText(line);
        }
    }
}
