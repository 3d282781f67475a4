/*
 * Declares an engine component with no members of its own, registered under
 * "Online/Firebase/Firebase App".
 */
using Ixtarex.Engine;

namespace Ixtarex.Firebase.App
{
    [Component("Online/Firebase/Firebase App", true)]
    public class FirebaseAppComponent : Component
    {
        public FirebaseAppComponent()
        {
        }
    }
}
