using System;
using System.Linq;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using UserInterface;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.CarCenter.MakeMenuComponents;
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

        [Fact]
        public void TheShowroomListButtonOpensTheListWhereNoShowroomStands() => OnGameThread(async () =>
        {
            GameApplication.Destroy();
            var world = await LevelPlaying(GameApplication.Create(new GameApplication.Arguments()).World);
            var root = await OpenRoot<RootShowRoom>(world);
            var hud = Assert.IsType<UserInterface.Menus.ShowRoomHUD>(root.MenuStack.Top);
            Assert.Empty(world.Root.FindComponents<Game.Components.Graphics.MenuRoom.ShowRoomComponent>());

            // Without a showroom in the world, the list button still opens the (empty) list.
            BootedGame.Tap(BootedGame.Child<UserInterface.Widgets.FancyButton>(hud, "btn_listCars"));
            Assert.True(hud.EnumerateAllChildren<ScrollableListView>().Single().Visible);
        });

        [Fact]
        public void AnEffectReleasedWhileFrozenPlaysWhenBorrowedAgain() => OnGameThread(async () =>
        {
            GameApplication.Destroy();
            var world = await LevelPlaying(GameApplication.Create(new GameApplication.Arguments()).World);
            var root = await OpenRoot<RootMeta>(world);

            // An effect frozen by its user, then released to the pool, comes back to the next user at
            // normal speed.
            var vfx = UserInterface.Utilities.DisplayObjectExtensions.LoadVFX(root, "3d/VFX/ui/UI_levelUp.tx");
            vfx.AnimatorComponent.TimeScale = 0;
            var released = vfx;
            UserInterface.Utilities.DisplayObjectExtensions.UnloadVFX(root, ref vfx);
            vfx = UserInterface.Utilities.DisplayObjectExtensions.LoadVFX(root, "3d/VFX/ui/UI_levelUp.tx");
            Assert.Same(released, vfx);
            Assert.Equal(1f, vfx.AnimatorComponent.TimeScale);
        });

        [Fact]
        public void ATextFieldContainerAddedAgainStillUpperCasesItsText() => OnGameThread(async () =>
        {
            GameApplication.Destroy();
            var world = await LevelPlaying(GameApplication.Create(new GameApplication.Arguments()).World);
            var root = await OpenRoot<RootMeta>(world);
            var field = new UserInterface.Widgets.TextFieldContainer { InputTextfield = new Ixtarex.Engine.UI.Flash.Text.Textfield(), IsUppercase = true };
            root.LayerMenus.AddChild(field);
            root.LayerMenus.RemoveChild(field);
            root.LayerMenus.AddChild(field);

            // Typed text (the field's TextChanged) is upper-cased as on the first time on the stage.
            field.InputTextfield.Text = "abc";
            var textChanged = (Delegate)typeof(Ixtarex.Engine.UI.Flash.Text.Textfield).GetField("TextChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(field.InputTextfield);
            textChanged?.DynamicInvoke(field.InputTextfield, EventArgs.Empty);
            Assert.Equal("ABC", field.InputTextfield.Text);
        });

        [Fact]
        public void AMakesFinishedCarTappedShowsItsDetailsUntilBack() => BootedGame.Play(async game =>
        {
            // The starter, a finished car, in its make's menu: its card opens its details over the hidden
            // menus; the back key closes them and brings the menus back, then closes the menu.
            var starter = game.World.GetPlayerProgression().CarInfos.Single(c => c.Data.Id == "car_starter");
            var make = game.Menus.Push(typeof(MakeMenu), new object[] { new MakeMenuArg { projectList = new() { starter }, ClassID = starter.Data.CarMake.Id } });
            await game.Frames(0.3);
            BootedGame.Tap(make.EnumerateAllChildren<MakeMenuCarView>().Single());
            await game.Frames(1);
            var details = game.Root.LayerPopUps.EnumerateAllChildren<CarProjectDetailsView>().Single(d => d.Visible);
            Assert.Same(starter, details.CarInfo);
            Assert.False(game.Root.LayerMenus.Visible);
            await game.BackKey();
            Assert.False(details.Visible);
            Assert.True(game.Root.LayerMenus.Visible);
            Assert.Same(make, game.Menus.Top);
            await game.BackKey();
            Assert.Null(make.Stage);
        });

        [Fact]
        public void AnIapButtonRegisteredForATutorialStepIsHighlightedByName() => OnGameThread(async () =>
        {
            GameApplication.Destroy();
            var world = await LevelPlaying(GameApplication.Create(new GameApplication.Arguments()).World);
            var root = await OpenRoot<RootMeta>(world);

            // The career details menu registers its select-car button, an IAP button, for a tutorial
            // step; the step highlights it by name with an arrow.
            var interactions = root.GetBridge<UserInterface.Bridges.MenuInteractions>();
            var button = new UserInterface.Popups.IAPBundlePopup.Component.IAPButton { Name = "SelectCarButton", Label = "SELECT CAR" };
            root.LayerMenus.AddChild(button);
            typeof(UserInterface.Bridges.MenuInteractions).GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Single(m => m.Name == "RegisterControl" && !m.GetParameters()[1].ParameterType.IsArray)
                .MakeGenericMethod(button.GetType()).Invoke(interactions, new object[] { Game.Tutorial.MenusTypes.TR_CP_3, button, null });
            interactions.Highlight(Game.Tutorial.MenusTypes.TR_CP_3, true, UserInterface.Bridges.HighlightPriority.prio_base, "SelectCarButton");
            Assert.NotNull(button.GetChildByName("tutorial_arrow_hilight"));
        });

        [Fact]
        public void TheBackButtonOfAPlaceholderScreenShowsThePreviousOne() => OnGameThread(async () =>
        {
            GameApplication.Destroy();
            var world = await LevelPlaying(GameApplication.Create(new GameApplication.Arguments()).World);
            var root = await OpenRoot<RootMeta>(world);

            // Two placeholder screens chained as the tutorial chains them; the second, shown, goes
            // back: it hides (at once, it has no hide animation) and the first shows again.
            var type = typeof(UserInterface.Menus.Debug.DebugImageDisplay);
            UserInterface.Menus.Debug.DebugImageDisplay Screen() => (UserInterface.Menus.Debug.DebugImageDisplay)Activator.CreateInstance(type,
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { "a", "b", null, null }, null);
            var first = Screen();
            var second = Screen();
            second.Previous = first;
            first.Next = second;
            root.LayerTutorial.AddChild(first);
            root.LayerTutorial.AddChild(second);
            second.Show();
            second.CanGoBack = true;
            BootedGame.Tap((Ixtarex.Engine.UI.Flash.Display.InteractiveObject)type.GetField("back", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(second));
            Assert.False(second.Visible);
            Assert.True(first.Visible);
        });

        [Fact]
        public void TheGarageDetailButtonTakesTheTextItIsGiven() => BootedGame.Play(async game =>
        {
            // The garage's detail window, on the stage, builds its service button; the menu then sets
            // the button's text.
            var window = new UserInterface.Menus.Garage.GarageDetailWIndow(600, 900);
            game.Root.LayerMenus.AddChild(window);
            window.SetButtonText("DONE");
            Assert.Equal("DONE", BootedGame.Child<UserInterface.Widgets.FancyButton>(window, "buttonRepair").Label.Text);
            game.Root.LayerMenus.RemoveChild(window);
            await game.Frames(0.1);
        });

        [Fact]
        public void TheProductionCoordinatorOnAnEventThatEndsGoesBackToAllOnAResize() => BootedGame.Play(async game =>
        {
            // The coordinator shows an Event tab while an event runs; the player picks it, the event
            // ends, then the stage is resized: the tabs are rebuilt without it and All is selected.
            BootedGame.Tap(BootedGame.Child<Ixtarex.Engine.UI.Flash.Display.InteractiveObject>(game.Menus.Top as Ixtarex.Engine.UI.Flash.Display.DisplayObject, "prodButton"));
            var menu = await game.Top<UserInterface.Menus.ProductionCoodinator.ProductionCoordinatorMenu>();
            T Field<T>(string name) => (T)menu.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(menu);
            var tabs = Field<System.Collections.Generic.List<UserInterface.Menus.Shop.ShopTabButton>>("_tabButtonList");
            var calendar = Game.Data.MiniGameEvents.Calendar.Get(game.World);
            var ev = new Game.Data.SemEvents.MiniGameEvent { Id = "racing_event", Type = Game.Data.MiniGameEvents.EEventType.Racing, TemplatePath = "racing_event",
                StartDate = Game.Utils.ServerTime.Now.AddHours(-1), EndDate = Game.Utils.ServerTime.Now.AddHours(1) };
            var (width, height) = ((int)menu.Stage.GlobalViewport.Width, (int)menu.Stage.GlobalViewport.Height);
            try
            {
                calendar.Add(ev);
                menu.Stage.Resize(width + 1, height);
                Assert.Equal(UserInterface.Menus.ProductionCoodinator.ProductionCoordinatorMenu.TokenTabs.Event, tabs.Last().Filter);
                BootedGame.Tap(tabs.Last());
                ev.EndDate = Game.Utils.ServerTime.Now.AddSeconds(-1);
                menu.Stage.Resize(width, height);
                Assert.DoesNotContain(tabs, t => t.Filter == UserInterface.Menus.ProductionCoodinator.ProductionCoordinatorMenu.TokenTabs.Event);
                Assert.True(tabs[0].Selected);
                Assert.Contains("wood", Field<System.Collections.Generic.List<Game.Data.Token>>("_tokenListData").Select(t => t.Id));
            }
            finally
            {
                calendar.ClearEvents();
                game.Menus.Pop();
                await game.Frames(0.1);
            }
        });
    }
}
