/*
 * Shows a fuel depot screen over the HUD and keeps it in step with a building's fuel orders. Init
 * builds a tinted backdrop and loads the window template below the top bar. Most controls are then
 * looked up by child name each time they are read, so they depend on those template names. OnPush
 * takes the building from the menu parameter, subscribes to its order events and fills the recipe
 * boxes; when a racing event is active, it also shows the reward car, the event's energy token
 * balance and a footer prompt. OnPop reverses the subscriptions and the control registration.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using Game;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Buildings.Orders;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using UserInterface.Bridges;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;

using Ixtarex.Aspects;

using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Widgets.FlatGrey;

using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using static UserInterface.Bridges.MenuInteractions;

namespace UserInterface.Menus.FuelDepot
{
    public class FuelDepotMenu : MenuBase
    {
        private ContainerControl _windowContainer;
        private AtomicComponent  _building;
        private PlatformInfo.SafeAreaInsets _safeAreaInsets;
        private float _fuelDisplayBaseX;


        /// <summary>
        /// Read fresh on every access, so it is null whenever no event is active or the active
        /// event is not a racing event.
        /// </summary>
        private RacingEventComponent _currentEvent { get => Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.Client?.ActiveEvent as RacingEventComponent; }

        private TopBarWindow _window { get => _windowContainer.GetChildByName("TopBarWindow") as TopBarWindow; }

        private ContainerControl _recipeContainer { get => _window.content.GetChildByName("RecipeBoxContainer") as ContainerControl; }

        public IAPCurrencyBox FuelDisplay { get => _fuelDisplay; }

        private Model3DContainer _model3DContainer   { get => _window.content.GetChildByName("Model3DContainer") as Model3DContainer; }
        private IAPCurrencyBox   _fuelDisplay      { get => _window.content.GetChildByName("FuelCurrency") as IAPCurrencyBox; }
        private ContainerControl _footer         { get => _window.content.GetChildByName("Footer") as ContainerControl; }
        private IAPButton _eventButton         { get => _window.content.GetChildByName("EventButton") as IAPButton; }

        private NineSliceSprite _footerBg        { get => _footer.GetChildByName("Bg") as NineSliceSprite; }
        private TextBase        _footerLabel     { get => _window.content.GetChildByName("FooterLabel") as TextBase; }
        private BitmapBase      _carImage        { get => _window.content.GetChildByName("CarImage") as BitmapBase; }

        public void BumpFuel(int amount)
        {
            _fuelDisplay.Bump(amount);
        }

        protected override void Init()
        {
            base.Init();

            // LocalViewport is read once here and reused for the window container's size and
            // position below.
            Rectangle localViewPort = LocalViewport;
            _safeAreaInsets = PlatformInfo.GetSafeAreaInsets();

            RectangleSprite bg = new RectangleSprite(LocalViewport,
                Color32.FromARGB(0xFF152E43),
                Color32.FromARGB(0xFF152E43),
                1f, -1f, -1f)
            {
                AnchorReference = AnchorReference.Parent,
                VAnchor = VerticalAnchor.Stretch,
                HAnchor = HorizontalAnchor.STRETCH,
                Alpha = 0.8f,
            };

            AddChild(bg);

            // The container starts below the HUD top bar and is shortened by the same height: for
            // example, a 1080-high viewport with a 100 top bar gives a 980-high area at Y + 100.
            ContainerControl newTabContainer = new ContainerControl()
            {
                AnchorBounds = new Rectangle(0, 0, localViewPort.Width, localViewPort.Height - HUD.HUD.topBarHeight),
                X = localViewPort.X,
                Y = localViewPort.Y + HUD.HUD.topBarHeight,
                MouseEnabled = false,
            };

            AddChild(newTabContainer);

            _windowContainer = DisplayObject.CreateFromFile("Menus/UITemplates/menu/fuel_depot_menu/fuel_depot_menu.ui") as ContainerControl;
            newTabContainer.AddChild(_windowContainer);

            // The loaded template is stretched to the full area of the container under the top
            // bar.
            _windowContainer.AnchorBounds = new Rectangle(0, 0, newTabContainer.AnchorBounds.Width, newTabContainer.AnchorBounds.Height);
            _windowContainer.AnchorReference = AnchorReference.Viewport;
            _windowContainer.HAnchor = HorizontalAnchor.CENTER;
            _windowContainer.VAnchor = VerticalAnchor.BOTTOM;

            _window.HAnchor = HorizontalAnchor.CENTER;
            _window.VAnchor = VerticalAnchor.CENTER;
            _window.WindowWidth = localViewPort.Width;
            // The footer background is drawn 5 units wider than the footer bounds.
            _footerBg.Width = _footer.AnchorBounds.Width + 5;
            // Captured once, so each push recomputes the display's X from the template value
            // instead of adding the inset again.
            _fuelDisplayBaseX = _fuelDisplay.X;

            // These handlers are removed in UnregisterBaseListeners.
            _window.closeButton.onClick += OnClick;
            _eventButton.onClick += OnClickEventButton;
            _window.SetTitle("menu.FUEL_DEPOT_TITLE".LocString());
            _eventButton.SetLabel("menu.CUSTOM_TAB_EVENT".LocString());
        }

        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();

            _window.closeButton.onClick -= OnClick;
            _eventButton.onClick -= OnClickEventButton;
        }

        /// <summary>
        /// Pops every menu above the HUD before pushing the event menu, so the event menu replaces
        /// this one instead of stacking on it.
        /// </summary>
        private void OnClickEventButton()
        {
            var stack = MenuStack;
            stack.PopAllAbove(typeof(HUD.HUD));
            stack.Push(typeof(EventMenu.EventMenu), Array.Empty<object>());
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            // The building comes from the push parameter; if it is absent, no order events are
            // subscribed and the recipe boxes are not filled here.
            _building = e.Param as AtomicComponent;
            if(_building != null)
            {
                _building.OnOrdersModified += RefreshContent;
                _building.OnOrderCompleted += OnOrderCompleted;
                 RefreshOrderData();
            }

            if (_currentEvent != null && _currentEvent.EventData != null)
            {
                // The reward car, token balance and footer prompt are set only when the event has
                // a reward car id.
                if (_currentEvent.Event.CarIdReal != string.Empty)
                {
                    var rewardCar = _currentEvent.Event.CarIdReal.ToCar();
                    _carImage.Img = rewardCar.ImagePreviewPath;
                    _carImage.UpdateLayout();
                    var inventory = Game.Utils.Extensions.GameExt.GetInventory(GameDll.World);

                    _fuelDisplay.SetContent(_currentEvent.EventData.EnergyToken.Data, inventory.GetToken(_currentEvent.EventData.EnergyToken.Data), true);
                    _fuelDisplay.ResizeIco();
                    _fuelDisplay.Ico.X = -60;
                    _fuelDisplay.Ico.Y = -110;
                    // Offsets the template position by the left inset on every push.
                    _fuelDisplay.X = _fuelDisplayBaseX + _safeAreaInsets.Left;

                    // The label takes the content width left after the car image, the event button
                    // and a 35 margin: 1200 - 300 - 250 - 35 gives 615.
                    _footerLabel.Width = _window.content.AnchorBounds.Width - _carImage.Width - _eventButton.Button.AnchorBounds.Width - 35;
                    _footerLabel.Text = "menu.PARTICIPATE_IN_EVENT_TO".LocString(rewardCar.LongName.LocString().ToLocalUpper());
                }
            }

            // The recipe area spans the window minus the 3D container, given back its left
            // padding: 1600 - 600 + 20 gives 1020.
            _recipeContainer.AnchorBounds = new Rectangle(0, 0, _window.AnchorBounds.Width - _model3DContainer.AnchorBounds.Width + _model3DContainer.Padding.Left, _recipeContainer.AnchorBounds.Height);
            // Only the first recipe box supplies the start button used for the effect's position
            // and for the interaction registration.
            FuelRecipeBox recipeBox = _recipeContainer.GetChildAt(0) as FuelRecipeBox;
            IAPButton startButton = recipeBox.RecipeContainer.StartButton;

            // The recipe box's X is converted to global and then into the window content's space,
            // less the window's X.
            Vector2 startButtonGlobalPos = recipeBox.LocalToGlobal(new Vector2(recipeBox.X, 0));
            float startButtonPos = _window.content.GlobalToLocal(startButtonGlobalPos).X - _window.X;
            float vfxDefaultWidth = Math.Max(_model3DContainer.AnchorBounds.Width, startButtonPos);

            // The effect is scaled by the container height over 1080, so a 540-high container
            // gives 0.5 on both axes.
            float vfxScale = _model3DContainer.AnchorBounds.Height / 1080f;
            _model3DContainer.Vfx.ScaleX = _model3DContainer.Vfx.ScaleY = vfxScale;
            _model3DContainer.Vfx.Y = _model3DContainer.AnchorBounds.Height;
            // The effect is centred over the wider of the container and the start button position,
            // never left of 0. With width 600 and position 900, X is 450 - 300 = 150; with a
            // position of 600 or less, X is 0.
            _model3DContainer.Vfx.X = Math.Max(0, vfxDefaultWidth * 0.5f - _model3DContainer.AnchorBounds.Width * 0.5f);

            _model3DContainer.Vfx.X += _safeAreaInsets.Left;
            Interactions?.RegisterControl(MenusTypes.BUY_FUEL_BAR_BUTTON, startButton, null);
            Interactions?.StateChanged(MenusTypes.FUEL_DEPOT, MenuStates.Shown);
        }

        /// <summary>
        /// Passed to each recipe box as its refresh callback.
        /// </summary>
        private void ForceRefresh()
        {
            RefreshOrderData();
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            // The building reference is kept after pop; only the handlers added in OnPush are
            // removed.
            if (_building != null)
            {
                _building.OnOrdersModified-= RefreshContent;
                _building.OnOrderCompleted -= OnOrderCompleted;
            }

            Interactions?.StateChanged(MenusTypes.FUEL_DEPOT, MenuStates.Hidden);
            Interactions?.ClearRegisteredControl(MenusTypes.BUY_FUEL_BAR_BUTTON, null);
        }

        private void OnOrderCompleted(OrderComponent.IOrder order)
        {
           RefreshOrderData();
        }

        private void RefreshContent()
        {
            RefreshOrderData();
        }

        private void RefreshOrderData()
        {
            // Box i shows order i; boxes past the number of orders are hidden. The orders are
            // enumerated again by Count and ElementAt on each pass.
            for (int i = 0; i < _recipeContainer.NumChildren; i++)
            {
                var fuelRecipe = _recipeContainer.GetChildAt(i) as FuelRecipeBox;
                if (_building.Orders.Count() > i)
                {
                  fuelRecipe.SetContent(_building.Orders.ElementAt(i), ForceRefresh);
                }
                else
                {
                    fuelRecipe.Visible = false;
                }
            }
        }

        private void OnClick()
        {
            MenuStack.Pop();
        }
    }
}
