// Stand-in for the agent client's ActiveX object CGAgent.TCGAgentCOM, which lives in the ACE
// Agent program (a host program) and is served by no registry here. It holds the two events that
// ACE Connector for Skype handles. Like an ActiveX event, each one is delivered on the thread
// that created the object. The host's part is played through TCGAgentCOM.Current, the object the
// agent client talks to (the one created last), with RaiseOperationFailed and RaiseUnregister.
using System.Threading;

namespace CGAgent
{
    public delegate void OperationFailedEventHandler(string functionName, string reason, int errorId);

    public delegate void UnregisterEventHandler(string reason);

    public class TCGAgentCOM
    {
        private readonly SynchronizationContext _creatorContext = SynchronizationContext.Current;

        public TCGAgentCOM()
        {
            Current = this;
        }

        public static TCGAgentCOM Current { get; private set; }

        public event OperationFailedEventHandler OnOperationFailed;
        public event UnregisterEventHandler OnUnregister;

        /// <summary>The host's part: an operation of the agent client failed.</summary>
        public void RaiseOperationFailed(string functionName, string reason, int errorId)
        {
            Deliver(() =>
            {
                OperationFailedEventHandler handler = OnOperationFailed;
                if (handler != null) handler(functionName, reason, errorId);
            });
        }

        /// <summary>The host's part: the agent client unregistered.</summary>
        public void RaiseUnregister(string reason)
        {
            Deliver(() =>
            {
                UnregisterEventHandler handler = OnUnregister;
                if (handler != null) handler(reason);
            });
        }

        private void Deliver(System.Action raise)
        {
            if (_creatorContext == null)
            {
                raise();
            }
            else
            {
                _creatorContext.Send(state => raise(), null);
            }
        }
    }
}
