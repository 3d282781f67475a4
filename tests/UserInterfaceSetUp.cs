using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;
using UserInterface.Managers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The set-up of the user interface's tests that run without the boot's servers, as the game
    /// builds its menus: the application's first level playing and the root the level's SWF component
    /// creates on its stage. The application ends with the test (GameSetUp.OnGameThread), and with it
    /// the root and the menus' engine its menu manager made. (The jobs' tests boot the game: BootedGame.)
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
        /// The root of the world's menus: the level's SWF component creates it on its stage in its next
        /// frame, and the root builds its layers and flow once on the stage.
        /// </summary>
        public static async Task<T> OpenRoot<T>(World world) where T : RootManager
        {
            var swf = world.LevelComponents.GetComponent<SWFComponent>();
            swf.RootClassName = typeof(T).FullName;
            T root = null;
            await Frames(world, () => (root = swf.Stage?.Children.OfType<T>().FirstOrDefault())?.MenuStack != null);
            Assert.NotNull(root?.MenuStack);
            return root;
        }
    }
}
