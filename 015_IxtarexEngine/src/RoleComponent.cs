/*
 * Finds a role no active actor has claimed. It scans active RoleComponents in enumeration order
 * and returns the first one that no active ActorComponent's Role references, or null.
 */
using System.Linq;
using Ixtarex.Sequences;
using Ixtarex.Collections;


namespace Ixtarex.Engine
{
    [Scriptable]
    [ComponentAttribute("Animation/Cutscene/Role", false)]
    public class RoleComponent : Component
    {
        public static RoleComponent FindAvailableRole(World world)
        {
            var allActors = world.EnumerateActiveComponents<ActorComponent>();
            return world.EnumerateActiveComponents<RoleComponent>().FirstOrDefault(
                role => allActors.None(actor => actor.Role == role)
            );
        }
    }
}
