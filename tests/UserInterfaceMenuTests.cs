using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using UserInterface;
using UserInterface.Controls;
using UserInterface.Managers;
using Xunit;
using static Tests.GameSetUp;
using static Tests.UserInterfaceSetUp;

namespace Tests
{
    /// <summary>
    /// The user interface's menus (010_Userinterface): its root, on the stage of the engine's SWF
    /// component, registers the menus on their layers; a menu is opened on the root's menu stack
    /// and closed again by popping it.
    /// </summary>
    [Collection("GameApplication")]
    public class UserInterfaceMenuTests
    {
        [Fact]
        public void AMenuOpensOnItsLayerAndLeavesTheStageWhenClosed() => OnGameThread(async () =>
        {
            GameApplication.Destroy();
            var world = await LevelPlaying(GameApplication.Create(new GameApplication.Arguments()).World);
            var root = await OpenRoot<RootMeta>(world);
            Assert.True(root.HasBeenInitialized);

            // The loading root opens the age gate first, on the menus layer.
            Type ageGate = typeof(RootManager).Assembly.GetType("UserInterface.Menus.Legal.AgeGateMenu");
            Menu menu = root.MenuStack.Push(ageGate);
            Assert.IsType(ageGate, menu);
            Assert.Same(menu, root.MenuStack.Top);
            Assert.Same(root.LayerMenus, menu.Parent);
            Assert.Same(root.Stage, menu.Stage);
            Assert.Same(root, ((MenuBase)menu).Root);
            Assert.True(menu.Visible);

            // Popped, as the gate pops itself once accepted, it leaves the stack and the stage.
            Assert.Same(menu, root.MenuStack.Pop());
            Assert.Equal(0, root.MenuStack.Count);
            Assert.Null(menu.Parent);
            Assert.Null(menu.Stage);
            Assert.Null(((MenuBase)menu).Root);
        });
    }
}
