/*
 * Shows a bottom panel whose content switches between a layer chooser, a tile painting panel and a
 * race track panel, with a stack of controls recording which panel is showing. Stack pushes a
 * panel and shows it; Unstack pops it and either shows the previous panel or, once the stack is
 * empty, pops the whole menu. Painting, deleting, confirming and cancelling are handed to the
 * layout bridge, and inventory or edit-mode events refresh the race track panel while it is
 * showing. Previewing a race track piece hides the panels and listens to the menu stack until this
 * menu is on top again.
 */
using Game.Components.PlayerProfile;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using UserInterface.Bridges;
using UserInterface.Bridges.Gameplay;
using UserInterface.Bridges.Layout;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.Buildings;
using UserInterface.Popups;
using UserInterface.Utilities;
using Ixtarex.Aspects;
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Menus.GroundPainting.Components;
using static UserInterface.Bridges.MenuInteractions;

namespace UserInterface.Menus.GroundPainting
{
    internal partial class GroundPaintingMenu : MenuBase
    {
        /// <summary>
        /// Holds only the panel on top of _stack; Stack and Unstack clear it before adding a panel.
        /// </summary>
        private ContainerControl _container;
        /// <summary>
        /// History of the panels shown, with the visible one on top; when it empties, the menu
        /// closes.
        /// </summary>
        private Stack<Control> _stack = new Stack<Control>();
        private LayersMenu _layers;
        /// <summary>
        /// The tiles and race track panels are built on first use and then reused, so their
        /// handlers are attached only once.
        /// </summary>
        private TilesMenu _tiles;
        private RaceTrackMenu _raceTracks;
        private const float _width = 500;
        private const float _height = 260;

        /// <summary>
        /// Null when Root is null, so every call through it uses ?. and is skipped then.
        /// </summary>
        private LayoutBridge _layoutBridge => Root?.GetBridge<LayoutBridge>();

        public GroundPaintingMenu()
        {
            IsKeepingBelowVisible = true;
        }

        protected override void Init()
        {
            base.Init();
            Rectangle rect = LocalViewport;

            // Spans the full viewport width, anchored to the bottom centre with a 20 unit margin;
            // Unstack restores these same settings.
            _container = new ContainerControl
            {
                AnchorBounds = new Rectangle(0, 0, rect.Width, _height),
                HAnchor = HorizontalAnchor.CENTER,
                VAnchor = VerticalAnchor.BOTTOM,
                VPadding = 20
            };

            AddChild(_container);

            // The layers panel is pushed first, so it sits at the bottom of the stack and going
            // back from it closes the menu.
            _layers = new LayersMenu(rect.Width, _height);
            _layers.onLayerSelected += ShowTilesMenu;
            _layers.onTrackSelected += ShowRaceTrackMenu;
            _layers.onBackButton += Unstack;
            ShowLayersMenu();
        }

        private void ShowHintPopup()
        {
            Root.PopupManager.ShowPopup(new PopupData(typeof(PopupHintEdit)));
        }

        private void onPreviewRaceTrack(RaceTrackPieceView item, Vector2 pos)
        {
            // As the build shop's cards: only a piece that can be bought or is stored is placed.
            if (item.Data.state != UserInterface.Utilities.ShopUtils.ShopItemReport.State.CanBuy && item.Data.state != UserInterface.Utilities.ShopUtils.ShopItemReport.State.Storage)
                return;
            RootManager root = Stage.GetRoot();
            // The stack listener is added on every preview and removed once the preview is over.
            root.MenuStack.StackChanged += OnMenuStackChanged;
            // pos is converted from root-local to global coordinates before it is given to the
            // gameplay bridge with the building id.
            Vector2 globalPos = root.LocalToGlobal(pos);
            GameplayBridge bridgeGameplay = root.GetBridge<GameplayBridge>();
            bridgeGameplay.CraftBuilding(item.Data.building.Id, globalPos);
            // Both panels are hidden for the preview and shown again in OnMenuStackChanged.
            if (_tiles != null)
                _tiles.Visible = false;
            _container.Visible = false;
        }

        /// <summary>
        /// A preview ends once this menu is back on top of the menu stack: the panels show again.
        /// </summary>
        private void OnMenuStackChanged(object sender, MenuEventArgs e)
        {
            MenuStack menuStack = MenuStack;
            if (menuStack != null && menuStack.Top == this)
            {
                // Stack changes made while another menu is on top leave the listener attached; it
                // is removed only when this menu is back on top.
                menuStack.StackChanged -= OnMenuStackChanged;
                if (_tiles != null)
                    _tiles.Visible = true;
                _container.Visible = true;
            }
        }

        protected override void AddBaseListeners()
        {
            base.AddBaseListeners();
            Game.Components.Gameplay.LayoutManagement layout =
                Stage.World.GetLayoutManagement();
            // RemoveBaseListeners must detach exactly the handlers attached here.
            InventoryComponent inventory = Game.GameDll.World.GetInventoryProfile();
            inventory.OnDeposit += InventoryChanged;
            inventory.OnWithdrawal += InventoryChanged;
            layout.OnEnterEditMode += EditModeStarted;
        }

        protected override void RemoveBaseListeners()
        {
            base.RemoveBaseListeners();
            Game.Components.Gameplay.LayoutManagement layout =
                Stage.World.GetLayoutManagement();
            InventoryComponent inventory = Game.GameDll.World.GetInventoryProfile();
            inventory.OnDeposit -= InventoryChanged;
            inventory.OnWithdrawal -= InventoryChanged;
            layout.OnEnterEditMode -= EditModeStarted;
            // The race track panel's handlers are detached only if that panel has been created.
            if (_raceTracks != null)
            {
                _raceTracks.onBackButton -= Unstack;
                _raceTracks.onPreviewRaceTrack -= onPreviewRaceTrack;
            }
        }

        private void InventoryChanged(InventoryComponent.OperationContext context)
        {
            // Refreshes only while the race track panel is in the container, i.e. currently shown.
            if (_raceTracks != null && _raceTracks.IsChildOf(_container))
            {
                _raceTracks.Refresh();
            }
        }

        private void EditModeStarted(bool success)
        {
            // Hides the panels when edit mode starts successfully and shows them when it fails.
            _container.Visible = !success;
            if (_raceTracks != null && _raceTracks.IsChildOf(_container))
            {
                _raceTracks.Refresh();
            }
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            Interactions.StateChanged(MenusTypes.MP_GROUND_PAINT_MENU, MenuStates.Shown);
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            // Cancels painting before the base pop so no unconfirmed painting outlives the menu.
            _layoutBridge?.CancelPainting();
            base.OnPop(sender, e);
            Interactions.StateChanged(MenusTypes.MP_GROUND_PAINT_MENU, MenuStates.Hidden);
        }

        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
            // Rebuilds the layer buttons from the current ground data on every focus gain.
            Refresh();
        }

        protected override void OnFocusOut(object sender, EventArgs e)
        {
            // Losing focus while the tiles panel is on top cancels painting and pops that panel.
            if (_stack.Count > 0 && _stack.Peek() is TilesMenu)
            {
                CancelPainting();
            }
            base.OnFocusOut(sender, e);
        }

        private void StartPaintMode(Game.Data.Misc.Ground tile)
        {
            _layoutBridge?.StartPainting(tile);
        }

        private void StartDeleteMode(int layer)
        {
            _layoutBridge?.StartDeleteMode(layer);
        }

        private void ConfirmPainting()
        {
            _layoutBridge?.ConfirmPainting();
            // Pops the tiles panel after confirming, so the previous panel shows again.
            Unstack();
        }

        private void CancelPainting()
        {
            _layoutBridge?.CancelPainting();
            Unstack();
        }

        private void ShowRaceTrackMenu()
        {
            if (_raceTracks == null)
            {
                Rectangle rect = LocalViewport;
                _raceTracks = new RaceTrackMenu(rect.Width, _height);
                _raceTracks.onBackButton += Unstack;
                _raceTracks.onPreviewRaceTrack += onPreviewRaceTrack;
            }

            Stack(_raceTracks);
            // Content is set after Stack, once the panel is already inside the container.
            _raceTracks.SetContent();
            Stage?.World.GetLayout()?.TRACK_OpenTrackMenu();
        }

        private void ShowTilesMenu(KeyValuePair<int, List<Game.Data.Misc.Ground>> layer)
        {
            if (_tiles == null)
            {
                Rectangle rect = LocalViewport;
                _tiles = new TilesMenu(rect.Width, _height);
                _tiles.onTileSelected += StartPaintMode;
                _tiles.onDeleteMode += StartDeleteMode;
                _tiles.onOkButton += ConfirmPainting;
                _tiles.onCancelButton += CancelPainting;
                _tiles.onHelpButton += ShowHintPopup;
                // Back on the tiles panel behaves like Cancel, dropping unconfirmed painting.
                _tiles.onBackButton += CancelPainting;
            }

            Stack(_tiles);
            _tiles.SetContent(layer);
        }

        private void ShowLayersMenu()
        {
            Stack(_layers);
        }

        private void CloseMenu()
        {
            MenuStack.Pop();
        }

        public override void OnBackKeyPress()
        {
            // From the layers panel this empties the stack and closes the menu.
            _layoutBridge?.CancelPainting();
            Unstack();
        }

        void Stack(Control menu)
        {
            // Clearing first keeps the container showing only the new top panel.
            _container.RemoveAllChildren();
            _stack.Push(menu);
            _container.AddChild(menu);
        }

        void Unstack()
        {
            _container.RemoveAllChildren();
            // Needs at least one entry, since Stack<T>.Pop throws InvalidOperationException on an
            // empty stack.
            _stack.Pop();
            if (_stack.Count > 0)
            {
                // Reapplies the container anchoring from Init before adding the previous panel
                // back.
                Rectangle rect = LocalViewport;
                _container.AnchorBounds = new Rectangle(0, 0, rect.Width, _height);
                _container.HAnchor = HorizontalAnchor.CENTER;
                _container.VAnchor = VerticalAnchor.BOTTOM;
                _container.VPadding = 20;

                _container.AddChild(_stack.Peek());
                _container.UpdateLayout();
            }
            else
            {
                // Nothing is left to show, so this menu is popped from the menu stack.
                CloseMenu();
            }
        }

        void Refresh()
        {
            // Keys 0 and 1 are always added, and the sorted dictionary hands layer 0 to LayersMenu
            // first, which picks icons by position.
            SortedDictionary<int, List<Game.Data.Misc.Ground>> layers = new SortedDictionary<int, List<Game.Data.Misc.Ground>>();
            Game.Components.Map.GroundComponent ground = Stage.World.GetGround();
            layers[0] = new List<Game.Data.Misc.Ground>();
            layers[1] = new List<Game.Data.Misc.Ground>();
            // The grounds are copied into new lists, so the panel holds its own lists.
            layers[0].AddRange(ground.Layer0Grounds);
            layers[1].AddRange(ground.Layer1Grounds);
            _layers.SetContent(layers);
        }
    }

    /// <summary>
    /// Panel with one button per ground layer, a Tracks button and a Back button; choices are
    /// reported through public delegate fields.
    /// </summary>
    class LayersMenu : Control
    {
        public delegate void OnLayerSelected(
            KeyValuePair<int, List<Game.Data.Misc.Ground>> layer);

        public delegate void OnTrackSelected();

        public delegate void OnBackButton();

        /// <summary>
        /// These fields stay null until the owner assigns a handler, hence the ?.Invoke calls.
        /// </summary>
        public OnBackButton onBackButton;
        public OnLayerSelected onLayerSelected;
        public OnTrackSelected onTrackSelected;

        ContainerControl _container;
        HorizontalLayout _layout;
        EditButtonBox _buttonBox;
        EditSquareButtonDark _backButton;

        public LayersMenu(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            _buttonBox = Create<EditButtonBox>();
            AddChild(_buttonBox);
            _buttonBox.Init();
            // Only the instruction text of the button box is used; its name and cost parts are
            // hidden.
            _buttonBox.BuildingName.Visible = false;
            _buttonBox.CostBox.Visible = false;
            _buttonBox.Instruction.Text = "menu.SELECT_AN_ITEM_TO_EDIT".LocString();

            _container = new ContainerControl
            {
                AnchorBounds = new Rectangle(0, 0,
                    _buttonBox.Width, height)
            };

            // The container is a child of the button box, so it moves with it when AlignAssets
            // positions the box.
            _buttonBox.AddChild(_container);

            // Lays the container's children out in a row; the negative spacing makes neighbouring
            // buttons overlap by 10.
            _layout = new HorizontalLayout
            {
                HSpacing = -10,
                VAnchor = VerticalAnchor.CENTER,
                HAnchor = HorizontalAnchor.CENTER,
                Container = _container,
            };

            _backButton = Create<EditSquareButtonDark>();
            _backButton.Text = "Back";
            _backButton.IcoPath = "Menus/assets/png/" + Assets.edit_mode.icon_back;
            _backButton.Bg.ImagePath = "Menus/assets/png/" + Assets.edit_mode.btn_white;
            _backButton.TouchTap += (sender, touchEvent) =>
            {
                onBackButton?.Invoke();
            };

            AddChild(_backButton);
        }

        public void SetContent(SortedDictionary<int, List<Game.Data.Misc.Ground>> layers)
        {
            _container.RemoveAllChildren();
            _container.AnchorBounds = new Rectangle(0, 0,
                _buttonBox.Width, AnchorBounds.Height);

            // i counts position, not key: the first entry gets the ground icon and any later one
            // the road icon, so for keys {0, 1} key 0 shows ground and key 1 shows roads.
            int i = 0;
            foreach (KeyValuePair<int, List<Game.Data.Misc.Ground>> layer in layers)
            {
                string ico = "";
                string text = "";

                if (i == 0)
                {
                    ico = Assets.edit_mode.img_ground_categories;
                    text = "menu.ground_menu_title".LocString();
                }
                else
                {
                    ico = Assets.edit_mode.img_road;
                    text = "menu.ROADS".LocString();
                }

                EditSquareButtonDark btn = Create<EditSquareButtonDark>();
                btn.AnchorBounds = new Rectangle(0, 0, 182, 149);
                btn.IcoPath = "Menus/assets/png/" + ico;
                // Icon width is 55% of the button width, about 100 for a 182 wide button; copying
                // ScaleX into ScaleY keeps the icon's aspect ratio.
                btn.Ico.Width = btn.Width * 0.55f;
                btn.Ico.ScaleY = btn.Ico.ScaleX;
                btn.Text = text;
                btn.Bg.ImagePath = "Menus/assets/png/" + Assets.edit_mode.btn_white;
                btn.TouchTap += (sender, touchEvent) =>
                {
                    // The foreach variable is fresh on each iteration, so each button passes its
                    // own layer entry.
                    onLayerSelected?.Invoke(layer);
                };

                _container.AddChild(btn);
                i++;
            }

            {
                // The Tracks button is always added after all layer buttons.
                EditSquareButtonDark btn = Create<EditSquareButtonDark>();
                btn.AnchorBounds = new Rectangle(0, 0, 182, 149);
                btn.IcoPath = "Menus/assets/png/" + Assets.edit_mode.img_track;
                btn.Ico.Width = btn.Width * 0.55f;
                btn.Ico.ScaleY = btn.Ico.ScaleX;
                btn.Text = "Tracks";
                btn.Bg.ImagePath = "Menus/assets/png/" + Assets.edit_mode.btn_white;
                btn.TouchTap += (sender, touchEvent) =>
                {
                    onTrackSelected?.Invoke();
                };

                _container.AddChild(btn);
            }

            // Must run after all buttons are added, because the layout update and centring depend
            // on them.
            AlignAssets();
        }

        private void AlignAssets()
        {
            _layout.UpdateLayout();
            // Centres the container on the background: X = bgWidth/2 - containerWidth/2.
            _container.X = _buttonBox.Bg.Width * 0.5f -
                (_container.AnchorBounds.Width) * 0.5f;
            // With background height 400 and container height 260: (400 - 124 - 260) / 2 + 114 =
            // 122.
            _container.Y = (_buttonBox.Bg.Height -
                _buttonBox.Bg.Height * 0.31f - _container.AnchorBounds.Height) * 0.5f +
                _buttonBox.Bg.Height * 0.285f;
            // Centres the button box horizontally within this panel's width.
            _buttonBox.X = AnchorBounds.Width * 0.5f - (_buttonBox.Bg.Width * 0.5f);
            _backButton.X = 35;
            // Places the back button 12 units above the panel's bottom edge.
            _backButton.Y = AnchorBounds.Height - _backButton.Height - 12;
        }
    }
}
