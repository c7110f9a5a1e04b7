using System.IO;
using Microsoft.Win32;
using Xunit;

namespace ACEConnectorForSkype.Tests
{
    public class SettingsAndLogTests
    {
        [Fact]
        public void RegistryHandlerReadsEachValueFromItsHiveAndMissingOnesAsEmptyOrMinusOne()
        {
            RunningProgram.SetValue(Registry.CurrentUser, "ACEConnectorForSkypePort", "9999");
            RunningProgram.SetValue(Registry.LocalMachine, "LogFileCount", 5);
            RunningProgram.SetValue(Registry.LocalMachine, "LogFileSize", 7);
            RunningProgram.SetValue(Registry.LocalMachine, "LogLevel", "Error");
            RunningProgram.SetValue(Registry.LocalMachine, "LogFilePath", "/var/log/ace");
            RegistryHandler machine = new RegistryHandler(false);
            Assert.Equal("9999", new RegistryHandler(true).ACEConnectorForSkypePort);
            Assert.Equal(5, machine.LogFileCount);
            Assert.Equal(7, machine.LogFileSize);
            Assert.Equal("Error", machine.LogLevel);
            Assert.Equal("/var/log/ace", machine.LogFilePath);
            Assert.Equal(string.Empty, machine.ACEConnectorForSkypePort);

            foreach (string name in new[] { "LogFileCount", "LogFileSize", "LogLevel", "LogFilePath" })
            {
                RunningProgram.SetValue(Registry.LocalMachine, name, null);
            }
            Assert.Equal(-1, machine.LogFileCount);
            Assert.Equal(-1, machine.LogFileSize);
            Assert.Equal(string.Empty, machine.LogLevel);
            Assert.Equal(string.Empty, machine.LogFilePath);
        }

        [Fact]
        public void LogRotatesThroughItsFilesAndKeepsTheCurrentOneInTheIniFile()
        {
            // A size of 1 gives files of about 1000 bytes, and a count of 0 falls back to 3 files.
            RunningProgram.Run(program =>
            {
                for (int i = 1; i <= 10; i++) RunningProgram.Post("op=rotate" + i + ";");
                RunningProgram.WaitFor(() => RunningProgram.LogText().Contains("op=rotate10"), "the last entry");

                string current = File.ReadAllText(Path.Combine(RunningProgram.LogFolder, "ACEConnectorForSkypeLog.ini")).Trim();
                Assert.Contains("op=rotate10", File.ReadAllText(Path.Combine(RunningProgram.LogFolder, "ACEConnectorForSkypeLogfile." + current)));
                Assert.True(File.Exists(Path.Combine(RunningProgram.LogFolder, "ACEConnectorForSkypeLogfile.3")));
                Assert.False(File.Exists(Path.Combine(RunningProgram.LogFolder, "ACEConnectorForSkypeLogfile.4")));
                // Each file has been emptied and used again since the start.
                Assert.DoesNotContain("ACE Connector for Skype started", RunningProgram.LogText());
            }, logFileSize: 1, logFileCount: 0);
        }

        [Fact]
        public void LogWritesOnlyEntriesAtOrBelowTheConfiguredLevel()
        {
            RunningProgram.Run(program =>
            {
                RunningProgram.WaitFor(() => RunningProgram.LogText().Contains("ACE Connector for Skype started"), "the start banner");
                RunningProgram.Post("op=foo;");
                RunningProgram.WaitFor(() => RunningProgram.LogText().Contains("<LogLevel>: Error"), "the error entry");
                Assert.DoesNotContain("<LogLevel>: Debug", RunningProgram.LogText());
            }, logLevel: "Error");

            RunningProgram.Run(program =>
            {
                RunningProgram.Ring("sip:+0111@ace");
                RunningProgram.WaitFor(() => RunningProgram.LogText().Contains("store conversation and wait"), "the held call's entry");
                Assert.DoesNotContain("<LogLevel>: Verbose", RunningProgram.LogText());
            });
        }

        [Fact]
        public void LogFailuresAreShownInTheErrorBox()
        {
            RunningProgram.Run(program =>
            {
                RunningProgram.WaitFor(() => program.Text("tbErrors").Contains("No LogFilePath configured in registry"), "the missing path");
            }, logFilePath: string.Empty);

            string file = Path.Combine(Path.GetTempPath(), "ace-connector-tests-file");
            File.WriteAllText(file, string.Empty);
            RunningProgram.Run(program =>
            {
                RunningProgram.WaitFor(() => program.Text("tbErrors").Contains("Failed to write to logfile"), "the failed write");
            }, logFilePath: Path.Combine(Path.GetTempPath(), "ace-connector-tests-file", "log"));

            // A folder in the first file's place: writing stops, the entries queued since are
            // dropped, and the program still ends.
            string folder = Path.Combine(Path.GetTempPath(), "ace-connector-tests-dir");
            Directory.CreateDirectory(Path.Combine(folder, "ACEConnectorForSkypeLogfile.1"));
            RunningProgram.Run(program =>
            {
                RunningProgram.WaitFor(() => program.Text("tbErrors").Contains("Failed to write to logfile"), "the failed write");
            }, logFilePath: folder);
        }
    }
}
