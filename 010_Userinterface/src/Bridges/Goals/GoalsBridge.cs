/*
 * Exposes the player progression component, loaded from the world on first read and cached for
 * later reads.
 */
using Game.Components.PlayerProfile;
using Game.Data;
using UserInterface.Managers;

namespace UserInterface.Bridges.Goals
{
    class GoalsBridge : Bridge
    {
        private PlayerProgressionComponent _prog;
        public PlayerProgressionComponent Progression { get { if (_prog == null) _prog = PlayerProgressionComponent.SafeLoader.GetInst(Game.GameDll.World); return _prog; } }  

        public GoalsBridge(RootManager root) : base(root)
        {
        }
    }
}
