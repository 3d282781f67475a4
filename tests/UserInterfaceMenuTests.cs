using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface;
using UserInterface.Controls;
using UserInterface.Managers;
using Xunit;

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
        /// <summary>
        /// The stage the SWF component makes for its root, in the application's world; the component
        /// was never built natively.
        /// </summary>
        private static Stage NewStage()
        {
            object component = RuntimeHelpers.GetUninitializedObject(typeof(SWFComponent));
            GC.SuppressFinalize(component);
            typeof(Component).GetProperty("GameObject").SetValue(component, GameApplication.Instance.World.WorldComponents.AddGameObject(name: "UI"));
            return (Stage)Activator.CreateInstance(typeof(Stage), BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { component }, null);
        }

        [Fact]
        public void AMenuOpensOnItsLayerAndLeavesTheStageWhenClosed()
        {
            GameApplication.Destroy();
            GameApplication.Create(new GameApplication.Arguments { Headless = true });
            Stage stage = NewStage();
            var root = new RootMeta();
            stage.AddChild(root);
            Assert.True(root.HasBeenInitialized);

            // The loading root opens the age gate first, on the menus layer.
            Type ageGate = typeof(RootManager).Assembly.GetType("UserInterface.Menus.Legal.AgeGateMenu");
            Menu menu = root.MenuStack.Push(ageGate);
            Assert.IsType(ageGate, menu);
            Assert.Same(menu, root.MenuStack.Top);
            Assert.Same(root.LayerMenus, menu.Parent);
            Assert.Same(stage, menu.Stage);
            Assert.Same(root, ((MenuBase)menu).Root);
            Assert.True(menu.Visible);

            // Popped, as the gate pops itself once accepted, it leaves the stack and the stage.
            Assert.Same(menu, root.MenuStack.Pop());
            Assert.Equal(0, root.MenuStack.Count);
            Assert.Null(menu.Parent);
            Assert.Null(menu.Stage);
            Assert.Null(((MenuBase)menu).Root);
            GameApplication.Destroy();
        }
    }
}
