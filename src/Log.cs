using System;
using System.Collections.Generic;
using System.Threading;
using System.Security.Permissions;
using System.Security;
using System.Security.Policy;
using System.IO;
using System.Reflection;

namespace ACEConnectorForSkype
{
    /// <summary>
    /// Carries one message string. It is used for disconnect reasons and for logging errors.
    /// </summary>
    public class DataEventArgs : EventArgs
    {
        /// <summary>
        ///  a event with the dataContent
        /// </summary>
        /// <param name="data">dataContent</param>
        public string Data { get; set; }
        public DataEventArgs(string data)
        {
            Data = data;
        }
    }

    /// <summary>
    /// One queued log entry. An empty user and a requestId of 0 are left out of the written entry.
    /// </summary>
    public class LogTask
    {
        public DateTime timestamp { get; set; }
        public LogLevel logLevel { get; set; }
        public string module { get; set; }
        public string method { get; set; }
        public string user { get; set; }
        public int requestId { get; set; }
        public string logText { get; set; }

        public LogTask(DateTime timestamp, LogLevel level, string module, string username, int requestId, string method, string logText)
        {
            this.timestamp = timestamp;
            this.logLevel = level;
            this.module = module;
            this.method = method;
            this.user = username;
            this.requestId = requestId;
            this.logText = logText;
        }
    }

    /// <summary>
    /// Single writer behind a queue. Callers enqueue through the static WriteToLog, which uses the
    /// most recently constructed instance, and one worker thread appends to rotating files named
    /// base.1 to base.N.
    /// </summary>
    public class Log : IDisposable
    {
        /// <summary>
        /// ErrReceivedEventHandler signals that an error occurred while logging
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void ErrReceivedEventHandler(object sender, DataEventArgs e);
        public event ErrReceivedEventHandler ErrReceived
        {
            // Attaching a handler wakes the worker, which then reports the errors kept so far.
            add { _errReceived += value; _wh.Set(); }
            remove { _errReceived -= value; }
        }
        private ErrReceivedEventHandler _errReceived;

        public const int DEFAULT_NUM_OF_LOG_FILES = 3;
        /// <summary>
        /// Also used as the multiplier for the size limit: limit = _maxLogFileSize * 1000 bytes.
        /// For example, a registry value of 500 gives 500,000 bytes, and the default gives
        /// 1,000,000.
        /// </summary>
        public const int DEFAULT_LOG_FILE_SIZE = 1000;
        public const LogLevel DEFAULT_LOG_LEVEL = LogLevel.None;
        private string _iniFileName = "ACEConnectorForSkypeLog.ini";
        private static string _logFileName = "ACEConnectorForSkypeLogfile";

        private bool _writeToLogAuthorized = true;

        private int _numOfLogFiles;
        private int _maxLogFileSize;
        private string _logFilePath;


        private int _currentLogFile;
        private string _errorInformation;
        public LogLevel logLevel;

        private static Log logger;
        Thread _worker;

        /// <summary>
        /// Each Set wakes the worker once. The worker keeps dequeuing until the queue is empty
        /// before it waits again.
        /// </summary>
        private EventWaitHandle _wh = new AutoResetEvent(false);
        private readonly object _locker = new object();
        private Queue<LogTask> _tasks = new Queue<LogTask>();

        /// <summary>
        /// The configuration must be read before GetCurrentLogFile, which needs the path and file
        /// count. The worker is a foreground thread, so it keeps the process alive until Dispose or
        /// Destroy queues the stop marker.
        /// </summary>
        public Log()
        {
            _errorInformation = string.Empty;

            ReadConfigurations();
            GetCurrentLogFile();

            logger = this;
            _worker = new Thread(Work);
            _worker.Start();
        }

        public static void WriteToLog(string module, string method, string logText, LogLevel level)
        {
            WriteToLog(module, method, string.Empty, 0, logText, level);
        }

        public static void WriteToLog(string module, string method, string username, int requestId, string logText, LogLevel level)
        {
            // None disables everything. Otherwise a message passes when its level is not above the
            // configured level in the enum order.
            if ((logger != null) && (logger.logLevel != LogLevel.None) && (logger.logLevel >= level))
            {
                logger.EnqueueTask(new LogTask(DateTime.Now, level, module, username, requestId, method, logText));
            }
        }

        public static LogLevel CurrentLogLevel()
        {
            return logger.logLevel;
        }

        public static void Destroy()
        {
            if (logger != null)
            {
                logger.Dispose();
            }
        }

        private void EnqueueTask(LogTask task)
        {
            lock (_locker) _tasks.Enqueue(task);
            _wh.Set();
        }

        public void Dispose()
        {
            // Entries queued before the null marker are still written, because the queue is FIFO.
            // Entries queued after it are never written. The wait handle is left open, so that
            // such an entry, from a thread that is still ending, is dropped and does not throw.
            EnqueueTask(null);     // Signal the consumer to exit.
            _worker.Join();            // Wait for the consumer's thread to finish.
        }

        void Work()
        {
            while (true)
            {
                // Errors collected during configuration and directory creation are raised here, on
                // the worker thread, so ErrReceived handlers run on that thread. They are kept until
                // a handler is attached, which is only after the constructor has returned.
                if (_errorInformation != string.Empty && _errReceived != null)
                {
                    FireErrMessage(_errorInformation);
                    _errorInformation = string.Empty;
                }
                LogTask task = null;
                lock (_locker)
                {
                    if (_tasks.Count > 0)
                    {
                        task = _tasks.Dequeue();
                        // The null marker ends the thread.
                        if (task == null) return;
                    }
                }
                // After a write the loop checks the queue again straight away. Once writing has
                // been disabled, dequeued entries are dropped, and the worker waits only when the
                // queue is empty.
                if (task != null && _writeToLogAuthorized)
                {
                    string fileName = _logFileName + "." + _currentLogFile;
                    string myFullPath = System.IO.Path.Combine(_logFilePath, fileName);
                    Write(myFullPath, task.timestamp, task.logLevel, task.module, task.method, task.user, task.requestId, task.logText);

                }
                else if (task == null)
                {
                    _wh.WaitOne();              // No more tasks - wait for a signal
                }
            }
        }

        /// <summary>
        /// Reads the log configurations from registry
        /// </summary>
        public void ReadConfigurations()
        {
            RegistryHandler registryHandler = new RegistryHandler(false);

            _numOfLogFiles = registryHandler.LogFileCount;

            // Zero and negative values fall back to the default: the files are cycled through by
            // the count.
            if (_numOfLogFiles <= 0)
            {
                _numOfLogFiles = DEFAULT_NUM_OF_LOG_FILES;
            }

            _maxLogFileSize = registryHandler.LogFileSize;
            if (_maxLogFileSize < 0)
            {
                _maxLogFileSize = DEFAULT_LOG_FILE_SIZE;
            }


            // Only "None", "Error" and "Debug" are recognised. Any other string disables logging.
            switch (registryHandler.LogLevel)
            {
                case "None":
                    logLevel = LogLevel.None;
                    break;
                case "Error":
                    logLevel = LogLevel.Error;
                    break;
                case "Debug":
                    logLevel = LogLevel.Debug;
                    break;
                default:
                    logLevel = LogLevel.None;
                    break;
            }

            _logFilePath = registryHandler.LogFilePath;

            // Logging is turned off, and the message is reported on the worker's first pass.
            if (_logFilePath == string.Empty)
            {
                logLevel = LogLevel.None;
                _errorInformation += "No LogFilePath configured in registry. Logging will be disabled.";
            }
        }



        /// <summary>
        /// <para>Sets the current logFile to continue with when last logging occured. </para>
        ///  If the inifile is not present, check the newest logfile in directory and start with that one.
        /// </summary>
        private void GetCurrentLogFile()
        {
            int value = GetCurrentLogFileFromIniFile();
            // 0 means the ini file is missing or unreadable, and a value above the count means the
            // count has shrunk. Either way the newest file is searched for and the ini file is
            // rewritten.
            if ((value == 0) || (value > _numOfLogFiles))
            {
                value = FindNewestLogFile();

                _currentLogFile = value;

                WriteCurrentLogFileToIniFile();
            }
            else
            {
                _currentLogFile = value;
            }
        }
        /// <summary>
        /// <para>If inifile is missing search for logfiles in logdirectory</para>
        /// Sets the current logfile to the newest file by creationTime
        /// </summary>
        /// <returns></returns>
        private int FindNewestLogFile()
        {
            int newestIndex = 1;
            bool searchCompleted = false;
            string fileName = _logFileName + "." + newestIndex;
            string myFullPath = System.IO.Path.Combine(_logFilePath, fileName);

            FileInfo myFileInfo = new FileInfo(myFullPath);
            DateTime newestCreationDate;
            if (myFileInfo.Exists)
            {
                newestCreationDate = myFileInfo.CreationTime;
            }
            else
            {
                //no fileinfo then return 1
                return newestIndex;
            }
            int index = 2;
            while (!searchCompleted && index <= _numOfLogFiles)
            {

                fileName = _logFileName + "." + index;
                myFullPath = System.IO.Path.Combine(_logFilePath, fileName);
                myFileInfo = new FileInfo(myFullPath);
                if (myFileInfo.Exists)
                {
                    DateTime nextCreationDate = myFileInfo.CreationTime;
                    if (nextCreationDate > newestCreationDate)
                    {
                        newestCreationDate = nextCreationDate;
                        newestIndex = index;
                        index++;
                    }
                    else
                    {
                        searchCompleted = true;
                    }
                }
                else
                {
                    //File does not exist => stop searching
                    searchCompleted = true;

                }
            }
            return newestIndex;
        }

        /// <summary>
        /// Finds the inifile and returns the stored logfile number as an integer
        /// </summary>
        /// <returns></returns>

        private int GetCurrentLogFileFromIniFile()
        {
            int returnValue = 0;
            string myFullPath = System.IO.Path.Combine(_logFilePath, _iniFileName);
            FileInfo myFileInfo = new FileInfo(myFullPath);
            if (myFileInfo.Exists)
            {
                using (StreamReader sr = new StreamReader(myFullPath))
                {
                    try
                    {
                        // An empty file makes ReadLine return null and Parse throw. The catch
                        // leaves the result at 0, which forces a search.
                        returnValue = Int32.Parse(sr.ReadLine());
                    }
                    catch
                    {
                        //Do nothing
                    }
                    sr.Close();
                }
            }
            return returnValue;
        }

        private void WriteCurrentLogFileToIniFile()
        {
            // With no path configured, nothing is stored.
            if (_logFilePath == string.Empty)
            {
                return;
            }
            string myFullPath = System.IO.Path.Combine(_logFilePath, _iniFileName);
            CheckIfExistsOrCreateDirectory(_logFilePath);
            try
            {
                FileInfo myFileInfo = new FileInfo(myFullPath);
                if (!myFileInfo.Exists)
                {
                    FileStream myFstream = myFileInfo.Create();
                    myFstream.Close();
                    //refresh info
                    myFileInfo.Refresh();
                }
                if (myFileInfo.Exists)
                {
                    using (StreamWriter sw = new StreamWriter(myFullPath, false))
                    {
                        sw.WriteLine(_currentLogFile);
                        sw.Flush();
                        sw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                FireErrMessage("Could not write to inifile" + ex.Message);
            }
        }

        private void CheckIfExistsOrCreateDirectory(string directoryString)
        {
            if (!Directory.Exists(directoryString))
            {
                try
                {
                    Directory.CreateDirectory(directoryString);
                }
                catch (Exception ex)
                {
                    _errorInformation += string.Format("\r\nCould not create log directory: {0}. Exception: {1}", directoryString, ex.Message);
                }
            }
        }


        private string ChangeCurrentLogFile()
        {
            // Cycles through 1..N. With N = 3, 3 becomes 1 and 1 becomes 2.
            _currentLogFile = (_currentLogFile % _numOfLogFiles) + 1;

            string fileName = _logFileName + "." + _currentLogFile;
            string myFullPath = System.IO.Path.Combine(_logFilePath, fileName);

            FileInfo myFileInfo = new FileInfo(myFullPath);

            // The reused file is emptied by delete and re-create. Its creation time is then set
            // explicitly, because Windows can carry the old creation time over to a file
            // re-created under the same name, and FindNewestLogFile relies on it to find the
            // newest file.
            if (myFileInfo.Exists)
            {
                try
                {
                    myFileInfo.Delete();
                    FileStream myFstream = myFileInfo.Create();
                    myFstream.Close();
                    myFileInfo.CreationTime = DateTime.Now;
                }
                catch (Exception e)
                {
                    // For example, another process holds the file open. Write then appends to the
                    // file as it is, or reports why it cannot.
                    FireErrMessage(string.Format("Failed to empty logfile {0}\r\nBecause of exception: {1}", myFullPath, e.Message));
                }
            }

            WriteCurrentLogFileToIniFile();

            return myFullPath;
        }
        /// <summary>
        /// Writes a logentry to the logfile with all parameters
        /// </summary>
        /// <param name="fileName">Full filepath to the logfile</param>
        /// <param name="logString">The text to log</param>
        private void Write(string fileName, DateTime timestamp,  LogLevel logLevel,  string initiator, string method,  string username, int requestId, string logString)
        {
            string logFileName = fileName;

            string parametersString = "\r\n++++ <Time>: " + timestamp.ToString("yyyy-MM-dd HH:mm:ss:fff") + "\r\n" +
                                                             "<LogLevel>: " + logLevel + "\r\n" +
                                                             "<Module>: " + initiator + "\r\n" +
                                                             "<Method>: " + method + "\r\n";
            if (username != string.Empty)
                parametersString += "<UserId>: " + username + "\r\n";

            if (requestId != 0)
                parametersString += "<RequestId>: " + requestId + "\r\n";

            parametersString += "<Description>: " + logString + "\r\n";

            CheckIfExistsOrCreateDirectory(Path.GetDirectoryName(fileName));

            FileInfo myFileInfo = new FileInfo(fileName);
            if (myFileInfo.Exists)
            {
                long fileSize = 0;
                try
                {
                    fileSize = myFileInfo.Length;
                }
                catch (Exception e)
                {
                    FireErrMessage(string.Format("Failed to check fileSize of {0}.\r\nException: {1}", logFileName, e.Message));
                }

                // The entry size is estimated at two bytes per character. For example, a
                // 300-character entry counts as 600 bytes.
                int parametersBytes = (parametersString.Length * 2);

                //Check if sentParameters block is to large for file
                if ((fileSize + parametersBytes) > (_maxLogFileSize * DEFAULT_LOG_FILE_SIZE))
                {
                    logFileName = ChangeCurrentLogFile();
                }
            }

            try
            {
                using (StreamWriter sw = new StreamWriter(logFileName, true))
                {
                    sw.Write(parametersString);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (UnauthorizedAccessException e)
            {
                // Access and security failures are reported once and then stop all further
                // writing. Other failures are reported each time, and writing continues.
                if (_writeToLogAuthorized)
                {
                    FireErrMessage(string.Format("Failed to write to logfile {0}\r\nBecause of exception: {1}", logFileName, e.Message));
                    _writeToLogAuthorized = false;
                }
            }
            catch (SecurityException e)
            {
                if (_writeToLogAuthorized)
                {
                    FireErrMessage(string.Format("Failed to write to logfile {0}\r\nBecause of exception: {1}", logFileName, e.Message));
                    _writeToLogAuthorized = false;
                }
            }
            catch (Exception e)
            {
                FireErrMessage(string.Format("Failed to write to logfile {0}\r\nBecause of exception: {1}", logFileName, e.Message));
            }
        }

        /// <summary>
        /// Fires the ErrReceived event with the message in the event argument, or keeps the
        /// message for the worker to report while no handler is attached
        /// </summary>
        /// <param name="message">The specified message</param>
        private void FireErrMessage(string message)
        {
            ErrReceivedEventHandler handler = _errReceived;
            if (handler != null) handler(this, new DataEventArgs(message));
            else _errorInformation += "\r\n" + message;
        }

        private bool CanWriteToDirectory(string directoryName)
        {
            PermissionSet permSet = new PermissionSet(PermissionState.None);
            FileIOPermission writePermission = new FileIOPermission(FileIOPermissionAccess.Write, directoryName);
            permSet.AddPermission(writePermission);
            return permSet.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet);
        }
    }


}
