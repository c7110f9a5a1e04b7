/*
 * Connects to a running Lync/Skype client, signs the user in when needed, and answers incoming
 * audio/video calls whose caller URI marks them as ACE calls. SignIn gets the client, starts a
 * background polling thread, attaches StateChanged, and hooks ConversationAdded only once the user
 * is signed in. Loss of the client is reported through LyncDisconnected from the StateChanged
 * handler, the sign-in callback or the polling thread, so handlers can run on different threads.
 * Answering is a handshake between ConversationAdded and the AutoAnswerACECall setter: whichever
 * comes first stores its side (the waiting conversation or a timestamp), and the other completes
 * it. Disconnect stops the polling and unhooks the handlers.
 */
using System;
using System.Threading;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;


namespace ACEConnectorForSkype
{
    internal class LyncAutoAnswer
    {
        public delegate void LyncConnectedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Both events start with an empty delegate, so they can be raised without a null check
        /// even when nobody has subscribed.
        /// </summary>
        public event LyncConnectedEventHandler LyncConnected = delegate { };

        public delegate void LyncDisconnectedEventHandler(object sender, DataEventArgs e);
        public event LyncDisconnectedEventHandler LyncDisconnected = delegate { };

        private LyncClient _lyncClient;
        private ConversationManager _conversationManager;

        /// <summary>
        /// Time of the last answer request made while no ACE call was waiting; a call that arrives
        /// within 10 seconds of it is answered at once.
        /// </summary>
        private DateTime _autoAnswerTimestamp;

        /// <summary>
        /// ACE call that arrived before any answer request; the setter accepts it and
        /// AutoDropCallGuideCall ends it.
        /// </summary>
        private Conversation _incomingCallGuideCall;


        /// <summary>
        /// Ends the loop in checkExit; set by Disconnect or by checkExit itself, and reset to false
        /// each time checkExit starts.
        /// </summary>
        private bool stopExitListener = false;

        public bool AutoAnswerACECall
        {
            get
            {
                // Reading consumes the request: set at 12:00:00 and read at 12:00:04 gives 4 s, so
                // true, and the timestamp moves back to 11:59:50; a second read at 12:00:05 gives
                // 15 s, so false. A single request therefore answers at most one call.
                var duration = DateTime.Now - _autoAnswerTimestamp;
                Log.WriteToLog(ToString(), "AutoAnswerACECall", string.Format("Timestamp is set: {0}" + "and timespan since set is: {1}" + "seconds. " + "AutoAnswer = {2}", _autoAnswerTimestamp, duration.TotalSeconds, duration.TotalSeconds <= 10.0), LogLevel.Debug);
                _autoAnswerTimestamp = _autoAnswerTimestamp.AddSeconds(-10.0);
                return duration.TotalSeconds <= 10.0;
            }
            set
            {
                Log.WriteToLog(ToString(), "AutoAnswerACECall - set", "Entering set IncomingACECall:" + _incomingCallGuideCall + " value:" + value, LogLevel.Debug);
                // A stored call is accepted only while its audio/video modality is still Notified
                // and the conversation is not terminated; this branch does not look at value, so
                // any assignment accepts a waiting call.
                if ((_incomingCallGuideCall != null) && (_incomingCallGuideCall.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Notified)  && _incomingCallGuideCall.State != ConversationState.Terminated)
                {
                    _incomingCallGuideCall.Modalities[ModalityTypes.AudioVideo].Accept();
                    _incomingCallGuideCall = null;
                    Log.WriteToLog(ToString(), "AutoAnswerACECall", "Incoming ACE call exist. Telling Skype to answer call", LogLevel.Debug);
                }
                else
                {
                    string reasonString = "No incoming ACE call exist in Skype";
                    if (_incomingCallGuideCall != null)
                    {
                        reasonString = "Incoming ACE call is in state: " + _incomingCallGuideCall.Modalities[ModalityTypes.AudioVideo].State;
                    }
                    // With no call to accept, only true records a request; false leaves any
                    // earlier timestamp unchanged.
                    if (value)
                    {
                        _autoAnswerTimestamp = DateTime.Now;
                        reasonString = reasonString + ". TimeStamp to answer is set to: " + _autoAnswerTimestamp;
                    }
                    Log.WriteToLog(ToString(), "AutoAnswerACECall", reasonString, LogLevel.Debug);
                }
            }
        }

        /// <summary>
        /// Ends the waiting ACE call, if there is one, and forgets it so the setter cannot accept
        /// it later.
        /// </summary>
        public void AutoDropCallGuideCall()
        {
            if (_incomingCallGuideCall != null)
            {
                _incomingCallGuideCall.End();
                _incomingCallGuideCall = null;
            }
        }

        private LyncClient GetLyncClient()
        {
            try
            {
                // Any exception from LyncClient.GetClient becomes null, which every caller treats
                // as no client available.
                return LyncClient.GetClient();
            }
            catch
            {
                return null;
            }
        }

        public void SignIn()
        {
            // Pushing the timestamp 10 seconds back means no answer request is pending after a
            // sign-in or reconnect.
            _autoAnswerTimestamp = DateTime.Now.AddSeconds(-10.0);

            // create client
            _lyncClient = GetLyncClient();

            // LyncDisconnected is raised here, but a non-null client in state Invalid still gets
            // StateChanged attached and a sign-in attempt below; the polling thread is started
            // only for a usable client.
            if ((_lyncClient == null) || (_lyncClient.State == ClientState.Invalid))
            {
                Log.WriteToLog(ToString(), "SignIn", "Connection to Skype could not be established. Skype client is not started or is in invalid state", LogLevel.Debug);
                LyncDisconnected(this, new DataEventArgs("Connection to Skype could not be established\r\nCheck that Microsoft Skype client is running and that user is signed in"));
            }
            else
            {
                Log.WriteToLog(ToString(), "SignIn", "Connection to Skype is established.", LogLevel.Debug);
                Log.WriteToLog(ToString(), "SignIn", "Start listener to detect if Skype client is terminated.", LogLevel.Debug);
                startExitListener();
            }
            // attach state event handler
            if (_lyncClient != null)
            {
                Log.WriteToLog(ToString(), "SignIn", "Wiring up LyncClient_StateChanged", LogLevel.Debug);
                _lyncClient.StateChanged += LyncClient_StateChanged;

                // sign in if not already signed in
                if (_lyncClient.State != ClientState.SignedIn)
                {
                    Log.WriteToLog(ToString(), "SignIn", "User is not signed in to Lync. Signing in by calling LyncClient.BeginSignIn", LogLevel.Debug);

                    try
                    {
                        // Sign-in runs asynchronously; the callback may run on another thread, and
                        // conversation handling and LyncConnected follow only when EndSignIn
                        // completes without throwing.
                        _lyncClient.BeginSignIn(null, null, null, (result) =>
                        {
                            // EndSignIn throws when the sign-in has failed, which is then reported
                            // as a failure.
                            bool signedIn = result.IsCompleted;
                            try
                            {
                                if (signedIn) _lyncClient.EndSignIn(result);
                            }
                            catch (Exception)
                            {
                                signedIn = false;
                            }
                            if (signedIn)
                            {
                                Log.WriteToLog(ToString(), "SignIn", "SignInCallback - Signed in to Skype. Initialize conversation handling", LogLevel.Debug);
                                InitializeConversationHandling();
                                LyncConnected(this, new EventArgs());
                            }
                            else
                            { 
                                Log.WriteToLog(ToString(), "SignIn", "SignInCallback - Counld not sign in to Skype", LogLevel.Error);
                                LyncDisconnected(this, new DataEventArgs("Connection to Skype could not be established\r\nCheck that Microsoft Skype client is running and that user is signed in"));
                            }
                        }
                        , "Local user signing in");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteToLog(ToString(), "SignIn", string.Format("LyncClient.BeginSignIn failed due to {0}", ex.Message), LogLevel.Debug);
                        LyncDisconnected(this, new DataEventArgs("Connection to Skype could not be established\r\nCheck that Microsoft Skype client is running and that user is signed in"));
                    }
                }
                else
                {
                    // The user is already signed in, so conversations are hooked straight away and
                    // LyncConnected is raised on the calling thread.
                    Log.WriteToLog(ToString(), "SignIn", "Initialize conversation handling", LogLevel.Debug);
                    InitializeConversationHandling();
                    LyncConnected(this, new EventArgs());
                }
            }
        }

        private void InitializeConversationHandling()
        {
            // attach conversation event handler
            Log.WriteToLog(ToString(), "InitializeConversationHandling", "Setup conversation manager and add eventhandler for added conversations", LogLevel.Debug);
                

            if (_lyncClient != null)
            {
                _conversationManager = _lyncClient.ConversationManager;
                // Incoming calls reach Conversations_ConversationAdded only from this point on.
                _conversationManager.ConversationAdded += this.Conversations_ConversationAdded;
            }
        }
        public void Disconnect()
        {
            Log.WriteToLog(ToString(), "Disconnect", "Stop exit listener", LogLevel.Debug);
            // The polling thread notices this flag within about one second, on its next loop pass.
            stopExitListener = true;

            if (_lyncClient != null)
            {
                Log.WriteToLog(ToString(), "Disconnect", "Unregister Skype state and conversation event listeners", LogLevel.Debug);
                // Handlers are removed from the same client they were added to, and the client
                // reference is dropped, so a later SignIn starts from a fresh GetClient.
                _lyncClient.ConversationManager.ConversationAdded -= this.Conversations_ConversationAdded;
                _lyncClient.StateChanged -= LyncClient_StateChanged;
                _lyncClient = null;
            }
            else
            {
                Log.WriteToLog(ToString(), "Disconnect", "Connection to Skype client does not exist failed to unregister Skype state and conversation event listeners", LogLevel.Debug);
            }
        }

        private void LyncClient_StateChanged(object sender, ClientStateChangedEventArgs e)
        {
            Log.WriteToLog(ToString(), "LyncClient_StateChanged", String.Format("Connection status changed {0} => {1}", e.OldState.ToString(), e.NewState.ToString()), LogLevel.Debug);
            // Only Invalid, SignedOut and ShuttingDown raise LyncDisconnected; every other state
            // change is only logged.
            switch (e.NewState)
            {
                case ClientState.Invalid:
                    LyncDisconnected(this, new DataEventArgs("Connection to Microsoft Skype client is lost\r\nCheck that Microsoft Skype client is running"));
                    break;
                case ClientState.SignedOut:
                    LyncDisconnected(this, new DataEventArgs("Connection to Microsoft Skype client is lost\r\nCheck that Microsoft Skype client is running and that user is signed in"));
                    break;
                case ClientState.ShuttingDown:
                    LyncDisconnected(this, new DataEventArgs("Connection to Microsoft Skype client is lost\r\nCheck that Microsoft Skype client is running"));
                    break;
            }
        }

        private void Conversations_ConversationAdded(object sender, ConversationManagerEventArgs e)
        {
            Conversation conversation = e.Conversation;

            // break if conversation is inactive
            if (conversation.State == ConversationState.Inactive)
            {
                return;
            }

            // Allow multiparty audio video 
            conversation.BeginSetProperty(ConversationProperty.RoutingType, true,
                result =>
                {
                    conversation.EndSetProperty(result);
                }, null
            );

            Log.WriteToLog(ToString(), "Conversations_ConversationAdded", String.Format("Incoming call from <{0}> {1} \r\n Number of participants:{2}",
                ((Contact)conversation.Properties[ConversationProperty.FromParticipant]).GetContactInformation(ContactInformationType.DisplayName).ToString(),
               ((Contact)conversation.Properties[ConversationProperty.FromParticipant]).Uri.ToLower(),
                conversation.Participants.Count), LogLevel.Debug);

            // An ACE call in state Notified is answered at once when an answer was requested in
            // the last 10 seconds, otherwise it is kept for the AutoAnswerACECall setter.
            bool isACEcall = this.IsCallGuideCall(conversation);
            bool hasModalities = conversation.Modalities.ContainsKey(ModalityTypes.AudioVideo);
            Log.WriteToLog(this.ToString(), "Conversations_ConversationAdded", "Conversation modality is Audiovideo: " + hasModalities, LogLevel.Verbose);
            bool isNotified = conversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Notified;
            Log.WriteToLog(this.ToString(), "Conversations_ConversationAdded", "Conversation modality is in state notified: " + isNotified, LogLevel.Verbose);
            if (isACEcall && hasModalities && isNotified)
            {
                // Reading the property here uses up a pending request, so a second ACE call in the
                // same 10 seconds is stored instead of answered.
                if (this.AutoAnswerACECall)
                {
                    Log.WriteToLog(this.ToString(), "Conversations_ConversationAdded", "Answer call", LogLevel.Debug);
                    conversation.Modalities[ModalityTypes.AudioVideo].Accept();
                }
                else
                {
                    Log.WriteToLog(this.ToString(), "Conversations_ConversationAdded", "Do not answer, store conversation and wait for instruction to answer", LogLevel.Debug);
                    // Only one waiting call is kept; a newer ACE call replaces an older one.
                    _incomingCallGuideCall = conversation;
                }
            }
            else
            {
                Log.WriteToLog(this.ToString(), "Conversations_ConversationAdded", "Incoming call is not a ACE Call or is not in state Notified. Is AudioVideoCall: " + hasModalities + " CallState is: " + conversation.Modalities[ModalityTypes.AudioVideo].State, LogLevel.Debug);
            }
        }

        private bool IsCallGuideCall(Conversation conversation)
        {
            // The URI is lowercased, so the checks below match "+0" and "target" regardless of
            // case.
            string remoteParticipantUri = ((Contact)conversation.Properties[ConversationProperty.FromParticipant]).Uri.ToLower();

            // IndexOf must be greater than zero, so the text has to appear after the first
            // character: in "sip:+0555@host" "+0" is found at index 4, making it an ACE call,
            // while a URI beginning with "target" would not match.
            bool isAceCall = (remoteParticipantUri.IndexOf("+0") > 0 || remoteParticipantUri.IndexOf("target") > 0);

            string remoteParticipantsName = ((Contact)conversation.Properties[ConversationProperty.FromParticipant]).GetContactInformation(ContactInformationType.DisplayName).ToString();
            if (isAceCall)
            {
                Log.WriteToLog(ToString(), "IsACECall", string.Format("This is an ACE call. Remote participant URI starts with +0 or contains target header. Remote participant uri:{0}",
remoteParticipantUri), LogLevel.Debug);
            }
            else
            {
                Log.WriteToLog(ToString(), "IsACECall", string.Format("This is NOT an ACE call. Remote participant uri:{0}",
remoteParticipantUri), LogLevel.Debug);
            }
            return isAceCall;
        }

        /// <summary>
        /// Reconnect simply repeats SignIn, which fetches a new client and starts another polling
        /// thread.
        /// </summary>
        internal void Reconnect()
        {
            this.SignIn();
        }

        private void startExitListener()
        {
            // A background thread does not keep the process running when the application exits.
            var exitListenerThread = new Thread(checkExit) { IsBackground = true };
            exitListenerThread.Start();
        }

        private void checkExit()
        {
            // Clearing the flag here lets a listener started after an earlier Disconnect run
            // again.
            stopExitListener = false;
            
            LyncClient lyncClient = GetLyncClient();
            // If no client can be fetched at start, the thread ends at once without raising
            // LyncDisconnected.
            if (lyncClient != null)
            {
                while (!stopExitListener)
                {
                    // Every second a fresh client is fetched; null, Invalid or SignedOut ends the
                    // loop and raises LyncDisconnected once, on this thread.
                    Thread.Sleep(1000);
                    lyncClient = GetLyncClient();
                    if ((lyncClient == null)||(lyncClient.State == ClientState.Invalid)||(lyncClient.State == ClientState.SignedOut))
                    {
                        stopExitListener = true;
                        Log.WriteToLog(ToString(), "checkExit", "Skype client has been terminated or the user has signed out from Skype", LogLevel.Debug);
                        LyncDisconnected(this, new DataEventArgs("Connection to Microsoft Skype client is lost\r\nCheck that Microsoft Skype client is running and that user is signed in"));
                    }
                }
            }
        }
    }
}
