/*
 * Declares a component registered as "Network/Client" whose only member is the ClientMode
 * enumeration, where Undefined is the default value.
 */
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
#pragma warning disable 0067
#pragma warning disable 0414
[Component("Network/Client")]
public class ClientComponent
{
    public enum ClientMode
    {
        Undefined,
        Offline,
        QuickLaunch,
        Automatch,
        Embedded,
        Remote,
        Alpha,

        BuildMachine,
        Tunneling,
        SSH,

        CreateRoom,
        JoinRoom,

        Reconnect,
        Connectionless
    }
}
}
