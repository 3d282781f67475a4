/*
 * Declares four parameterless attribute types that each fix the arguments passed to
 * RemoteAttribute: two pass Permission.Owner then Permission.Server, two pass them in the reverse
 * order, and the Guaranteed variants also pass two true flags.
 */
using Ixtarex.Engine;

namespace Game.Attributes
{
    public class RemoteClientServerAttribute : RemoteAttribute
    {
        public RemoteClientServerAttribute() : base(Permission.Owner, Permission.Server)
        {
        }
    }
    public class RemoteClientServerGuaranteedAttribute : RemoteAttribute
    {
        public RemoteClientServerGuaranteedAttribute() : base(Permission.Owner, Permission.Server, true, true)
        {
        }
    }
    public class RemoteServerClientAttribute : RemoteAttribute
    {
        public RemoteServerClientAttribute() : base(Permission.Server, Permission.Owner)
        {
        }
    }
    public class RemoteServerClientGuaranteedAttribute : RemoteAttribute
    {
        public RemoteServerClientGuaranteedAttribute() : base(Permission.Server, Permission.Owner, true, true)
        {
        }
    }
}
