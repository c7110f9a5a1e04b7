using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ACEConnectorForSkype.Tests
{
    public class WindowTests
    {
        [Fact]
        public void StartsHiddenInTheTrayShowingBothSidesAndLogsItsBanner()
        {
            RunningProgram.Run(program =>
            {
                Assert.False(program.Ui(() => program.Form.Visible));
                Assert.False(program.Ui(() => program.Form.ShowInTaskbar));
                Assert.True(program.Tray.Visible);
                Assert.Equal(new[] { "Open", "Exit" }, program.Tray.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text));
                Assert.Equal("Not connected to ACE Agent.", program.Text("lblCallGuide"));
                Assert.Equal("Will try to establish connection to ACE Agent when started", program.Text("lblCallsAutoAnswered"));
                Assert.Equal("Connected to Microsoft Skype.", program.Text("lblLync"));
                RunningProgram.WaitFor(() => RunningProgram.LogText().Contains("ACE Connector for Skype started"), "the start banner");
                Assert.True(RunningProgram.Post("op=drop;"), "the listener does not answer");
            });
        }

        [Fact]
        public void TrayOpenShowsTheWindowClosingHidesItAndTrayExitEndsTheProgram()
        {
            RunningProgram.Run(program =>
            {
                program.Ui(() => { program.Tray.ContextMenu.MenuItems[0].PerformClick(); return 0; });
                Assert.True(program.Ui(() => program.Form.Visible));
                program.Ui(() => { program.Form.Close(); return 0; });
                Assert.False(program.Ui(() => program.Form.Visible));
                Assert.True(program.Running);

                program.Ui(() => { program.Tray.ContextMenu.MenuItems[1].PerformClick(); return 0; });
                RunningProgram.WaitFor(() => !program.Running, "the program to end");
                Assert.False(RunningProgram.Post("op=drop;"), "the listener still answers");
            });
        }

        [Fact]
        public void AboutNamesTheProgramAndItsVersion()
        {
            RunningProgram.Run(program =>
            {
                program.Click("About");
                string about = program.Ui(() => Application.OpenForms.OfType<AboutForm>().Single().Controls[0].Text);
                Assert.Contains("ACE Connector for Skype", about);
                Assert.Contains(typeof(MainForm).Assembly.GetName().Version.ToString(), about);
            });
        }
    }
}
