/*
 * A SimpleGameError subtype that adds no fields of its own.
 */
using Game.UI;

namespace Game.Utils
{
public class SocialConnectionGameError : SimpleGameError
{
    public SocialConnectionGameError() : base()
    {
    }
}
}
