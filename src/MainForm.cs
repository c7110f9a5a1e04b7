/*
 * Runs a hidden tray-icon window that links two outside programs: it watches for a process named
 * "Agent" and attaches to its COM object while it runs, and it keeps a LyncAutoAnswer client
 * connected, calling Reconnect ten seconds after each disconnect. Answer and drop requests reach
 * AnswerCall and DropCall from two sources, the HTTP listener's events and the agent's
 * OnOperationFailed codes. Both act only through _autoAns, so they do nothing while it is null.
 * Agent handling cycles through connect, a 10-second exit-check timer on the UI thread, and a
 * background thread that polls every 2 seconds until a new agent process appears. The two Display
 * methods keep the status icons, labels and the callGuideConnected/lyncConnected flags in step.
 * Closing the window hides it; ending the program goes through OnExit, which a Windows shutdown
 * also calls.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;

namespace ACEConnectorForSkype
    {
    public partial class MainForm : Form
        {
        private const string cgAgentConnectedText    = "Connected to ACE Agent.";
        private const string cgAgentNotConnectedText = "Not connected to ACE Agent.";
        /// <summary>
        /// Shown in lblCallsAutoAnswered, not in the agent label, whenever the agent is not
        /// connected.
        /// </summary>
        private const string cgAgentReestText        = "Will try to establish connection to ACE Agent when started";
        private const string lyncConnectedText       = "Connected to Microsoft Skype.";
        private const string lyncNotConnectedText    = "Not connected to Microsoft Skype.";
        /// <summary>
        /// Appended straight after lyncNotConnectedText when the agent is connected at the moment
        /// Lync goes down.
        /// </summary>
        private const string lyncNotConnectedCGConnected = "Check that Microsoft Skype client is started and that user is signed in.";
        /// <summary>
        /// Shown in the same label once both connections are up.
        /// </summary>
        private const string callsAutoAnswered       = "ACE calls will be answered automatically";
        #region Private data members
        /// <summary>
        /// Null until ConnectToLyncClient and again after DisconnectFromLyncClient; every reader
        /// checks for null first, so answer and drop requests are only logged while it is null.
        /// </summary>
        private LyncAutoAnswer _autoAns                = null;
        /// <summary>
        /// Set only by OnExit; while false, MainForm_FormClosing cancels the close and hides the
        /// window instead.
        /// </summary>
        private bool _canClose                        = false;
        /// <summary>
        /// True from the first Lync disconnect warning until the next successful connect, so one
        /// outage gives one warning balloon, and the recovery balloon appears only after a warning.
        /// </summary>
        private bool _warningTipDisplayed             = false;
        private NotifyIcon trayIcon;
        private ContextMenu trayMenu;
        /// <summary>
        /// Raises the answer and drop events; started in the constructor and stopped in OnExit.
        /// </summary>
        private ACEConnectorHttpListener _listener;
              /// <summary>
              /// Non-null only while attached to a running agent process: set in
              /// ConnectToCallGuideAgent and cleared in DisconnectFromCallGuideAgent.
              /// </summary>
              private CGAgent.TCGAgentCOM   fCGAgentCOM       = null;
        /// <summary>
        /// These two flags mirror the last state shown by the Display methods; they are read to
        /// pick the Lync hint and the visibility of the auto-answer label.
        /// </summary>
        private bool   callGuideConnected			      = false;
        private bool   lyncConnected                  = false;
        /// <summary>
        /// Id of the agent process last accepted by GetAgentProcessRunning.
        /// </summary>
        private int    cgAgentCurrentProcessId        = 0;
        /// <summary>
        /// Id that was current at the last disconnect; -1 at start so no real process id matches.
        /// GetAgentProcessRunning rejects a process with this id, so one still listed while it
        /// exits is not attached to again.
        /// </summary>
        private int    cgAgentOldProcessId            = -1;
        #endregion


        #region Constructors and destructors
        public MainForm()
            {
            InitializeComponent();
            // Height of the status-only window; DisplayErrorMessage raises it to 200 when the
            // error box first appears.
            this.Height = 150;
            // Set before the window exists: under Mono a later change makes the window anew and
            // leaves the old one shown. The window is then made at once, so that the handlers
            // started below that run on other threads Invoke on it, even before it is shown.
            ShowInTaskbar = false;
            CreateHandle();

            // Handlers are attached before Run so a request arriving right after the start already
            // reaches AnswerCall or DropCall.
            _listener = new ACEConnectorHttpListener();
            _listener.AutoAnswerCallEvent += new EventHandler(listener_AutoAnswerCallEvent);
            _listener.DropCallEvent += new EventHandler(listener_DropCallEvent);
            _listener.Run();

            // Once the window is hidden, this tray menu and the icon's double click are the way
            // back to it.
            trayMenu = new ContextMenu();
            trayMenu.MenuItems.Add("Open", OnOpen);
            trayMenu.MenuItems.Add("Exit", OnExit);

            trayIcon = new NotifyIcon();
            trayIcon.Text = "ACE Connector for Skype";
            trayIcon.Icon = this.Icon;

            // Add menu to tray icon and show it.
            trayIcon.ContextMenu = trayMenu;
            // Shown at once, because OnLoad keeps the window itself from appearing at start.
            trayIcon.Visible = true;

            // Open form when user double clicks on the tray icon
            trayIcon.DoubleClick += OnOpen;


            AppDomain currentDomain             = AppDomain.CurrentDomain;
            // Instance made only to subscribe to ErrReceived; the other log calls here go through
            // static members.
            Log        log                      = new Log();

            string versionInfo = this.GetType().Assembly.GetName().Version.ToString();
            ContextMenu notifyMenu              = new ContextMenu();

            // Handlers for an exception no code catches and for the normal end of the process; the
            // latter disconnects the Lync client even when OnExit did not run.
            currentDomain.UnhandledException   += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);
            currentDomain.ProcessExit          += new EventHandler(currentDomain_ProcessExit);
            log.ErrReceived                    += delegate(object sender, DataEventArgs e)
                                                {
                                                DisplayErrorMessage(e.Data);
                                                };

            Log.WriteToLog("MainForm", "Main", string.Format("\r\n**********************************************************************\r\n ACE Connector for Skype started \r\n Version: {0} \r\n Current log level: {1}\r\n**********************************************************************\r\n", versionInfo, Log.CurrentLogLevel().ToString()), LogLevel.None);

            notifyMenu.MenuItems.Add("Exit", OnExit);
            // Right-clicking the window itself offers Exit as well.
            ContextMenu = notifyMenu;
            // Text is set here, but the label stays hidden until a Display call decides whether it
            // shows.
            lblCallsAutoAnswered.Text = callsAutoAnswered;
            lblCallsAutoAnswered.Visible = false;

            // Both states are shown as disconnected before any attempt, so the two flags start
            // false and the labels read as not connected until an event says otherwise.
            DisplayCallGuideAgentConnected(false);
            DisplayLyncConnected(false);
            // Either attaches now or leaves a background watcher polling for the agent; the Lync
            // connection below does not wait on it.
            ConnectToCallGuideAgent();
            ConnectToLyncClient();
            } // MainForm

        /// <summary>
        /// Shared by the listener's drop event and the agent's deliverContact/noAnswer failure; it
        /// acts only on the Lync side.
        /// </summary>
        private void DropCall()
            {
            if (_autoAns != null)
                {
                Log.WriteToLog("MainForm", "DropCall", "Telling skype to terminate ACE call", LogLevel.Debug);
                _autoAns.AutoDropCallGuideCall();
                }
            else
                {
                Log.WriteToLog("MainForm", "DropCall", "Skype connection is not established ACE call will not be dropped", LogLevel.Debug);
                }
            } // DropCall


        private void listener_DropCallEvent(object sender, EventArgs e)
            {
            DropCall();
            } // listener_DropCallEvent

        /// <summary>
        /// Does not answer anything itself: it only sets AutoAnswerACECall on the Lync object, and
        /// what follows is up to LyncAutoAnswer. Reached from the listener's event and from the
        /// agent's autoAnswerNeeded failure.
        /// </summary>
        void AnswerCall()
             {
             if (_autoAns != null)
                {
                Log.WriteToLog("MainForm", "AnswerCall", "Setting timestamp to answer incoming ACE call", LogLevel.Debug);
                _autoAns.AutoAnswerACECall = true;
                }
            else
                {
                Log.WriteToLog("MainForm", "AnswerCall", "Skype connection is not established incoming ACE call will not be answered", LogLevel.Debug);
                }
            } // AnswerCall
        

        private void listener_AutoAnswerCallEvent(object sender, EventArgs e)
            {
            AnswerCall();
            } // listener_AutoAnswerCallEvent

        private void currentDomain_ProcessExit(object sender, EventArgs e)
            {
            DisconnectFromLyncClient();
            } // currentDomain_ProcessExit
        #endregion

        /// <summary>
        /// Disconnects from ACE Agent ActiveX and starts the listener that will check if ACE Agent has been started
        /// </summary>
        void DisconnectFromCallGuideAgent()
            {
            // The exit check is stopped first so no tick runs while the agent is being dropped.
            tmrCheckCGAExit.Stop();
            // Remembering this id makes GetAgentProcessRunning ignore the same process while it is
            // still listed, so the watcher waits for a new agent process.
            cgAgentOldProcessId                            = cgAgentCurrentProcessId;
            Log.WriteToLog("MainForm", "DisconnectFromACEAgent", "Unregister event handlers in ACE Agent ActiveX", LogLevel.Debug);
            fCGAgentCOM = null;
            DisplayCallGuideAgentConnected(false);
            Log.WriteToLog("MainForm", "DisconnectFromACEAgent", "Start timer to reconnect if ACE Agent is restarted", LogLevel.Debug);
            // Waits 5 seconds before starting the watcher; the pause runs on the calling thread,
            // which for the exit-check timer is the UI thread.
            System.Threading.Thread.Sleep(5000);
            // The watcher thread reconnects by itself once a new agent process is found.
            startCGAgentStartedListener();
            } // DisconnectFromCallGuideAgent

        /// <summary>
        /// Handles status labels and icons when connection to ACE Agent status changes
        /// </summary>
        private void DisplayCallGuideAgentConnected(bool connected)
            {
            Log.WriteToLog("MainForm", "DisplayACEAgentConnected", "Connected: " +  connected, LogLevel.Debug);
            pbCGOK.Visible                = connected;
            pbCGWarn.Visible              = !connected;
            callGuideConnected            = connected;
            if (connected)
                {
                lblCallGuide.Text = cgAgentConnectedText;
                lblCallsAutoAnswered.Text = callsAutoAnswered;
                }
            else
                {
                lblCallGuide.Text = cgAgentNotConnectedText;
                lblCallsAutoAnswered.Text = cgAgentReestText;
                }
            // Visible unless the agent is connected while Lync is not: both up shows the
            // auto-answer text, agent down shows the will-try text, agent up with Lync down hides
            // the line.
            lblCallsAutoAnswered.Visible  = (callGuideConnected && lyncConnected) || (!callGuideConnected);
            Log.WriteToLog("MainForm", "DisplayACEAgentConnected", "lblCallsAutoAnswered.Visible: " + lblCallsAutoAnswered.Visible, LogLevel.Debug);
            } // DisplayCallGuideAgentConnected

        /// <summary>
        /// Handles status labels and icons when connection to Lync client status changes
        /// </summary>
        private void DisplayLyncConnected(bool connected)
            {
            Log.WriteToLog("MainForm", "DisplayLyncConnected", "Connected: " + connected, LogLevel.Debug);
            pbLyncOK.Visible              = connected;
            pbLyncWarning.Visible         = !connected;

            lyncConnected                 = connected;

            if (connected)
                {
                lblLync.Text = lyncConnectedText;
                }
            else
                {
                lblLync.Text = lyncNotConnectedText;
                // The hint is chosen from the agent state at this moment; it is not refreshed when
                // only the agent state changes later.
                if (callGuideConnected)
                    {
                    lblLync.Text += lyncNotConnectedCGConnected;
                    }
                }
            // Same rule as in DisplayCallGuideAgentConnected, repeated so that either state change
            // updates the label.
            lblCallsAutoAnswered.Visible  = (callGuideConnected && lyncConnected) || (!callGuideConnected);
            Log.WriteToLog("MainForm", "DisplayLyncConnected", "lblCallsAutoAnswered.Visible: " + lblCallsAutoAnswered.Visible, LogLevel.Debug);
            } // DisplayLyncConnected

        /// <summary>
        /// Checks if ACE Agent process is running returns false if found ProcessId = old ProcessId or process not found
        /// </summary>
        private bool GetAgentProcessRunning(string processName)
            {
            Process agentProcess                = null;
            Process[] processes                 = Process.GetProcessesByName(processName);
            Int32 foundProcessId                = 0;

            // With several processes of this name, the last one listed decides the result.
            foreach (Process p in processes)
                {
                if (p.ProcessName.Equals(processName))
                    { 
                    agentProcess = p;
                    foundProcessId = agentProcess.Id;
                    }
                }

            if (agentProcess == null)
                {
                return false;
                }

            // A process with the id saved at the last disconnect counts as not running. Example:
            // agent 4120 is dropped, so the old id is 4120; while 4120 is still listed this
            // returns false, and a new agent 5236 returns true.
            if (foundProcessId == cgAgentOldProcessId)
                {
                Log.WriteToLog("MainForm", "GetProcessRunning", "Found terminating ACE Agent process. ProcessId: " + foundProcessId, LogLevel.Debug);
                return false;
                }

            // Side effect: a successful check records the id, which DisconnectFromCallGuideAgent
            // later copies to cgAgentOldProcessId.
            cgAgentCurrentProcessId = foundProcessId; 
            Log.WriteToLog("MainForm", "GetProcessRunning", "Found active ACE Agent process. ProcessId: " + foundProcessId, LogLevel.Debug);
            return true;
            } // GetAgentProcessRunning

        #region Private methods
        /// <summary>
        /// Lets Invoke call ConnectToCallGuideAgent back on the UI thread.
        /// </summary>
        private delegate void ConnectToCallGuideCallBack();
        /// <summary>
        /// Connects to ACE Agent ActiveX when the Agent process runs, else starts the listener that will check if ACE Agent has been started
        /// </summary>
        private void ConnectToCallGuideAgent()
            {
            // The restart watcher calls this from its own thread. Invoke runs it again on the UI
            // thread, which the ActiveX and the timer belong to.
            if (InvokeRequired)
                {
                ConnectToCallGuideCallBack d = new ConnectToCallGuideCallBack(ConnectToCallGuideAgent);
                // Invoke waits, so the watcher thread ends only after this connect attempt has
                // run.
                Invoke(d);
                }
            else if (GetAgentProcessRunning("Agent"))
                {
                Log.WriteToLog("MainForm", "ConnectToACEAgent", "Connect to ACE Agent ActiveX and register event handlers", LogLevel.Debug);
                // The process check passed, so the COM object is created and its two events are
                // hooked before the state is shown as connected.
                fCGAgentCOM                    = new CGAgent.TCGAgentCOM();
                fCGAgentCOM.OnOperationFailed += fCGAgentCOM_OnOperationFailed;
                fCGAgentCOM.OnUnregister      += fCGAgentCOM_OnUnregister;
                DisplayCallGuideAgentConnected(true);
                // From now on, the 10-second timer checks whether this agent process is still
                // there.
                tmrCheckCGAExit.Start();
                }
            else
                {
                Log.WriteToLog("MainForm", "ConnectToACEAgent", "ACE Agent is not running. Start listener to connect when it is started", LogLevel.Debug);
                // On the UI thread this starts a new watcher, for example when the process
                // vanished between the watcher's check and this one.
                startCGAgentStartedListener();
                }
            } // ConnectToCallGuideAgent

        /// <summary>
        /// Called once, from the constructor; later attempts go through Reconnect on this same
        /// object rather than a new one.
        /// </summary>
        private void ConnectToLyncClient()
            {
            _autoAns                      = new LyncAutoAnswer();
            _autoAns.LyncDisconnected    += new LyncAutoAnswer.LyncDisconnectedEventHandler(_autoAns_LyncDisconnected);
            _autoAns.LyncConnected       += new LyncAutoAnswer.LyncConnectedEventHandler(_autoAns_LyncConnected);

            _autoAns.SignIn();
            } // ConnectToLyncClient

        private void DisconnectFromLyncClient()
            { 
            Log.WriteToLog("MainForm", "DisconnectFromLyncClient", "Unregister event handlers", LogLevel.Debug);
            if (_autoAns != null)
                {
                // New delegates for the same method and target compare equal, so these lines
                // remove the handlers added in ConnectToLyncClient.
                _autoAns.LyncDisconnected      -= new LyncAutoAnswer.LyncDisconnectedEventHandler(_autoAns_LyncDisconnected);
                _autoAns.LyncConnected         -= new LyncAutoAnswer.LyncConnectedEventHandler(_autoAns_LyncConnected);
                _autoAns.Disconnect();
                _autoAns                        = null;
                }
            
            // Stopping the timer keeps a pending tick from calling Reconnect after the disconnect.
            tmrLyncReconnect.Stop();
            DisplayLyncConnected(false);
            } // DisconnectFromLyncClient


        /// <summary>
        /// Agent failure codes drive the call actions: userAgentCall with autoAnswerNeeded arms
        /// auto answer, deliverContact with noAnswer drops the call, and any other pair is only
        /// logged.
        /// </summary>
        private void fCGAgentCOM_OnOperationFailed(string functionName, string reason, int errorId)
            {
            Log.WriteToLog("MainForm", "fCGAgentCOM_OnOperationFailed", "Operation failed " + functionName + " received with reason " + reason, LogLevel.Debug);

            if ((functionName == "userAgentCall") && (reason == "autoAnswerNeeded"))
                {
                AnswerCall();
                }

            if ((functionName == "deliverContact") && (reason == "noAnswer"))
                {
                DropCall();
                }
            } // fCGAgentCOM_OnOperationFailed

        /// <summary>
        /// The agent ending its registration is handled the same way as its process exiting.
        /// </summary>
        private void fCGAgentCOM_OnUnregister(string reason)
            {
            Log.WriteToLog("MainForm", "fCGAgentCOM_OnUnregister", "ACE Agent unregistered with reason " + reason + ". Disconnecting from ACE Agent ActiveX.", LogLevel.Debug);
            DisconnectFromCallGuideAgent();
            } // fCGAgentCOM_OnUnregister


        /// <summary>
        /// Ends an outage: stops the pending reconnect, shows the connected state, and announces
        /// recovery only if a warning balloon was shown for this outage.
        /// </summary>
        private void _autoAns_LyncConnected(object sender, EventArgs e)
            {
            Log.WriteToLog("MainForm", "_autoAns_LyncConnected", "Connection to Skype client has been established", LogLevel.Debug);

            tmrLyncReconnect.Stop();
            DisplayLyncConnected(true);
            if (_warningTipDisplayed)
                {
                trayIcon.ShowBalloonTip( 6,
                                        "ACE Connector for Skype",
                                        "Connection to Microsoft Skype has been established",
                                        ToolTipIcon.Info);

                }
            _warningTipDisplayed          = false;
            trayIcon.Text = "ACE Connector for Skype";
            } // _autoAns_LyncConnected

        /// <summary>
        /// Starts an outage: shows the disconnected state, and warns once per outage with the text
        /// carried in e.Data.
        /// </summary>
        private void _autoAns_LyncDisconnected(object sender, DataEventArgs e)
            {
            // Lync events may arrive off the UI thread. Invoke runs this handler again on the UI
            // thread and waits for it. The form is asked, as it is the one invoked on: under Mono a
            // control of the hidden form has no handle and says that no Invoke is required.
            if (InvokeRequired)
                {
                LyncDisconnectedCallback d = new LyncDisconnectedCallback(_autoAns_LyncDisconnected);
                Invoke(d, new object[] { sender, e });
                }
            else
                {
                DisplayLyncConnected(false);
                trayIcon.Text = "ACE Connector for Skype - NOT CONNECTED";
                if (!_warningTipDisplayed)
                    {
                    trayIcon.ShowBalloonTip(6, 
                                            "ACE Connector for Skype",
                                            e.Data,
                                            ToolTipIcon.Warning);
                    }
                _warningTipDisplayed            = true;
                // The only place the reconnect timer is started, so a new try happens only after
                // another disconnect event.
                tmrLyncReconnect.Start();
                }
            } // _autoAns_LyncDisconnected


        /// <summary>
        /// Lets DisplayErrorMessage post itself back to the UI thread.
        /// </summary>
        private delegate void DisplayErrorCallback(string txt);
        private void DisplayErrorMessage(string errorMessage)
            {
            // Empty messages change nothing on screen.
            if (errorMessage != string.Empty)
                {
                if (InvokeRequired)
                    {
                    // Not waited for: the Log's worker calls this, and OnExit waits for that
                    // worker on the UI thread.
                    DisplayErrorCallback d = new DisplayErrorCallback(DisplayErrorMessage);
                    BeginInvoke(d, new object[] { errorMessage });
                    }
                else
                    {
                    // The first message shows the box and enlarges the window; later ones are
                    // appended below it.
                    if (!tbErrors.Visible)
                        {
                        tbErrors.Visible  = true;
                        // TrimStart(null) removes leading white space: with an empty box and
                        // message "  Timeout", the text becomes "Timeout\r\n".
                        tbErrors.Text     = (tbErrors.Text + errorMessage + "\r\n").TrimStart(null);
                        // The box is anchored top and bottom and starts with no height, so raising
                        // the window to 200 is what gives it room to show.
                        this.Height       = 200;
                        }
                    else
                        {
                        tbErrors.AppendText("\r\n" + errorMessage);
                        }

                    // Each shown error also raises a warning balloon, so it is seen even while the
                    // window is hidden.
                    trayIcon.ShowBalloonTip(6,
                                            "ACE Connector for Skype",
                                            errorMessage,
                                            ToolTipIcon.Warning);
                    }
                }
            } // DisplayErrorMessage
        #endregion

        #region Overridden methods

        protected override void OnLoad(EventArgs e)
            {
            // Hiding here keeps the window from appearing at start; the tray menu's Open shows it.
            Visible                                       = false; // Hide form window.
            ShowInTaskbar                                 = false; // Remove from taskbar.

            base.OnLoad(e);
            // Under Mono the window is shown after OnLoad all the same: hidden once that is done.
            BeginInvoke(new MethodInvoker(Hide));
            } // OnLoad

        /// <summary>
        /// _canClose is set before Application.Exit so that the close which follows is not
        /// cancelled by MainForm_FormClosing.
        /// </summary>
        private void OnExit(Object sender, EventArgs e)
            {
            _canClose                                     = true;
            // Hidden before exit so the icon does not stay in the notification area.
            trayIcon.Visible                              = false;
            _listener.Stop();
            Log.Destroy();
            Application.Exit();
            } // OnExit

        private void OnOpen(Object sender, System.EventArgs e)
            {
            // TopMost is switched on and off around Show so the window comes in front of other
            // programs and then behaves as a normal window.
            TopMost                                       = true;
            WindowState                                   = FormWindowState.Normal;
            Show();
            this.BringToFront();
            TopMost                                       = false;
            } // OnOpen

        private void MainForm_Resize(object sender, EventArgs e)
            {
            // Minimizing sends the window to the tray instead of the taskbar.
            if (FormWindowState.Minimized == this.WindowState)
                {
                Hide();
                }
            } // MainForm_Resize

        /// <summary>
        /// Closing the window only hides it unless OnExit has set _canClose.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
            {
            // A Windows logoff or shutdown ends the program as Exit does, so that the session can
            // end.
            if (!_canClose && e.CloseReason == CloseReason.WindowsShutDown)
                {
                OnExit(sender, e);
                }
            // Checked again after the shutdown branch: OnExit has set _canClose there, so that
            // close goes through.
            if (!_canClose)
                {
                // Always true inside this branch.
                e.Cancel                                  = !_canClose;
                Hide();
                
                trayIcon.ShowBalloonTip(6, 
                                        "ACE Connector for Skype will continue running", 
                                        "Double click to open.\r\nRight click to exit",
                                        ToolTipIcon.Info);
                Log.WriteToLog("MainForm", "MainForm_FormClosing", "ACE Connector for Skypen will continue running Double click to open.\r\nRight click to exit", LogLevel.Debug);
                }
            } // MainForm_FormClosing
        #endregion

        /// <summary>
        /// Acts once per start: the timer stops itself before trying Reconnect, so a slow or
        /// failing attempt is not repeated by the timer.
        /// </summary>
        private void tmrReconnect_Tick(object sender, EventArgs e)
            {
            tmrLyncReconnect.Stop();
            if (_autoAns != null)
                {
                _autoAns.Reconnect();
                }
            } // tmrReconnect_Tick

        #region Unhandled Exception handler
        /// <summary>
        /// Builds one text block from the exception and each nested InnerException, with the inner
        /// ones indented by nine spaces, and writes it at Error level.
        /// </summary>
        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
            {
            string currentMethodName = string.Empty;
            try
                {
                // Yields the name of this handler itself.
                currentMethodName = MethodInfo.GetCurrentMethod().Name;
                }
            catch
                {
                }

            Exception exception = (Exception)args.ExceptionObject;
            string log = string.Empty;
            log += string.Format("ExceptionType: {0}", exception.GetType().Name);
            log += "\r\n";
            log += string.Format("HelpLine: {0}", exception.HelpLink);
            log += "\r\n";
            log += string.Format("Message: {0}", exception.Message);
            log += "\r\n";
            log += string.Format("Source: {0}", exception.Source);
            log += "\r\n";
            log += string.Format("StackTrace: {0}", exception.StackTrace);
            log += "\r\n";
            log += string.Format("TargetSite: {0}", exception.TargetSite);
            log += "\r\n";

            string delim = "         ";
            Exception innerException = exception;
            // Walks the chain to its end; each level is written with the same six fields as the
            // outer exception.
            while (innerException.InnerException != null)
                {
                innerException = innerException.InnerException;
                log += delim + "****** Inner Exception ******";
                log += "\r\n";
                log += delim + string.Format("ExceptionType: {0}", innerException.GetType().Name);
                log += "\r\n";
                log += delim + string.Format("HelpLine: {0}", innerException.HelpLink);
                log += "\r\n";
                log += delim + string.Format("Message: {0}", innerException.Message);
                log += "\r\n";
                log += delim + string.Format("Source: {0}", innerException.Source);
                log += "\r\n";
                log += delim + string.Format("StackTrace: {0}", innerException.StackTrace);
                log += "\r\n";
                log += delim + string.Format("TargetSite: {0}", innerException.TargetSite);
                log += "\r\n";
                }
            Log.WriteToLog("Program", currentMethodName, "", 0, log, LogLevel.Error);
            } // UnhandledExceptionHandler
        #endregion

        /// <summary>
        /// Matches the signature of _autoAns_LyncDisconnected, so Invoke can call it back with both
        /// arguments.
        /// </summary>
        private delegate void LyncDisconnectedCallback(object sender, DataEventArgs e);
        /// <summary>
        /// Each call starts a separate watcher thread.
        /// </summary>
        private void startCGAgentStartedListener()
            {
            Thread agentStartedListenerThread =  new Thread(CheckCGAgentStarted);
            // A background thread does not keep the process alive at exit.
            agentStartedListenerThread.IsBackground = true;
            agentStartedListenerThread.Start();
            } // startCGAgentStartedListener


        /// <summary>
        /// Polls every 2 seconds, with the first check 2 seconds after start, and ends only when a
        /// new agent process is found; there is no other way out and no time limit.
        /// </summary>
        private void CheckCGAgentStarted()
            {
            bool exit = false;
            while (!exit)
                {
                Thread.Sleep(2000);
                if (GetAgentProcessRunning("Agent"))
                    {
                    exit = true;
                    Log.WriteToLog(this.ToString(), "CheckCGAgentStarted", "ACE Agent has been started will try to reconnect", LogLevel.Debug);
                    // Called from this worker thread, so ConnectToCallGuideAgent re-runs itself on
                    // the UI thread through Invoke.
                    ConnectToCallGuideAgent();
                    }
                }
            } // CheckCGAgentStarted

        /// <summary>
        /// Runs every 10 seconds on the UI thread while the agent is connected.
        /// </summary>
        private void tmrCheckCGAExit_Tick(object sender, EventArgs e)
            {
            if (!GetAgentProcessRunning("Agent"))
                {
                // DisconnectFromCallGuideAgent stops the timer again; either way no further tick
                // runs until the next connect.
                tmrCheckCGAExit.Stop();  
                Log.WriteToLog("MainForm", "tmrCheckCGAExit_Tick", "ACE Agent process has been terminated", LogLevel.Debug);
                DisconnectFromCallGuideAgent();
                }
            } // tmrCheckCGAExit_Tick


        /// <summary>
        /// Each click opens a new modeless About window.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
            {
            AboutForm aboutForm = new AboutForm();
            aboutForm.Show();
            }
        } // partial class MainForm
    } // namespace ACEConnectorForSkype
