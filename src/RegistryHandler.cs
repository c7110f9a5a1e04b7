using Microsoft.Win32;

namespace ACEConnectorForSkype
{
    /// <summary>
    /// Reads the settings under Software\ACEConnectorForSkype, one value per property under the
    /// property's own name: from HKEY_CURRENT_USER when currentUser is true, else from
    /// HKEY_LOCAL_MACHINE. A missing string reads as string.Empty and a missing number as -1.
    /// </summary>
    public class RegistryHandler
    {
        private const string KEY_NAME = @"Software\ACEConnectorForSkype";

        private readonly RegistryKey _hive;

        public RegistryHandler(bool currentUser)
        {
            _hive = currentUser ? Registry.CurrentUser : Registry.LocalMachine;
        }

        public string ACEConnectorForSkypePort { get { return ReadString("ACEConnectorForSkypePort"); } }
        public int LogFileCount { get { return ReadNumber("LogFileCount"); } }
        public int LogFileSize { get { return ReadNumber("LogFileSize"); } }
        public string LogLevel { get { return ReadString("LogLevel"); } }
        public string LogFilePath { get { return ReadString("LogFilePath"); } }

        private object ReadValue(string name)
        {
            using (RegistryKey key = _hive.OpenSubKey(KEY_NAME))
            {
                return (key == null) ? null : key.GetValue(name);
            }
        }

        private string ReadString(string name)
        {
            object value = ReadValue(name);
            return (value == null) ? string.Empty : value.ToString();
        }

        private int ReadNumber(string name)
        {
            object value = ReadValue(name);
            int number;
            return ((value != null) && int.TryParse(value.ToString(), out number)) ? number : -1;
        }
    }
}
