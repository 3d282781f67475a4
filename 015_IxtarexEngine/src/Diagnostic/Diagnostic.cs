/*
 * Records which thread counts as the main thread, so that other code can later ask whether it is
 * running there; InitDiagnotic has to be called on that thread before IsMainThread is read.
 */
using System.Threading;

namespace Ixtarex.Engine.Diagnostic
{

    public class Diagnostic
    {
        static int _mainThreadId;
        public static int ErrorFounds = 0;

        public static bool IsMainThread
        {
            get
            {
                return Thread.CurrentThread.ManagedThreadId == _mainThreadId;
            }
        }

        public static void InitDiagnotic()
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public static void LogOnSecondarythread()
        {

        }
    }
}
