using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Xunit;

namespace ACEConnectorForSkype.Tests
{
    public class CallTests
    {
        [Fact]
        public void AnswerByHttpAcceptsTheHeldAceCallAndDropEndsAnother()
        {
            RunningProgram.Run(program =>
            {
                Conversation first = RunningProgram.Ring("sip:+0111@ace");
                Assert.Equal(ModalityState.Notified, RunningProgram.Audio(first));
                Assert.True(RunningProgram.Post("op=answer;"));
                Assert.Equal(ModalityState.Connected, RunningProgram.Audio(first));

                Conversation second = RunningProgram.Ring("sip:+0222@ace");
                Assert.True(RunningProgram.Post("op=drop;"));
                Assert.Equal(ConversationState.Terminated, second.State);
            });
        }

        [Fact]
        public void AnswerByHttpWithNoCallHeldAnswersOnlyTheNextRingingAceCall()
        {
            RunningProgram.Run(program =>
            {
                Assert.True(RunningProgram.Post("op=answer;"));
                Conversation plain = RunningProgram.Ring("sip:alice@example.com");
                Conversation atStart = RunningProgram.Ring("+0333@ace");
                Conversation next = RunningProgram.Ring("sip:Target=333@ace");
                Conversation after = RunningProgram.Ring("sip:target=444@ace");
                Assert.Equal(ModalityState.Connected, RunningProgram.Audio(next));
                Assert.Equal(ModalityState.Notified, RunningProgram.Audio(after));

                // Only the last ACE call is held: a drop ends it and leaves the others ringing.
                Assert.True(RunningProgram.Post("op=drop;"));
                Assert.Equal(ConversationState.Terminated, after.State);
                Assert.True(RunningProgram.Post("op=answer;"));
                Assert.Equal(ModalityState.Notified, RunningProgram.Audio(plain));
                Assert.Equal(ModalityState.Notified, RunningProgram.Audio(atStart));
            });
        }

        [Fact]
        public void AnIllegalBodyIsAnsweredChangesNothingAndIsLoggedAsAnError()
        {
            RunningProgram.Run(program =>
            {
                Conversation held = RunningProgram.Ring("sip:+0111@ace");
                Assert.True(RunningProgram.Post("op={foo};"));
                Assert.True(RunningProgram.Post(string.Empty));
                Assert.Equal(ModalityState.Notified, RunningProgram.Audio(held));
                Assert.Equal(ConversationState.Active, held.State);
                RunningProgram.WaitFor(() => RunningProgram.LogText().Contains("Illegal argument!! command: op={foo}"), "the error entry");
            });
        }

        [Fact]
        public void SkypeSigningOutShowsTheLossAndTheProgramSignsInAgain()
        {
            RunningProgram.Run(program =>
            {
                LyncClient.GetClient().ChangeState(ClientState.SignedOut);
                Assert.Equal("Not connected to Microsoft Skype.", program.Text("lblLync"));
                Assert.Equal("ACE Connector for Skype - NOT CONNECTED", program.Tray.Text);

                RunningProgram.WaitFor(() => program.Text("lblLync") == "Connected to Microsoft Skype.", "the sign-in", 15);
                Assert.Equal(ClientState.SignedIn, LyncClient.GetClient().State);
                Assert.Equal("ACE Connector for Skype", program.Tray.Text);
            });
        }
    }
}
