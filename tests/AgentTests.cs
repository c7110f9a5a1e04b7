using CGAgent;
using Microsoft.Lync.Model.Conversation;
using Xunit;

namespace ACEConnectorForSkype.Tests
{
    public class AgentTests
    {
        [Fact]
        public void WithTheAgentRunningTheWindowShowsItConnected()
        {
            RunningProgram.Run(program =>
            {
                Assert.Equal("Connected to ACE Agent.", program.Text("lblCallGuide"));
                Assert.Equal("ACE calls will be answered automatically", program.Text("lblCallsAutoAnswered"));
            }, agentRunning: true);
        }

        [Fact]
        public void TheAgentsFailedOperationsAnswerAndDropAceCalls()
        {
            RunningProgram.Run(program =>
            {
                TCGAgentCOM.Current.RaiseOperationFailed("userAgentCall", "autoAnswerNeeded", 1);
                Conversation answered = RunningProgram.Ring("sip:target=1@ace");
                Assert.Equal(ModalityState.Connected, RunningProgram.Audio(answered));

                Conversation held = RunningProgram.Ring("sip:target=2@ace");
                TCGAgentCOM.Current.RaiseOperationFailed("deliverContact", "busy", 2);
                Assert.Equal(ConversationState.Active, held.State);
                TCGAgentCOM.Current.RaiseOperationFailed("deliverContact", "noAnswer", 3);
                Assert.Equal(ConversationState.Terminated, held.State);
            }, agentRunning: true);
        }

        [Fact]
        public void AnUnregisterOrTheAgentsEndDisconnectsAndANewAgentIsConnected()
        {
            RunningProgram.Run(program =>
            {
                TCGAgentCOM.Current.RaiseUnregister("shutdown");
                Assert.Equal("Not connected to ACE Agent.", program.Text("lblCallGuide"));

                RunningProgram.EndAgents();
                RunningProgram.StartAgent();
                RunningProgram.WaitFor(() => program.Text("lblCallGuide") == "Connected to ACE Agent.", "the new Agent", 10);

                RunningProgram.EndAgents();
                RunningProgram.WaitFor(() => program.Text("lblCallGuide") == "Not connected to ACE Agent.", "the Agent's end", 15);
                RunningProgram.StartAgent();
                RunningProgram.WaitFor(() => program.Text("lblCallGuide") == "Connected to ACE Agent.", "the next Agent", 15);
            }, agentRunning: true);
        }
    }
}
