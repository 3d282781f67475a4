/*
 * A social component base that takes its manager from the world's social service on creation and
 * reports connected whenever a session exists.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;

namespace EngineOnline.Engine;

[Component("Online Platform/Social/Social Base", true)]
public class SocialBaseComponent : UserComponentBase
{
    public bool IsConnected => this.Session != null;

    protected override void OnCreate()
    {
        this.Manager = this.World.GetSocial();
        base.OnCreate();
    }
}
