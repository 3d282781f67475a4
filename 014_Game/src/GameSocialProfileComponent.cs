/*
 * Exposes the base social profile component under a game-specific component path.
 */
using EngineOnline.Engine;
using Ixtarex.Engine;

namespace Game
{
    [Component("Online Platform/Social/Game Social Profile", false)]
    public class GameSocialProfileComponent : SocialProfileComponent
    {
    }
}
