// Stand-in for the Skype for Business client's SDK (Microsoft.Lync.Model), which needs the
// desktop client (a host program) and is served by no registry here. It holds the members that
// ACE Connector for Skype calls, doing their work in this process: one client, signed in from the
// start, whose incoming audio calls can be accepted and ended. The host's part is played through
// LyncClient.ChangeState (a state change, raising StateChanged) and
// ConversationManager.RingIncomingAudioCall (an incoming call, raising ConversationAdded).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Lync.Model
{
    public enum ClientState { Invalid, SignedOut, SignedIn, ShuttingDown }

    public enum ContactInformationType { DisplayName }

    public class ClientStateChangedEventArgs : EventArgs
    {
        internal ClientStateChangedEventArgs(ClientState oldState, ClientState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ClientState OldState { get; private set; }
        public ClientState NewState { get; private set; }
    }

    public class LyncClient
    {
        private static readonly LyncClient client = new LyncClient();

        private LyncClient()
        {
            State = ClientState.SignedIn;
            ConversationManager = new ConversationManager();
        }

        public event EventHandler<ClientStateChangedEventArgs> StateChanged;

        public ClientState State { get; private set; }
        public ConversationManager ConversationManager { get; private set; }

        /// <summary>The one client of this process.</summary>
        public static LyncClient GetClient()
        {
            return client;
        }

        /// <summary>Signs in and completes at once, calling the callback before it returns.</summary>
        public IAsyncResult BeginSignIn(string userUri, string domainAndUser, string password, AsyncCallback callback, object state)
        {
            ChangeState(ClientState.SignedIn);
            return CompletedResult.Complete(callback, state);
        }

        public void EndSignIn(IAsyncResult result)
        {
        }

        /// <summary>The host's part: the client moves to another state.</summary>
        public void ChangeState(ClientState newState)
        {
            ClientState oldState = State;
            State = newState;
            EventHandler<ClientStateChangedEventArgs> handler = StateChanged;
            if (handler != null) handler(this, new ClientStateChangedEventArgs(oldState, newState));
        }
    }

    public class ConversationManagerEventArgs : EventArgs
    {
        internal ConversationManagerEventArgs(Conversation.Conversation conversation)
        {
            Conversation = conversation;
        }

        public Conversation.Conversation Conversation { get; private set; }
    }

    public class ConversationManager
    {
        internal ConversationManager()
        {
        }

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;

        /// <summary>The host's part: an audio call from the given contact starts ringing.</summary>
        public Conversation.Conversation RingIncomingAudioCall(string uri, string displayName)
        {
            Conversation.Conversation conversation = new Conversation.Conversation(new Contact(uri, displayName));
            EventHandler<ConversationManagerEventArgs> handler = ConversationAdded;
            if (handler != null) handler(this, new ConversationManagerEventArgs(conversation));
            return conversation;
        }
    }

    public class Contact
    {
        private readonly string _displayName;

        internal Contact(string uri, string displayName)
        {
            Uri = uri;
            _displayName = displayName;
        }

        public string Uri { get; private set; }

        public object GetContactInformation(ContactInformationType type)
        {
            return _displayName;
        }
    }

    /// <summary>An asynchronous operation that has already completed on the caller's thread.</summary>
    internal class CompletedResult : IAsyncResult
    {
        private CompletedResult(object state)
        {
            AsyncState = state;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        internal static IAsyncResult Complete(AsyncCallback callback, object state)
        {
            CompletedResult result = new CompletedResult(state);
            if (callback != null) callback(result);
            return result;
        }
    }
}

namespace Microsoft.Lync.Model.Conversation
{
    public enum ConversationState { Active, Inactive, Terminated }

    public enum ConversationProperty { RoutingType, FromParticipant }

    public enum ModalityTypes { AudioVideo }

    public enum ModalityState { Notified, Connected, Disconnected }

    public class Modality
    {
        internal Modality(ModalityState state)
        {
            State = state;
        }

        public ModalityState State { get; internal set; }

        /// <summary>Connects the ringing audio.</summary>
        public void Accept()
        {
            if (State == ModalityState.Notified)
            {
                State = ModalityState.Connected;
            }
        }
    }

    public class Conversation
    {
        internal Conversation(Contact from)
        {
            State = ConversationState.Active;
            Modalities = new Dictionary<ModalityTypes, Modality>();
            Modalities[ModalityTypes.AudioVideo] = new Modality(ModalityState.Notified);
            Properties = new Dictionary<ConversationProperty, object>();
            Properties[ConversationProperty.FromParticipant] = from;
            Participants = new List<Contact> { from }.AsReadOnly();
        }

        public ConversationState State { get; private set; }
        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }
        public IDictionary<ConversationProperty, object> Properties { get; private set; }
        public IList<Contact> Participants { get; private set; }

        public IAsyncResult BeginSetProperty(ConversationProperty property, object value, AsyncCallback callback, object state)
        {
            Properties[property] = value;
            return CompletedResult.Complete(callback, state);
        }

        public void EndSetProperty(IAsyncResult result)
        {
        }

        /// <summary>Terminates the conversation and disconnects its audio.</summary>
        public void End()
        {
            State = ConversationState.Terminated;
            Modalities[ModalityTypes.AudioVideo].State = ModalityState.Disconnected;
        }
    }
}
