using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Ixtarex.Engine;
using UserInterface.Managers;
using Xunit;
using static Tests.GameSetUp;

namespace Tests
{
    /// <summary>
    /// The set-up the user interface's tests share, over the game tests' (GameSetUp), as the game
    /// builds its menus: the application's first level playing, the player's profile, and the root
    /// the world's SWF component creates on its stage. The application ends with the test
    /// (GameSetUp.OnGameThread), and with it the root and the menus' engine its menu manager made.
    /// </summary>
    internal static class UserInterfaceSetUp
    {
        private static async Task Frames(World world, Func<bool> until)
        {
            for (int frame = 0; frame < 500 && !until(); frame++)
            {
                world.Update(0.02);
                await Task.Delay(1);
            }
        }

        /// <summary>
        /// The application's world once its first level plays, on the game's context: the level loads
        /// beside the test and starts what stands in the world when it is loaded.
        /// </summary>
        public static async Task<World> LevelPlaying(World world)
        {
            SynchronizationContext.SetSynchronizationContext(GameApplication.Instance.Context);
            await Frames(world, () => world.PlayMode == PlayMode.Playing && world.CurrentLevelPath != null);
            Assert.Equal(PlayMode.Playing, world.PlayMode);
            return world;
        }

        /// <summary>
        /// The player logged in, with the profile components and settings the HUD reads.
        /// </summary>
        public static async Task<InventoryComponent> StartPlayer(World world)
        {
            T Add<T>(GameObject to) where T : Component => to.GetComponent<T>() ?? to.AddComponent<T>();
            Add<OnlinePlatformComponent>(world.WorldComponents);
            var auth = Add<AuthenticationComponent>(world.WorldComponents);
            var profile = await OpenProfile(world, auth);
            var inventory = profile.AddComponent<InventoryComponent>();
            profile.AddComponent<PlayerProfileComponent>();
            profile.AddComponent<PlayerProgressionComponent>();
            return inventory;
        }

        /// <summary>
        /// The root of the world's menus: the SWF component (the level's, else a new one) creates it on
        /// its stage in its next frame, and the root builds its layers and flow once on the stage.
        /// </summary>
        public static async Task<T> OpenRoot<T>(World world) where T : RootManager
        {
            var swf = world.EnumerateActiveComponents<SWFComponent>().FirstOrDefault()
                ?? world.Root.AddGameObject(name: "Menus").AddComponent<SWFComponent>();
            swf.RootClassName = typeof(T).FullName;
            T root = null;
            await Frames(world, () => (root = swf.Stage?.Children.OfType<T>().FirstOrDefault())?.MenuStack != null);
            Assert.NotNull(root?.MenuStack);
            return root;
        }
    }
}
