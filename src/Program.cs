using System;
using System.Windows.Forms;

namespace ACEConnectorForSkype
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
