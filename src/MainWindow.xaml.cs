/*
 * Sets up the program's window. It creates the Forms and Data folders beside the executable and
 * logs Trace output to a file there. It then starts the form runner on the simulated instrument, a
 * web server over both folders, and a search for instruments on the network. The server's address
 * callback and the detector's completion event each store one string and call ShowTitle, which
 * builds the title from both. OnClosed shuts all three down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using PelneRix.WebServer;

namespace PelneRix
{
    /// <summary>
    /// The program's window: runs the startup form on the simulated instrument, serves the forms
    /// and data folders on the web and looks for instruments on the network.
    /// </summary>
    public partial class MainWindow : Window
    {
        private CustomHttpListener m_Server;
        private MsUdpDeviceDetector m_Detector = new MsUdpDeviceDetector();
        private string m_Address = "";
        private string m_Device = "";

        public MainWindow()
        {
            InitializeComponent();
            mg.Main = this;
            // The trailing backslash is trimmed so that appending @"\Forms" gives "C:\App\Forms"
            // rather than "C:\App\\Forms".
            string dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
            string formsDir = dir + @"\Forms";
            string dataDir = dir + @"\Data";
            // CreateDirectory does nothing when the folder already exists, so every start can call
            // it.
            Directory.CreateDirectory(formsDir);
            Directory.CreateDirectory(dataDir);
            Trace.Listeners.Add(new TextWriterTraceListener(dir + @"\PelneRix.log"));
            // With AutoFlush, each trace line reaches the log file at once instead of waiting for
            // a flush or close.
            Trace.AutoFlush = true;

            List<ScriptObject> objects = new List<ScriptObject>
            {
                new ScriptObject("Form", new FormObj()),
                new ScriptObject("Picker", new VbPicker())
            };
            Form.Init(new SimInstrument(), objects, "Main", formsDir, dataDir, this);

            List<WebserverItem> folders = new List<WebserverItem>
            {
                new WebserverItem("Forms", formsDir, "The user forms and their images", true, ""),
                new WebserverItem("Data", dataDir, "Saved data files", false, ".csv .PdbXml")
            };
            m_Server = new CustomHttpListener(folders, address => { m_Address = address; ShowTitle(); }, mg.Log);
            m_Server.SoftwareVersionNumber = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            m_Detector.DeviceDetectionCompleted += (sender, devices) =>
            {
                // FirstDevice is null when no instrument answered, and the title then keeps an
                // empty device part.
                if (m_Detector.FirstDevice != null)
                {
                    m_Device = m_Detector.FirstDevice.DisplayString;
                    ShowTitle();
                }
            };
            m_Detector.SafeDetectDevices();
        }

        /// <summary>
        /// The server and the detector call this from their own threads.
        /// </summary>
        private void ShowTitle()
        {
            Dispatcher.BeginInvoke(new Action(() => Title = "PelneRix  " + m_Address + "  " + m_Device));
        }

        protected override void OnClosed(EventArgs e)
        {
            Form.CleanUpResources();
            m_Server.StopServer();
            m_Detector.StopListener();
            base.OnClosed(e);
        }
    }
}
