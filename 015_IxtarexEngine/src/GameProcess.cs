using System;
using System.Threading;

using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public static class GameProcess
    {
        /// <summary>
        /// Run an external executable.
        /// </summary>
        /// <param name="executable">executable path</param>
        /// <param name="arguments">executable arguments</param>
        /// <param name="logResultCallback">assign this event delegate to receive the executable output</param>
        /// <param name="ct">cancellation token</param>
        public static bool RunExecutable(string executable, string arguments, ItemEventHandler<string> logResultCallback = null, CancellationToken ct = default(CancellationToken))
        {
            var runProcess = new RunProcess(executable, arguments);
            // The empty handler stays subscribed for the whole run, so the event always has a
            // listener.
            runProcess.OutputDataReceived += runProcess_OutputDataReceived;
            if (logResultCallback != null)
                runProcess.OutputDataReceived += logResultCallback;
            // The callback is unsubscribed after Run returns, so no output reaches it after this
            // method exits.
            var ret = runProcess.Run(false, false, true, ct);
            runProcess.OutputDataReceived -= runProcess_OutputDataReceived;
            if (logResultCallback != null)
                runProcess.OutputDataReceived -= logResultCallback;
            return ret;
        }
        /// <summary>
        /// Run an batch command.
        /// </summary>
        /// <param name="command">commmand</param>
        /// <param name="logResultCallback">assign this event delegate to receive the executable output</param>
        /// <param name="ct">cancellation token</param>
        public static bool RunBatchCommand(string command, ItemEventHandler<string> logResultCallback = null, CancellationToken ct = default(CancellationToken))
        {
            // Runs through the Windows command shell; /c closes the shell once the command
            // finishes.
            return RunExecutable("cmd.exe", " /c " + command, logResultCallback, ct);
        }
        public static void runProcess_OutputDataReceived(Object sender, ItemEventArgs<string> e)
        {
            
        }
    }
}
