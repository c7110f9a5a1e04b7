using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ACEConnectorForSkype.Tests
{
    /// <summary>
    /// Starts the program as Program.Main does, on a thread of its own in an AppDomain of its own,
    /// so that each test gets a fresh program and its end takes along all that it left running.
    /// </summary>
    public class RunningProgram : MarshalByRefObject
    {
        public const int Port = 9461;
        public static readonly string LogFolder = Path.Combine(Path.GetTempPath(), "ace-connector-tests-log");
        private static readonly string AgentPath = Path.Combine(Path.GetTempPath(), "ace-connector-tests-agent", "Agent");

        private Thread _ui;

        public MainForm Form { get; private set; }

        /// <summary>
        /// Writes the settings to the registry, which the program's AppDomain shares, starts the
        /// program, with an Agent process already running when asked, and runs the test against it.
        /// </summary>
        public static void Run(Action<RunningProgram> test, string logLevel = "Debug", string logFilePath = null, int logFileSize = -1, int logFileCount = -1, bool agentRunning = false)
        {
            if (Directory.Exists(LogFolder)) Directory.Delete(LogFolder, true);
            SetValue(Registry.CurrentUser, "ACEConnectorForSkypePort", Port.ToString());
            SetValue(Registry.LocalMachine, "LogLevel", logLevel);
            SetValue(Registry.LocalMachine, "LogFilePath", logFilePath ?? LogFolder);
            SetValue(Registry.LocalMachine, "LogFileSize", logFileSize < 0 ? null : (object)logFileSize);
            SetValue(Registry.LocalMachine, "LogFileCount", logFileCount < 0 ? null : (object)logFileCount);

            if (agentRunning) StartAgent();
            AppDomain domain = AppDomain.CreateDomain("ACEConnectorForSkype", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                RunningProgram program = (RunningProgram)domain.CreateInstanceAndUnwrap(typeof(RunningProgram).Assembly.FullName, typeof(RunningProgram).FullName);
                string failure = program.RunHere(test);
                if (failure != null) throw new Xunit.Sdk.XunitException(failure);
            }
            finally
            {
                AppDomain.Unload(domain);
                EndAgents();
            }
        }

        public static void SetValue(RegistryKey hive, string name, object value)
        {
            using (RegistryKey key = hive.CreateSubKey(@"Software\ACEConnectorForSkype"))
            {
                if (value == null) key.DeleteValue(name, false);
                else key.SetValue(name, value);
            }
        }

        // A failure comes back as text: the assertions' exceptions cannot cross AppDomains.
        private string RunHere(Action<RunningProgram> test)
        {
            try
            {
                // The test starts once the form is made and its message loop runs.
                ManualResetEvent started = new ManualResetEvent(false);
                _ui = new Thread(() =>
                {
                    Application.Idle += (sender, e) => started.Set();
                    Form = new MainForm();
                    Application.Run(Form);
                });
                _ui.SetApartmentState(ApartmentState.STA);
                _ui.Start();
                Assert.True(started.WaitOne(20000), "the program did not start");
                test(this);
                if (_ui.IsAlive) Click("Exit");
                return null;
            }
            catch (Exception e)
            {
                if (_ui != null && _ui.IsAlive)
                {
                    // File > Exit, without waiting long on a program that may hang.
                    Form.BeginInvoke(new MethodInvoker(FileMenuItem("Exit").PerformClick));
                    _ui.Join(20000);
                }
                return e.ToString();
            }
        }

        public T Ui<T>(Func<T> read)
        {
            return (T)Form.Invoke(read);
        }

        public string Text(string controlName)
        {
            return Ui(() => Form.Controls.Find(controlName, true)[0].Text);
        }

        public NotifyIcon Tray
        {
            get { return (NotifyIcon)typeof(MainForm).GetField("trayIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form); }
        }

        /// <summary>Clicks an item of the File menu; after Exit, waits for the program to end.</summary>
        public void Click(string fileMenuItem)
        {
            Ui(() => { FileMenuItem(fileMenuItem).PerformClick(); return 0; });
            if (fileMenuItem == "Exit") Assert.True(_ui.Join(20000), "the program did not end");
        }

        private ToolStripItem FileMenuItem(string text)
        {
            ToolStripMenuItem file = (ToolStripMenuItem)Form.MainMenuStrip.Items[0];
            return file.DropDownItems.Cast<ToolStripItem>().Single(item => item.Text == text);
        }

        public bool Running { get { return _ui.IsAlive; } }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 5)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "waited in vain for: " + what);
                Thread.Sleep(100);
            }
        }

        /// <summary>All that the log files hold, in the files' order.</summary>
        public static string LogText()
        {
            if (!Directory.Exists(LogFolder)) return string.Empty;
            return string.Concat(Directory.GetFiles(LogFolder, "ACEConnectorForSkypeLogfile.*").OrderBy(f => f).Select(File.ReadAllText));
        }

        /// <summary>POSTs the body to the program's listener; true when it answers within 5 s.</summary>
        public static bool Post(string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://localhost:" + Port + "/ACEConnectorForSkype/");
            request.Method = "POST";
            request.Timeout = 5000;
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(body);
            try
            {
                using (Stream stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
                using (request.GetResponse()) return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>The Skype client's part: an audio call rings.</summary>
        public static Conversation Ring(string uri)
        {
            return LyncClient.GetClient().ConversationManager.RingIncomingAudioCall(uri, "Caller");
        }

        public static ModalityState Audio(Conversation call)
        {
            return call.Modalities[ModalityTypes.AudioVideo].State;
        }

        /// <summary>Starts a process named Agent: a copy of sleep.</summary>
        public static void StartAgent()
        {
            if (!File.Exists(AgentPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(AgentPath));
                File.Copy("/bin/sleep", AgentPath);
            }
            Process.Start(AgentPath, "600");
        }

        public static void EndAgents()
        {
            foreach (Process agent in Process.GetProcessesByName("Agent"))
            {
                agent.Kill();
                agent.WaitForExit();
            }
        }
    }
}
