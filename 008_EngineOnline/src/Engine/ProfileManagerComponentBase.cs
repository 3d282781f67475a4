/*
 * Abstract ManagerBase subclass with no added members, serving as the type under which the world's
 * profile manager is looked up.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace EngineOnline.Engine
{
    public abstract class ProfileManagerComponentBase : ManagerBase
    {
        protected ProfileManagerComponentBase() : base()
        {
        }
    }
}
