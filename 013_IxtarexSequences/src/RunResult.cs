/*
 * Carries what a block's Run reports back: the connection flow continues on, whether the block
 * finished, whether flow stops, and a behavior tree flow result. Blocks fill the instance passed
 * to Run through Set, setTerminate or setPending, while the static Terminate and Pending helpers
 * build new instances.
 */
namespace Ixtarex.Sequences
{
    public class RunResult
    {
        /// <summary>
        /// A new result is pending: it has no next connection and is not completed.
        /// </summary>
        public RunResult()
        {
            NextConnection = null;
            Completed = false;
            Terminated = false;
            FlowResult = BehaviorTreeFlowResult.Undefined;
        }
        public RunResult(Connection nextConnection, bool completed = true, bool terminated = false, BehaviorTreeFlowResult flowResult = BehaviorTreeFlowResult.Undefined)
        {
            NextConnection = nextConnection;
            Completed = completed;
            Terminated = terminated;
            FlowResult = flowResult;
        }
        /// <summary>
        /// Parameter order differs from the constructor: flow result comes second here, before
        /// completed and fireAndForget, which sets Terminated.
        /// </summary>
        public void Set(Connection nextConnection, BehaviorTreeFlowResult flowResult = BehaviorTreeFlowResult.Undefined, bool completed = true, bool fireAndForget = false)
        {
            NextConnection = nextConnection;
            Completed = completed;
            Terminated = fireAndForget;
            FlowResult = flowResult;
        }
        /// <summary>
        /// Terminated means completed with no next connection; FlowResult is left as it was.
        /// </summary>
        public void setTerminate()
        {
            Completed = true;
            Terminated = true;
            NextConnection = null;
        }

        /// <summary>
        /// Clears the next connection and both flags, and also leaves FlowResult unchanged.
        /// </summary>
        public void setPending()
        {
            Completed = false;
            Terminated = false;
            NextConnection = null;
        }
        static public RunResult Terminate()
        {
            return new RunResult(null, true, true);
        }
        static public RunResult Pending()
        {
            return new RunResult(null, false, false);
        }
        public bool Completed;
        public Connection NextConnection;
        public bool Terminated;
        public BehaviorTreeFlowResult FlowResult;
    }
}
