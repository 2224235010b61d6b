/*
 * Each FormDriver points cProgrammingFiles.ProgrammingPath at a new temporary folder, deletes the
 * log, opens MainForm and runs a timer that records and closes message boxes. Tests read fields
 * and call private methods by reflection, click buttons and wait on the log. They pump messages
 * with Application.DoEvents because the form is shown without Application.Run. Parallel runs are
 * off because the programming path is static and the log file is shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using AMP1_16_M.Class;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AMP1_16_M.Tests
{
    /// <summary>
    /// Starts the program's main window on an empty programming folder and log and drives it as a user
    /// would: clicks its buttons on their tabs and closes each message box, keeping its caption.
    /// </summary>
    public class FormDriver : IDisposable
    {
        public readonly MainForm Form;
        public readonly List<string> Messages = new List<string>();
        public readonly string ProgrammingFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly System.Windows.Forms.Timer MessageCloser = new System.Windows.Forms.Timer();

        public FormDriver()
        {
            // Set before MainForm is made, since the path is static and cProgrammingFiles reads it
            // whenever it scans or saves.
            cProgrammingFiles.ProgrammingPath = ProgrammingFolder;
            // The name matches LogFile.LogPath.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AMP1-16-M_Log.txt"));  // Each test reads its own log.
            Form = new MainForm();
            Form.Show();
            MessageCloser.Interval = 200;
            MessageCloser.Tick += delegate
            {
                // The timer ticks in the message loop that a modal message box runs, so it can
                // close boxes that block a click; ToList copies the list because Close changes
                // OpenForms.
                foreach (Form Box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    Messages.Add(Box.Text);
                    Box.Close();
                }
            };
            MessageCloser.Start();
            Pump(0.2);
        }

        public T Get<T>(string name)
        {
            // A wrong name gives a null FieldInfo and so a NullReferenceException; a wrong T gives
            // an InvalidCastException.
            return (T)typeof(MainForm).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public object Call(string method, params object[] args)
        {
            return typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);
        }

        public string Log
        {
            get { return Get<TextBox>("UpdateLogText").Text; }
        }

        /// <summary>
        /// Shows the button's tab, then clicks it; returns once the click's work is done.
        /// </summary>
        public void Click(string button)
        {
            Button Target = Get<Button>(button);
            // Every enclosing TabPage is selected, so a button on a nested tab becomes visible;
            // PerformClick raises Click only when the button can be selected.
            for (Control c = Target; c != null; c = c.Parent)
            {
                if (c is TabPage)
                {
                    ((TabControl)c.Parent).SelectedTab = (TabPage)c;
                }
            }
            Pump(0.1);
            Target.PerformClick();
            Pump(0.1);
        }

        /// <summary>
        /// Clicks UnitsRefresh and waits for the scan to end.
        /// </summary>
        public void RefreshUnits()
        {
            // UnitDiscovery writes "Units found" at the end of every scan, failed or not, so a
            // rise in the count marks the end.
            int Scans = Regex.Matches(Log, "Units found").Count;
            Click("UnitsRefresh");
            Assert.True(WaitFor(() => Regex.Matches(Log, "Units found").Count > Scans), "The scan did not end.");
        }

        public void SelectUnit(string ip)
        {
            // Single throws unless exactly one item shows that IP.
            Get<ListView>("UnitsView").Items.Cast<ListViewItem>().Single(i => i.Text == ip).Selected = true;
            Pump(0.2);
        }

        public static bool WaitFor(Func<bool> condition, double seconds = 10)
        {
            DateTime End = DateTime.Now.AddSeconds(seconds);
            // The condition is checked once more after the deadline, so a result that arrives
            // during the last pump still counts.
            while (!condition() && DateTime.Now < End)
            {
                Pump(0.05);
            }
            return condition();
        }

        public static void Pump(double seconds)
        {
            DateTime End = DateTime.Now.AddSeconds(seconds);
            // The do-while pumps at least once, even for zero seconds.
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (DateTime.Now < End);
        }

        public void Dispose()
        {
            MessageCloser.Stop();
            Form.Close();
            Form.Dispose();
        }
    }
}
